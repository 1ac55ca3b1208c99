// Stand-in for Godot's Tween: steps of tweeners run in sequence, Parallel() joins the next one to the last step.
// Transitions stay linear.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

/// <summary>
/// Godot's own tween keeps these as separate tweener classes; here one class serves all of them.
/// Its Start and Apply actions are what set the kind of step.
/// </summary>
public class Tweener
{
	internal double Delay, Duration;
	internal Action Start;
	internal Action<float> Apply;
	internal bool Started, Finished;

	/// <summary>
	/// The transition type is ignored, so every tweener here stays linear, whereas Godot eases by
	/// it.
	/// </summary>
	public Tweener SetTrans(Tween.TransitionType trans) => this;

	public Tweener SetDelay(double delay)
	{
		Delay = delay;
		return this;
	}

	// time since its step started
	internal void Update(double time)
	{
		if (Finished || time < Delay) return;
		if (!Started)
		{
			Started = true;
			Start?.Invoke();
		}
		float progress = Duration > 0 ? (float)Math.Min((time - Delay) / Duration, 1) : 1;
		Apply?.Invoke(progress);
		Finished = progress >= 1;
	}
}

public class Tween : GodotObject
{
	public enum TransitionType { Linear, Sine, Quint, Quart, Quad, Expo, Elastic, Cubic, Circ, Bounce, Back, Spring }

	public static class SignalName
	{
		public const string Finished = "Finished";
	}

	private readonly List<List<Tweener>> _steps = new();
	private bool _parallel, _running = true;
	private int _current;
	private double _time;

	public Tween Parallel()
	{
		_parallel = true;
		return this;
	}

	// as in Godot, a property the target lacks is an error and gives no tweener
	public Tweener TweenProperty(GodotObject @object, string property, Variant finalVal, double duration)
	{
		var info = @object.GetType().GetProperty(string.Concat(property.Split('_').Select(word => char.ToUpper(word[0]) + word[1..])));
		if (info == null)
		{
			GD.PushError($"The tweened property \"{property}\" does not exist in object \"{@object}\".");
			return null;
		}
		object from = null;
		return Append(new Tweener
		{
			Duration = duration,
			Start = () => from = info.GetValue(@object),
			Apply = progress => info.SetValue(@object, Lerp(from, finalVal.Obj, progress)),
		});
	}

	public Tweener TweenMethod(Callable method, Variant from, Variant to, double duration) =>
		Append(new Tweener { Duration = duration, Apply = progress => method.Invoke(Lerp(from.Obj, to.Obj, progress)) });

	public Tweener TweenCallback(Callable callback) => Append(new Tweener { Start = () => callback.Invoke() });

	public Tweener TweenInterval(double time) => Append(new Tweener { Duration = time });

	public void Play() => _running = true;

	public void Stop()
	{
		_running = false;
		_current = 0;
		_time = 0;
		foreach (var tweener in _steps.SelectMany(step => step)) tweener.Started = tweener.Finished = false;
	}

	// false once it has finished
	internal bool Advance(double delta)
	{
		if (!_running) return true;
		_time += delta;
		for (; _current < _steps.Count; _current++)
		{
			foreach (var tweener in _steps[_current]) tweener.Update(_time);
			double end = _steps[_current].Max(tweener => tweener.Delay + tweener.Duration);
			if (_time < end) return true;
			_time -= end;
		}
		EmitSignal(SignalName.Finished);
		return false;
	}

	private Tweener Append(Tweener tweener)
	{
		if (!_parallel || _steps.Count == 0) _steps.Add(new());
		_parallel = false;
		_steps[^1].Add(tweener);
		return tweener;
	}

	/// <summary>
	/// Only floats, colors and Vector2 values are interpolated. Any other value keeps its start
	/// until the end and then jumps, whereas Godot also interpolates integers and other vector
	/// types.
	/// </summary>
	private static object Lerp(object from, object to, float weight) => (from, to) switch
	{
		(float a, float b) => Mathf.Lerp(a, b, weight),
		(Color a, Color b) => a.Lerp(b, weight),
		(Vector2 a, Vector2 b) => a.Lerp(b, weight),
		_ => weight < 1 ? from : to,
	};
}
