/*
 * Plays a one-shot outro sequence. The control starts transparent and registers itself with
 * AppManager. StartAnimation then chains every step on one sequential tween: fade in, run the
 * caller's callback, pulse the waves twice, scroll the background, show the smile, fade to black
 * and quit.
 */
using Godot;

public partial class OutroScreen : Control
{
	[Export] public TextureRect Background { get; set; }
	[Export] public TextureRect Smile { get; set; }
	[Export] public TextureRect[] Waves { get; set; }

    public override void _EnterTree()
    {
		// Starts fully transparent so nothing shows until the tween fades modulate to opaque.
		Modulate = new Color(1, 1, 1, 0);
    }

    public override void _Ready()
    {
		AppManager.Register<OutroScreen>(this);
    }

    public void StartAnimation(System.Action callback)
    {
		var tween = GetTree().CreateTween();
		tween.TweenInterval(2);
		tween.TweenProperty(this, "modulate", new Color(1, 1, 1, 1), 1).SetTrans(Tween.TransitionType.Sine);
		// The caller's callback fires only after the two-second wait and the one-second fade-in.
		tween.TweenCallback(Callable.From(callback));
		tween.TweenMethod(Callable.From<float>(FadeInWaves), 0.0f, 1.0f, 1).SetTrans(Tween.TransitionType.Sine);
		tween.TweenMethod(Callable.From<float>(FadeOutWaves), 1.0f, 0.0f, 1).SetTrans(Tween.TransitionType.Sine);
		tween.TweenMethod(Callable.From<float>(FadeInWaves), 0.0f, 1.0f, 1).SetTrans(Tween.TransitionType.Sine);
		tween.TweenMethod(Callable.From<float>(FadeOutWaves), 1.0f, 0.0f, 1).SetTrans(Tween.TransitionType.Sine);
		tween.TweenInterval(1);
		tween.TweenProperty(Background, "position", new Vector2(0, -1320), 6).SetTrans(Tween.TransitionType.Sine);
		tween.TweenInterval(1);
		tween.TweenCallback(Callable.From(() => Smile.Visible = true));
		tween.TweenInterval(1);
		tween.TweenProperty(this, "modulate", new Color(0, 0, 0, 1), 4).SetTrans(Tween.TransitionType.Sine);
		tween.TweenCallback(Callable.From(() => GetTree().Quit()));
		tween.Play();
    }

	private void FadeInWaves(float progress)
	{
		float segment = 1.0f / Waves.Length;

		for (int i = 0; i < Waves.Length; i++)
		{
			var wave = Waves[i];
			// Each wave owns an equal slice of progress. With four waves, wave 1 ramps from 0 to 1
			// while progress runs from 0.25 to 0.5, and the clamp holds it elsewhere.
			wave.Modulate = new Color(1, 1, 1, Mathf.Clamp(Mathf.InverseLerp(i * segment, (i + 1) * segment, progress), 0, 1));
		}
	}

	private void FadeOutWaves(float progress)
	{
		float segment = 1.0f / Waves.Length;
		
		for (int i = 0; i < Waves.Length; i++)
		{
			// Reversing the index gives Waves[0] the top slice, so as progress falls the waves
			// fade out in the order they faded in.
			var wave = Waves[Waves.Length - i - 1];
			wave.Modulate = new Color(1, 1, 1, Mathf.Clamp(Mathf.InverseLerp(i * segment, (i + 1) * segment, progress), 0, 1));
		}
	}
}
