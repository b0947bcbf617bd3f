/*
 * Builds and drives the heads-up display inside the root element of a scene UIDocument. Setup
 * clears that root's style sheets and applies gameStyle, then puts crosshair elements into
 * "CrossHairLayer". When mainMenu is false it also adds inventory, quest, progress, tooltip,
 * debug, compass, location and prompt elements to named corner containers. doUpdate is meant to be
 * called repeatedly: while gameplayHudVisible is set it syncs one cached element per seen
 * inventory item and refreshes the other panels. The remaining public methods switch display
 * styles, set prompt text, swap style sheets and pass settings to the crosshair and tooltip
 * elements, so Setup must run before any of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class GameHud : MonoBehaviour
{
    /// <summary>
    /// Tracks only the toggleHud state, starts true, and is independent of gameplayHudVisible.
    /// </summary>
    public bool visible { get; private set; } = true;
    /// <summary>
    /// Gates the per-call gameplay refresh in doUpdate; it is written by Setup and
    /// SetGameplayHudVisible.
    /// </summary>
    private bool gameplayHudVisible = true;

    /// <summary>
    /// Caches the row created for each item id so doUpdate builds and slides in a row only once per
    /// id; ResetInventoryDisplay empties it together with the list element so the two stay in step.
    /// </summary>
    private readonly Dictionary<InventoryItemPrototypeId, InventoryItemElement> inventoryItemElements =
        new Dictionary<InventoryItemPrototypeId, InventoryItemElement>();

    /// <summary>
    /// Built once when the type is first used and shared by every instance.
    /// </summary>
    private static readonly InventoryItemPrototypeId[] inventoryItemIds = BuildInventoryItemIds();

    private static InventoryItemPrototypeId[] BuildInventoryItemIds()
    {
        // Enum.GetValues returns members sorted by underlying value, and this sets the order in
        // which doUpdate adds new rows.
        var values = (InventoryItemPrototypeId[])System.Enum.GetValues(typeof(InventoryItemPrototypeId));
        var ids = new List<InventoryItemPrototypeId>(values.Length);

        foreach (var id in values)
        {
            // MAX_VALUE is left out, so it never gets a HUD row.
            if (id != InventoryItemPrototypeId.MAX_VALUE)
                ids.Add(id);
        }

        return ids.ToArray();
    }

    private bool testSet;

    // overview of ui tree
    private VisualElement uiRoot;
    private InventoryListElement inventoryList;
    /// <summary>
    /// These containers come from the UI tree by name in Setup and are the parts toggleHud hides or
    /// shows.
    /// </summary>
    private VisualElement topLeft, fullLeft;
    private VisualElement topRight, fullRight;
    private VisualElement topCenter; // not in the corners
    private VisualElement bottomLeft;
    private VisualElement bottomRight;
    private VisualElement bottomCenter; // not in the corners
    private VisualElement crosshairRight;
    private VisualElement crosshairLeft;
    private CrosshairElement crosshair;
    /// <summary>
    /// When true, doUpdate no longer drives the access-server list's visibility and
    /// SetGameplayHudVisible no longer resets it; the B key flips it.
    /// </summary>
    private bool debugAccessServerOverride = false;
    public QuestLogElement questLog;
    private CompassElement compassElement;
    SubstrateProgressElement substrateProgress;
    AccessServerProgressListElement accessServerProgressList;
    Label lifeSupportLabel;
    InteractionPromptElement wakeUpPrompt;
    TooltipManagerElement tooltipManager;
    public DebugHudPanelElement debugHudPanel;
    public StyleSheet gameStyle;
    /// <summary>
    /// Lets values saved under the old field name still load into pipeViewStyle.
    /// </summary>
    [FormerlySerializedAs("pipeCiewStyle")]
    public StyleSheet pipeViewStyle;

    bool pipeViewOn = false;

    public void Setup(bool mainMenu)
    {
        gameplayHudVisible = mainMenu;

        // instantiate main element
        uiRoot = GameObject.FindObjectOfType<ScreenUIHolder>().GetComponent<UIDocument>().rootVisualElement;

        // Clearing first means a repeated Setup call replaces gameStyle instead of stacking a
        // second copy.
        uiRoot.styleSheets.Clear();

        uiRoot.styleSheets.Add(gameStyle);

        // define corners
        var layer = uiRoot.Q<VisualElement>("CrossHairLayer");
        this.crosshairLeft = new VisualElement()
        {
            name = "crosshair-left"
        };
        crosshair = new CrosshairElement();
        this.crosshairRight = new VisualElement()
        {
            name = "crosshair-right"
        };
        // Adding in this order places the left panel, then the crosshair, then the right panel in
        // the layer.
        layer.Add(crosshairLeft);
        layer.Add(crosshair);
        layer.Add(crosshairRight);

        if (mainMenu)
        {
            // In menu mode the crosshair is hidden but still created, so the crosshair setters
            // below keep working.
            crosshair.style.display = DisplayStyle.None;
        }


        this.fullLeft = uiRoot.Q<VisualElement>("full-left");
        this.topLeft = uiRoot.Q<VisualElement>("top-left");

        if (!mainMenu)
        {
            inventoryList = new InventoryListElement();
            fullLeft.Add(inventoryList);
        }


        this.bottomLeft = uiRoot.Q<VisualElement>("bottom-left");

        this.topRight = uiRoot.Q<VisualElement>("top-right");
        this.fullRight = uiRoot.Q<VisualElement>("full-right");
        if (!mainMenu)
        {
            questLog = new QuestLogElement();
            fullRight.Add(questLog);
            // An empty label 10 units high spaces the quest log from the substrate progress panel.
            fullRight.Add(new Label()
            {
                style = { height = 10 }
            });
            substrateProgress = new SubstrateProgressElement();
            fullRight.Add(substrateProgress);

            accessServerProgressList = new AccessServerProgressListElement();
            fullRight.Add(accessServerProgressList);
        }
        this.bottomRight = uiRoot.Q<VisualElement>("bottom-right");

        if (!mainMenu)
        {
            tooltipManager = new TooltipManagerElement();
            // Tooltips sit in the panel to the right of the crosshair.
            crosshairRight.Add(tooltipManager);

            debugHudPanel = new DebugHudPanelElement();
            // Starts open or closed from the saved setting and is pinned to the bottom-right
            // corner with absolute positioning.
            debugHudPanel.visible = PiperMain.p.settings.debugHudPanelOpen;
            debugHudPanel.style.position = Position.Absolute;
            debugHudPanel.style.right = 0;
            debugHudPanel.style.bottom = 0;
            bottomRight.Add(debugHudPanel);
        }


        this.topCenter = uiRoot.Q<VisualElement>("top-center");
        if (!mainMenu)
        {
            compassElement = new CompassElement();
            topCenter.Add(compassElement);
            // No field holds the location display, so later methods find it by type with Q.
            topCenter.Add(new LocationDisplayElement());
        }

        this.bottomCenter = uiRoot.Q<VisualElement>("bottom-center");
        if (!mainMenu)
        {
            // Must run after bottomCenter is assigned, because BuildModeLabel adds to it and to
            // crosshairLeft.
            BuildModeLabel();
        }

        if (!mainMenu)
        {
            wakeUpPrompt = new InteractionPromptElement()
            {
                name = "prompt-wake-up",
                icon = Resources.Load<Sprite>("Glyphs/KeyboardMouse/keyboard_space")
            };
            wakeUpPrompt.setAction("Wake Up", true);
            // Starts hidden; ShowWakeUpPrompt and HideWakeUpPrompt switch it between Flex and
            // None.
            wakeUpPrompt.style.display = DisplayStyle.None;
            bottomCenter.Add(wakeUpPrompt);
        }
    }

    public void ShowWakeUpPrompt()
    {
        wakeUpPrompt.style.display = DisplayStyle.Flex;
    }

    public void HideWakeUpPrompt()
    {
        wakeUpPrompt.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Shows or hides only the gameplay elements; hiding also hides substrate progress and resets
    /// the access-server list unless the debug override is on.
    /// </summary>
    public void SetGameplayHudVisible(bool visible)
    {
        gameplayHudVisible = visible;
        DisplayStyle displayStyle = visible ? DisplayStyle.Flex : DisplayStyle.None;

        questLog.style.display = displayStyle;
        inventoryList.style.display = displayStyle;
        crosshair.style.display = displayStyle;

        // Q returns the first LocationDisplayElement in the tree, which is the one Setup added to
        // topCenter.
        var locationDisplay = uiRoot.Q<LocationDisplayElement>();
        locationDisplay.style.display = displayStyle;
        compassElement.style.display = displayStyle;

        if (!visible)
        {
            substrateProgress.SetVisible(false);
            if (!debugAccessServerOverride)
            {
                accessServerProgressList.ResetForRespawn();
            }
        }
    }

    /// <summary>
    /// Builds a hidden key/value row under parent and returns the value label, so the caller sets
    /// its text and must set the container's display to show it.
    /// </summary>
    Label CreateStatusReadout(string key, VisualElement parent)
    {
        var statusContainer = new VisualElement();
        statusContainer.AddToClassList("hud-status-readout");
        statusContainer.style.display = DisplayStyle.None;

        var label = new Label()
        {
            text = key,
        };
        label.AddToClassList("status-key");
        statusContainer.Add(label);

        var statTextLabel = new Label();
        statTextLabel.AddToClassList("status-value");
        statusContainer.Add(statTextLabel);

        parent.Add(statusContainer);

        return statTextLabel;
    }

    /// <summary>
    /// Under a minute the value is truncated and shown exactly, for example 45.7 gives "45
    /// seconds". Larger values round up and get a "&lt;" prefix: 90 gives Ceiling(1.5) = 2, so
    /// "&lt;2 minutes". 3600 reaches the hours branch as "&lt;1 hours", and 90000 is about 1.04
    /// days, so "&lt;2 days".
    /// </summary>
    public static string FormatStatusTime(float seconds)
    {
        if (seconds < 60)
        {
            return $"{(int)seconds} seconds";
        }
        else if (seconds < 60 * 60)
        {
            return $"<{(int)System.Math.Ceiling(seconds / 60)} minutes";
        }
        else if (seconds < 24 * 60 * 60)
        {
            return $"<{(int)System.Math.Ceiling(seconds / (60 * 60))} hours";
        }
        else
        {
            return $"<{(int)System.Math.Ceiling(seconds / (24 * 60 * 60))} days";
        }
    }

    
    /// <summary>
    /// Adds the mode label and three mouse prompts; ChangeModeText and the Change*Prompt methods
    /// find them later by these element names.
    /// </summary>
    void BuildModeLabel()
    {
        var modeLabel = new Label()
        {
            name = "mode-label"
        };
        modeLabel.AddToClassList("hudtext");
        bottomCenter.Add(modeLabel);

        InteractionPromptElement prompt;

        var icon = Resources.Load<Sprite>("Glyphs/KeyboardMouse/mouse_left");

        prompt = new InteractionPromptElement()
        {
            name = "prompt-left-click",
            icon = icon
        };
        crosshairLeft.Add(prompt);

        icon = Resources.Load<Sprite>("Glyphs/KeyboardMouse/mouse_right");

        prompt = new InteractionPromptElement()
        {
            name = "prompt-right-click",
            icon = icon
        };
        crosshairLeft.Add(prompt);

        icon = Resources.Load<Sprite>("Glyphs/KeyboardMouse/mouse_scroll_vertical");
        prompt = new InteractionPromptElement()
        {
            name = "prompt-scroll-wheel",
            icon = icon
        };
        crosshairLeft.Add(prompt);
    }

    


    public void doUpdate()
    {
        // Read once per call; the inventory loop below and the progress panels use this reference.
        var world = PiperMain.p.game.world;

        if (gameplayHudVisible)
        {
            foreach (InventoryItemPrototypeId id in inventoryItemIds)
            {
                // Unseen ids are skipped; a row already made for an id that later reads as unseen
                // stays as it was.
                if (world.data.inventory.getSeen(id))
                {
                    InventoryItemElement itemElement;

                    if (!inventoryItemElements.TryGetValue(id, out itemElement))
                    {
                        itemElement = new InventoryItemElement()
                        {
                            name = $"{id}-item",
                        };
                        inventoryList.Add(itemElement);
                        // The slide-in plays only when a row is first created, not on each
                        // refresh.
                        itemElement.SlideIn();
                        inventoryItemElements[id] = itemElement;
                    }

                    // Title and quantity are rewritten on every call, so count changes show
                    // without rebuilding the row.
                    itemElement.itemId = id;
                    itemElement.title = InventoryItemPrototypes.instance[id].name;

                    int quantity = world.data.inventory.getCount(id);
                    itemElement.quantity = quantity;
                }
            }
            inventoryList.UpdateElement();
            topCenter.Q<LocationDisplayElement>().UpdateElement();
            compassElement.UpdateElement(PiperMain.p.game.playerObject.characterCamera.transform, PiperMain.p.game.world.data.goalData.hasBeenToSubstrateMaker);

            questLog.update();

            // Read after questLog.update() in the same call, so it reflects this frame's quest
            // refresh.
            if (questLog.shouldShowSubstrateProgress)
            {
                substrateProgress.SetVisible(true);
                substrateProgress.UpdateElement(world);
            }
            else
            {
                substrateProgress.SetVisible(false);
            }

            accessServerProgressList.UpdateElement(world);
            if (!debugAccessServerOverride)
            {
                // Appears once any sector is discovered, unless the B-key override has taken
                // control.
                accessServerProgressList.SetVisible(accessServerProgressList.HasDiscoveredAnySector);
            }
        }

        // Checked outside the gameplay gate, so the debug toggle works even while the gameplay HUD
        // is hidden.
        if (InputFixed.GetKeyDown(KeyCode.B))
        {
            debugAccessServerOverride = !debugAccessServerOverride;
            accessServerProgressList.DebugToggleVisible();
        }

        // Runs on every call whatever gameplayHudVisible is.
        tooltipManager.update();

        // The panel exists only when Setup ran outside menu mode.
        if (debugHudPanel != null)
        {
            debugHudPanel.updateFromNetwork(PiperMain.p.game.networkManager);
            debugHudPanel.updateFromCamera(PiperMain.p.game.playerObject.characterCamera);
        }
    }

    /// <summary>
    /// Hides whole containers, including the crosshair, without changing gameplayHudVisible, so
    /// doUpdate keeps refreshing hidden elements.
    /// </summary>
    public void toggleHud()
    {
        visible = !visible;
        DisplayStyle displayStyle = visible ? DisplayStyle.Flex : DisplayStyle.None;

        topLeft.style.display = displayStyle;
        topRight.style.display = displayStyle;
        fullLeft.style.display = displayStyle;
        fullRight.style.display = displayStyle;
        topCenter.style.display = displayStyle;
        bottomLeft.style.display = displayStyle;
        bottomRight.style.display = displayStyle;
        bottomCenter.style.display = displayStyle;
        crosshairRight.style.display = displayStyle;
        crosshairLeft.style.display = displayStyle;
        crosshair.style.display = displayStyle;

    }

    public void ToggleInventoryNames()
    {
        inventoryList.ToggleNames();
    }

    /// <summary>
    /// After both are cleared, the next doUpdate recreates each seen item's row and plays its
    /// slide-in again.
    /// </summary>
    public void ResetInventoryDisplay()
    {
        inventoryList.ResetElement();
        inventoryItemElements.Clear();
    }

    public void ToggleQuestList(bool skip = false)
    {
        // queststate
        uiRoot.Q<QuestLogElement>().ToggleVisibility(skip);
    }

    public void SetLocation(string location)
    {
        // Stored uppercased, so for example "reactor" shows as "REACTOR".
        uiRoot.Q<LocationDisplayElement>().location = location.ToUpper();
    }


    public void SetSubLocation(string subLocation)
    {
        uiRoot.Q<LocationDisplayElement>().subLocation = subLocation.ToUpper();
    }

    public void ChangeModeText(string text)
    {
        bottomCenter.Q<Label>("mode-label").text = text;
    }

    /// <summary>
    /// The prompt is found by name on each call, and the defaults pass empty text, enabled and no
    /// hold interaction.
    /// </summary>
    public void ChangeLeftClickPrompt(string text = "", bool enabled = true, string errorMessage = "", bool isHoldInteraction = false)
    {
        crosshairLeft.Q<InteractionPromptElement>("prompt-left-click").setAction(text, enabled, errorMessage, isHoldInteraction);
    }

    public void ChangeRightClickPrompt(string text = "", bool enabled = true, string errorMessage = "", bool isHoldInteraction = false)
    {
        crosshairLeft.Q<InteractionPromptElement>("prompt-right-click").setAction(text, enabled, errorMessage, isHoldInteraction);
    }

    public void ChangeScrollWheelPrompt(string text = "", bool enabled = true, string errorMessage = "")
    {
        crosshairLeft.Q<InteractionPromptElement>("prompt-scroll-wheel").setAction(text, enabled, errorMessage);
    }

    public void ClearTooltip()
    {
        tooltipManager.ClearTooltip();
    }

    public void MarkTooltipDirty()
    {
        tooltipManager.MarkTooltipDirty();
    }

    /// <summary>
    /// The chosen sheet replaces whatever is on the root, so switching back with false restores
    /// gameStyle alone.
    /// </summary>
    public void SetPipeGUIStyle(bool pipeViewOn)
    {
        var style = uiRoot.styleSheets;

        style.Clear();

        style = uiRoot.styleSheets;

        style.Add(pipeViewOn ? pipeViewStyle : gameStyle);
    }

    /// <summary>
    /// Both values are just stored on the tooltip manager for its own update to use.
    /// </summary>
    public void SetTooltipValues(bool canTipThroughWalls, float tipViewDistance)
    {
        tooltipManager.canTipThroughWalls = canTipThroughWalls;
        tooltipManager.tipViewDistance = tipViewDistance;
    }

    public CrosshairElement GetCrosshair()
    {
        return crosshair;
    }

    /// <summary>
    /// The crosshair setters only pass values through, and the crosshair exists in both menu and
    /// gameplay modes.
    /// </summary>
    public void SetCrosshairSprite(Sprite sprite)
    {
        crosshair.sprite = sprite;
    }

    public void SetCrosshairImageSize(float size)
    {
        crosshair.imageSize = size;
    }

    public void SetCrosshairSquareSize(float size)
    {
        crosshair.squareSize = size;
    }

    public void SetCrosshairStyle(CrosshairStyle style)
    {
        crosshair.SetStyle(style);
    }

    public void SetCrosshairProgress(float progress)
    {
        crosshair.SetProgress(progress);
    }

    public void ClearCrosshairProgress()
    {
        crosshair.ClearProgress();
    }
}
