/*
 * Stores editor-exported intermission settings: reverse and skip flags plus an optional word
 * array.
 */
using Godot;

public partial class IntermissionStage : Resource
{
	[Export] 
	public bool Reverse { get; set; } = false;
	
	[Export]
	public bool SkipIntermission { get; set; } = false;
	

	[Export]
	public string[] WordsOverride { get; set; }
}
