/*
 * These tests play the game end to end through the Game helpers. Keys go in through Program.Type
 * and game time through tree.Run. The tests then read label texts, loaded scene paths, module
 * fields and the static learned-word dictionary to check the start screen, intermissions, fights
 * and the outro. Vector2 comes from the GodotSharp assembly through the extern alias.
 * PlayToFight(n) wins n − 1 fights, so fight 3 is reached after two wins.
 */
extern alias GodotSharp;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Xunit;
using Vector2 = GodotSharp::Godot.Vector2;

// The jobs of the game, played from the start.
public class GameTests
{
	[Fact]
	public void StartScreenCountsOnlyTheLettersOfYesInOrder()
	{
		var tree = Game.Start();
		var startScreen = tree.Root.Descendants().OfType<StartScreen>().Single();
		// Before the intro has played, a typed "y" leaves the start text plain.
		Program.Type(tree, "y");
		Assert.Equal("yes", startScreen.StartText.Text);

		tree.Run(15);
		// Tracing "yx": the "y" matches and is marked red, while "x" is not the next letter "e"
		// and is dropped.
		Program.Type(tree, "yx");
		Assert.Equal("[color=red]y[/color]es", startScreen.StartText.Text);
		// A backspace takes the "y" back, which leaves an empty red part ahead of "yes".
		Program.Type(tree, "\b");
		Assert.Equal("[color=red][/color]yes", startScreen.StartText.Text);

		Program.Type(tree, "yes");
		tree.Run(4);
		Assert.False(startScreen.IsInsideTree());
		Assert.Contains("res://scenes/Intermission.tscn", AppManager._Instance.loadedScenes.Keys);
	}

	[Fact]
	public void IntermissionTeachesEightNewWordsThenTheFightStarts()
	{
		var tree = Game.Start();
		tree.Run(15);
		Program.Type(tree, "yes");
		tree.Run(4);
		var newWords = AppManager.GetModule<IntermissionManager>().NewWordsTransition;
		var shown = new HashSet<string>();
		// Each text the new-words display shows during these 1200 frames is collected.
		for (int frame = 0; frame < 20 * 60; frame++)
		{
			tree.Frame();
			shown.Add(newWords.DisplayText.Text);
		}

		Assert.Equal(8, newWords.WordList.Distinct().Count());
		// Game.Start cleared the learned words, so the eight shown words are exactly the learned
		// ones.
		Assert.Equal(newWords.WordList.Order(), GameManager._availableSwearWords.Keys.Order());
		// Every word appears in upper case on the display at some frame.
		Assert.All(newWords.WordList, word => Assert.Contains(word.ToUpper(), shown));
		Assert.Contains("res://scenes/Main.tscn", AppManager._Instance.loadedScenes.Keys);
		Assert.Same(AppManager.GetModule<GameManager>()._gameStages[0], AppManager.GetModule<StageManager>().CurrentGameStage);
	}

	[Fact]
	public void SkippedIntermissionGoesStraightToNewWords()
	{
		var tree = Game.PlayToFight(1);
		var firstWords = GameManager._availableSwearWords.Keys.ToList();
		tree.WinFight();
		// After fight one the receiver part is skipped. The cell tower stays at zero and new words
		// already show after 4 s. Eight new words join the first eight for 16 in all.
		tree.Run(4);

		var intermission = AppManager.GetModule<IntermissionManager>();
		Assert.NotEmpty(intermission.NewWordsTransition.DisplayText.Text);
		Assert.Equal(Vector2.Zero, intermission.ReceiverTransition.CellTower.Position);
		Assert.Empty(intermission.NewWordsTransition.WordList.Intersect(firstWords));
		Assert.Equal(16, GameManager._availableSwearWords.Count);
	}

	[Fact]
	public void InterceptedIntermissionShowsTheOverrideAndBreaksTheMusic()
	{
		var tree = Game.PlayToFight(2);
		tree.WinFight();
		// This third intermission shows its stage's override list. The learned count stays at the
		// 16 from the intermissions before it, so override words are not added.
		tree.Run(13);

		var intermission = AppManager.GetModule<IntermissionManager>();
		var music = AppManager.GetModule<MusicPlayer>();
		Assert.Equal(AppManager.GetModule<GameManager>()._intermissionStages[2].WordsOverride, intermission.NewWordsTransition.WordList);
		Assert.True(music.SwitchedPlayer.Playing);
		Assert.True(intermission.ReceiverTransition.NoSignalScreen.Visible);
		Assert.NotEmpty(intermission.NewWordsTransition.DisplayText.Text);
		Assert.Equal(16, GameManager._availableSwearWords.Count);
	}

	[Fact]
	public void WordGeneratorGivesEightDifferentWordsWhenAllAreLearned()
	{
		Game.Start();
		var generator = AppManager.GetModule<WordGenerator>();
		// Every word of the generator is marked learned first. This checks that eight distinct
		// words still come out when none are new.
		foreach (var word in generator._swearWords) GameManager._availableSwearWords.TryAdd(word, 0);
		var newWords = new List<string>();
		generator.AddNewUniqueEntries(8, 0, ref newWords);
		Assert.Equal(8, newWords.Distinct().Count());
	}

	[Fact]
	public void FightDealsWhatTheHintsShowUntilTheOpponentFalls()
	{
		var tree = Game.PlayToFight(1);
		var stage = AppManager.GetModule<StageManager>();
		string word = stage.ShownHints()[0];
		int matches = stage.ShownHints().Count(hint => hint == word);
		// Tracing the typed string: the first letter, a wrong "q", a backspace, then the rest. The
		// slip is undone and the word completes. Progress is the word length times the hints
		// showing it, so a 4-letter word shown twice gives 8.
		Program.Type(tree, word[0] + "q\b" + word[1..]);
		Assert.Equal(word.Length * matches, stage.Typer.Progress);
		Assert.Contains("+" + word.Length, stage.Wordpool.WordHints.Select(hint => hint.Text));
		tree.Run(1);
		Assert.True(stage.OpponentVisuals.Phases[1].Modulate.A > 0);

		string unshown = GameManager._availableSwearWords.Keys.First(learned => !stage.ShownHints().Contains(learned));
		// A learned word that no hint shows, and a non-word, both add nothing and leave the typed
		// text empty.
		Program.Type(tree, unshown);
		Program.Type(tree, "zzz");
		Assert.Equal(word.Length * matches, stage.Typer.Progress);
		Assert.Empty(stage.Typer.CurrentText);

		tree.WinFight();
		Assert.True(stage.Typer.Progress > stage.CurrentGameStage.MaxHealth);
		tree.Run(5);
		// Five seconds after the win every hint has faded fully out and the intermission scene is
		// loaded.
		Assert.All(stage.Wordpool.WordHints, hint => Assert.Equal(0, hint.Modulate.A));
		Assert.Contains("res://scenes/Intermission.tscn", AppManager._Instance.loadedScenes.Keys);
	}

	[Fact]
	public void ReversedFightTypesKindWordsAndTurnsTheOpponentBack()
	{
		var tree = Game.PlayToFight(3);
		var stage = AppManager.GetModule<StageManager>();
		Assert.True(stage.IsReversed);
		// In a reversed fight a typed key puts in one letter that begins a kind word, not the key
		// itself.
		Program.Type(tree, "x");
		string start = stage.Typer.CurrentText;
		Assert.Single(start);
		Assert.Contains(AppManager.GetModule<WordGenerator>()._positiveWords, kind => kind.StartsWith(start));

		while (stage.Typer.Progress == 0) Program.Type(tree, "x");
		// Progress jumps from 0 to 15 in one step once the kind word completes.
		Assert.Equal(15, stage.Typer.Progress);
		tree.Run(1);
		Assert.True(stage.OpponentVisuals.Phases[2].Modulate.A < 1);

		tree.WinFight();
		tree.Run(1);
		Assert.True(stage.OpponentVisuals.FinalForm.Visible);
	}

	[Fact]
	public void OutroPlaysAfterTheLastStageAndTheGameQuits()
	{
		var tree = Game.PlayToFight(3);
		tree.WinFight();
		// Sixty seconds after the last win the outro has shown its smile and the tree is quitting.
		tree.Run(60);

		Assert.True(AppManager.GetModule<OutroScreen>().Smile.Visible);
		Assert.True(tree.Quitting);
	}
}
