/*
 * Builds two word arrays from built-in newline-separated lists when the node is ready.
 * AddNewUniqueEntries draws words not yet in GameManager._availableSwearWords, registers each with
 * a count of 0 and appends it to the caller's list. After _maxGenerationSteps draws it hands the
 * rest to AddRandomEntries, which only avoids duplicates within that list.
 */
using Godot;
using System;
using System.Collections.Generic;


public partial class WordGenerator : Node
{
	public string[] _swearWords;

    public string[] _positiveWords;

	public int _maxGenerationSteps = 100;

	public string _wordListSrc = @"sucker
shoot
crap
darn
shucks
geez
jerk
snap
creep
weirdo
dumb
idiot
nerd
wimp
stupid
lame
loser
piss
clown
knobhead
bellend
ass
barf
bullcrap
bum
butt
damn
dookie
douche
biteme
jackass
moron
nasty
nuts
poop
prick
punk
screwyou
stoner
sucker
wuss
wtf";

	
	public string _positiveWordListSrc = @"kindness
love
joyful
flowers
passion
friendship
honesty
respect
bliss
thankful
hope
delight
peace
care
compassion
laughter";
	

	public override void _Ready()
	{
		AppManager.Register(this);
		PopulateWordList();
	}

	public void PopulateWordList(){
		// TrimEntries strips surrounding whitespace from each entry, including a trailing carriage
		// return.
		_swearWords = _wordListSrc.Split('\n', System.StringSplitOptions.TrimEntries);
        _positiveWords = _positiveWordListSrc.Split('\n', System.StringSplitOptions.TrimEntries);
	}


	private string GetRandomWord() => _swearWords[Random.Shared.Next(0, _swearWords.Length)];

	public string GetRandomPositiveWord() => 
		_positiveWords[Random.Shared.Next(0, _positiveWords.Length)];

	public void AddNewUniqueEntries(int amount, int tries, ref List<string> newWords){				
		if(amount <= 0) return;
		// tries counts every draw, hit or miss; with amount 3 and every word already registered,
		// 100 misses pass all 3 to AddRandomEntries.
		if(tries >= _maxGenerationSteps){
		AddRandomEntries(amount, ref newWords);
		return;
		}

		string swearWord = GetRandomWord();
		if(!GameManager._availableSwearWords.ContainsKey(swearWord)){

		GameManager._availableSwearWords.Add(swearWord, 0);
		newWords.Add(swearWord);
		AddNewUniqueEntries(amount - 1, tries + 1, ref newWords);
		}else AddNewUniqueEntries(amount, tries + 1, ref newWords);
	}

	private void AddRandomEntries(int amount, ref  List<string> newWords){		
		if(amount <= 0) return;
		string swearWord = GetRandomWord();
		// Redraws without limit on a duplicate, so amount must not exceed the distinct words left.
		if(newWords.Contains(swearWord)){
			AddRandomEntries(amount, ref newWords);
		}else{

			newWords.Add(swearWord);
			if(!GameManager._availableSwearWords.ContainsKey(swearWord)){
				GameManager._availableSwearWords.Add(swearWord, 0);
			}
			AddRandomEntries(amount - 1, ref newWords);
		}
	}
}
