/*
 * Shows a target word as a label that drifts between random positions from the pool and fades out,
 * then returns itself to the pool's inactive queue. SetActive starts the drift, SetLabelText
 * highlights the typed prefix, and PlayMatchAnimation swaps the drift for a score popup. Both
 * animations end in DequeueSelf. Pool must be set before SetActive.
 */
using Godot;
using System;

public partial class Wordhint : RichTextLabel
{
    private const float _decayTime = 10f;
    //how often will the words change in 10s, dies after
    private const int _movementSteps = 3;
    public Wordpool Pool { get; set; }
    private Tween ActiveTween;
    private bool _active = false;
    private string ActiveWord;

    public void SetActive(string word)
    {

        ActiveWord = word;
        this.Text = word;
        _active = true;

        this.Position = Pool.GetRandomPosition();
        this.Modulate = new Color(1, 1, 1, 1);
        ActiveTween = GetTree().CreateTween();



        // With 10 s and 3 steps, each leg lasts about 3.33 s.
        float tweentime = _decayTime / _movementSteps;

        // The `<=` bound gives four chained moves, about 13.3 s in all.
        for (int i = 0; i <= _movementSteps; i++)
        {
            ActiveTween.TweenProperty(this, "position", Pool.GetRandomPosition(), tweentime)
               .SetTrans(Tween.TransitionType.Sine);
        }

        // Parallel pairs the fade with the last queued move, so the label fades only during the
        // final leg.
        ActiveTween.Parallel()
            .TweenProperty(this, "modulate", new Color(1, 1, 1, 0), tweentime)
            .SetTrans(Tween.TransitionType.Spring);
        ActiveTween.TweenCallback(Callable.From(DequeueSelf));

        ActiveTween.Play();

    }
    public bool IsMatch(string word)
    {
        return ActiveWord.Equals(word, StringComparison.OrdinalIgnoreCase);
    }

    public void PlayMatchAnimation()
    {
        _active = false;
        var pos = this.Position;
        // Stopping the drift tween keeps its DequeueSelf callback from firing during the popup.
        ActiveTween.Stop();


        // For example, a matched "cat" shows "+3".
        this.Text = "+" + ActiveWord.Length;
        this.Position = pos;
        Tween preMoveTween = GetTree().CreateTween();
        preMoveTween.TweenProperty(this, "position", pos + Vector2.Up * 20, 1)
            .SetTrans(Tween.TransitionType.Linear);
        // The fade takes 0.5 s and the rise takes 1 s. The callback runs after both finish.
        preMoveTween.Parallel()
            .TweenProperty(this, "modulate", new Color(1, 1, 1, 0), 0.5)
            .SetTrans(Tween.TransitionType.Expo);

        preMoveTween.TweenCallback(new Callable(this, nameof(DequeueSelf)));
        preMoveTween.Play();
    }

    private void DequeueSelf()
    {
        _active = false;
        this.Text = string.Empty;
        this.Modulate = new Color(1, 1, 1, 0);
        Pool.WordHintsUnactiveQueue.Enqueue(this);
    }

    public bool IsAutoMatch(string word)
    {
        return true;
    }

    public void SetLabelTextAuto(string input)
    {

        if (input.Length >= ActiveWord.Length)
        {
            this.Text = "[color=red]" + input + "[/color]";
        }
        else
        {

            // The typed input is shown in red, followed by the untyped rest of the word. For
            // example, "he" against "hello" shows red "he" then "llo".
            this.Text = "[color=red]" + input + "[/color]" + ActiveWord.Substring(input.Length);
        }
    }

    public void SetLabelText(string input)
    {

        if (!_active)
        {
            return;
        }
        // This counts leading characters that match, ignoring case. For example, "HeX" against
        // "hello" gives 2. The word keeps its own casing when shown.
        int matchingPrefixLength = 0;
        for (int i = 0; i < input.Length && i < ActiveWord.Length; i++)
        {

            if (char.ToLower(input[i]) == char.ToLower(ActiveWord[i]))
            {
                matchingPrefixLength++;
            }
            else
            {
                break;
            }
        }

        this.Text = "[color=red]"
            + ActiveWord.Substring(0, matchingPrefixLength)
            + "[/color]"
            + ActiveWord.Substring(matchingPrefixLength);   // just normal text

    }
}
