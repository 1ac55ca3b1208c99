/*
 * Plays background music and, on the first request only, switches from the default player to a
 * second one with a slowing, stuttering effect. It looks up the "Music" audio bus by name for
 * volume control.
 */
using Godot;

public partial class MusicPlayer : Node
{
	private int _musicBus = -1;
	private bool _switched = false;

	[Export]
	public AudioStreamPlayer DefaultPlayer { get; set; }
	[Export]
	public AudioStreamPlayer SwitchedPlayer { get; set; }

	public override void _Ready()
	{
		_musicBus = AudioServer.GetBusIndex("Music");
		AppManager.Register<MusicPlayer>(this);
	}

	public void SwitchPlayer()
	{
		// _switched makes the switch one-way; later calls do nothing.
		if (_switched) return;
		_switched = true;
		var tween = GetTree().CreateTween();
		tween.TweenProperty(DefaultPlayer, "pitch_scale", 0.1f, 1);
		// This toggle runs alongside the 1 s pitch slide and fires at 0.5 s. The next six follow
		// in sequence at 1.2, 1.5, 1.7, 1.9, 2.2 and 2.4 s. That makes seven toggles, so a stream
		// that starts unpaused ends paused.
		tween.Parallel().TweenCallback(Callable.From(ToggleDefaultPlayer)).SetDelay(0.5f);
		tween.TweenCallback(Callable.From(ToggleDefaultPlayer)).SetDelay(0.2f);
		tween.TweenCallback(Callable.From(ToggleDefaultPlayer)).SetDelay(0.3f);
		tween.TweenCallback(Callable.From(ToggleDefaultPlayer)).SetDelay(0.2f);
		tween.TweenCallback(Callable.From(ToggleDefaultPlayer)).SetDelay(0.2f);
		tween.TweenCallback(Callable.From(ToggleDefaultPlayer)).SetDelay(0.3f);
		tween.TweenCallback(Callable.From(ToggleDefaultPlayer)).SetDelay(0.2f);
		// The new track starts at 3.4 s, one second after the last toggle.
		tween.TweenCallback(Callable.From(() => SwitchedPlayer.Play())).SetDelay(1f);
		tween.Play();
	}

	private void ToggleDefaultPlayer()
	{
		DefaultPlayer.StreamPaused = !DefaultPlayer.StreamPaused;
	}

	private void ToggleSwitchedPlayer()
	{
		SwitchedPlayer.StreamPaused = !SwitchedPlayer.StreamPaused;
	}

	private void SetMusicVolume(float volumeDb)
	{
		// Sets the volume on the bus index found in _Ready.
		AudioServer.SetBusVolumeDb(_musicBus, volumeDb);
	}
}
