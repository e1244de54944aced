/*
 * Builds each scene's objects in code, with RegisterAll giving EngineHost one builder per scene
 * name. Boot puts the game's services on one GameMaster object and fills in its level table,
 * upgrades and inactive prefab templates. Frontend sets up the level-select clock worked by a cog.
 * Level lays out a short block path with a bridge, a robot, a flying magnet and the camera rig. A
 * scene with a camera rig must give its LevelManager a Theme first, since CameraRig reads the
 * vignette material from it.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The game's scenes, built in code as the Unity scenes hold them; missing art is blank named placeholders
public static class Scenes
{
    /// <summary>
    /// These are the build indices of Level1 and Level2 in RegisterAll's order (Boot 0, Startup 1,
    /// Frontend 2), so moving a registration means changing them and the LevelInfo entries that use
    /// them.
    /// </summary>
    public const int LevelOne = 3;
    public const int LevelTwo = 4;

    /// <summary>
    /// Each access asks LayerMask again, so these always agree with its name table rather than
    /// holding a cached number.
    /// </summary>
    public static int Walkable { get { return LayerMask.NameToLayer("Walkable"); } }
    public static int Interactable { get { return LayerMask.NameToLayer("Interactable"); } }
    public static int Character { get { return LayerMask.NameToLayer("Character"); } }

    // Build order: Boot, Startup, Frontend, then the levels from GameMaster's LevelOffset on
    public static void RegisterAll()
    {
        EngineHost.RegisterScene("Boot", Boot);
        EngineHost.RegisterScene("Startup", Startup);
        EngineHost.RegisterScene("Frontend", Frontend);
        // Both levels run the same builder; the flag only changes the root object's name, so their
        // layouts are identical.
        EngineHost.RegisterScene("Level1", () => Level(false));
        EngineHost.RegisterScene("Level2", () => Level(true));
    }

    public static GameObject Make(string name, Transform parent = null, Vector3 position = default(Vector3))
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            // Parenting comes first so the local values set below are relative to the parent; with
            // no parent they are world values.
            go.transform.SetParent(parent);
        }
        // A scene holds its objects' local placing
        go.transform.localPosition = position;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        return go;
    }

    static Text Label(Transform parent, string name, string text = "")
    {
        Text label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    // A prefab: an inactive root kept across scenes
    static Transform Prefab(GameObject go)
    {
        // Deactivating the template before keeping it means its components do not start as part of
        // Boot, and only its transform is handed back for the GameMaster fields.
        go.SetActive(false);
        Object.DontDestroyOnLoad(go);
        return go.transform;
    }

    // =============================================================================
    public static void Boot()
    {
        AudioMixer mixer = new AudioMixer { name = "MasterMixer" };
        GameObject master = Make("GameMaster");
        GameMaster gm = master.AddComponent<GameMaster>();
        master.AddComponent<SaveLoad>().MasterMixer = mixer;
        master.AddComponent<SocialHandler>();
        master.AddComponent<Leaderboards>();
        master.AddComponent<AdsInterface>();
        master.AddComponent<DatabaseInterface>().ServerURL = "http://127.0.0.1:9/php/DreamMachine.php";
        UIAudioManager audio = master.AddComponent<UIAudioManager>();
        audio.SFXSoft = new AudioClip("UISoft");
        audio.SFXHard = new AudioClip("UIHard");
        audio.SFXBack = new AudioClip("UIBack");
        audio.SFXExpand = new AudioClip("UIExpand");
        audio.SFXBegin = new AudioClip("UIBegin");
        Make("EventSystem", master.transform).AddComponent<EventSystem>();

        gm.MixerSFXGroup = new AudioMixerGroup("SFX");
        gm.MixerMusicGroup = new AudioMixerGroup("Music");
        gm.LevelupMaterial = new Material("Levelup");
        // NumLevels matches the two SavableLevels entries, the array FrontendHandler clamps its
        // selection to.
        gm.NumLevels = 2;
        // Index is the build index that FrontendHandler.Play passes to GameMaster.StartGame. If
        // these limits are given to HelperFunctions.TimeToScore, a 15 s finish scores floor(100 ×
        // (1 − 15/60)) = 75, and 60 s or more scores 0.
        gm.SavableLevels = new GameMaster.LevelInfo[]
        {
            new GameMaster.LevelInfo { Name = "Level1", Index = LevelOne, MaxPoints = 100, MaxTime = 60 },
            new GameMaster.LevelInfo { Name = "Level2", Index = LevelTwo, MaxPoints = 100, MaxTime = 60 },
        };
        // Upgrade thresholds in points, lowest first: speed at 50, shield at 150.
        gm.Upgrades = new GameMaster.UpgradeInfo[]
        {
            new GameMaster.UpgradeInfo { Points = 50, Type = GameMaster.UpgradeType.kUpgradeSpeed },
            new GameMaster.UpgradeInfo { Points = 150, Type = GameMaster.UpgradeType.kUpgradeShield },
        };

        // The HUD and the pause menu come from the same builder with the flag reversed.
        gm.InGameHUDPrefab = Prefab(Menu("InGameHUD", false));
        gm.PauseMenuPrefab = Prefab(Menu("PauseMenu", true));
        gm.ResultsScreenPrefab = Prefab(Results());
        gm.OptionsScreenPrefab = Prefab(Make("OptionsScreen"));
        gm.IntroScreenPrefab = Prefab(Make("IntroScreen"));
        gm.UpgradeScreenPrefab = Prefab(Make("UpgradeScreen"));
        gm.GDMessagePrefab = Prefab(Make("GDMessageScreen"));
        GameObject info = Make("InfoText");
        // The info controller and its Message label are attached before the root becomes a prefab,
        // so the template already holds the reference.
        info.AddComponent<UIInfoController>().InfoText = Label(info.transform, "Message");
        gm.InfoTextPrefab = Prefab(info);
    }

    /// <summary>
    /// Every menu gets a FireTVController and a Continue default button. The pause menu adds score,
    /// level and next-upgrade labels, and the HUD adds a canvas group, a timer image and a touch
    /// slider; the fields of the other kind are left unset.
    /// </summary>
    static GameObject Menu(string name, bool pause)
    {
        GameObject menu = Make(name);
        UIController ui = menu.AddComponent<UIController>();
        ui.IsPauseMenu = pause;
        ui.IsHUD = !pause;
        ui.FireTVController = Make("FireTVController", menu.transform);
        ui.DefaultButton = Make("Continue", menu.transform);
        if (pause)
        {
            ui.Score = Label(menu.transform, "Score");
            ui.Level = Label(menu.transform, "Level");
            ui.NextUpgrade = Label(menu.transform, "NextUpgrade");
        }
        else
        {
            ui.TheCanvasGroup = menu.AddComponent<CanvasGroup>();
            ui.Timer = Make("Timer", menu.transform).AddComponent<Image>();
            ui.TouchSlider = Make("TouchSlider", menu.transform).AddComponent<Slider>();
        }
        return menu;
    }

    /// <summary>
    /// The results screen's seven labels are children of its root, with NextLevel as the default
    /// button.
    /// </summary>
    static GameObject Results()
    {
        GameObject screen = Make("ResultsScreen");
        UIResultsController results = screen.AddComponent<UIResultsController>();
        Transform t = screen.transform;
        results.CurrentTime = Label(t, "CurrentTime");
        results.BestTime = Label(t, "BestTime");
        results.TotalScore = Label(t, "TotalScore");
        results.Description = Label(t, "Description");
        results.AddPoints = Label(t, "AddPoints");
        results.Level = Label(t, "Level");
        results.NextUpgrade = Label(t, "NextUpgrade");
        results.TheCanvasGroup = screen.AddComponent<CanvasGroup>();
        results.DefaultButton = Make("NextLevel", t);
        return screen;
    }

    // =============================================================================
    public static void Startup()
    {
        Make("Splash");
    }

    // =============================================================================
    public static void Frontend()
    {
        GameObject level = Make("Frontend");
        LevelManager manager = level.AddComponent<LevelManager>();
        manager.Theme = Theme(level.transform);
        manager.AllowInGameInputAtStart = true;
        CameraRig(level, null, new Vector3(0, 0, 0));

        GameObject canvas = Make("FrontendCanvas");
        FrontendHandler handler = canvas.AddComponent<FrontendHandler>();
        handler.TheCanvasGroup = canvas.AddComponent<CanvasGroup>();

        GameObject clock = Make("Clock", level.transform, new Vector3(0, 0, 2));
        ActionLevelObject clockAction = Action(clock, ActionLevelObject.ActionType.Anim);
        clockAction.Loops = false;
        clockAction.StopCharacters = false;
        // The clock plays its clip once without looping, does not stop characters and is given the
        // frontend handler; the cog below drives it.
        clockAction.FrontendHandler = handler;
        // One snap of the cog is one level of the clock
        Cog("FrontendCog", level.transform, new Vector3(0, 0, 0), 360.0f / (float)GameMaster.CommonDefs.kNumLevels, clockAction);
    }

    // An action with its animation clip (the clip's curves are not here)
    public static ActionLevelObject Action(GameObject go, ActionLevelObject.ActionType type)
    {
        // The clip is one second long and named after the object plus "Anim". It is registered
        // under its own name and set as the default, so both Play() and Play(name) find it.
        Animation anim = go.AddComponent<Animation>();
        AnimationClip clip = new AnimationClip(go.name + "Anim", 1.0f);
        anim.AddClip(clip, clip.name);
        anim.clip = clip;
        ActionLevelObject action = go.AddComponent<ActionLevelObject>();
        action.Type = type;
        return action;
    }

    public static InteractLevelObject Cog(string name, Transform parent, Vector3 position, float snap, params ActionLevelObject[] actions)
    {
        // The cog is on the Interactable layer with a default-size box, so a raycast whose mask
        // has that layer can find it.
        GameObject cog = Make(name, parent, position);
        cog.layer = Interactable;
        cog.AddComponent<BoxCollider>();
        InteractLevelObject interact = cog.AddComponent<InteractLevelObject>();
        // It turns about y only and snaps in steps of snap degrees: 180 gives two rest positions,
        // and the frontend's 360 / kNumLevels gives one per level.
        interact.MoveType = InteractLevelObject.MovableType.Rotatable;
        interact.RotateObject = cog.transform;
        interact.AllowMove = new Vector3(0, 1, 0);
        interact.SnapRotation = snap;
        interact.ActionObjects = actions;
        interact.SFXTurnHandle = cog.AddComponent<FadingAudio>();
        interact.SFXTurnLoopClip = new AudioClip("CogLoop");
        return interact;
    }

    public static ThemeDefinition Theme(Transform parent)
    {
        GameObject go = Make("Theme", parent);
        ShaderDefinitions shaders = go.AddComponent<ShaderDefinitions>();
        shaders.TPageMat = new Material("TPage");
        shaders.TPageLightmapMat = new Material("TPageLightmap");
        shaders.TPageFogMat = new Material("TPageFog");
        shaders.TPageFogLightmapMat = new Material("TPageFogLightmap");
        shaders.TPageWhite = new Material("TPageWhite");
        shaders.BackGradient = new Material("BackGradient");
        shaders.RadialLightMaterial = new Material("RadialLight");
        shaders.ConveyorMaterial = new Material("Conveyor");
        shaders.InteractiveMaterial = new Material("Interactive");
        shaders.GaMaYoMaterial = new Material("GaMaYo");
        shaders.Vignette = new Material("Vignette");
        shaders.BackgroundColourMaterial = new Material("BackgroundColour");
        shaders.HUDArrowMaterial = new Material("HUDArrow");
        ThemeDefinition theme = go.AddComponent<ThemeDefinition>();
        theme.Shaders = shaders;
        theme.TexturePage = new Texture2D { name = "TexturePage" };
        theme.ThemeMusic = new AudioClip("ThemeMusic");
        return theme;
    }

    // The camera rig looking down on the level: the game manager, input and motifs, with the main camera and its vignette under it
    public static GameManager CameraRig(GameObject level, Transform magnet, Vector3 focus)
    {
        GameObject rig = Make("CameraRig");
        // Rotation is set before position because the position uses the new forward. Euler(30, 45,
        // 0) makes forward about (0.61, -0.5, 0.61), so the rig sits 15 units back from the focus;
        // for the level focus (1.5, 0, 1.5) that is about (-7.7, 7.5, -7.7).
        rig.transform.rotation = Quaternion.Euler(new Vector3(30, 45, 0));
        rig.transform.position = focus - (rig.transform.forward * 15.0f);
        // The camera sits at the rig's origin with its rotation. The MainCamera tag is what
        // Camera.main looks for, and Program's object-name touches project through it.
        GameObject cam = Make("Main Camera", rig.transform);
        cam.tag = "MainCamera";
        Camera camera = cam.AddComponent<Camera>();
        camera.orthographic = true;
        // An orthographic size of 4 shows 8 world units from the bottom of the screen to the top.
        camera.orthographicSize = 4;
        rig.AddComponent<LevelInput>();
        GameManager manager = rig.AddComponent<GameManager>();
        manager.LevelObj = level;
        manager.FlyingMagnet = magnet;
        GameObject vignette = Make("Vignette", cam.transform, new Vector3(0, 0, 1));
        vignette.AddComponent<VignetteController>();
        vignette.AddComponent<MeshRenderer>().sharedMaterial = level.GetComponent<LevelManager>().Theme.Shaders.Vignette;
        MotifPlayer motif = rig.AddComponent<MotifPlayer>();
        motif.SFXMofits = new AudioClip[] { new AudioClip("MotifA"), new AudioClip("MotifB") };
        return manager;
    }

    public static LevelObject Block(Transform parent, Vector3 position, string name = null)
    {
        // Unnamed blocks are named by position, for example Block_0_0_3, so blocks in different
        // cells get different names for Program's Find.
        GameObject block = Make(name ?? ("Block_" + position.x + "_" + position.y + "_" + position.z), parent, position);
        // Blocks are on the Walkable layer with a default one-unit collider, so a block at integer
        // coordinates fills one grid cell.
        block.layer = Walkable;
        block.AddComponent<BoxCollider>();
        block.AddComponent<MeshRenderer>();
        return block.AddComponent<LevelObject>();
    }

    public static LevelObject Exit(Transform parent, Vector3 position)
    {
        // The exit is a block named Exit with IsExit set and an ExitPoint marker one unit above
        // its centre.
        LevelObject exit = Block(parent, position, "Exit");
        exit.IsExit = true;
        Make("ExitPoint", exit.transform, new Vector3(0, 1, 0));
        return exit;
    }

    public static PlayerScript Robot(Transform parent, Vector3 blockPosition)
    {
        // The robot's origin is half a unit above the block's centre, on its top face.
        GameObject robot = Make("Robot", parent, blockPosition + new Vector3(0, 0.5f, 0));
        robot.layer = Character;
        robot.tag = "Player";
        robot.AddComponent<Animator>();
        robot.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        PlayerScript player = robot.AddComponent<PlayerScript>();
        player.PlayerObj = Make("PlayerObj", robot.transform).transform;
        player.PlayerExplodeObj = Make("Explode", robot.transform).transform;
        player.PlayerExplodeObj.gameObject.SetActive(false);
        player.Shadow = Make("Shadow", robot.transform);
        player.Shadow.AddComponent<MeshRenderer>().sharedMaterial = new Material("Shadow");
        player.Shield = Make("Shield", robot.transform);
        player.Shield.SetActive(false);
        // The touch box is on the Interactable layer, like the cogs, so the same mask that picks
        // cogs can pick the robot.
        GameObject touch = Make("TouchBox", robot.transform);
        touch.layer = Interactable;
        touch.AddComponent<BoxCollider>();
        return player;
    }

    public static FlyingMagnet Magnet(Vector3 focus)
    {
        GameObject go = Make("FlyingMagnet");
        FlyingMagnet magnet = go.AddComponent<FlyingMagnet>();
        magnet.Anim = go.AddComponent<Animator>();
        magnet.AttachObj = Make("Attach", go.transform).transform;
        // The four path points are world positions 10 units up around the focus. The drop runs
        // from (-6, 10, -6) to (6, 10, 6) relative to the focus, and the exit crosses the other
        // diagonal.
        magnet.DropStart = Make("DropStart", null, focus + new Vector3(-6, 10, -6)).transform;
        magnet.DropFinish = Make("DropFinish", null, focus + new Vector3(6, 10, 6)).transform;
        magnet.ExitStart = Make("ExitStart", null, focus + new Vector3(6, 10, -6)).transform;
        magnet.ExitFinish = Make("ExitFinish", null, focus + new Vector3(-6, 10, 6)).transform;
        magnet.SFXDropingOff = new AudioClip("MagnetDrop");
        return magnet;
    }

    // =============================================================================
    // A level: up the z row, a right turn at its end, over a bridge that the cog turns down, to the exit
    public static void Level(bool savable)
    {
        Vector3 focus = new Vector3(1.5f, 0, 1.5f);
        GameObject level = Make(savable ? "Level2" : "Level1");
        LevelManager manager = level.AddComponent<LevelManager>();
        manager.Theme = Theme(level.transform);
        // The path runs along x 0 from z 0 to 3, then through (1, 0, 3), an empty cell at (2, 0,
        // 3) and the exit at (3, 0, 3).
        for (int z = 0; z <= 3; z++)
        {
            Block(level.transform, new Vector3(0, 0, z));
        }
        Block(level.transform, new Vector3(1, 0, 3));
        Exit(level.transform, new Vector3(3, 0, 3));

        // The bridge hangs above the gap until the cog turns its pivot half a turn
        GameObject pivot = Make("BridgePivot", level.transform, new Vector3(2, 1, 3));
        // The pivot at (2, 1, 3) holds the Bridge at world (2, 2, 3). Half a turn about x moves
        // its local (0, 1, 0) to (0, -1, 0), which drops the bridge into the gap at (2, 0, 3).
        ActionLevelObject bridgeAction = pivot.AddComponent<ActionLevelObject>();
        bridgeAction.Type = ActionLevelObject.ActionType.Rotatable;
        bridgeAction.RotationAxis = new Vector3(1, 0, 0);
        Block(pivot.transform, new Vector3(0, 1, 0), "Bridge");
        // One 180-degree snap of the cog matches the bridge's half turn.
        Cog("Cog", level.transform, new Vector3(2, 0, 0), 180.0f, bridgeAction);

        Robot(level.transform, new Vector3(0, 0, 0));
        FlyingMagnet magnet = Magnet(focus);
        CameraRig(level, magnet.transform, focus);
    }
}
