using System.Linq;
using System.Reflection;
using Godot;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game the way the start does, and plays it with keys and game time.
static class Game
{
	public static SceneTree Start()
	{
		// a new game: the static state of the one before goes, as with a new process
		typeof(AppManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// Learned words are static too and would carry over into the next test.
		GameManager._availableSwearWords.Clear();
		var tree = Program.Boot();
		tree.Frame();
		return tree;
	}

	// "yes" once the intro has played, then the first intermission, up to the fight given (from 1)
	public static SceneTree PlayToFight(int fight)
	{
		var tree = Start();
		// 15 s lets the intro end, since typing before that is not counted.
		tree.Run(15);
		Program.Type(tree, "yes");
		tree.Run(25);
		for (int i = 1; i < fight; i++)
		{
			tree.WinFight();
			tree.Run(25);
		}
		return tree;
	}

	// types what the hints show (any letter when reversed) until the stage ends
	public static void WinFight(this SceneTree tree)
	{
		var stage = AppManager.GetModule<StageManager>();
		// The 100-try cap makes a stage that never ends fail the test instead of hanging it.
		for (int i = 0; i < 100 && stage.Active; i++)
		{
			string word = stage.ShownHints().FirstOrDefault();
			if (stage.IsReversed) Program.Type(tree, "a");
			else if (word != null) Program.Type(tree, word);
			else tree.Run(1);
		}
	}

	// the learned words that the hints show, the typed part red or not
	public static string[] ShownHints(this StageManager stage) => stage.Wordpool.WordHints
		.Select(hint => hint.Text.Replace("[color=red]", "").Replace("[/color]", ""))
		.Where(GameManager._availableSwearWords.ContainsKey).ToArray();
}
