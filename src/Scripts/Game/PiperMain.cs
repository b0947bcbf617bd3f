/*
 * PiperMain is a single object that survives scene loads and drives the game's top-level flow.
 * init sets up error handling, loaded settings, Steam and the networking backend, then reads the
 * command line to either build a playable game or run a tool and exit. Scene changes go through
 * the goTo methods: each one sets the shared mode fields (gameState, serverAddress, camera and
 * replay options), stores a sceneReloadCallback and loads a scene. When the new scene calls
 * sceneAwake, the callback builds the game from level chunk prefabs once and is then cleared.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Profiling;
using System.IO;
using Steamworks;

/// <summary>
/// This is the central class to the whole game.
/// It persists between scene loads, and is ordered to run first (Edit > Project Settings > Script Execution Order)
/// </summary>
public class PiperMain : MonoBehaviour {

    /// <summary>
    /// The instance of the one PiperMain.  This is the one true PiperMain, with its own copy of the Settings class,
    /// the argument checker, etc.
    /// </summary>
    public static PiperMain p;

    // these are many of the globals which are used to help set up the game.
    public string serverAddress;
    public int cameraToUse;
    public string replayToUse;
    public string saveFileOverride;
    public bool migrateOnLoad;
    public bool recordCamera;
    public float replayRate;
    public bool cutsceneOnLoad;
    public float cutsceneStepSeconds;
    public GameState gameState;
    
    
    /// <summary>
    /// The instance of the game itself. This handles all the persistent logic of the game.
    /// </summary>
    public PiperGame game;

    /// <summary>
    /// The settings object.  This is loaded from disk if it exists, and written to disk when the game ends.
    /// </summary>
    public Settings settings;

    /// <summary>
    /// Populated when the Steam API is initialized.
    /// We want to use this name over the name saved in settings files... Which players might forget to change.
    /// </summary>
    public string steamPlayerName;

    public void init ()
    {
        ErrorHandler.setup();
        
        serverAddress = null;
        cameraToUse = -1;
        recordCamera = false;
        cutsceneOnLoad = false;
        cutsceneStepSeconds = 0.5f;
        gameState = GameState.MainMenu;
        game = null!;
        settings = null!;
        steamPlayerName = null;
        steamJoinRequestedCallbackObject = null;
        sceneReloadCallback = null;
        mainMenuChunk = new[] { "LevelChunks/MainMenuRoom" };
        mainWorldChunks = new[] { "LevelChunks/Storage", "LevelChunks/Lobby", "LevelChunks/DecontamHab", "LevelChunks/SpawnArea", "LevelChunks/TutorialRooms", "LevelChunks/Fabrication", "LevelChunks/Core" };
        
        Debug.Log("Piperspace::PiperMain::init");

        // Only one instance may exist; a second init on another object fails this assert before it
        // can replace p.
        SUtil.ReleaseAssert(PiperMain.p == null);
        PiperMain.p = this;

        // Keeps this object alive through SceneManager.LoadScene, which the goTo methods and the
        // pending sceneReloadCallback rely on.
        DontDestroyOnLoad(gameObject);

        doAsserts();

        SystemInit.init();

        settings = new Settings();
        // Settings must be loaded before ApplyDisplaySettings and the disableSteam check, since
        // both read from it.
        settings.load();

        Profiler.maxUsedMemory = int.MaxValue;

        ApplyDisplaySettings();
        
        serverAddress = "";
        cameraToUse = -1;
        recordCamera = false;
        // Starting in LoadingScene opens the main menu. Starting in any other scene is treated as
        // a local game, and no chunks are loaded for it below.
        gameState = SceneManager.GetActiveScene().name == "LoadingScene" ? GameState.MainMenu : GameState.Local;

        if (!settings.disableSteam)
        {
            SteamManagerStatic.tryInitialize();
        }
        GNSNetworkBackend.init();
        // This check is false both when Steam is disabled in settings and when initialization
        // failed, so everything Steam-related below is skipped in either case.
        if (SteamManagerStatic.initialized)
        {
            // The callback object is kept in a field so that OnDestroy can dispose of it.
            steamJoinRequestedCallbackObject = Callback<GameRichPresenceJoinRequested_t>.Create(steamJoinRequestedCallback);
            var name = SteamFriends.GetPersonaName();
            CSteamID id = SteamUser.GetSteamID();
            Debug.Log("Steam name: " + name + ", SteamID: " + id.ToString());
            steamPlayerName = name;
        }

        var commandLineAction = "run_game";
        var additionalArgs = new string[] {};
        
        var argv = System.Environment.GetCommandLineArgs();
        // Everything after "--" selects the action, and "--" must be followed by an action name.
        // For example, argv ["game", "--", "run_tests", "a", "b"] finds "--" at i=1 and gives
        // action "run_tests" and TakeLast(5-1-2=2) = ["a", "b"]. With no "--", the action stays
        // "run_game".
        for (var i = 0; i < argv.Length; ++i) {
            if (argv[i] != "--")
                continue;

            commandLineAction = argv[i + 1];
            additionalArgs = argv.TakeLast(argv.Length - i - 2).ToArray();
            break;
        }
        
        if (commandLineAction == "run_game")
        {
            if (gameState == GameState.MainMenu)
            {
                createGame(mainMenuChunk, spawnProps: true);
            }
            else
            {
                createGame(new string[] {}, spawnProps: true);
            }

            if (SteamManagerStatic.initialized)
            {
                // Reads up to 8192 characters of the Steam launch line. A "+connect" token
                // followed by an address, such as "+connect X", calls goToJoinGame("X"). The game
                // built just above is replaced once that scene load happens.
                SteamApps.GetLaunchCommandLine(out var buffer, 8192);
                Debug.Log("Steam command line: " + buffer);
                var args = buffer.Split(' ');
                for (int i = 0; i < args.Length; ++i)
                {
                    if (args[i] == "+connect")
                    {
                        goToJoinGame(args[i + 1]);
                        break;
                    }
                }
            }
        }
        else
        {
            // Tool actions get a game with no level chunks. Any action other than the two listed
            // throws.
            createGame(new string[] {}, spawnProps: true);
            if (commandLineAction == "run_tests")
            {
                Tests.testsMain();
            }
            else if (commandLineAction == "inspect_padding")
            {
                InspectPaddingMain.inspectPaddingMain();
            }
            else
            {
                throw new Exception("bad args");
            }
            
            // The GameObject and children do not cleanly exit all the threads, so we need to hard exit here.
            Debug.Log("EXIT SUCCESS");
            // Kills the process with exit code 0 right away, so normal Unity shutdown and
            // OnDestroy do not run on this path.
            NativeFuncs.TerminateProcess(NativeFuncs.GetCurrentProcess(), 0);
        }
    }

    public void ApplyDisplaySettings()
    {
        QualitySettings.vSyncCount = settings.vsyncEnabled ? 1 : 0;
        // With vsync on, or with no frame limit, -1 leaves the rate to the platform. Only vsync
        // off with limitFramerate on uses targetFramerate: for example, false/true/144 caps the
        // game at 144.
        Application.targetFrameRate = settings.vsyncEnabled || !settings.limitFramerate ? -1 : settings.targetFramerate;

        AudioListener.volume = settings.masterVolume;

        var amb = settings.ambientBrightness;
        RenderSettings.ambientLight = new Color(amb, amb, amb);
    }

    /// <summary>
    /// Called after every scene load. Display settings are applied again because RenderSettings
    /// such as ambient light belong to the loaded scene.
    /// </summary>
    public void sceneAwake () {
        ApplyDisplaySettings();
        
        if (sceneReloadCallback != null) {
            sceneReloadCallback();
            // Clearing the callback makes it run once per transition. After init, the callback is
            // null, so the first sceneAwake only applies display settings.
            sceneReloadCallback = null;
        }
    }
    
    private void Update()
    {
        ErrorHandler.update();
    }
    
    private void OnDestroy()
    {
        // The game is destroyed first, while Steam and the networking backend it may use are still
        // up. Then the Steam callback is disposed, Steam is shut down and networking is cleaned
        // up.
        game?.doDestroy();
        
        steamJoinRequestedCallbackObject?.Dispose();
        
        SteamManagerStatic.tryShutdown();
        NetworkingBackend.gns.cleanup();
        NetworkingBackend.gns = null;

        ErrorHandler.teardown();
    }

    /// <summary>
    /// Chunks are created under an inactive temporary parent, so they stay inactive until all
    /// chunks exist and any "Dynamic Objects" children are removed.
    /// </summary>
    void createGame (string[] levelChunks, bool spawnProps = true) {
        var tempObj = new GameObject();
        tempObj.SetActive(false);

        foreach (var chunk in levelChunks) {
            var chunkInstance = Instantiate(Resources.Load<GameObject>(chunk), tempObj.transform);
            if (!spawnProps) {
                var dynamicObjRoot = chunkInstance.transform.Find("Dynamic Objects");
                if (dynamicObjRoot != null) {
                    Destroy(dynamicObjRoot.gameObject);
                }
            }
        }

        // The loop walks backwards because each SetParent takes a child out of tempObj and shifts
        // later indices. The parent of tempObj is null, so the chunks move to the scene root and
        // become active there.
        for (var i = tempObj.transform.childCount - 1; i >= 0; --i) {
            tempObj.transform.GetChild(i).SetParent(tempObj.transform.parent);
        }
        Destroy(tempObj);

        // A separate SystemHolder object gets a PiperGame, which is initialized after the level
        // geometry is in place.
        var gameHolder = new GameObject("SystemHolder");
        var game = gameHolder.AddComponent<PiperGame>();
        game.init();
    }

    public void goToMainMenu()
    {
        gameState = GameState.MainMenu;
        serverAddress = "";
        cameraToUse = -1;
        recordCamera = false;

        // The lambda runs only when sceneAwake fires in the newly loaded LoadingScene.
        sceneReloadCallback = () => this.createGame(mainMenuChunk);
        SceneManager.LoadScene("LoadingScene");
    }

    public void goToNewGame(string scene="LoadingScene", string[] chunks = null)
    {
        gameState = GameState.Local;
        serverAddress = "";
        cameraToUse = -1;
        recordCamera = false;

        if (chunks == null)
        {
            chunks = mainWorldChunks;
        }
        // The chunks default to the main world with props.
        sceneReloadCallback = () => this.createGame(chunks);
        SceneManager.LoadScene(scene);
    }

    /// <summary>
    /// Parameters share names with fields, so `this.` picks the field. replayRate is reset to 1 for
    /// loads.
    /// </summary>
    public void goToLoadGame(string saveFile = null, bool cutscene = false, float cutsceneStepSeconds = 0.5f, int cameraToUse = -1, bool recordCamera = false, bool migrate = false)
    {
        gameState = GameState.LocalLoad;
        serverAddress = "";
        this.cameraToUse = cameraToUse;
        this.recordCamera = recordCamera;
        replayRate = 1f;
        saveFileOverride = saveFile;
        migrateOnLoad = migrate;
        cutsceneOnLoad = cutscene;
        this.cutsceneStepSeconds = cutsceneStepSeconds;
        
        // Loads and joins build the main world with every "Dynamic Objects" child removed.
        sceneReloadCallback = () => this.createGame(mainWorldChunks, spawnProps: false);
        SceneManager.LoadScene("LoadingScene");
    }

    public void goToJoinGame(string serverAddress)
    {
        gameState = GameState.Join;
        this.serverAddress = serverAddress;
        cameraToUse = -1;
        recordCamera = false;

        sceneReloadCallback = () => this.createGame(mainWorldChunks, spawnProps: false);
        SceneManager.LoadScene("LoadingScene");
    }

    public void goToReplay(string scene="LoadingScene", string[] chunks = null, int cameraToUse = -1, float replayRate = 1f, bool recordCamera = false)
    {
        gameState = GameState.PlayReplay;
        serverAddress = "";
        this.cameraToUse = cameraToUse;
        this.replayRate = replayRate;
        this.recordCamera = recordCamera;
        
        if (chunks == null)
        {
            chunks = mainWorldChunks;
        }
        // Replays load the chosen chunks with props, at the given replayRate.
        sceneReloadCallback = () => this.createGame(chunks);
        SceneManager.LoadScene(scene);
    }

    Callback<GameRichPresenceJoinRequested_t> steamJoinRequestedCallbackObject;

    /// <summary>
    /// The connect string must begin with "+connect ". The rest becomes the address: "+connect X"
    /// joins "X".
    /// </summary>
    void steamJoinRequestedCallback(GameRichPresenceJoinRequested_t data)
    {
        Debug.Log("Connect request: " + data.m_rgchConnect);
        SUtil.ReleaseAssert(data.m_rgchConnect.StartsWith("+connect "));
        goToJoinGame(data.m_rgchConnect["+connect ".Length..]);
    }

    string[] mainMenuChunk;
    string[] mainWorldChunks;
    /// <summary>
    /// Set by the goTo methods and used once by sceneAwake.
    /// </summary>
    Action sceneReloadCallback = null;

    /// <summary>
    /// The fixed timestep must be 60 Hz: 1/fixedDeltaTime must be within 0.001 of 60, which is
    /// about 0.016667 s. The struct sizes are pinned in bytes, so any layout change fails at
    /// startup until these numbers are updated. `unsafe` is needed for sizeof on these types.
    /// </summary>
    unsafe void doAsserts()
    {
        SUtil.ReleaseAssert(Math.Abs(60 - 1 / Time.fixedDeltaTime) < 0.001f);
        SUtil.ReleaseAssertEqual(sizeof(PlayerData), 108);
        SUtil.ReleaseAssertEqual(sizeof(BasicPlayerData), 44);
        SUtil.ReleaseAssertEqual(sizeof(ClientToServerPacket), 1328);
        SUtil.ReleaseAssertEqual(sizeof(InputAction), 80);
        SUtil.ReleaseAssert(true);
    }

}
