/*
 * Stores editor-exported stage settings: a reverse flag, source folder and maximum health.
 */
using Godot;
using Godot.Collections;

public partial class GameStage : Resource
{
	[Export]
	public bool Reverse { get; set; } = false;
	
	[Export] 
	public string SrcFolder {get; set;}

	[Export] 
	public float MaxHealth {get; set;}
}
