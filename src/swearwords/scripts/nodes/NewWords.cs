/*
 * Plays a word-reveal sequence on a single tween. Kid slides from StartPos to EndPos while the
 * background fades to opaque black, then each WordList entry is shown in uppercase in both labels
 * as the blur and Kid's shine pulse up and back down. Finally the labels clear, everything
 * reverses and the game manager advances. WordList must be filled before EnterTransition, because
 * the words are read when the tween is built.
 */
using Godot;
using System.Collections.Generic;

public partial class NewWords : Control
{
	[Export]
	public ColorRect Background { get; set; }

	[ExportCategory("Kid")]
	[Export]
	public Node2D Kid { get; set; }
	[Export]
	public Vector2 StartPos { get; set; }
	[Export]
	public Vector2 EndPos { get; set; }
	[Export]
	public Sprite2D KidShine { get; set; }

	[ExportCategory("Label")]
	[Export]
	public Label DisplayText { get; set; }
	[Export]
	public Label BlurredText { get; set; }
	[Export]
	public ShaderMaterial BlurX { get; set; }
	[Export]
	public ShaderMaterial BlurY { get; set; }

	public List<string> WordList = new();

	public override void _Ready()
	{
	}

	public void EnterTransition()
	{
		Kid.Position = StartPos;
		Modulate = new Color(1f, 1f, 1f, 1f);

		var tween = GetTree().CreateTween();
		tween.TweenProperty(Kid, "position", EndPos, 1).SetTrans(Tween.TransitionType.Sine);
		tween.Parallel().TweenProperty(Background, "color", new Color(0f, 0f, 0f, 1f), 1f).SetTrans(Tween.TransitionType.Sine);
		tween.TweenInterval(0.5f);
		// Steps run one after another unless chained with Parallel, so each word appears only
		// after the previous blur pulse ends.
		for (int i = 0; i < WordList.Count; i++)
		{
			// The local gives each closure its own word instead of capturing the loop index.
			string word = WordList[i].ToUpper();
			tween.TweenCallback(Callable.From(() =>
			{
				DisplayText.Text = word;
				BlurredText.Text = word;
			}));
			tween.TweenMethod(Callable.From<float>(SetShaderBlur), 0f, Mathf.Pi, 0.3f)
				.SetTrans(Tween.TransitionType.Sine);
		}

		tween.TweenCallback(Callable.From(() =>
		{
			DisplayText.Text = string.Empty;
			BlurredText.Text = string.Empty;
		}));
		tween.TweenProperty(Kid, "position", StartPos, 1).SetTrans(Tween.TransitionType.Sine);
		tween.Parallel().TweenProperty(Background, "color", new Color(0, 0, 0, 0), 1).SetTrans(Tween.TransitionType.Sine);
		tween.TweenCallback(Callable.From(FinishedAnimation));
		tween.Play();
	}

	private void FinishedAnimation()
	{
		var gameManagerModule = AppManager.GetModule<GameManager>();
		gameManagerModule.NextGame();
	}

	private void SetShaderBlur(float progress)
	{
		// Progress runs from 0 to π, so sin rises to 1 and returns to 0. For example, at π/2 the
		// radius is 20 and the shine alpha is 0.5.
		float sin = Mathf.Sin(progress);
		float amount = sin * 20f;
		BlurX.SetShaderParameter("radius", amount);
		BlurY.SetShaderParameter("radius", amount);
		KidShine.Modulate = new Color(1f, 1f, 1f, sin * 0.5f);
	}
}
