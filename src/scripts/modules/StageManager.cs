/*
 * Runs one stage: StartGame stores the stage and sets up the opponent visuals, word pool and typer
 * in that order, and FinishGame, only once, despawns the word pool and then asks the GameManager
 * for the next intermission.
 */
using Godot;
using System;



public partial class StageManager: Node
{
    public GameStage CurrentGameStage = null;
    public bool IsReversed {
        // Only valid once StartGame has set CurrentGameStage.
        get => CurrentGameStage.Reverse;
    }


	public override void _Ready()
	{
		AppManager.Register(this);
	}

	[Export]
	public Wordpool Wordpool {get; set;}

    

    [Export] public Typer Typer { get; set; }


    [Export] public OpponentVisuals OpponentVisuals { get; set; }
    public bool Active { get; set; } = true;

    public void StartGame(GameStage stage){
        CurrentGameStage = stage;
		// The maximum health is set before Init so the visuals start from this stage's value.
		OpponentVisuals._maxHealth = stage.MaxHealth;
        OpponentVisuals.Init(stage.SrcFolder);
        Wordpool.Init();
        Typer.Init();
        OpponentVisuals.FadeIn();
		
    }

    public async void FinishGame(){
        if(!Active) return;
        // Cleared before the await, so a second call during the despawn returns at once.
        Active = false;
        var gameManager = AppManager.GetModule<GameManager>();
        await Wordpool.Despawn();
        

        gameManager.NextIntermission();
    } 

    

}
