/*
 * Turns key presses into typed text for a word game with two modes, chosen by the stage manager's
 * IsReversed flag. In normal mode, letters build a word, and Enter scores it against the shared
 * swear-word table. In reversed mode, any single-character key reveals the next letter of a random
 * positive word. All text and progress changes go through the properties, which raise signals and
 * refresh the labels.
 */
using Godot;
using System;

public partial class Typer : Node
{
	private string _currentText = string.Empty;
	private StageManager _stageManager;
	private GameManager _gameManager;
	//just for the Autoword mode
	private string AutoWord = string.Empty;
	private float progress = 0f;
	[Export]
	public Wordpool _wordPool { get; set; }

	public string CurrentText
	{
		get
		{
			// This reads the label, not _currentText; the two agree only because the setter writes
			// both.
			return _text.Text;
		}
		set
		{
			_currentText = value;
			EmitSignal(SignalName.TextChanged, value);
			_keyText.Text = _currentText.Length > 0 ? _currentText[^1].ToString() : string.Empty;
			_text.Text = _currentText;
		}
	}

	public float Progress
	{
		get
		{
			return progress;
		}
		set
		{
			progress = value;
			// Every change raises HealthDepleted with the new total, increases included.
			EmitSignal(SignalName.HealthDepleted, progress);
		}
	}

	[Signal]
	public delegate void TextChangedEventHandler(string text);

	[Signal]
	public delegate void HealthDepletedEventHandler(float progress);

	[Export]
	private Label _keyText;
	[Export]
	private Label _text;

	public override void _Ready()
	{
		_gameManager = AppManager.GetModule<GameManager>();
		_stageManager = AppManager.GetModule<StageManager>();
	}

	/// <summary>
	/// This needs _Ready to have fetched the stage manager, and it seeds the first AutoWord in
	/// reversed mode.
	/// </summary>
	public void Init()
	{
		if (_stageManager.IsReversed)
		{
			GetAutoword();
		}
	}

	private void GetAutoword()
	{
		AutoWord = AppManager.GetModule<WordGenerator>().GetRandomPositiveWord();
	}

	public override void _Input(InputEvent @event)
	{

		if (!@event.IsPressed())
		{
		}
		else if (_stageManager.IsReversed)
		{

			if (@event.AsText().Length > 1)
			{
				return;
			}
			AutoType();
		}
		else
		{
			switch (@event.AsText())
			{
				case "Enter":
					EnterWord();
					break;
				//delete 1 char, minimum is 0
				case "Backspace":
					// "Ab" becomes "A"; on empty text, Max keeps the range at [..0], so the text
					// stays empty.
					CurrentText = CurrentText[..Math.Max((CurrentText.Length - 1), 0)];
					break;
				default:
					if (@event.AsText().Length > 1)
					{
						return;
					}
					var c = @event.AsText()[0];
					if (!char.IsLetter(c))
					{
						return;
					}

					AddToCurrentText(c);
					break;
			}
		}


	}


	private void AutoType()
	{

		// With AutoWord "kind" fully shown, the next key gives 5 > 4, so the word is scored for 15
		// and a new one is drawn.
		if (CurrentText.Length + 1 > AutoWord.Length)
		{
			_wordPool.GetPositiveScore(CurrentText);
			Progress += 15f;
			CurrentText = string.Empty;
			GetAutoword();

		}
		else
		{
			CurrentText = AutoWord.Substring(0, CurrentText.Length + 1);
		}

	}

	private void AddToCurrentText(char c)
	{
		_keyText.Text = char.ToUpper(c).ToString();
		if (CurrentText.Length == 0)
		{
			// Only the first letter is uppercase; EnterWord lowercases before lookup, so table
			// keys still match.
			CurrentText += char.ToUpper(c).ToString();
		}
		else
		{
			CurrentText += char.ToLower(c).ToString();
		}
	}

	private void EnterWord()
	{

		var s = CurrentText.ToLower();

		if (GameManager._availableSwearWords.ContainsKey(s))
		{
			GD.Print("WORD: " + s);
			//update that swearword as done
			GameManager._availableSwearWords[s] += 1;

			// A word with score 3 and 4 letters adds 12.
			int progress = _wordPool.GetSwearwordScore(s) * s.Length;
			Progress += progress;
		}

		CurrentText = string.Empty;
	}
}
