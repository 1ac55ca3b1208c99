/*
 * Plays a single Godot tween sequence for a transition. It fades in a background video, slides and
 * scales the tower to EndPos, calls the caller's callback, fades in the face, then lights the wave
 * sprites one after another. Normally it then tints, fades the control to black and starts the
 * NewWordsVisuals transition. When Intercepted, it stops after four waves, switches music, pulses
 * a no-signal node, pauses the video, shows a no-signal screen, then fades and starts the same
 * transition.
 */
using Godot;

public partial class ReceiverTransition : Control
{
	public bool Intercepted { get; set; } = false;
	[Export] public NewWords NewWordsVisuals { get; set; }
	[Export] public VideoStreamPlayer BackgroundPlayer { get; set; }
	[ExportCategory("CellTower")]
	[Export] public Node2D CellTower { get; set; }
	[Export] public Vector2 StartPos { get; set; }
	[Export] public Vector2 EndPos { get; set; }
	[ExportCategory("CellTower Extras")]
	[Export] public Sprite2D[] CellTowerWaves { get; set; }
	[Export] public Node2D NoSignal { get; set; }
	[Export] public Control NoSignalScreen { get; set; }
	[Export] public Sprite2D Face { get; set; }

	public override void _Ready()
	{
		base._Ready();
	}

	public void EnterTransition(System.Action fadeInComplete)
	{
		// Initial state
		CellTower.Position = StartPos;
		CellTower.Scale = new Vector2(1f, 0.5f);

		var tween = GetTree().CreateTween();
		tween.Parallel().TweenProperty(BackgroundPlayer, "modulate", new Color(1, 1, 1, 1), 1).SetTrans(Tween.TransitionType.Sine);
		tween.Parallel().TweenProperty(CellTower, "position", EndPos, 1).SetTrans(Tween.TransitionType.Back);
		tween.Parallel().TweenProperty(CellTower, "scale", Vector2.One, 1).SetTrans(Tween.TransitionType.Back);
		// Appended after the parallel group, so fadeInComplete runs once those one-second tweens
		// finish and before the face fades in.
		tween.TweenCallback(Callable.From(fadeInComplete));
		tween.TweenProperty(Face, "modulate", new Color(1, 1, 1, 0.9f), 1).SetTrans(Tween.TransitionType.Sine);
		
		for (int i = 0; i < CellTowerWaves.Length; i++)
		{
			// Each wave lights faster than the last; with five waves, i=0 takes 0.3 s, i=2 takes
			// 0.225 s and i=4 takes 0.15 s.
			float delta = Mathf.Lerp(0.3f, 0.15f, Mathf.InverseLerp(0, CellTowerWaves.Length - 1, i));

			// Waves 0 to 3 are already queued before this triggers. The return skips the rest of
			// the normal ending, so the intercept branch must play the tween itself.
			if (Intercepted && i > 3)
			{
				InterceptedTransmition(ref tween);
				return;
			}

			tween.TweenProperty(CellTowerWaves[i], "modulate", new Color(1, 1, 1, 1), delta).SetTrans(Tween.TransitionType.Sine);
		}

		tween.TweenCallback(Callable.From(() =>
		{
			Face.Modulate = new Color("cf0837");
			BackgroundPlayer.Modulate = new Color(0, 0, 0, 1);
		}));

		tween.TweenProperty(this, "modulate", new Color(0,0,0,1), 2).SetTrans(Tween.TransitionType.Sine).SetDelay(1);
		tween.TweenCallback(Callable.From(() => 
		{
			NewWordsVisuals.EnterTransition();
		}));

		tween.Play();
	}

	private void InterceptedTransmition(ref Tween tween)
	{
		tween.TweenCallback(Callable.From(() => 
		{
			AppManager.GetModule<MusicPlayer>().SwitchPlayer();
		}));
		
		for (int i = 0; i < 4; i++)
		{
			// Each step sweeps 0 to pi in 0.5 s, so the sine alpha rises 0 to 1 and back to 0.
			// Four pulses take about 2 s.
			tween.TweenMethod(Callable.From<float>(NoSignalAnim), 0.0f, Mathf.Pi, 1.0f / 2.0f).SetTrans(Tween.TransitionType.Sine);
		}

		tween.TweenCallback(Callable.From(() => BackgroundPlayer.Paused = true));
		tween.TweenCallback(Callable.From(() => NoSignalScreen.Visible = true)).SetDelay(2);
		tween.TweenProperty(this, "modulate", new Color(0,0,0,1), 0.1f).SetTrans(Tween.TransitionType.Sine).SetDelay(3);
		tween.TweenCallback(Callable.From(() => 
		{
			NewWordsVisuals.EnterTransition();
		}));
		tween.Play();
	}

	private void NoSignalAnim(float progress)
	{
		float alpha = Mathf.Sin(progress);
		NoSignal.Modulate = new Color(1,1,1, alpha);
	}
}
