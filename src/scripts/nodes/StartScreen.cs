/*
 * Plays the start-screen intro as one sequential tween: fade in, scroll the intro image up, reveal
 * the story, then enable typing. Once enabled, key presses must spell a fixed word; only its next
 * letter is accepted, and Backspace drops one. Each change colours the typed prefix red, and
 * finishing the word fades to black, asks GameManager to load, and removes this node from the
 * root.
 */
using Godot;
using System;

public partial class StartScreen : Control
{
	private bool _activeType = false;
	private string _currentText = string.Empty;

	const string _activeWord = "yes";

	[Export] public TextureRect IntroScreen { get; set; }
	[Export] public Label Story { get; set; }
	[Export] public RichTextLabel StartText { get; set; }
	[Export] public Label Hint { get; set; }

	public override void _Ready()
	{
		StartIntro();
	}

	private void StartIntro()
	{
		var tween = GetTree().CreateTween();
		tween.TweenProperty(this, "modulate", new Color(1, 1, 1, 1), 1f);
		tween.TweenProperty(IntroScreen, "position", new Vector2(0f, -1230f), 6f).SetTrans(Tween.TransitionType.Sine).SetDelay(3.0);
		tween.TweenProperty(Story, "visible_ratio", 1f, 2f).SetTrans(Tween.TransitionType.Linear).SetDelay(1.0);
		// Typing unlocks only after the story is revealed, just before the prompt and hint fade
		// in.
		tween.TweenCallback(Callable.From(ActivateStart));
		tween.TweenProperty(StartText, "modulate", new Color(1, 1, 1, 1), 1f);
		tween.TweenProperty(Hint, "modulate", new Color(1, 1, 1, 1), 1f);
	}

	private void ActivateStart()
	{
		_activeType = true;
	}

	public override void _Input(InputEvent @event)
	{
		if (!_activeType) return;
		if (!@event.IsPressed()) return;

		string text = @event.AsText();
		if (text == "Backspace")
		{
			// Max keeps the range end at zero, so Backspace on empty text leaves it empty.
			CurrentText = CurrentText[0..Mathf.Max(CurrentText.Length - 1, 0)];
			return;
		}
		// Key names longer than one character are dropped here.
		if (text.Length > 1) return;
		char first = text[0];
		if (!char.IsLetter(first)) return;
		AddToCurrentText(char.ToLower(first));
	}

	private void AddToCurrentText(char c)
	{
		if (!(CurrentText.Length < _activeWord.Length)) return;
		if (!(_activeWord[CurrentText.Length] == c)) return;
		CurrentText += c.ToString();
	}
	private string CurrentText
	{
		get => _currentText;
		set
		{
			_currentText = value;
			// With "ye" typed, this yields [color=red]ye[/color]s.
			StartText.Text = "[color=red]" + _activeWord[0..CurrentText.Length] + "[/color]" + _activeWord[CurrentText.Length..];
			if (_currentText.Length == _activeWord.Length)
			{
				StartGame();
			}
		}
	}

	private void StartGame()
	{
		// Clearing the flag first blocks further input during the fade.
		_activeType = false;
		GD.Print("Game starts");
		var tween = GetTree().CreateTween();
		tween.TweenProperty(this, "modulate", new Color(0, 0, 0, 1), 1f);
		tween.TweenCallback(Callable.From(() =>
		{
			AppManager.GetModule<GameManager>().IntroLoad();
			GetTree().Root.RemoveChild(this);
		}));
	}
}
