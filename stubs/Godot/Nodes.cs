// Stand-in for the Godot node types that the scripts use. Nothing is drawn or played: what the player sees
// is printed, one line `[NodeName] text` each time a label shows a new text.
using System;

namespace Godot;

public class CanvasItem : Node
{
	public Color Modulate { get; set; } = new(1, 1, 1, 1);
	public bool Visible { get; set; } = true;
	public Material Material { get; set; }

	protected string Show(string text, string shown)
	{
		if (!string.IsNullOrEmpty(text) && text != shown) Console.WriteLine($"[{Name}] {text}");
		return text;
	}
}

public class Node2D : CanvasItem
{
	public Vector2 Position { get; set; }
	public Vector2 Scale { get; set; } = Vector2.One;
}

public class Sprite2D : Node2D { }

public class Control : CanvasItem
{
	public Vector2 Position { get; set; }
	public Vector2 Scale { get; set; } = Vector2.One;
	public Vector2 Size { get; set; }
}

public class Label : Control
{
	private string _text = string.Empty;

	public string Text { get => _text; set => _text = Show(value, _text); }
	public float VisibleRatio { get; set; } = 1;
}

public class RichTextLabel : Control
{
	private string _text = string.Empty;

	public string Text { get => _text; set => _text = Show(value, _text); }
}

public class ColorRect : Control
{
	public Color Color { get; set; } = new(1, 1, 1, 1);
}

public class TextureRect : Control
{
	public Texture2D Texture { get; set; }
}

public class AspectRatioContainer : Control
{
	public float Ratio { get; set; } = 1;
}

public class VideoStreamPlayer : Control
{
	public bool Paused { get; set; }
}

public class AudioStreamPlayer : Node
{
	public float PitchScale { get; set; } = 1;
	public bool StreamPaused { get; set; }
	public bool Playing { get; set; }

	public void Play() => Playing = true;
}

public static class AudioServer
{
	private static readonly string[] Buses = ["Master", "Music"];

	public static int GetBusIndex(string busName) => Array.IndexOf(Buses, busName);

	// no sound device here
	public static void SetBusVolumeDb(int busIdx, float volumeDb) { }
}

public class Material : Resource { }

public class ShaderMaterial : Material
{
	// no renderer here
	public void SetShaderParameter(string param, Variant value) { }
}
