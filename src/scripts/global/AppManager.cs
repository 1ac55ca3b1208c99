/*
 * Provides a process-wide singleton node whose static helpers run per-frame transitions, keep a
 * registry of one module object per type, and load scene resources, either synchronously or on a
 * loader thread, and instantiate them under the tree root. Every static member reaches state
 * through the instance captured in _EnterTree, so calling one before an AppManager has entered the
 * tree dereferences null. Transitions and WaitUntilRegistered advance by awaiting the SceneTree
 * ProcessFrame signal. Scenes placed through these helpers are tracked in loadedScenes by resource
 * path: the SetScene methods replace all tracked scenes, the AddScene methods append one, and
 * RemoveScene detaches one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Godot;

public partial class AppManager : Node
{
    /// <summary>
    /// Set by the first AppManager to enter the tree; any later instance frees itself instead of
    /// overwriting it.
    /// </summary>
    private static AppManager instance;

    /// <summary>
    /// Keyed by the generic argument given at registration, not by the module's runtime type, so it
    /// holds at most one module per key.
    /// </summary>
    private Dictionary<Type, object> moduleReferences = new Dictionary<Type, object>();
    /// <summary>
    /// Maps a resource path to the scene node added under the root for it; the SetScene methods
    /// reset it and RemoveScene deletes entries.
    /// </summary>
    public Dictionary<string, Node> loadedScenes = new Dictionary<string, Node>();
    public static AppManager _Instance
    {
        get
        {
            return instance;
        }
    }   



    
    public override void _EnterTree()
    {
        // A second AppManager is queued for deletion, so the first one stays the singleton.
        if (instance != null)
        {
            QueueFree();
        }
        else
        {
            instance = this;
            GD.Print("APP MANAGER INIT");
        }
    }

    public async override void _Ready()
    {
        await ToSignal(Engine.GetMainLoop(), SceneTree.SignalName.ProcessFrame);
        await ToSignal(Engine.GetMainLoop(), SceneTree.SignalName.ProcessFrame);
    }

    #region Transition
    /// <summary>
    /// Discards the returned task, so exceptions thrown by process or finished never reach the
    /// caller; the overload is chosen by whether a token was supplied.
    /// </summary>
    public static void StartTransition(Action<float> process, Action finished, CancellationToken? cancelTransition = null, float speed = 1f)
    {
        if (cancelTransition != null)
        {
            _ = StartTransitionAsync(process, finished, cancelTransition.Value, speed);
        }
        else
        {
            _ = StartTransitionAsync(process, finished, speed);
        }
    }

    /// <summary>
    /// Progress grows by the last frame's delta times speed; at 60 fps with speed 2 it gains about
    /// 0.033 per frame, so about 30 calls pass before it exceeds 1, after which process gets
    /// exactly 1 and finished runs.
    /// </summary>
    public static async Task StartTransitionAsync(Action<float> process, Action finished, CancellationToken cancelTransition, float speed)
    {
        double animTime = 0;

        while (animTime <= 1f)
        {
            // Cancellation returns at once, so neither the final process(1f) nor finished is
            // called.
            if (cancelTransition.IsCancellationRequested) return;
            process(Convert.ToSingle(animTime));
            // With speed at or below zero, animTime never grows and the loop never ends.
            animTime += _Instance.GetProcessDeltaTime() * speed;
            await _Instance.ToSignal(Engine.GetMainLoop(), SceneTree.SignalName.ProcessFrame);
        }

        process(1f);
        finished();
    }

    public static async Task StartTransitionAsync(Action<float> process, Action finished, float speed)
    {
        double animTime = 0;

        while (animTime <= 1f)
        {
            process(Convert.ToSingle(animTime));
            animTime += _Instance.GetProcessDeltaTime() * speed;
            await _Instance.ToSignal(Engine.GetMainLoop(), SceneTree.SignalName.ProcessFrame);
        }

        process(1f);
        finished();
    }

    #endregion

    #region Register

    /// <summary>
    /// On re-registration the previous module is freed if it is a Node in the tree, unless it is
    /// the same object being registered.
    /// </summary>
    public static void Register<T>(T module)
    {
        if (_Instance.moduleReferences.ContainsKey(typeof(T)))
        {
            RemoveModule(typeof(T), module);
        }

        GD.Print("REGISTERED MODULE " + typeof(T).Name);
        _Instance.moduleReferences[typeof(T)] = module;
    }

    /// Registering with replace functionality
    public static void Register<T>(object module, Action<T> onReplaced)
    {
        // If the type was already defined before, trigger the "Replaced" event with the previous module and remove the module
        if (_Instance.moduleReferences.ContainsKey(typeof(T)))
        {
            // The callback receives the old module cast to T before it is queued for freeing; the
            // cast throws if the stored object is not a T.
            onReplaced((T)_Instance.moduleReferences[typeof(T)]);
            RemoveModule(typeof(T), module);
        }

        GD.Print("REGISTERED MODULE " + typeof(T).Name);
        // Stored as object without checking that it is a T; GetModule<T> casts it later.
        _Instance.moduleReferences[typeof(T)] = module;
    }

    public static void RemoveModule(Type type, object replacement)
    {
        // Throws KeyNotFoundException for an unregistered type, which is why both Register
        // overloads check ContainsKey first.
        var module = _Instance.moduleReferences[type];
        if (module == null) return;
        // Reference comparison: re-registering the same object leaves it untouched.
        if (module == replacement) return;

        GD.Print("Removing previous Module");
        var asNode = module as Node;

        // Any exception while freeing the node is swallowed, so registration still goes ahead.
        try
        {
            // Non-node modules and nodes outside the tree are only overwritten in the dictionary,
            // never freed.
            if (asNode != null && asNode.IsInsideTree())
            {
                asNode.QueueFree();
            }
        }
        catch {}
    }

    /// <summary>
    /// Awaits before each check, so at least one frame passes even if T is already registered; with
    /// maxFrames 20, up to 21 frames are waited. A timeout returns normally, so callers must still
    /// check what GetModule returns.
    /// </summary>
    public static async Task WaitUntilRegistered<T>(int maxFrames = 20)
    {
        Type type = typeof(T);
        
        int waitFrames = 0;

        while (waitFrames <= maxFrames)
        {
            await _Instance.ToSignal(Engine.GetMainLoop(), SceneTree.SignalName.ProcessFrame);
            waitFrames++;
            if (_Instance.moduleReferences.ContainsKey(type))
            {
                if (_Instance.moduleReferences[type] != null)
                {
                    GD.Print("Type was registered");
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns default(T), which is null for reference types, when nothing is registered under T.
    /// </summary>
    public static T GetModule<T>()
    {
        Type type = typeof(T);
        if (_Instance.moduleReferences.ContainsKey(type))
        {
            return (T)_Instance.moduleReferences[type];
        }

        GD.Print("The current Type has not been defined");
        return default(T);
    }
    #endregion
    
    private static SceneTree GetSceneTree()
    {
        // The cast assumes the main loop is a SceneTree.
        return (SceneTree)Godot.Engine.GetMainLoop();
    }

    /// <summary>
    /// Runs on the next physics frame and reparents the node under the root, out of any tracked
    /// scene, so freeing that scene in SetScene does not free this node.
    /// </summary>
    public static async void DontDestroyOnLoad(Node node)
    {
        await _Instance.ToSignal(_Instance.GetTree(), SceneTree.SignalName.PhysicsFrame);

        node.GetParent()?.RemoveChild(node);

        GetSceneTree().Root.AddChild(node);
    }
    
    public static PackedScene LoadScene(string path)
    {
        return GD.Load<PackedScene>(path);
    }
    
    /// <summary>
    /// Polls every 100 ms; any status other than InProgress or Loaded throws. A resource that is
    /// not a PackedScene comes back as null.
    /// </summary>
    public static async Task<PackedScene> LoadSceneAsync(string path)
    {
        ResourceLoader.LoadThreadedRequest(path);

        while (true)
        {
            ResourceLoader.ThreadLoadStatus status = ResourceLoader.LoadThreadedGetStatus(path);
            if (status == ResourceLoader.ThreadLoadStatus.InProgress)
            {
                await Task.Delay(100);
            }
            else if(status == ResourceLoader.ThreadLoadStatus.Loaded)
            {
                break;
            }
            else throw new System.IO.FileLoadException($"Resource couldn't be loaded, reason: {status}");
        }

        return ResourceLoader.LoadThreadedGet(path) as PackedScene;
    }
    
    private static async Task<PackedScene> LoadSceneProgressAsync(string path, Action<double> progressAction)
    {
        ResourceLoader.LoadThreadedRequest(path);

        // LoadThreadedGetStatus fills index 0 with a 0–1 ratio; progressAction runs only while
        // loading is in progress, so it may never see 1.0.
        Godot.Collections.Array progressArray = new Godot.Collections.Array();

        while (true)
        {
            ResourceLoader.ThreadLoadStatus status = ResourceLoader.LoadThreadedGetStatus(path, progressArray);
            if (status == ResourceLoader.ThreadLoadStatus.InProgress)
            {
                progressAction(progressArray[0].AsDouble());
                await Task.Delay(100);
            }
            else if(status == ResourceLoader.ThreadLoadStatus.Loaded)
            {
                break;
            }
            else throw new System.IO.FileLoadException($"Resource couldn't be loaded, reason: {status}");
        }

        return ResourceLoader.LoadThreadedGet(path) as PackedScene;
    }
    
    public static async Task SetSceneAsync(string path)
    {
        PackedScene sceneResource = await LoadSceneAsync(path);

        // A null result from loading makes Instantiate throw here, before any old scene is
        // touched.
        Node scene = sceneResource.Instantiate();

        var sceneTree = GetSceneTree();
        
        // The new scene joins the root before the old ones leave, so for a moment both are in the
        // tree.
        sceneTree.Root.AddChild(scene);

        foreach (Node exitScene in _Instance.loadedScenes.Values)
        {
            sceneTree.Root.RemoveChild(exitScene);
            exitScene.QueueFree();
        }
        _Instance.loadedScenes.Clear();

        // After this the dictionary holds only the new scene.
        _Instance.loadedScenes.Add(path, scene);
    }
    
    public static async Task SetSceneProgressAsync(string path, Action<double> progressAction)
    {
        PackedScene sceneResource = await LoadSceneProgressAsync(path, progressAction);

        // Same ordering as SetSceneAsync: the new scene is added first, then every tracked scene
        // is detached and freed.
        Node scene = sceneResource.Instantiate();

        var sceneTree = GetSceneTree();
        
        sceneTree.Root.AddChild(scene);

        foreach (Node exitScene in _Instance.loadedScenes.Values)
        {
            sceneTree.Root.RemoveChild(exitScene);
            exitScene.QueueFree();
        }
        _Instance.loadedScenes.Clear();

        _Instance.loadedScenes.Add(path, scene);
    }

    public static void AddScene(PackedScene sceneResource, string path)
    {
        Node scene = sceneResource.Instantiate();

        // For a path already tracked, the new instance is still added to the root but is not
        // tracked, so RemoveScene and the SetScene methods will not remove it.
        if (!_Instance.loadedScenes.ContainsKey(path))
        {
            _Instance.loadedScenes.Add(path, scene);
        }

        GetSceneTree().Root.AddChild(scene);
    }
    
    public static async Task AddSceneAsync(string path)
    {
        var sceneResource = await LoadSceneAsync(path);

        AddScene(sceneResource, path);
    }

    public static async Task AddSceneProgress(string path, Action<double> progressAction)
    {
        var sceneResource = await LoadSceneProgressAsync(path, progressAction);
        
        Node scene = sceneResource.Instantiate();

        // Unlike AddScene, a duplicate path throws ArgumentException here, before the instance is
        // added to the tree.
        _Instance.loadedScenes.Add(path, scene);
        
        GetSceneTree().Root.AddChild(scene);
    }

    public static void RemoveScene(string path)
    {
        if (!_Instance.loadedScenes.ContainsKey(path))
        {
            GD.PushWarning("Scene was not found: " + path);
            return;
        }

        Node scene = _Instance.loadedScenes[path];
        // The entry is dropped before the null check, so null entries are cleared as well.
        _Instance.loadedScenes.Remove(path);
        if (scene == null)
        {
            GD.PushWarning("Scene is null: " + path);
            return;
        }
        
        // Assumes the scene is still a direct child of the root.
        GetSceneTree().Root.RemoveChild(scene);
        
        scene.QueueFree();

    }
}
