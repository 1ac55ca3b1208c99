/*
 * Drives an opponent's on-screen look from typing damage. Init loads textures from a folder and
 * resets alphas and distortion; it reads the StageManager fetched in _Ready, so it must run after
 * that. FadeIn tweens the control from black to full color. Each HealthDepleted event from the
 * typer flashes the first phase's shader, raises distortion and fades later phases in by progress;
 * progress above max health ends the game. Reversed stages start with every phase shown and run
 * the progress backwards.
 */
using Godot;

public partial class OpponentVisuals : Control
{
    [Export] public Typer _typer { get; set; }
    [Export] public AspectRatioContainer ContainerBG { get; set; }
    [Export] public AspectRatioContainer Container { get; set; }
    [Export] public TextureRect Background { get; set; }
    [Export] public TextureRect Fade { get;set; }
    [Export] public TextureRect[] Phases { get; set; }
    [Export] public TextureRect FinalForm { get;set;}
    [Export] public ShaderMaterial MorphMaterial { get; set; }
    

    private StageManager _stageManager;
    [Export] public float _maxHealth;
    [Export] public int _maxPhases = 3;
    [Export] public string srcFolder;

    public override void _EnterTree()
    {
        // Subscribing here requires _typer to be assigned in the inspector before the node enters
        // the tree.
        _typer.HealthDepleted += OnHealthDown;
    }

    public override void _Ready()
    {
        _stageManager = AppManager.GetModule<StageManager>();
    }

    public void Init(string path)
    {
        GD.Print("INIT START");
        // Opaque black, so FadeIn's tween to white reveals the art.
        Modulate = new Color(0,0,0,1);
        srcFolder = path;
        // The folder must hold bg.png, fade.png and phase_1 to phase_3, and Phases needs at least
        // three entries.
        var bg = ResourceLoader.Load<Texture2D>(srcFolder + "/bg.png", cacheMode:ResourceLoader.CacheMode.Reuse);
        Background.Texture = bg;
        Fade.Texture = ResourceLoader.Load<Texture2D>(srcFolder + "/fade.png", cacheMode:ResourceLoader.CacheMode.Reuse);
        Phases[0].Texture = ResourceLoader.Load<Texture2D>(srcFolder + "/phase_1.png", cacheMode:ResourceLoader.CacheMode.Reuse);
        Phases[1].Texture = ResourceLoader.Load<Texture2D>(srcFolder + "/phase_2.png", cacheMode:ResourceLoader.CacheMode.Reuse);
        Phases[2].Texture = ResourceLoader.Load<Texture2D>(srcFolder + "/phase_3.png", cacheMode:ResourceLoader.CacheMode.Reuse);
        // Both containers take the background's aspect, e.g. 1920x1080 gives about 1.78.
        var ratio = (float)bg.GetWidth()/bg.GetHeight();
        Container.Ratio = ratio;
        ContainerBG.Ratio = ratio;
        
        FinalForm.Visible = false;

        MorphMaterial.SetShaderParameter("offsetStrength",0.05f);

        for (int i = 0; i < Phases.Length; i++)
        {
            var phase = Phases[i];
            phase.Modulate = new Color(1,1,1,i == 0 ? 1 : 0);
        }

        if (_stageManager.IsReversed)
        {
            ReversedInit();
        }
        GD.Print("INIT DOEN");
    }

    private void ReversedInit()
    {
        FinalForm.Texture = ResourceLoader.Load<Texture2D>(srcFolder + "/phase_4.png",cacheMode:ResourceLoader.CacheMode.Reuse);
        MorphMaterial.SetShaderParameter("offsetStrength",0.2f);

        for (int i = 0; i < Phases.Length; i++)
        {
            Phases[i].Modulate = new Color(1,1,1,1);
        }
    }

    public void FadeIn()
    {
        var tween = GetTree().CreateTween();
        tween.TweenProperty(this, "modulate", new Color(1,1,1,1), 2);
        tween.Play();
    }

    public void OnHealthDown(float progress)
    {
        var tween = GetTree().CreateTween();
        // Normalizes to 0..1 without clamping, e.g. max 90 and progress 45 give 0.5.
        var currentProgress = Mathf.InverseLerp(0,_maxHealth,progress);
        if (_stageManager.IsReversed)
        {
            currentProgress = 1 - currentProgress;
        }
            
        
        MorphMaterial.SetShaderParameter("offsetStrength",Mathf.Lerp(0.05f,0.2f,currentProgress));

        var phaseProgress = 1f / _maxPhases;
        
        // Sweeping 0 to π makes the sine rise to 1 and fall back, a single flash.
        tween.Parallel().TweenMethod(Callable.From<float>(SetShaderHit), 0f, Mathf.Pi, 0.5).SetTrans(Tween.TransitionType.Sine);
        for (int i = 1; i < Phases.Length; i++)
        {
            // Each phase covers one band of width 1/_maxPhases; with 3 phases and progress 0.5,
            // Phases[2] spans 1/3..2/3 and gets alpha 0.5.
            var alpha = Mathf.InverseLerp(phaseProgress * (i-1),phaseProgress * i, currentProgress);
            tween.Parallel().TweenProperty(Phases[i],"modulate",new Color(1,1,1,alpha), 1).SetTrans(Tween.TransitionType.Sine);
        }

        if (progress > _maxHealth)
        {
            // Added without Parallel, so it runs after the flash and fades finish.
            tween.TweenCallback(Callable.From(DefeatedEnemy));
        }
        
        tween.Play();
    }

    
    private async void DefeatedEnemy()
    {
        if (_stageManager.IsReversed)
        {
            FinalForm.Visible = true;
        }
        _stageManager.FinishGame();
    }

    

    void SetShaderHit(float progress)
    {
        var value = Mathf.Sin(progress);

        var mat = Phases[0].Material as ShaderMaterial;
        // The third component dips from 1 to 0.2 at the flash peak; Phases[0] must carry a
        // ShaderMaterial.
        mat.SetShaderParameter("levels", new Vector3(0,1,Mathf.Lerp(1,0.2f,value)));
    }
}
