/*
 * Builds the word list for an intermission stage, then starts either the receiver transition or,
 * when the stage skips it, the word transition directly. It registers with AppManager so
 * GameManager can reach it.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class IntermissionManager : Node
{
	[Export]
	public ReceiverTransition ReceiverTransition { get; set; }
	[Export]
	public NewWords NewWordsTransition { get; set; }

	public override void _Ready()
	{
		AppManager.Register<IntermissionManager>(this);
	}

	public void StartAnimation(IntermissionStage stage, Action fadeInComplete)
	{
		// Reverse stages mark the receiver as intercepted and replace the word list with a copy of
		// the stage's override words.
		if (stage.Reverse)
		{
			ReceiverTransition.Intercepted = true;
			NewWordsTransition.WordList = new List<string>(stage.WordsOverride);
		}
		else
		{
			var wordGenerator = AppManager.GetModule<WordGenerator>();
			// The generator adds 8 unique entries to the existing list in place.
			wordGenerator.AddNewUniqueEntries(8, 0, ref NewWordsTransition.WordList);
		}
		if (stage.SkipIntermission)
		{
			NewWordsTransition.EnterTransition();
			// With no receiver transition to wait for, the completion callback fires at once.
			fadeInComplete.Invoke();
		}
		else ReceiverTransition.EnterTransition(fadeInComplete);
	}
}
