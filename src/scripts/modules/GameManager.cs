/*
 * Runs the game's scene sequence by swapping intermission and gameplay scenes through AppManager,
 * taking the next entry from the exported stage arrays each time and then advancing that array's
 * counter. Each load follows the same order: load the scene asynchronously, add it, wait until its
 * manager module registers, then hand that module the current stage. When every intermission stage
 * has been used, NextIntermission loads the outro instead. IntroLoad starts the run by flickering
 * the Intermission control while fading the Fade overlay out, then loads the first intermission.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public partial class GameManager : Node
{
	private int currentIntermissionStage = 0;
	[Export] public Godot.Collections.Array<IntermissionStage> _intermissionStages;
	private int currentGameStage = 0;
	[Export] public Godot.Collections.Array<GameStage> _gameStages;

	[Export]
	private ColorRect Fade { get; set; }
	[Export]
	private Control Intermission { get; set; }

	public override void _Ready()
	{
		AppManager.Register<GameManager>(this);
		AppManager.DontDestroyOnLoad(this);
	}

	public static Dictionary<string, int> _availableSwearWords = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

	public void NextGame()
	{
		LoadGameScene();
	}

	public void NextIntermission()
	{
		// The counter is advanced after each intermission starts. With 3 stages it reads 3 once
		// all three have played, so the fourth call goes to the outro.
		if (currentIntermissionStage == _intermissionStages.Count)
		{
			OutroLoad();
		}
		else LoadIntermission();
	}

	private async Task LoadIntermission()
	{
		var scene = await AppManager.LoadSceneAsync("res://scenes/Intermission.tscn");
		AppManager.AddScene(scene, "res://scenes/Intermission.tscn");
		// GetModule below only works once the new scene's IntermissionManager has called Register
		// in its _Ready.
		await AppManager.WaitUntilRegistered<IntermissionManager>();
		AppManager.GetModule<IntermissionManager>().StartAnimation(_intermissionStages[currentIntermissionStage], () =>
		{
			// Main is removed only when the intermission reports its fade-in complete, so gameplay
			// stays on screen underneath until then.
			AppManager.RemoveScene("res://scenes/Main.tscn");
		});
		currentIntermissionStage++;
	}

	private async Task LoadGameScene()
	{
		var scene = await AppManager.LoadSceneAsync("res://scenes/Main.tscn");
		AppManager.AddScene(scene, "res://scenes/Main.tscn");
		// The intermission is dropped right after Main is added, with no transition callback.
		AppManager.RemoveScene("res://scenes/Intermission.tscn");
		GD.Print("Added New Scene");
		await AppManager.WaitUntilRegistered<StageManager>();
		AppManager.GetModule<StageManager>().StartGame(_gameStages[currentGameStage]);
		GD.Print("Start Game");
		currentGameStage++;
	}

	public async Task IntroLoad()
	{
		IntermissionAnimation();

		// The 2.5 s fade runs alongside the flicker, so the first intermission loads while the
		// flicker is still playing.
		FadeOut(() =>
		{
			LoadIntermission();
		}, 2.5f);
	}

	public async Task OutroLoad()
	{
		var scene = await AppManager.LoadSceneAsync("res://scenes/Outro.tscn");
		AppManager.AddScene(scene, "res://scenes/Outro.tscn");
		await AppManager.WaitUntilRegistered<OutroScreen>();
		AppManager.GetModule<OutroScreen>().StartAnimation(() =>
		{
			AppManager.RemoveScene("res://scenes/Main.tscn");
		});
	}

	/// <summary>
	/// Tweens the overlay's whole color, not just alpha, to opaque black with sine easing, then
	/// runs the callback once the tween reaches it.
	/// </summary>
	public void FadeIn(Action callback, float duration = 1.0f)
	{
		var fadeTween = GetTree().CreateTween();
		fadeTween.TweenProperty(Fade, "color", new Color(0, 0, 0, 1), duration)
			.SetTrans(Godot.Tween.TransitionType.Sine);

		fadeTween.TweenCallback(Callable.From(callback));
		fadeTween.Play();
	}

	/// <summary>
	/// Same as FadeIn but ends fully transparent, revealing what is beneath.
	/// </summary>
	public void FadeOut(Action callback, float duration = 1.0f)
	{
		var fadeTween = GetTree().CreateTween();
		fadeTween.TweenProperty(Fade, "color", new Color(0, 0, 0, 0), duration)
			.SetTrans(Godot.Tween.TransitionType.Sine);

		fadeTween.TweenCallback(Callable.From(callback));
		fadeTween.Play();
	}

	private void IntermissionAnimation()
	{
		// Two tweens run side by side: one flickers visibility and the other eases the scale.
		Tween tween = GetTree().CreateTween();
		Tween indentityTween = GetTree().CreateTween();

		Intermission.Scale = new Vector2(1, 3);

		indentityTween.TweenProperty(Intermission, "scale", Vector2.One, 2)
			.SetTrans(Godot.Tween.TransitionType.Sine);

		// Each pass hides after 0.1 s and shows after 0.2 s. Ten passes take 3 s, plus the 0.5 s
		// pause, so the control is hidden for good at 3.5 s.
		for (int i = 0; i < 10; i++)
		{
			tween.TweenCallback(Callable.From(() => Intermission.Visible = false)).SetDelay(1 / 10f);
			tween.TweenCallback(Callable.From(() => Intermission.Visible = true)).SetDelay(1 / 5f);
		}
		tween.TweenInterval(0.5f);
		tween.TweenCallback(Callable.From(() => Intermission.Visible = false));
		tween.Play();
		indentityTween.Play();
	}
}
