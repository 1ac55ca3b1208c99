// The start: what Godot does with project.godot and the editor's scene files (which are not written here).
// It adds the autoloads, builds the scenes that the scripts load by path, and plays the game from keys
// typed on standard input: each character one key press, each line ended by Enter.
using System;
using System.Linq;
using System.Reflection;
using Godot;
using Godot.Collections;

public static class Program
{
	private const string OpponentArt = "res://art/opponent";
	private const double LineTime = 20;

	public static void Main()
	{
		var tree = Boot();
		// Each input line gets twenty seconds of game time, 1200 frames at 60 per second, before
		// the next line is read. The loop ends early once the game quits, while Godot reacts to
		// keys as they arrive.
		tree.Run(LineTime);
		for (var line = Console.ReadLine(); line != null && !tree.Quitting; line = Console.ReadLine())
		{
			Type(tree, line);
			tree.Run(LineTime);
		}
		tree.Run(600);
	}

	public static SceneTree Boot()
	{
		var tree = new SceneTree();
		ResourceLoader.Scenes["res://scenes/Intermission.tscn"] = IntermissionScene;
		ResourceLoader.Scenes["res://scenes/Main.tscn"] = MainScene;
		ResourceLoader.Scenes["res://scenes/Outro.tscn"] = OutroScene;
		// The autoloads are posted, so they only enter the tree when the first frame drains its
		// posted work. Godot adds autoloads before the main scene's first frame.
		tree.Post(() =>
		{
			tree.Root.AddChild(Make<AppManager>("AppManager"));
			tree.Root.AddChild(Scene("Global", GameManager(), Make<WordGenerator>("WordGenerator"), MusicPlayer()));
			tree.Root.AddChild(StartScreen());
		});
		return tree;
	}

	// a key a frame, then Enter
	public static void Type(SceneTree tree, string line)
	{
		foreach (char c in line)
		{
			tree.Press(char.IsLetter(c) ? char.ToUpperInvariant(c).ToString() : c is '\b' or '\x7f' ? "Backspace" : c.ToString());
			tree.Frame();
		}
		tree.Press("Enter");
		tree.Frame();
	}

	private static Node GameManager()
	{
		var fade = Make<ColorRect>("Fade", new { Color = new Color(0, 0, 0, 1) });
		var intermission = Make<Control>("Intermission");
		return Make<GameManager>("GameManager", new
		{
			Fade = fade,
			Intermission = intermission,
			_intermissionStages = new Array<IntermissionStage>
			{
				new(),
				new() { SkipIntermission = true },
				new() { Reverse = true, WordsOverride = ["kindness", "love", "hope", "peace"] },
			},
			_gameStages = new Array<GameStage>
			{
				new() { SrcFolder = OpponentArt, MaxHealth = 12 },
				new() { SrcFolder = OpponentArt, MaxHealth = 12 },
				new() { SrcFolder = OpponentArt, MaxHealth = 20, Reverse = true },
			},
		}, fade, intermission);
	}

	private static Node MusicPlayer()
	{
		var defaultPlayer = Make<AudioStreamPlayer>("DefaultPlayer", new { Playing = true });
		var switchedPlayer = Make<AudioStreamPlayer>("SwitchedPlayer");
		return Make<MusicPlayer>("MusicPlayer", new { DefaultPlayer = defaultPlayer, SwitchedPlayer = switchedPlayer }, defaultPlayer, switchedPlayer);
	}

	private static Node StartScreen()
	{
		var introScreen = Make<TextureRect>("IntroScreen");
		var story = Make<Label>("Story", new { VisibleRatio = 0f });
		var startText = Make<RichTextLabel>("StartText", new { Text = "yes", Modulate = new Color(1, 1, 1, 0) });
		var hint = Make<Label>("Hint", new { Modulate = new Color(1, 1, 1, 0) });
		return Make<StartScreen>("StartScreen", new { IntroScreen = introScreen, Story = story, StartText = startText, Hint = hint, Modulate = new Color(1, 1, 1, 0) },
			introScreen, story, startText, hint);
	}

	private static Node IntermissionScene()
	{
		var background = Make<ColorRect>("Background", new { Color = new Color(0, 0, 0, 0) });
		var kid = Make<Node2D>("Kid");
		var kidShine = Make<Sprite2D>("KidShine");
		var displayText = Make<Label>("DisplayText");
		var blurredText = Make<Label>("BlurredText");
		var newWords = Make<NewWords>("NewWords", new
		{
			Background = background, Kid = kid, StartPos = new Vector2(0, 1080), EndPos = new Vector2(0, 540), KidShine = kidShine,
			DisplayText = displayText, BlurredText = blurredText, BlurX = new ShaderMaterial(), BlurY = new ShaderMaterial(),
		}, background, kid, kidShine, displayText, blurredText);

		var backgroundPlayer = Make<VideoStreamPlayer>("BackgroundPlayer", new { Modulate = new Color(1, 1, 1, 0) });
		var cellTower = Make<Node2D>("CellTower");
		var waves = Enumerable.Range(1, 6).Select(i => Make<Sprite2D>("Wave" + i, new { Modulate = new Color(1, 1, 1, 0) })).ToArray();
		var noSignal = Make<Node2D>("NoSignal", new { Modulate = new Color(1, 1, 1, 0) });
		var noSignalScreen = Make<Control>("NoSignalScreen", new { Visible = false });
		var face = Make<Sprite2D>("Face", new { Modulate = new Color(1, 1, 1, 0) });
		var receiverTransition = Make<ReceiverTransition>("ReceiverTransition", new
		{
			NewWordsVisuals = newWords, BackgroundPlayer = backgroundPlayer, CellTower = cellTower, StartPos = new Vector2(960, 1400),
			EndPos = new Vector2(960, 700), CellTowerWaves = waves, NoSignal = noSignal, NoSignalScreen = noSignalScreen, Face = face,
		}, [backgroundPlayer, cellTower, .. waves, noSignal, noSignalScreen, face]);

		var intermissionManager = Make<IntermissionManager>("IntermissionManager", new { ReceiverTransition = receiverTransition, NewWordsTransition = newWords });
		return Scene("Intermission", intermissionManager, receiverTransition, newWords);
	}

	private static Node MainScene()
	{
		var hints = Enumerable.Range(1, 4).Select(i => Make<Wordhint>("Wordhint" + i)).ToArray();
		var wordpool = Make<Wordpool>("Wordpool", new { WordHints = hints, Size = new Vector2(1920, 1080) }, hints);
		var keyText = Make<Label>("KeyText");
		var text = Make<Label>("Text");
		var typer = Make<Typer>("Typer", new { _keyText = keyText, _text = text, _wordPool = wordpool }, keyText, text);

		var containerBG = Make<AspectRatioContainer>("ContainerBG");
		var container = Make<AspectRatioContainer>("Container");
		var background = Make<TextureRect>("Background");
		var fade = Make<TextureRect>("Fade");
		var phases = new[] { Make<TextureRect>("Phase1", new { Material = new ShaderMaterial() }), Make<TextureRect>("Phase2"), Make<TextureRect>("Phase3") };
		var finalForm = Make<TextureRect>("FinalForm");
		var opponentVisuals = Make<OpponentVisuals>("OpponentVisuals", new
		{
			_typer = typer, ContainerBG = containerBG, Container = container, Background = background, Fade = fade,
			Phases = phases, FinalForm = finalForm, MorphMaterial = new ShaderMaterial(),
		}, [containerBG, container, background, fade, .. phases, finalForm]);

		var stageManager = Make<StageManager>("StageManager", new { Wordpool = wordpool, Typer = typer, OpponentVisuals = opponentVisuals });
		return Scene("Main", stageManager, opponentVisuals, typer, wordpool);
	}

	private static Node OutroScene()
	{
		var background = Make<TextureRect>("Background");
		var smile = Make<TextureRect>("Smile", new { Visible = false });
		var waves = Enumerable.Range(1, 3).Select(i => Make<TextureRect>("Wave" + i, new { Modulate = new Color(1, 1, 1, 0) })).ToArray();
		return Make<OutroScreen>("OutroScreen", new { Background = background, Smile = smile, Waves = waves }, [background, smile, .. waves]);
	}

	private static Node Scene(string name, params Node[] children) => Make<Control>(name, null, children);

	// a node as a scene file gives it: its exported members set by name, then its children
	private static T Make<T>(string name, object exports = null, params Node[] children) where T : Node, new()
	{
		const BindingFlags members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		var node = new T { Name = name };
		foreach (var export in exports?.GetType().GetProperties() ?? [])
		{
			object value = export.GetValue(exports);
			// Any property or field of that name is set, private and unexported ones too, whereas
			// Godot's scene loading sets only the members the scene file stores.
			if (typeof(T).GetProperty(export.Name, members) is { } property) property.SetValue(node, value);
			else typeof(T).GetField(export.Name, members).SetValue(node, value);
		}
		foreach (var child in children) node.AddChild(child);
		return node;
	}
}
