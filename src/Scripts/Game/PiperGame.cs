using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Steamworks;
using Piper;
using Debug = UnityEngine.Debug;

/// <summary>
/// This is the central class for how the game works.
/// It is a single instance that persists between scene loads, and handles starting all the logic, etc.
/// 
/// MonoBehaviours can't do that and are not well suited to central game logic, so we have this class.
/// Though, we use a MonoBehaviour because that's how the API works, and this handles all that.
/// </summary>
public class PiperGame : MonoBehaviour
{
    /// <summary>
    /// The world is where the world state exists.
    /// This includes the positions of props, the props themselves, the players, etc.
    /// </summary>
    public World world;
    /// <summary>
    /// The syncer is responsible for propogating changes in the world state to the UI, sound system, and effects system.
    /// </summary>
    public SystemSync syncer;

    public bool mainMenuMode = false;

    /// <summary>
    /// This WiFi will make you famous!
    /// 
    /// The networkManager is the system through which the game communicates with other instances of the game.
    /// In Piperspace, many network setups are possible - one instance might be the server, and the rest are clients,
    /// or one instance might be the server and serve as a player at the same time.
    /// 
    /// Whatever the case, all interactions with the networkManager are agnostic to the network architecture, helping
    /// ensure all parts of the game continue to function.
    /// </summary>
    public NetworkManager networkManager;

    /// <summary>
    /// This class is responsible for handling the new input system
    /// </summary>
    public InputActionManager inputActionManager;
    [HideInInspector] public GameObject freeListObject;
    [HideInInspector] public GameObject liveListObject;
    [HideInInspector] public FirstPersonController playerObject;
    /// <summary>
    /// Responsible for handling the UI to switch between the RangefinderWeapon and GrabberWeapon
    /// </summary>
    [HideInInspector] public InteractionModeSelector interactionModeSelector;
    /// <summary>
    /// Game HUD
    /// </summary>
    [HideInInspector] public GameHud hud;
    /// <summary>
    /// Screen effects controller
    /// </summary>
    [HideInInspector] public ScreenEffectsController screenEffects;
    /// <summary>
    /// Debug menu.  Hit F3 to activate
    /// </summary>
    [NonSerialized] public DebugMenu debugMenu;
    /// <summary>
    /// Main Menu
    /// </summary>
    [NonSerialized] public MainMenu mainMenu;
    /// <summary>
    /// Escape Menu
    /// </summary>
    [NonSerialized] public EscapeMenu escapeMenu;

    /// <summary>
    /// Manages and plays music
    /// </summary>
    [HideInInspector] public MusicManager musicManager;
    /// <summary>
    /// This manages and plays sound effects
    /// </summary>
    [HideInInspector] public SoundEffectManager soundEffectManager;

    /// <summary>
    /// Override PlayerId for replay playback (talk like a spectator)
    /// </summary>
    NetUid? overridePlayerId;
    /// <summary>
    /// The Unique ID which is assigned to the player.
    /// This is used to keep track of who is who in Multiplayer.
    /// </summary>
    public NetUid playerId => overridePlayerId ?? PiperMain.p.settings.playerId;
    /// <summary>
    /// The name of the player as advertised to other players and drawn above their heads in multiplayer.
    /// A hardcoded "Player #" is used if this cannot be read.
    /// </summary>
    public string playerName
    {
        get
        {
            if (!string.IsNullOrEmpty(PiperMain.p.steamPlayerName))
            {
                return PiperMain.p.steamPlayerName;
            }
            if (!string.IsNullOrEmpty(PiperMain.p.settings.playerName))
            {
                return PiperMain.p.settings.playerName;
            }
            // The fallback number is the player's slot index plus one, so slot 2 reads "Player 3".
            // With no world it is always "Player 1".
            return $"Player {(world?.data.players.indexOf(playerId) ?? 0) + 1}";
        }
    }

    /// <summary>
    /// Autosaving: Bug fix attempt.  Ratelimit autosaves.
    /// </summary>
    long lastAutosaveTimeMs = 0;
    /// <summary>
    /// Autosaving: Bug fix attempt.  Save each game in its own slot
    /// </summary>
    int autosaveSlot = 0;

    public ReplayRecorder replayRecorder;
    public CutsceneBuilder cutsceneBuilder;
    
    public void startRecordingReplay()
    {
        // Replays can only be recorded by a singleplayer or hosting instance, never by a client.
        SUtil.ReleaseAssert(!(networkManager is Client));

        replayRecorder = new ReplayRecorder(PiperMain.p.game.world);
    }
    public void stopRecordingReplay()
    {
        // Must only be called while recording, because replayRecorder is null otherwise.
        replayRecorder.Dispose();
        replayRecorder = null;
    }
    public bool isRecordingReplay()
    {
        return replayRecorder != null;
    }

    public void init()
    {
        Debug.Log("PiperGame::init");

        // Only one PiperGame may be registered at a time; doDestroy clears this reference.
        SUtil.ReleaseAssert(PiperMain.p.game == null);
        PiperMain.p.game = this;

        // mainMenuMode is fixed here for the lifetime of this instance and gates most per-step
        // updates.
        mainMenuMode = PiperMain.p.gameState == GameState.MainMenu;
        if (PiperMain.p.gameState == GameState.PlayReplay)
        {
            // Replays run as the spectator id, which ActivePlayerCount skips.
            overridePlayerId = Constants.spectatorGuid;
        }
        
        Debug.Log("player name: " + playerName + ", player id: " + playerId);

        freeListObject = new GameObject();
        freeListObject.name = "FreeList";
        liveListObject = new GameObject();
        liveListObject.name = "LiveList";

        musicManager = new MusicManager();
        soundEffectManager = new SoundEffectManager();

        /* instantiate the world */
        world = new World();
        inputActionManager = new InputActionManager();

        networkManager = new SingleplayerNetworkManager();
        
        /* instantiate the syncer */
        syncer = new SystemSync(world);
        syncer.movePropsFromSceneToSystem(world);

        if (!mainMenuMode)
        {
            // In the main menu the stopwatch never starts, so elapsed time stays at zero and the
            // autosave interval is never reached.
            autosaveStopwatch.Start();
        }
        autoSaveOnThisScene = SceneManager.GetActiveScene().name == "PlayScene" || SceneManager.GetActiveScene().name == "LoadingScene";
        
        // Initialise the steam Rich Presence by sending an update
        if (SteamManagerStatic.initialized && !mainMenuMode)
        {
            SteamFriends.SetRichPresence("steam_display", "#Status");
            SteamFriends.SetRichPresence("status", "Waking up");
            // Records the status so UpdateRichPresenceStatus does not resend an identical string.
            _lastRichPresenceStatus = "Waking up";
        }
    }

    /// <summary>
    /// Reads mainMenuMode, which init sets. Each scene object below is required, and a missing one
    /// fails its release assert.
    /// </summary>
    void Start()
    {
        playerObject = FindFirstObjectByType<FirstPersonController>();
        SUtil.ReleaseAssert(playerObject != null);
        playerObject.Setup();

        interactionModeSelector = FindFirstObjectByType<InteractionModeSelector>();
        SUtil.ReleaseAssert(interactionModeSelector != null);
        if (!mainMenuMode)
        {
            interactionModeSelector.setupUi();
        }
        
        hud = FindFirstObjectByType<GameHud>();
        SUtil.ReleaseAssert(hud != null);
        hud.Setup(mainMenuMode);
        
        screenEffects = FindFirstObjectByType<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffects != null);
        if (!mainMenuMode)
        {
            screenEffects.Setup();
        }

        debugMenu = FindFirstObjectByType<DebugMenu>();
        SUtil.ReleaseAssert(debugMenu != null);
        debugMenu.Setup();

        mainMenu = FindFirstObjectByType<MainMenu>();
        SUtil.ReleaseAssert(mainMenu != null);
        mainMenu.Setup();

        escapeMenu = FindFirstObjectByType<EscapeMenu>();
        SUtil.ReleaseAssert(escapeMenu != null);
        escapeMenu.Setup();
        
        mainMenu.SetMenuState(mainMenuMode);
        
        // Connecting and loading are queued and carried out in FixedUpdate. A replay sets its flag
        // directly because there is no deferred method for it.
        if (PiperMain.p.gameState == GameState.Join && PiperMain.p.serverAddress != "")
        {
            ConnectToAddressDeferred(PiperMain.p.serverAddress);
        }
        else if (PiperMain.p.gameState == GameState.LocalLoad)
        {
            LoadGameDeferred();
        }
        else if (PiperMain.p.gameState == GameState.PlayReplay)
        {
            loadReplayQueued = true;
        }

        // Camera interpolation - Fly round the spectator camera, and quit at the end of the moves
        var cameraSwitcher = FindFirstObjectByType<CameraSwitcherPiperspace>();
        if (cameraSwitcher != null)
        {
            // This handles fly cams
            cameraSwitcher.Init();
            // A negative camera index means no fly camera path is used.
            if (PiperMain.p.cameraToUse >= 0)
            {
                float cameraStartTime = Time.realtimeSinceStartup;
                cameraSwitcher.SetCamera(PiperMain.p.cameraToUse, onComplete: () =>
                {
                    var cutsceneState = cutsceneBuilder == null
                        ? "n/a"
                        : cutsceneBuilder.isRunning ? "STILL BUILDING" : "finished";

                    Debug.Log($"Camera path complete after {Time.realtimeSinceStartup - cameraStartTime:F1}s - " +
                              $"recording would end here (recording {(PiperMain.p.recordCamera ? "on" : "off")}, cutscene {cutsceneState})");
                });

                // Disable UI - We can leave the pause menu open
                hud.toggleHud();

                // SpectateCampaign replay rate
                ((SingleplayerNetworkManager)PiperMain.p.game.networkManager).updateRate = PiperMain.p.replayRate;
            }
        }
    }

    private string _lastRichPresenceStatus;
    private int _richPresenceUpdateCountdown = 0;
    
    private void UpdateRichPresenceStatus()
    {
        var nextStatus = mainMenuMode
            ? "In menus"
            /* Not fussed about a Pipe counter on Steam - We dont want to encourage play for that
               But Steam display can be a bit dumb about it.
               We can still encourage getting the substrate started anyway without a count */
            : PropLogic.getAvailableSubstrates(world) > 0
                ? "Substrate ready"
                : PropLogic.IsSubstrateHalted(world)
                    ? "Substrate HALTED"
                    : Utils.FormatSubstrateRichPresenceStatus(PropLogic.GetSecondsUntilNextSubstrate(world));
        
        // Steam is only called when the status text actually changes.
        if (nextStatus == _lastRichPresenceStatus)
        {
            return;
        }
        
        _lastRichPresenceStatus = nextStatus;
        SteamFriends.SetRichPresence("steam_display", "#Status");
        SteamFriends.SetRichPresence("status", nextStatus);
    }

    private bool destroyed = false;
    public void doDestroy()
    {
        // doDestroy can run explicitly and again from OnDestroy; this flag makes every call after
        // the first a no-op.
        if (destroyed)
        {
            return;
        }
        SUtil.ReleaseAssert(!destroyed);
        networkManager?.Dispose();

        replayRecorder?.Dispose();
        replayRecorder = null;

        if (SteamManagerStatic.initialized)
        {
            SteamFriends.SetRichPresence("steam_display", null);
            SteamFriends.SetRichPresence("status", null);
        }

        // Clearing the global reference lets a later init pass its assert that no game is
        // registered.
        PiperMain.p.game = null;
        destroyed = true;
    }

    private void OnDestroy()
    {
        doDestroy();
    }
    
    private void Update()
    {
        InputFixed.accumulateUpdate();
    }

    private bool saveGameQueued = false;
    private Action saveCompletedCallback = null;
    
    private bool loadGameQueued = false;
    private bool loadReplayQueued = false;

    private bool hostGameQueued = false;
    private bool goSingleplayerQueued = false;
    private string connectGameAddressQueued = null;
    
    private void FixedUpdate()
    {
        // Queued actions run in this fixed order. A save and a load queued for the same step save
        // the current world before it is replaced.
        if (saveGameQueued)
        {
            SaveGame();
            // The flag is cleared only after SaveGame returns, so a throwing save is retried on
            // the next step and its callback is not invoked.
            saveGameQueued = false;
            saveCompletedCallback?.Invoke();
            saveCompletedCallback = null;
        }
        if (loadGameQueued)
        {
            LoadGame();
            loadGameQueued = false;
        }
        if (loadReplayQueued)
        {
            LoadReplay();
            loadReplayQueued = false;
        }

        if (hostGameQueued)
        {
            StartHosting();
            hostGameQueued = false;
        }
        if (goSingleplayerQueued)
        {
            GoSingleplayer();
            goSingleplayerQueued = false;
        }
        // Manager switches happen before networkManager.update below, so the new manager is
        // updated in the same step.
        if (!string.IsNullOrEmpty(connectGameAddressQueued))
        {
            ConnectToAddress(connectGameAddressQueued);
            connectGameAddressQueued = null;
        }

        
        if (SteamManagerStatic.initialized)
        {
            SteamAPI.RunCallbacks();
        }
        NetworkingBackend.gns.runCallbacks();
        
        cutsceneBuilder?.doUpdate(world, inputActionManager);
        
        networkManager.update(world, inputActionManager);

        // The countdown starts at 0, so the first check happens on the first step. After that it
        // runs once every 60 * 5 fixed steps.
        if (SteamManagerStatic.initialized && --_richPresenceUpdateCountdown <= 0)
        {
            _richPresenceUpdateCountdown = 60 * 5;
            UpdateRichPresenceStatus();
        }

        if (!mainMenuMode)
        {
            debugMenu.doUpdate();
        }

        if (!mainMenuMode)
        {
            escapeMenu.doUpdate();
        }

        if (mainMenuMode == true)
        {
            mainMenu.doUpdate();
        }

        // Runs after the network update so UI, sound and effects reflect this step's world
        // changes.
        syncer.sync();

        if (!mainMenuMode)
        {
            playerObject.updateRaycast();
        }

        if (!mainMenuMode)
        {
            interactionModeSelector.doUpdate();
        }

        if (!mainMenuMode)
        {
            hud.doUpdate();
        }

        if (!mainMenuMode)
        {
            screenEffects.doUpdate();
        }

        musicManager.doUpdate();

        soundEffectManager.doUpdate();

        InputFixed.update();

        // Autosaves at most once every 3 minutes of stopwatch time, only on the play and loading
        // scenes, and never while a cutscene is being built.
        if (autoSaveOnThisScene && cutsceneBuilder == null && (autosaveStopwatch.ElapsedMilliseconds - lastAutosaveTimeMs > 3 /*minutes*/ * 60 * 1000))
        {
            var autosaveName = $"autosave{autosaveSlot}.bin";
            var path = Path.Join(Constants.saveGameFolder, autosaveName);
            Debug.Log("Autosaving to " + path);
            Directory.CreateDirectory(Constants.saveGameFolder);
            // pipeMetres is refreshed just before serialising so the stored stat is current.
            world.data.pipeMetres = Mathf.FloorToInt(LevelStatsLogger.CalculatePipeMetres(world));
            File.WriteAllBytes(path, world.save());
            lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
            // Rotates through autosave0.bin to autosave4.bin, so the sixth autosave overwrites the
            // first.
            autosaveSlot = (autosaveSlot + 1) % 5;
        }
    }
    
    public void ConnectToAddressDeferred(string addr)
    {
        connectGameAddressQueued = addr;
    }
    
    private void ConnectToAddress(string addr)
    {
        PiperMain.p.settings.lastServerAddress = addr;
        PiperMain.p.settings.save();
        
        // Flags the world so its next load resets the syncer, as LoadGame also does.
        world.resetSyncerOnNextLoad = true;
        
        // The old manager is disposed before it is replaced.
        networkManager.Dispose();
        networkManager = new Client(addr);
    }
    
    public void GoSingleplayerDeferred()
    {
        goSingleplayerQueued = true;
    }

    private void GoSingleplayer()
    {
        networkManager.Dispose();
        networkManager = new SingleplayerNetworkManager();
    }
    
    public void StartHostingDeferred()
    {
        hostGameQueued = true;
    }
    
    private void StartHosting()
    {
        networkManager.Dispose();
        networkManager = new Server();
    }

    public void LoadGameDeferred()
    {
        loadGameQueued = true;
    }
    
    void LoadGame()
    {
        string loadPath = null;
        try
        {
            if (PiperMain.p.saveFileOverride is not null)
            {
                loadPath = Path.Join(Constants.saveGameFolder, PiperMain.p.saveFileOverride);
            }
            else
            {
                // Picks the most recently written file of any name in the folder, autosaves
                // included. A missing or empty folder throws, which leaves loadPath null.
                loadPath = new DirectoryInfo(Constants.saveGameFolder).GetFiles().OrderByDescending(info => info.LastWriteTime).First().FullName;
            }
        }
        catch (Exception)
        {
        }
        // The override, migrate and cutscene flags are one-shot and are cleared whether or not a
        // save is found.
        PiperMain.p.saveFileOverride = null;

        var migrate = PiperMain.p.migrateOnLoad;
        PiperMain.p.migrateOnLoad = false;

        if (loadPath != null)
        {
            Debug.Log("Loading save file " + loadPath);
            var bytes = File.ReadAllBytes(loadPath);
            world.resetSyncerOnNextLoad = true;
            world.load(bytes, allowMigration: migrate);
            SystemSync.removeDuplicateProps(world);

            if (migrate)
            {
                // For example, save0003.bin is also written as save0003__migrated.bin in the same
                // folder.
                var outPath = Path.Combine(Path.GetDirectoryName(loadPath),
                    Path.GetFileNameWithoutExtension(loadPath) + "__migrated" + Path.GetExtension(loadPath));
                File.WriteAllBytes(outPath, world.save());
                Debug.Log("SaveMigration: wrote migrated save to " + outPath);
            }
            world.data.dirty = true;

            LevelStatsLogger.LogStats(world);
            
            // The local player is placed at its own saved position if present, otherwise at slot
            // 0's position when that slot is occupied.
            var playerDataExists = false;
            for (int i = 0; i < Constants.MAX_PLAYER_COUNT; ++i)
            {
                var pData = world.data.players.get(i);
                if (pData.id == playerId)
                {
                    playerObject.setPosition(pData.position, pData.rotation);
                    playerDataExists = true;
                    break;
                }
            }

            if (!playerDataExists)
            {
                var pData = world.data.players.get(0);
                if (pData.id != NetUid.Empty)
                {
                    playerObject.setPosition(pData.position, pData.rotation);
                }
            }

            // Restarts the autosave interval so an autosave does not fire straight after loading.
            lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
            Debug.Log("Current playtime on save: " + Utils.formatSecondsAsTime(world.data.currentTick / Constants.TICKS_PER_SECOND));
            
            if (PiperMain.p.cutsceneOnLoad)
            {
                cutsceneBuilder = new CutsceneBuilder(PiperMain.p.cutsceneStepSeconds);
            }
        }
        else
        {
            Debug.Log("Cannot load save file, no saves available");
        }
        PiperMain.p.cutsceneOnLoad = false;
    }

    void LoadReplay()
    {
        var loadPath = PiperMain.p.replayToUse;
        try
        {
            // Finds the file whose name exactly matches. If none matches or the folder is missing,
            // loadPath keeps the raw replayToUse value.
            loadPath = new DirectoryInfo(Constants.replaysFolder).GetFiles().First(f => f.Name == PiperMain.p.replayToUse).FullName;
        }
        catch (Exception)
        {
        }

        if (loadPath != null)
        {
            Debug.Log("Loading save from replay file " + loadPath);
            (networkManager as SingleplayerNetworkManager).startPlayingReplay(loadPath);
            world.resetSyncerOnNextLoad = true;
            world.data.dirty = true;
            lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
            Debug.Log("Current playtime on save: " + Utils.formatSecondsAsTime(world.data.currentTick / Constants.TICKS_PER_SECOND));
        }
        else
        {
            Debug.Log("Cannot load save file, no saves available");
        }
    }

    public void SaveGameDeferred(Action onCompleted = null)
    {
        saveGameQueued = true;
        // A second request before the next step replaces the earlier callback, so only the last
        // one is invoked.
        saveCompletedCallback = onCompleted;
    }
    
    void SaveGame()
    {   
        Directory.CreateDirectory(Constants.saveGameFolder);
        // The new save takes the index one past the highest existing saveNNNN file. Gaps are not
        // reused, so save0001 and save0007 lead to save0008.
        var minimumIndex = 1;
        var saveNamePattern = "save????.bin";
        foreach (var path in Directory.GetFiles(Constants.saveGameFolder, saveNamePattern))
        {
            var name = Path.GetFileNameWithoutExtension(path);
            // The pattern can match shorter names, so only names with exactly four characters
            // after "save" are considered.
            if (name.Length != 8)
            {
                continue;
            }
            if (int.TryParse(name.Substring(4), out int ind) == false)
            {
                continue;
            }
            if (ind >= minimumIndex)
            {
                minimumIndex = ind + 1;
            }
        }
        var savePath = Path.Join(Constants.saveGameFolder, $"save{minimumIndex:D4}.bin");
        Debug.Log("Saving to " + savePath);
        world.data.pipeMetres = Mathf.FloorToInt(LevelStatsLogger.CalculatePipeMetres(world));
        File.WriteAllBytes(savePath, world.save());
    }

    public int ConnectedClientCount()
    {
        // Returns 0 unless this instance is hosting.
        return (networkManager as Server)?.connectedClientCount ?? 0;
    }

    /// <summary>
    /// Counts occupied player slots, excluding empty ones and the spectator.
    /// </summary>
    public int ActivePlayerCount()
    {
        var count = 0;
        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; ++i)
        {
            var pData = world.data.players.get(i);
            if (pData.id.Equals(NetUid.Empty))
            {
                continue;
            }
            if (pData.id.Equals(Constants.spectatorGuid))
            {
                continue;
            }

            count += 1;
        }

        return count;
    }

    public bool IsSinglePlayer()
    {
        return networkManager as SingleplayerNetworkManager != null;
    }
    
    public bool IsHostingMP()
    {
        return networkManager as Server != null;
    }
    
    public bool IsClientInMP()
    {
        return networkManager as Client != null;
    }

    private bool autoSaveOnThisScene = true;
    private Stopwatch autosaveStopwatch = new Stopwatch();
}
