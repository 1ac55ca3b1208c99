/*
 * Each test starts a fresh game through Game.Start, drives AppManager's static API, and moves the
 * scene tree on by frames or seconds of game time before checking. Registration is tested by
 * swapping a module and by waiting for one not yet registered. Scenes are tested by path through
 * load, add, set and remove. Transitions are tested through the values they report over time and
 * through cancellation.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// AppManager's modules, scenes and transitions, in a started game.
public class AppManagerTests
{
	[Fact]
	public void RegisterReplacesAndFreesTheModuleOfItsType()
	{
		var tree = Game.Start();
		var previous = AppManager.GetModule<MusicPlayer>();
		var replacement = new MusicPlayer();
		AppManager.Register(replacement);
		tree.Frame();
		Assert.Same(replacement, AppManager.GetModule<MusicPlayer>());
		Assert.False(previous.IsInsideTree());

		Assert.Null(AppManager.GetModule<OutroScreen>());
		var waiting = AppManager.WaitUntilRegistered<OutroScreen>();
		// A tenth of a second with no OutroScreen shows that the wait does not complete by itself.
		tree.Run(0.1);
		Assert.False(waiting.IsCompleted);
		AppManager.Register(new OutroScreen());
		tree.Frame();
		Assert.True(waiting.IsCompleted);
	}

	[Fact]
	public void ScenesAreLoadedAddedReplacedAndRemovedByPath()
	{
		var tree = Game.Start();
		tree.Frame();
		Assert.Same(tree.Root, AppManager.GetModule<GameManager>().GetParent());

		const string outro = "res://scenes/Outro.tscn", intermission = "res://scenes/Intermission.tscn";
		AppManager.AddScene(AppManager.LoadScene(intermission), intermission);
		var intermissionScene = AppManager._Instance.loadedScenes[intermission];
		Assert.True(intermissionScene.IsInsideTree());

		// The task is already complete because the loader here finishes threaded loads at once.
		// Setting a scene drops every other loaded scene, so only the outro path remains.
		Assert.True(AppManager.SetSceneAsync(outro).IsCompletedSuccessfully);
		Assert.Equal([outro], AppManager._Instance.loadedScenes.Keys);
		Assert.False(intermissionScene.IsInsideTree());

		AppManager.RemoveScene(outro);
		// The second removal targets a path that is already gone and must pass without an
		// exception.
		AppManager.RemoveScene(outro);
		Assert.Empty(AppManager._Instance.loadedScenes);

		Assert.Null(AppManager.LoadScene("res://scenes/Missing.tscn"));
		// A missing path makes LoadScene give null. The async add gives a faulted task whose
		// aggregate wraps a FileLoadException.
		Assert.IsType<FileLoadException>(AppManager.AddSceneAsync("res://scenes/Missing.tscn").Exception.InnerException);
	}

	[Fact]
	public void TransitionRunsFromZeroToOneUnlessCancelled()
	{
		var tree = Game.Start();
		var values = new List<float>();
		bool finished = false;
		// At speed 2 the transition spans about half a second, so it is unfinished at 0.4 s and
		// finished by 0.6 s.
		AppManager.StartTransition(values.Add, () => finished = true, speed: 2f);
		tree.Run(0.4);
		Assert.False(finished);
		tree.Run(0.2);
		Assert.True(finished);
		Assert.Equal(0f, values[0]);
		Assert.Equal(1f, values[^1]);
		// Because the values equal their sorted order, they never decrease on the way from 0 to 1.
		Assert.Equal(values.Order(), values);

		var cancel = new CancellationTokenSource();
		bool cancelledFinished = false;
		// After the token is cancelled mid-run, another full second passes and the finish callback
		// never runs.
		AppManager.StartTransition(_ => { }, () => cancelledFinished = true, cancel.Token);
		tree.Run(0.5);
		cancel.Cancel();
		tree.Run(1);
		Assert.False(cancelledFinished);
	}
}
