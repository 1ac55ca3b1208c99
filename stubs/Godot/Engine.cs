// Stand-in for the Godot engine's core: objects and signals, the node tree, the SceneTree's frame loop,
// values, callables and the attributes, as the game's scripts call them. Math types come from GodotSharp.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Godot;

public class ExportAttribute : Attribute { }

public class ExportCategoryAttribute : Attribute
{
	public ExportCategoryAttribute(string name) { }
}

public class SignalAttribute : Attribute { }

public class GodotObject
{
	private readonly Dictionary<string, List<Delegate>> _signals = new();

	private List<Delegate> Handlers(string signal) => _signals.TryGetValue(signal, out var list) ? list : _signals[signal] = new();

	/// <summary>
	/// A handler connected twice is kept twice and runs twice here; Godot refuses a second
	/// identical connection with an error.
	/// </summary>
	public void Connect(string signal, Delegate handler) => Handlers(signal).Add(handler);

	public void Disconnect(string signal, Delegate handler) => Handlers(signal).Remove(handler);

	public void EmitSignal(string signal, params Variant[] args)
	{
		foreach (var handler in Handlers(signal).ToArray())
		{
			SceneTree.Guard(() => handler.DynamicInvoke(args.Select(arg => arg.Obj).ToArray()));
		}
	}

	public SignalAwaiter ToSignal(GodotObject source, string signal) => new(source, signal);
}

public class SignalAwaiter(GodotObject source, string signal) : INotifyCompletion
{
	public SignalAwaiter GetAwaiter() => this;

	public bool IsCompleted => false;

	public void OnCompleted(Action continuation)
	{
		Action once = null;
		once = () =>
		{
			source.Disconnect(signal, once);
			continuation();
		};
		source.Connect(signal, once);
	}

	public void GetResult() { }
}

public readonly struct Variant(object obj)
{
	public readonly object Obj = obj;

	public double AsDouble() => Convert.ToDouble(Obj);

	public static implicit operator Variant(float value) => new(value);
	public static implicit operator Variant(double value) => new(value);
	public static implicit operator Variant(string value) => new(value);
	public static implicit operator Variant(Color value) => new(value);
	public static implicit operator Variant(Vector2 value) => new(value);
	public static implicit operator Variant(Vector3 value) => new(value);
}

public readonly struct Callable
{
	private readonly object _target;
	private readonly MethodInfo _method;

	private Callable(object target, MethodInfo method)
	{
		_target = target;
		_method = method;
	}

	public Callable(GodotObject target, string method)
		: this(target, target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) { }

	public static Callable From(Action action) => new(action.Target, action.Method);

	public static Callable From<T>(Action<T> action) => new(action.Target, action.Method);

	internal void Invoke(params object[] args) => _method.Invoke(_target, args);
}

public class InputEvent(string text) : Resource
{
	/// <summary>
	/// Every event gives true in this stub, unlike Godot, where a key release gives false.
	/// </summary>
	public bool IsPressed() => true;

	public string AsText() => text;
}

public static class GD
{
	public static void Print(string what) => Console.WriteLine(what);

	public static void PushWarning(string message) => Console.WriteLine("WARNING: " + message);

	public static void PushError(string message) => Console.WriteLine("ERROR: " + message);

	public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);
}

public static class Engine
{
	public static MainLoop GetMainLoop() => SceneTree.Current;
}

public class Node : GodotObject
{
	private readonly List<Node> _children = new();
	private Node _parent;
	private bool _inside, _ready;

	public string Name { get; set; }

	public virtual void _EnterTree() { }
	public virtual void _Ready() { }
	public virtual void _Process(double delta) { }
	public virtual void _Input(InputEvent @event) { }

	public void AddChild(Node node)
	{
		node._parent = this;
		_children.Add(node);
		if (!_inside) return;
		node.EnterTree();
		node.Ready();
	}

	public void RemoveChild(Node node)
	{
		_children.Remove(node);
		node._parent = null;
		node.ExitTree();
	}

	// parents enter first
	internal void EnterTree()
	{
		_inside = true;
		SceneTree.Guard(_EnterTree);
		foreach (var child in _children.ToArray()) child.EnterTree();
	}

	// children are ready first, each node once
	private void Ready()
	{
		foreach (var child in _children.ToArray()) child.Ready();
		if (_ready) return;
		_ready = true;
		SceneTree.Guard(_Ready);
	}

	private void ExitTree()
	{
		_inside = false;
		foreach (var child in _children) child.ExitTree();
	}

	public Node GetParent() => _parent;

	public SceneTree GetTree() => SceneTree.Current;

	public bool IsInsideTree() => _inside;

	/// <summary>
	/// The node is only detached from its parent at the end of the frame here; Godot deletes the
	/// node itself.
	/// </summary>
	public void QueueFree() => GetTree().FreeQueue.Add(this);

	public double GetProcessDeltaTime() => SceneTree.Delta;

	internal IEnumerable<Node> Descendants() => _children.SelectMany(child => child.Descendants().Prepend(child));
}

public class MainLoop : GodotObject { }

public class SceneTree : MainLoop
{
	public static class SignalName
	{
		public const string ProcessFrame = "ProcessFrame";
		public const string PhysicsFrame = "PhysicsFrame";
	}

	// a fixed step of game time, no real-time waiting
	internal const double Delta = 1 / 60.0;
	internal static SceneTree Current;
	internal readonly List<Node> FreeQueue = new();
	private readonly List<Tween> _tweens = new();
	private readonly Queue<InputEvent> _input = new();
	private readonly LoopContext _context = new();

	public Node Root { get; } = new() { Name = "root" };

	public bool Quitting { get; private set; }

	public SceneTree()
	{
		Current = this;
		Root.EnterTree();
	}

	public Tween CreateTween()
	{
		var tween = new Tween();
		_tweens.Add(tween);
		return tween;
	}

	public void Quit() => Quitting = true;

	public void Press(string key) => _input.Enqueue(new InputEvent(key));

	// runs on the game loop in the next frame
	public void Post(Action action) => _context.Post(_ => action(), null);

	/// <summary>
	/// Each frame hands queued key events to every node in tree order, parents first, then runs
	/// _Process and the tweens, and only afterwards emits ProcessFrame. Godot sends _input in
	/// reverse tree order, stops once an event is handled, and emits process_frame just before
	/// _process.
	/// </summary>
	public void Frame()
	{
		var previous = SynchronizationContext.Current;
		SynchronizationContext.SetSynchronizationContext(_context);
		while (_input.TryDequeue(out var @event)) ForEachNode(node => node._Input(@event));
		ForEachNode(node => node._Process(Delta));
		foreach (var tween in _tweens.ToArray())
		{
			Guard(() =>
			{
				if (!tween.Advance(Delta)) _tweens.Remove(tween);
			});
		}
		EmitSignal(SignalName.ProcessFrame);
		// PhysicsFrame fires once per process frame here, whereas Godot ties physics_frame to its
		// own physics ticks.
		EmitSignal(SignalName.PhysicsFrame);
		_context.Drain();
		foreach (var node in FreeQueue) node.GetParent()?.RemoveChild(node);
		FreeQueue.Clear();
		SynchronizationContext.SetSynchronizationContext(previous);
	}

	public void Run(double seconds)
	{
		for (double time = 0; time < seconds && !Quitting; time += Delta) Frame();
	}

	private void ForEachNode(Action<Node> action)
	{
		foreach (var node in Root.Descendants().ToList())
		{
			if (node.IsInsideTree()) Guard(() => action(node));
		}
	}

	// an exception from a script is printed and the game goes on
	internal static void Guard(Action action)
	{
		try
		{
			action();
		}
		catch (Exception exception)
		{
			GD.PushError((exception is TargetInvocationException ? exception.InnerException : exception).ToString());
		}
	}

	// keeps async continuations on the game loop
	private class LoopContext : SynchronizationContext
	{
		private readonly ConcurrentQueue<Action> _posted = new();

		public override void Post(SendOrPostCallback callback, object state) => _posted.Enqueue(() => callback(state));

		internal void Drain()
		{
			while (_posted.TryDequeue(out var action)) Guard(action);
		}
	}
}
