using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Debug overlay built with UI Toolkit. Setup creates every control once, SetMenuState shows or
/// hides it and rebuilds the lists, and doUpdate must be called each frame to run queued actions,
/// handle F1 and refresh the noclip label.
/// </summary>
public class DebugMenu : MonoBehaviour
{
    /// <summary>
    /// Actions queued by some button handlers (Give Items, Clear Inv, Record Replay). They run on
    /// the next doUpdate call, each exactly once, and the list is then cleared.
    /// </summary>
    List<System.Action> callbacks = new List<System.Action>();
    private VisualElement uiRoot;
    public StyleSheet styleSheet;
    /// <summary>
    /// Flipped by F1 through SetMenuState. While false, doUpdate returns before refreshing the
    /// noclip label.
    /// </summary>
    private bool menuOpen;
    private VisualElement container;
    private VisualElement rightContainer;
    private VisualElement leftContainer;
    /// <summary>
    /// Parallel to researchNodeDropdown.choices. Dropdown index i selects researchDropdownIds[i],
    /// so both are rebuilt together in RefreshResearchNodeDropdown.
    /// </summary>
    private List<ResearchId> researchDropdownIds = new List<ResearchId>();
    private DropdownField researchNodeDropdown;
    private Button noclipButton;
    private DropdownField levelChunkDropdown;
    /// <summary>
    /// Parallel to levelChunkDropdown.choices. Dropdown index i selects
    /// levelChunkDropdownChunks[i].
    /// </summary>
    private List<LevelChunk> levelChunkDropdownChunks = new List<LevelChunk>();
    /// <summary>
    /// Playback speed passed to goToReplay. The speed text field sets it, and it falls back to 1
    /// when the field is emptied.
    /// </summary>
    private float replaySpeed = 1f;
    /// <summary>
    /// Shared by both launch paths: passed to goToReplay and, as recordCamera, to goToLoadGame.
    /// </summary>
    private bool startRecordingOnLoad = false;

    /// <summary>
    /// Scene handed to goToReplay. Only "AnimationTestScene" gets an empty scene array; any other
    /// name passes null.
    /// </summary>
    private string replaySceneName = "LoadingScene";

    /// <summary>
    /// Step length handed to goToLoadGame for cutscene loads. It falls back to 0.5 when its text
    /// field is emptied.
    /// </summary>
    private float cutsceneStepSeconds = 0.5f;
    /// <summary>
    /// Builds the whole control tree once and leaves it hidden. It must run before doUpdate or
    /// SetMenuState, which dereference container, noclipButton and the dropdowns. It needs a
    /// UIDocument on this GameObject, and a GameHud and an EscapeMenu in the scene, because their
    /// lookups here are used without null checks.
    /// </summary>
    public void Setup()
    {
        uiRoot = GetComponent<UIDocument>().rootVisualElement;

        // The sheet is attached to the root so the "menu", "debug", "column", "heading" and
        // "debug-scroll-list" classes used below get their styles.
        uiRoot.styleSheets.Add(styleSheet);

        container = new VisualElement();
        uiRoot.Add(container);
        container.AddToClassList("menu");
        container.AddToClassList("debug");

        rightContainer = new VisualElement();
        leftContainer = new VisualElement();
        container.Add(leftContainer);
        container.Add(rightContainer);
        rightContainer.AddToClassList("column");
        leftContainer.AddToClassList("column");

        Button givePrototypes = new Button();
        givePrototypes.name = "give_items";
        givePrototypes.text = "Give Items";
        // The handler only queues the work, so the inventory changes happen inside the next
        // doUpdate rather than during the mouse event.
        givePrototypes .RegisterCallback<MouseUpEvent>((MouseUpEvent evt) => {

            callbacks.Add(() =>
            {
                // Enum.GetValues walks every InventoryItemPrototypeId value. None and MAX_VALUE
                // are skipped, and every other prototype gets count 9001 and is marked seen.
                foreach (InventoryItemPrototypeId prototype in InventoryItemPrototypeId.GetValues(typeof(InventoryItemPrototypeId)))
                {
                    switch (prototype)
                    {
                        case InventoryItemPrototypeId.None:
                            break;
                        case InventoryItemPrototypeId.MAX_VALUE:
                            break;
                        default:
                            PiperMain.p.game.world.data.inventory.setCount(prototype, 9001);
                            PiperMain.p.game.world.data.inventory.setSeen(prototype, true);
                            break;
                    }
                }
            });

        });
        leftContainer.Add(givePrototypes);

        Button clearItems = new Button();
        clearItems.name = "give_items";
        clearItems.text = "Clear Inv";
        clearItems.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) => {

            callbacks.Add(() =>
            {
                // Same walk as Give Items, but it sets each real prototype to count 0 and unseen.
                foreach (InventoryItemPrototypeId prototype in InventoryItemPrototypeId.GetValues(typeof(InventoryItemPrototypeId)))
                {
                    switch (prototype)
                    {
                        case InventoryItemPrototypeId.None:
                            break;
                        case InventoryItemPrototypeId.MAX_VALUE:
                            break;
                        default:
                            PiperMain.p.game.world.data.inventory.setCount(prototype, 0);
                            PiperMain.p.game.world.data.inventory.setSeen(prototype, false);
                            break;
                    }
                }
                // The HUD is reset after the loop, inside the same queued action, so it rebuilds
                // from the already cleared inventory.
                FindObjectOfType<GameHud>().ResetInventoryDisplay();

            });

        });
        leftContainer.Add(clearItems);

        noclipButton = new Button();
        noclipButton.name = "noclip";
        // Left empty here because doUpdate rewrites it as "Noclip: ON/OFF" every frame while the
        // menu is open.
        noclipButton.text = "";
        noclipButton.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) => {

            FirstPersonController player = PiperMain.p.game.playerObject;
            // Flipped immediately in the handler, not queued. The label catches up on the next
            // doUpdate.
            player.noclip = !player.noclip;
        });
        leftContainer.Add(noclipButton);

        var allTech = new Button();
        allTech.name = "unlockTechs";
        // The label captures the flag as it is at Setup. The handler flips the flag and then
        // rewrites the label from the new value.
        allTech.text = $"Toggle All Techs {PiperMain.p.game.world.data.goalData.debugTechCheat}";
        allTech.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
        {
            PiperMain.p.game.world.data.goalData.debugTechCheat = !PiperMain.p.game.world.data.goalData.debugTechCheat;
            allTech.text = $"Toggle All Techs {PiperMain.p.game.world.data.goalData.debugTechCheat}";
        });
        leftContainer.Add(allTech);

        var allAccess = new Button();
        allAccess.name = "unlockAccess";
        allAccess.text = $"Toggle All Access {PiperMain.p.game.world.data.goalData.debugAccessCheat}";
        allAccess.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
        {
            PiperMain.p.game.world.data.goalData.debugAccessCheat = !PiperMain.p.game.world.data.goalData.debugAccessCheat;
            allAccess.text = $"Toggle All Access {PiperMain.p.game.world.data.goalData.debugAccessCheat}";
        });
        leftContainer.Add(allAccess);

        var toggleUi = new Button();
        toggleUi.name = "toggleUi";
        // The label shows the HUD visibility when Setup runs. After toggleHud it is re-read from
        // the HUD, so it reports the state that actually results.
        toggleUi.text = $"Toggle ui: {FindObjectOfType<GameHud>().visible}";
        toggleUi.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
        {
            FindObjectOfType<GameHud>().toggleHud();
            toggleUi.text = $"Toggle ui: {FindObjectOfType<GameHud>().visible}";
        });
        leftContainer.Add(toggleUi);

        Button finish_substrate = new Button();
        finish_substrate.name = "finishSubstrateButton";
        finish_substrate.text = "Finish Substrate";
        finish_substrate.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) => {
            // Assigns a fixed 1000 to researchPointsProduced instead of adding to it.
            PiperMain.p.game.world.data.goalData.researchPointsProduced = 1000;
        });
        leftContainer.Add(finish_substrate);

        Button demo_scene = new Button();
        demo_scene.name = "demoScene";
        demo_scene.text = "Demo Scene";
        demo_scene.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
        {
            // Passes an empty scene array, as the replay path also does for this scene.
            PiperMain.p.goToNewGame("AnimationTestScene", new string[] {});
        });
        leftContainer.Add(demo_scene);

        Button recordReplay = new Button();
        recordReplay.name = "recordReplay";
        recordReplay.text = "Record Replay";
        // Queued. It stops a running recording, or otherwise starts one unless this instance is a
        // multiplayer client. The label is then read back from isRecordingReplay, so a client's
        // failed start leaves "Record Replay". SetUpReplayList runs last so a just-finished
        // recording shows up in the list.
        recordReplay.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) => callbacks.Add(() =>
        {
            if (PiperMain.p.game.isRecordingReplay()) PiperMain.p.game.stopRecordingReplay();
            else if (!PiperMain.p.game.IsClientInMP()) PiperMain.p.game.startRecordingReplay(); // a client records no replay
            recordReplay.text = PiperMain.p.game.isRecordingReplay() ? "Stop Recording Replay" : "Record Replay";
            SetUpReplayList();
        }));
        leftContainer.Add(recordReplay);

        Label replayheading = new Label();
        replayheading.name = "replayheading";
        replayheading.text = "Load Replay";
        replayheading.AddToClassList("heading");
        rightContainer.Add(replayheading);

        var replayList = new ScrollView(ScrollViewMode.Vertical);
        replayList.name = "replays";
        replayList.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
        replayList.AddToClassList("debug-scroll-list");
        rightContainer.Add(replayList);

        // The menu starts hidden. Only SetMenuState(true) sets it to Flex.
        container.style.display = DisplayStyle.None;

        var speed = new TextField();
        speed.name = "speed";
        // Starts as "1", the text form of replaySpeed's default.
        speed.value = replaySpeed.ToString();

        speed.RegisterCallback<ChangeEvent<string>>((evt) =>
        {
            // An emptied field resets the speed to 1 rather than parsing.
            if (evt.newValue == null || evt.newValue == "")
            {
                replaySpeed = 1f;
                return;
            }
            // float.Parse with no culture argument uses the current culture's number format.
            replaySpeed = float.Parse(evt.newValue);


        });
        rightContainer.Add(speed);

        var recordToggle = new Toggle();
        recordToggle.name = "record-toggle";
        recordToggle.text = "Start recording on load";
        recordToggle.value = false;

        recordToggle.RegisterCallback<ChangeEvent<bool>>((evt) =>
        {
            startRecordingOnLoad = evt.newValue;
        });
        rightContainer.Add(recordToggle);

        var sceneDropdown = new DropdownField();
        sceneDropdown.name = "sceneSelector";
        // No initial value is set, so replaySceneName stays "LoadingScene" until a choice is
        // picked.
        sceneDropdown.choices = new List<string>()
        {
            "LoadingScene",
            "AnimationTestScene",
        };
        sceneDropdown.RegisterCallback<ChangeEvent<string>>((evt) =>
        {
            replaySceneName = evt.newValue;
        });
        rightContainer.Add(sceneDropdown);

        Label cutsceneheading = new Label();
        cutsceneheading.name = "cutsceneheading";
        cutsceneheading.text = "Cutscene From Save";
        cutsceneheading.AddToClassList("heading");
        rightContainer.Add(cutsceneheading);

        var cutsceneList = new ScrollView(ScrollViewMode.Vertical);
        cutsceneList.name = "cutscenes";
        cutsceneList.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
        cutsceneList.AddToClassList("debug-scroll-list");
        rightContainer.Add(cutsceneList);

        var cutsceneStep = new TextField();
        cutsceneStep.name = "cutsceneStep";
        // Starts as "0.5", the text form of cutsceneStepSeconds' default.
        cutsceneStep.value = cutsceneStepSeconds.ToString();
        cutsceneStep.RegisterCallback<ChangeEvent<string>>((ChangeEvent<string> evt) =>
        {
            if (evt.newValue == null || evt.newValue == "")
            {
                cutsceneStepSeconds = 0.5f;
                return;
            }

            // Parsed the same way as the replay speed field.
            cutsceneStepSeconds = float.Parse(evt.newValue);
        });
        rightContainer.Add(cutsceneStep);

        Button place_aether_button = new Button();
        place_aether_button.name = "placeAether";
        place_aether_button.text = "Place Aether";
        place_aether_button.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) => {

            ObjectPlacerInteraction objectPlacerInteraction = FindObjectOfType<ObjectPlacerInteraction>();
            // The placer is configured before SkipToMode switches to it, so the new mode starts
            // with the prop and flag already set.
            objectPlacerInteraction.cameFromSuperTool = true;
            objectPlacerInteraction.currentlyPlacing = PropPrototypeId.SourceSingle;
            FindObjectOfType<InteractionModeSelector>().SkipToMode(objectPlacerInteraction);
        });
        leftContainer.Add(place_aether_button);

        Button debugHudButton = new Button();
        debugHudButton.name = "debugHud";
        // The property pattern is false when debugHudPanel is null, so a missing panel shows
        // "OFF".
        debugHudButton.text = "Debug HUD: " + (FindObjectOfType<GameHud>().debugHudPanel is { visible: true } ? "ON" : "OFF");
        debugHudButton.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) => {
            var panel = FindObjectOfType<GameHud>().debugHudPanel;
            // With no panel the click does nothing, and the label is left unchanged.
            if (panel == null)
            {
                return;
            }
            panel.visible = !panel.visible;
            // The new visibility is written to settings and saved, so it persists across sessions.
            PiperMain.p.settings.debugHudPanelOpen = panel.visible;
            PiperMain.p.settings.save();
            debugHudButton.text = "Debug HUD: " + (panel.visible ? "ON" : "OFF");
        });
        leftContainer.Add(debugHudButton);

        Button place_spark_button = new Button();
        place_spark_button.name = "placeSpark";
        place_spark_button.text = "Place Spark";
        place_spark_button.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) => {

            ObjectPlacerInteraction objectPlacerInteraction = FindObjectOfType<ObjectPlacerInteraction>();
            objectPlacerInteraction.cameFromSuperTool = true;
            // Same flow as Place Aether, but with the SourceSpark prototype.
            objectPlacerInteraction.currentlyPlacing = PropPrototypeId.SourceSpark;
            FindObjectOfType<InteractionModeSelector>().SkipToMode(objectPlacerInteraction);
        });
        leftContainer.Add(place_spark_button);

        var saveLoad = new Toggle();
        saveLoad.name = "saveLoad";
        saveLoad.text = "Save/Load Enabled";
        saveLoad.value = true;
        saveLoad.RegisterCallback<ChangeEvent<bool>>((evt) =>
        {
            FindFirstObjectByType<EscapeMenu>().saveLoadEnabled = evt.newValue;
        });
        // Applies the toggle's starting value (true) to EscapeMenu during Setup, so the menu and
        // the toggle agree before any click.
        FindFirstObjectByType<EscapeMenu>().saveLoadEnabled = saveLoad.value;
        leftContainer.Add(saveLoad);

        var vsync = new Toggle();
        vsync.name = "vsync";
        vsync.text = "VSync";
        vsync.value = PiperMain.p.settings.vsyncEnabled;
        vsync.RegisterCallback<ChangeEvent<bool>>((evt) =>
        {
            PiperMain.p.settings.vsyncEnabled = evt.newValue;
            PiperMain.p.settings.save();
            // The setting is saved first and then applied to the display.
            PiperMain.p.ApplyDisplaySettings();
        });
        leftContainer.Add(vsync);

        // Research Node Placer
        researchNodeDropdown = new DropdownField();
        researchNodeDropdown.name = "researchNodeDropdown";
        leftContainer.Add(researchNodeDropdown);

        Button place_research_node_button = new Button();
        place_research_node_button.name = "placeResearchNode";
        place_research_node_button.text = "Place Research Node";
        place_research_node_button.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) => {

            // The index is -1 when the dropdown has no choices. The range check also guards
            // against a list rebuilt with fewer entries.
            int selectedIdx = researchNodeDropdown.index;
            if (selectedIdx < 0 || selectedIdx >= researchDropdownIds.Count)
            {
                return;
            }

            ResearchId selectedId = researchDropdownIds[selectedIdx];
            // Unlike the prop placers above, this lookup is null-checked and logs an error when
            // the interaction is absent.
            ResearchNodePlacerInteraction nodePlacerInteraction = FindObjectOfType<ResearchNodePlacerInteraction>();
            if (nodePlacerInteraction == null)
            {
                Debug.LogError("DebugMenu: no ResearchNodePlacerInteraction found in scene.");
                return;
            }

            nodePlacerInteraction.cameFromSuperTool = true;
            nodePlacerInteraction.researchIdToPlace = selectedId;
            FindObjectOfType<InteractionModeSelector>().SkipToMode(nodePlacerInteraction);
        });
        leftContainer.Add(place_research_node_button);

        // Level Chunk Reload Tools
        Label levelToolsHeading = new Label();
        levelToolsHeading.name = "levelToolsHeading";
        levelToolsHeading.text = "Level Tools";
        levelToolsHeading.AddToClassList("heading");
        leftContainer.Add(levelToolsHeading);

        levelChunkDropdown = new DropdownField();
        levelChunkDropdown.name = "levelChunkDropdown";
        leftContainer.Add(levelChunkDropdown);

        Button reloadSelectedLevelChunkButton = new Button();
        reloadSelectedLevelChunkButton.name = "reloadLevelChunkProps";
        reloadSelectedLevelChunkButton.text = "Reload Props";
        reloadSelectedLevelChunkButton.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) => {

            // The index is mapped through levelChunkDropdownChunks. The null check covers a chunk
            // destroyed since the list was built, because Unity's == treats destroyed objects as
            // null.
            int idx = levelChunkDropdown.index;
            if (idx < 0 || idx >= levelChunkDropdownChunks.Count)
            {
                return;
            }

            LevelChunk chunk = levelChunkDropdownChunks[idx];
            if (chunk == null)
            {
                return;
            }

            // The false third argument differs from the "Keep Player-Placed" button, which passes
            // true. Both log the removed and added counts reported through the out parameters.
            PiperMain.p.game.syncer.reloadLevelChunkProps(PiperMain.p.game.world, chunk, false, out int removedCount, out int addedCount);
            Debug.Log($"DebugMenu: LevelChunk '{chunk.gameObject.name}' reload - removed {removedCount} props, added {addedCount} props.");
        });
        leftContainer.Add(reloadSelectedLevelChunkButton);

        Button reloadKeepPlayerPlacedButton = new Button();
        reloadKeepPlayerPlacedButton.name = "reloadLevelChunkPropsKeepPlayer";
        reloadKeepPlayerPlacedButton.text = "Reload Props (Keep Player-Placed)";
        reloadKeepPlayerPlacedButton.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) => {

            int idx = levelChunkDropdown.index;
            if (idx < 0 || idx >= levelChunkDropdownChunks.Count)
            {
                return;
            }

            LevelChunk chunk = levelChunkDropdownChunks[idx];
            if (chunk == null)
            {
                return;
            }

            // Same as Reload Props, but passing true as the third argument.
            PiperMain.p.game.syncer.reloadLevelChunkProps(PiperMain.p.game.world, chunk, true, out int removedCount, out int addedCount);
            Debug.Log($"DebugMenu: LevelChunk '{chunk.gameObject.name}' reload (keep player-placed) - removed {removedCount} props, added {addedCount} props.");
        });
        leftContainer.Add(reloadKeepPlayerPlacedButton);

        Button reloadDataPanelsButton = new Button();
        reloadDataPanelsButton.name = "reloadLevelChunkDataPanels";
        reloadDataPanelsButton.text = "Reload Data Panels";
        reloadDataPanelsButton.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) => {

            int idx = levelChunkDropdown.index;
            if (idx < 0 || idx >= levelChunkDropdownChunks.Count)
            {
                return;
            }

            LevelChunk chunk = levelChunkDropdownChunks[idx];
            if (chunk == null)
            {
                return;
            }

            // Type-filtered reload. The trailing prototype arguments restrict it to DataPanel
            // props.
            PiperMain.p.game.syncer.reloadLevelChunkPropsOfType(PiperMain.p.game.world, chunk, out int removedCount, out int addedCount, PropPrototypeId.DataPanel);
            Debug.Log($"DebugMenu: LevelChunk '{chunk.gameObject.name}' DataPanel reload - removed {removedCount} props, added {addedCount} props.");
        });
        leftContainer.Add(reloadDataPanelsButton);

        Button reloadWorkshopsButton = new Button();
        reloadWorkshopsButton.name = "reloadLevelChunkWorkshops";
        reloadWorkshopsButton.text = "Reload Workshops";
        reloadWorkshopsButton.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) => {

            int idx = levelChunkDropdown.index;
            if (idx < 0 || idx >= levelChunkDropdownChunks.Count)
            {
                return;
            }

            LevelChunk chunk = levelChunkDropdownChunks[idx];
            if (chunk == null)
            {
                return;
            }

            // The same call with two prototypes, so Workshop and WorkshopDouble props are both
            // reloaded.
            PiperMain.p.game.syncer.reloadLevelChunkPropsOfType(PiperMain.p.game.world, chunk, out int removedCount, out int addedCount, PropPrototypeId.Workshop, PropPrototypeId.WorkshopDouble);
            Debug.Log($"DebugMenu: LevelChunk '{chunk.gameObject.name}' Workshop reload - removed {removedCount} props, added {addedCount} props.");
        });
        leftContainer.Add(reloadWorkshopsButton);
    }

    /// <summary>
    /// Rebuilds the chunk list and the labels in one loop, so index i in the dropdown matches chunk
    /// i. It selects the first chunk, or -1 when none are found.
    /// </summary>
    private void RefreshLevelChunkDropdown()
    {
        levelChunkDropdownChunks.Clear();

        List<string> labels = new List<string>();
        // FindObjectsOfType returns only active LevelChunk objects by default.
        LevelChunk[] chunks = FindObjectsOfType<LevelChunk>();
        foreach (LevelChunk chunk in chunks)
        {
            levelChunkDropdownChunks.Add(chunk);
            labels.Add(chunk.gameObject.name);
        }

        levelChunkDropdown.choices = labels;
        levelChunkDropdown.index = labels.Count > 0 ? 0 : -1;
    }

    /// <summary>
    /// Lists research nodes not yet built, labelled with researchDescriptions names and falling
    /// back to the enum name. For example, if only three ids are unbuilt, the dropdown has three
    /// entries and index 2 places the third id.
    /// </summary>
    private void RefreshResearchNodeDropdown()
    {
        researchDropdownIds.Clear();

        List<string> labels = new List<string>();
        foreach (ResearchId id in ResearchId.GetValues(typeof(ResearchId)))
        {
            switch (id)
            {
                case ResearchId.None:
                    break;
                case ResearchId.MAX_VALUE:
                    break;
                default:
                    // Breaking out of the switch here leaves already built nodes out of both
                    // lists, keeping them aligned.
                    if (PiperMain.p.game.world.data.researchNodesBuilt.getNodeBuilt(id))
                    {
                        break;
                    }

                    researchDropdownIds.Add(id);
                    string label;
                    if (Constants.researchDescriptions.TryGetValue(id, out ResearchInfo info))
                    {
                        label = info.name;
                    }
                    else
                    {
                        label = id.ToString();
                    }

                    labels.Add(label);
                    break;
            }
        }

        researchNodeDropdown.choices = labels;
        researchNodeDropdown.index = labels.Count > 0 ? 0 : -1;
    }

    /// <summary>
    /// Finds the "replays" scroll view by name, clears it, and adds one row per file in the replays
    /// folder. Each row has eight camera buttons, 0 to 7, that launch that replay.
    /// </summary>
    private void SetUpReplayList()
    {
        var replayContainer = rightContainer.Q<VisualElement>("replays");
        replayContainer.Clear();

        DirectoryInfo directoryInfo = new DirectoryInfo(Constants.replaysFolder);
        if (!directoryInfo.Exists)
        {
            // A missing folder leaves the list empty without error.
            return;
        }

        FileInfo[] saves = directoryInfo.GetFiles();

        foreach (FileInfo file in saves)
        {
            var save = new VisualElement();
            save.name = file.Name;
            save.AddToClassList("replay-item");
            replayContainer.Add(save);

            save.Add(new Label() { text = file.Name });

            for (int camera = 0; camera < 8; camera++)
            {
                var btn = new Button { text = camera.ToString() };
                // C# for-loops share one loop variable across iterations. Without this copy every
                // lambda would read its final value, 8, instead of 0 to 7.
                int cameraToUse = camera;
                btn.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
                {
                    string[] scenes = null;
                    if (replaySceneName == "AnimationTestScene")
                    {
                        scenes = new string[0];
                    }
                    // The file name is stored on PiperMain before goToReplay is called.
                    PiperMain.p.replayToUse = file.Name;
                    PiperMain.p.goToReplay(replaySceneName, scenes, cameraToUse, replaySpeed, startRecordingOnLoad);
                });
                save.Add(btn);
            }
        }
    }

    /// <summary>
    /// Same row layout as SetUpReplayList, but over the save game folder. Each camera button loads
    /// that save as a cutscene with the current step length and recording flag.
    /// </summary>
    private void SetUpCutsceneList()
    {
        var saveList = rightContainer.Q<VisualElement>("cutscenes");
        saveList.Clear();

        DirectoryInfo directoryInfo = new DirectoryInfo(Constants.saveGameFolder);
        if (!directoryInfo.Exists)
        {
            return;
        }

        FileInfo[] saves = directoryInfo.GetFiles();

        foreach (FileInfo file in saves)
        {
            var save = new VisualElement();
            save.name = file.Name;
            save.AddToClassList("replay-item");
            saveList.Add(save);

            save.Add(new Label() { text = file.Name });

            for (int camera = 0; camera < 8; camera++)
            {
                var btn = new Button { text = camera.ToString() };
                int cameraToUse = camera;
                btn.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
                {
                    // Values are read when the button is clicked, so later edits to the step field
                    // or the recording toggle still apply.
                    PiperMain.p.goToLoadGame(
                        file.Name,
                        cutscene: true,
                        cutsceneStepSeconds: this.cutsceneStepSeconds,
                        cameraToUse: cameraToUse,
                        recordCamera: startRecordingOnLoad
                    );
                });
                save.Add(btn);
            }
        }
    }

    /// <summary>
    /// Runs queued actions first, then checks F1, then refreshes the noclip label only while the
    /// menu is open.
    /// </summary>
    public void doUpdate()
    {
        foreach (var c in callbacks)
        {
            c();
        }
        // Cleared after the loop, so each queued action runs exactly once.
        callbacks.Clear();


        if (InputFixed.GetKeyDown(KeyCode.F1))
        {
            SetMenuState(!menuOpen);
        }

        if (!menuOpen)
        {
            return;
        }

        noclipButton.text = $"Noclip: {(PiperMain.p.game.playerObject.noclip ? "ON" : "OFF")}";

    }

    /// <summary>
    /// Shows or hides the container and passes the state to the player controller. Opening also
    /// rebuilds all four lists, so they reflect current research progress, files on disk and loaded
    /// chunks.
    /// </summary>
    public void SetMenuState(bool state)
    {
        menuOpen = state;
        container.style.display = menuOpen ? DisplayStyle.Flex : DisplayStyle.None;
        FindFirstObjectByType<FirstPersonController>().SetMenuState(state);
        if (menuOpen)
        {
            RefreshResearchNodeDropdown();
            SetUpCutsceneList();
            SetUpReplayList();
            RefreshLevelChunkDropdown();
        }
    }
}
