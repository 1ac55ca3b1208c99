/*
 * Puts every hint in a queue of inactive hints once Init runs, then hooks the typer's text changes
 * and lets _Process pull one queued hint every two seconds, showing a random key of
 * GameManager._availableSwearWords. Until Init runs, _Process does nothing. Typed text is copied
 * to every active hint, in the auto form when the stage is reversed. The two score methods count
 * the active hints that match a word and play their animation. Despawn stops spawning and fades
 * the active hints out.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public partial class Wordpool : Control
{
	//a new hint every few seconds while one is free
	private const float _spawnTime = 2f;
	private const float _fadeTime = 1f;
	[Export]
	public Wordhint[] WordHints { get; set; }
	public Queue<Wordhint> WordHintsUnactiveQueue = new();
	private StageManager _stageManager;
	private bool _spawning = false;
	private double _spawnTimer = 0;

	/// <summary>
	/// A hint is active whenever it is not in the queue, so the queue alone decides this and
	/// nothing else is kept.
	/// </summary>
	private IEnumerable<Wordhint> ActiveHints => WordHints.Where(hint => !WordHintsUnactiveQueue.Contains(hint));

	public void Init()
	{
		_stageManager = AppManager.GetModule<StageManager>();
		foreach (var hint in WordHints)
		{
			hint.Pool = this;
			WordHintsUnactiveQueue.Enqueue(hint);
		}
		_stageManager.Typer.TextChanged += OnTextChanged;
		_spawning = true;
	}

	public override void _Process(double delta)
	{
		if (!_spawning) return;
		_spawnTimer += delta;
		if (_spawnTimer < _spawnTime) return;
		// The timer resets before the checks. With no words or no free hint, that tick is lost and
		// the next try waits another two seconds.
		_spawnTimer = 0;
		var words = GameManager._availableSwearWords.Keys.ToArray();
		if (words.Length == 0 || WordHintsUnactiveQueue.Count == 0) return;
		WordHintsUnactiveQueue.Dequeue().SetActive(words[Random.Shared.Next(0, words.Length)]);
	}

	public Vector2 GetRandomPosition() => new Vector2(Random.Shared.NextSingle() * Size.X, Random.Shared.NextSingle() * Size.Y);

	private void OnTextChanged(string text)
	{
		foreach (var hint in ActiveHints)
		{
			if (_stageManager.IsReversed) hint.SetLabelTextAuto(text);
			else hint.SetLabelText(text);
		}
	}

	public int GetSwearwordScore(string word) => PlayMatches(hint => hint.IsMatch(word));

	public int GetPositiveScore(string word) => PlayMatches(hint => hint.IsAutoMatch(word));

	private int PlayMatches(Func<Wordhint, bool> isMatch)
	{
		// ToList fixes the matches once, so the animations and the count use the same set. Two
		// matching active hints give a score of 2.
		var matches = ActiveHints.Where(isMatch).ToList();
		foreach (var hint in matches) hint.PlayMatchAnimation();
		return matches.Count;
	}

	public async Task Despawn()
	{
		_spawning = false;
		var tween = GetTree().CreateTween();
		// Parallel joins each fade to the step before it, the interval included, so in Godot all
		// fades run together with the interval and the await returns after about one second.
		tween.TweenInterval(_fadeTime);
		foreach (var hint in ActiveHints)
		{
			tween.Parallel().TweenProperty(hint, "modulate", new Color(1, 1, 1, 0), _fadeTime);
		}
		tween.Play();
		await ToSignal(tween, Tween.SignalName.Finished);
	}
}
