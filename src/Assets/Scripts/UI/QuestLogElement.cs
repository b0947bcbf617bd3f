/*
 * Shows the current objective as a heading plus checklist items, rebuilt on each update from world
 * props, goal data, inventory and research, and sets the music state from the same pass. update
 * runs updateInner, which walks an ordered chain of stage methods; each either reports its stage
 * as passed, advancing mainQuestStage when its goal is met, and returns false, or fills the
 * heading and items and returns true to end the chain. When the heading changes, update puts the
 * old content back and lets AnimateObjectiveChange swap the new content in on a DOTween sequence.
 * ToggleVisibility and that animation share one sequence, so starting either kills the other.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine.UIElements;
using static Piper.MusicManager;

public class QuestLogElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<QuestLogElement>
    {
    }

    /// <summary>
    /// Each of ToggleVisibility and AnimateObjectiveChange kills this sequence before building a
    /// new one, so at most one of the two animations is scheduled at a time.
    /// </summary>
    private Sequence _tween;

    Label heading;
    /// <summary>
    /// Holds the state ToggleVisibility last moved to; it starts false, matching the "offscreen"
    /// class the constructor adds, so the first toggle shows the log.
    /// </summary>
    bool onScreen;

    /// <summary>
    /// Next pool slot for addQuestItem to fill; updateInner resets it to 0 so each rebuild refills
    /// the pool from the top.
    /// </summary>
    int questItemsIndex = 0;
    /// <summary>
    /// Pool of item elements that only grows; slots past questItemsIndex are hidden rather than
    /// removed, so a shorter list reuses the same elements.
    /// </summary>
    private List<QuestItemElement> questItems = new List<QuestItemElement>();

    /// <summary>
    /// Becomes true only once updateInner gets past the first three stages; every rebuild resets it
    /// to false first.
    /// </summary>
    public bool shouldShowSubstrateProgress = false;
    /// <summary>
    /// Set in questOpenHackSpikeDoor when more than three such doors are open; update compares it
    /// with its earlier value to choose between the first-track and playing music states.
    /// </summary>
    public bool musicStarted = false;

    // Set while an objective change is animating; update skips rebuilding meanwhile
    private bool _isTransitioning;

    /// <summary>
    /// Snapshot of one pooled item, used both to put back the old visuals while an objective change
    /// animates and to carry the new ones into that animation.
    /// </summary>
    private struct ItemState
    {
        public string title;
        public string description;
        public bool completed;
        public bool visible;
    }

    /// <summary>
    /// Resolved through the global game object on every access, so each call sees the current
    /// world.
    /// </summary>
    private World world => PiperMain.p.game.world;

    /// <summary>
    /// Adds the fixed header and an empty heading first; quest items are appended after these two
    /// labels as addQuestItem grows the pool.
    /// </summary>
    public QuestLogElement()
    {
        var objectivesHeader = new Label
        {
            text = "OBJECTIVES"
        };
        objectivesHeader.AddToClassList("objectives-header");
        Add(objectivesHeader);

        heading = new Label
        {
            text = "",
            name = "quest-heading"
        };
        heading.AddToClassList("hudtext-large-bold");
        Add(heading);

        _tween = DOTween.Sequence();
        // Starts hidden; the first update that produces a heading calls ToggleVisibility to bring
        // it on screen.
        AddToClassList("offscreen");
    }

    private void SetHeading(string text)
    {
        // The heading is stored upper-cased, so the text comparisons in update are always between
        // upper-cased strings.
        heading.text = text.ToUpper();
    }

    private void addQuestItem(string title, string description = "", bool completed = false)
    {
        // The pool grows only when every existing element is already used in this rebuild; for
        // example, the six-item second-substrate stage leaves six elements that a later two-item
        // stage reuses, hiding the other four.
        if (questItemsIndex >= questItems.Count)
        {
            var newItem = new QuestItemElement();
            questItems.Add(newItem);
            Add(newItem);
        }

        var questItem = questItems[questItemsIndex];
        questItem.title = title;
        questItem.description = description;
        questItem.setCompleted(completed);
        // Display must be switched back on here because updateInner hid every pooled item before
        // the rebuild.
        questItem.style.display = DisplayStyle.Flex;
        questItemsIndex++;
    }

    /// <summary>
    /// When the player's data is at mainQuestStage == fromStage, advances to
    /// fromStage + 1.
    /// </summary>
    private void AdvanceMainQuestStage(int fromStage)
    {
        // Only moves forward from the exact expected stage, so a repeated call, or a call once the
        // stage is already higher, leaves the value unchanged.
        if (world.data.goalData.mainQuestStage == fromStage)
        {
            world.data.goalData.mainQuestStage = fromStage + 1;
        }
    }

    // ----------------------------------------------------------------
    //  Transition animation
    // ----------------------------------------------------------------

    private List<ItemState> SaveItemStates()
    {
        // Captures every pooled element, hidden ones included, so the list length equals the pool
        // size at the moment of the call.
        var states = new List<ItemState>();
        foreach (var qi in questItems)
        {
            states.Add(new ItemState
            {
                title = qi.title,
                description = qi.description,
                completed = qi.isCompleted,
                visible = qi.style.display == DisplayStyle.Flex
            });
        }

        return states;
    }

    private void RestoreItemStates(List<ItemState> states)
    {
        // Pool entries beyond the snapshot were created by the rebuild that ran after it was
        // taken, so they are hidden until the animation reveals them.
        for (int i = 0; i < questItems.Count; i++)
        {
            if (i < states.Count)
            {
                questItems[i].title = states[i].title;
                questItems[i].description = states[i].description;
                questItems[i].setCompleted(states[i].completed);
                questItems[i].style.display = states[i].visible ? DisplayStyle.Flex : DisplayStyle.None;
            }
            else
            {
                questItems[i].style.display = DisplayStyle.None;
            }
        }
    }

    private void AnimateObjectiveChange(string newHeading, List<ItemState> newItems)
    {
        // Kills whatever sequence was running, a visibility toggle included, before scheduling the
        // new one.
        _tween?.Kill();
        _tween = DOTween.Sequence();

        // Callbacks are inserted at absolute times; with three visible items, slide-outs fire at
        // 0, 0.08 and 0.16s, t ends at 0.24, the content swap happens at 0.79, two new visible
        // items come on screen at 0.94 and 1.02, and the transition flag clears at 1.65.
        float t = 0f;
        const float stagger = 0.08f;
        const float itemOutDuration = 0.55f;
        const float itemInDuration = 0.55f;

        // 1. Slide visible items off-screen, staggered
        foreach (var qi in questItems)
        {
            if (qi.style.display == DisplayStyle.Flex)
            {
                var captured = qi;
                _tween.InsertCallback(t, () => { captured.SetOffScreen(); });
                t += stagger;
            }
        }

        // 2. Wait for items to clear, then update data
        float headingClearTime = t + itemOutDuration;
        // At the swap point the heading changes and each item with a visible new state is shown
        // but marked off screen at once, ready for the staggered callbacks below; every other item
        // is hidden.
        _tween.InsertCallback(headingClearTime, () =>
        {
            // Apply new heading
            SetHeading(newHeading);

            // Apply new item states
            for (int i = 0; i < questItems.Count; i++)
            {
                if (i < newItems.Count && newItems[i].visible)
                {
                    questItems[i].title = newItems[i].title;
                    questItems[i].description = newItems[i].description;
                    questItems[i].setCompleted(newItems[i].completed);
                    questItems[i].style.display = DisplayStyle.Flex;
                    questItems[i].SetOffScreen();
                }
                else
                {
                    questItems[i].style.display = DisplayStyle.None;
                }
            }
        });

        // 3. Slide new items in, staggered after heading clears
        float itemInStart = headingClearTime + 0.15f;
        // Only visible new items advance this counter, so hidden entries in newItems add no gaps
        // to the stagger.
        int newVisibleItemCount = 0;
        for (int i = 0; i < newItems.Count; i++)
        {
            if (newItems[i].visible)
            {
                int capturedIndex = i;
                float slideTime = itemInStart + newVisibleItemCount * stagger;
                _tween.InsertCallback(slideTime, () =>
                {
                    // The pool never shrinks and newItems was taken from it, so the index stays in
                    // range.
                    if (capturedIndex < questItems.Count)
                    {
                        questItems[capturedIndex].SetOnScreen();
                    }
                });
                newVisibleItemCount++;
            }
        }

        float totalDuration = itemInStart + newVisibleItemCount * stagger + itemInDuration;
        // Clearing the flag lets update rebuild again; until then update skips updateInner, so
        // stage progress and the music flag are not re-evaluated during the transition.
        _tween.InsertCallback(totalDuration, () => { _isTransitioning = false; });

        _tween.Play();
    }

    // ----------------------------------------------------------------
    //  Update
    // ----------------------------------------------------------------

    public void update()
    {
        // Read before updateInner resets musicStarted, so the music logic below can tell a change
        // from false to true apart from a steady true.
        var wasStarted = musicStarted;

        // While an objective change is animating, no rebuild happens and musicStarted keeps the
        // value from the last rebuild.
        if (!_isTransitioning)
        {
            // Snapshot taken before updateInner overwrites the heading and items in place.
            var oldHeading = heading.text;
            var oldItems = SaveItemStates();

            updateInner();

            var newHeading = heading.text;

            // Every path through updateInner ends in a stage that sets a non-empty heading, so the
            // first update always takes this branch and shows the log.
            if (oldHeading == "" && newHeading != "")
            {
                ToggleVisibility();
            }
            else if (oldHeading != "" && newHeading != oldHeading)
            {
                // Capture the rebuilt content, then put the old heading and items back so the swap
                // happens mid-animation; when the heading is unchanged this branch is skipped and
                // rebuilt items, such as a newly ticked one, show at once.
                var updatedItems = SaveItemStates();

                heading.text = oldHeading;
                RestoreItemStates(oldItems);

                // Set before starting the animation so later update calls skip rebuilding until
                // the sequence's final callback clears it.
                _isTransitioning = true;
                AnimateObjectiveChange(newHeading, updatedItems);
            }
        }

        if (musicStarted)
        {
            if (!wasStarted)
            {
                // A false-to-true change requests the first track; a steady true requests Playing,
                // and false requests Stopped, on every call.
                PiperMain.p.game.musicManager.setState(MusicState.PlayFirstTrack);
            }
            else
            {
                PiperMain.p.game.musicManager.setState(MusicState.Playing);
            }
        }
        else
        {
            PiperMain.p.game.musicManager.setState(MusicState.Stopped);
        }
    }

    public void ToggleVisibility(bool skip = false)
    {
        // Kills any running sequence, including an objective change in progress.
        _tween?.Kill();
        _tween = DOTween.Sequence();

        // Flips rather than sets, so each call reverses the previous one.
        onScreen = !onScreen;

        if (onScreen)
        {
            _tween.AppendCallback(SetOnScreen);
            // Items come on screen in child order after the log itself, each preceded by a 0.5s
            // pause unless skip is set; hidden pooled items are included, so three pooled items
            // take 1.5s.
            foreach (var child in hierarchy.Children())
            {
                if (child is QuestItemElement)
                {
                    if (!skip) _tween.AppendInterval(0.5f);

                    _tween.AppendCallback(() => { (child as QuestItemElement).SetOnScreen(); });
                }
            }

            _tween.Play();
        }
        else
        {
            // Hiding runs in reverse child order, items first and the log last, each item followed
            // by a 0.5s pause unless skip is set.
            foreach (var child in hierarchy.Children().Reverse())
            {
                if (child is QuestItemElement)
                {
                    _tween.AppendCallback(() => { (child as QuestItemElement).SetOffScreen(); });
                    if (!skip) _tween.AppendInterval(0.5f);
                }
            }

            _tween.AppendCallback(SetOffScreen);
            _tween.Play();
        }
    }

    public void SetOffScreen()
    {
        AddToClassList("offscreen");
    }

    public void SetOnScreen()
    {
        RemoveFromClassList("offscreen");
    }

    private void updateInner()
    {
        // Hide every pooled item; the stage that claims this rebuild shows again only the ones it
        // fills.
        for (var i = 0; i < questItems.Count; i++)
        {
            questItems[i].style.display = DisplayStyle.None;
        }

        questItemsIndex = 0;
        shouldShowSubstrateProgress = false;
        musicStarted = false;

        // A stage that is passed or just completed returns false and lets the next one run, so one
        // call can advance mainQuestStage several steps; at stage 0 with three doors open and all
        // four pipes connected, it reaches 2 in the same call.
        if (questOpenHackSpikeDoor())
        {
            return;
        }

        if (questReplaceBrokenPipes())
        {
            return;
        }

        if (questGoToSubstrateMaker())
        {
            return;
        }

        // Reached only once the stage is past the first three objectives.
        shouldShowSubstrateProgress = true;

        if (questSecondSubstrate())
        {
            return;
        }

        if (questCrackMaintenanceServer())
        {
            return;
        }

        if (questMaintLevelOne())
        {
            return;
        }

        if (questOverlook())
        {
            return;
        }


        if (questMainQuest())
        {
            return;
        }

        // questVictory always returns true, so it ends the chain once every earlier stage is
        // passed.
        if (questVictory())
        {
            return;
        }
    }

    private bool questOpenHackSpikeDoor()
    {
        // Counted on every rebuild before the stage check, so the music flag is still evaluated
        // after this objective is passed.
        int openedHackSpikeDoors = getOpenedHackSpikeDoorCount();
        if (openedHackSpikeDoors > 3)
        {
            musicStarted = true;
        }

        if (world.data.goalData.mainQuestStage > 0)
        {
            return false;
        }

        // Three or more such doors open completes the stage, while the first checklist item ticks
        // as soon as one is open.
        if (openedHackSpikeDoors > 2)
        {
            AdvanceMainQuestStage(0);
            return false;
        }

        SetHeading("Waking up");

        addQuestItem("Leave the cryogenic storage room", "", openedHackSpikeDoors > 0);
        addQuestItem("Pass through decontamination", "", ShowerBypassed());

        return true;
    }

    private bool questReplaceBrokenPipes()
    {
        if (world.data.goalData.mainQuestStage > 1)
        {
            return false;
        }

        // Only the pipe count advances this stage; the hatch item ticks at five opened (more than
        // four) but does not gate it.
        if (PipePuzzleCount() == 4)
        {
            AdvanceMainQuestStage(1);
            return false;
        }

        int openedHackSpikeDoors = getOpenedHackSpikeDoorCount();

        SetHeading("Escape the Hab");

        addQuestItem("Open service hatches (" + HabHatchesOpened() + "/5)", "", HabHatchesOpened() > 4);
        addQuestItem("Build pipe connections (" + PipePuzzleCount() + "/4)",
            "",
            PipePuzzleCount() == 4);

        return true;
    }

    private bool questGoToSubstrateMaker()
    {
        if (world.data.goalData.mainQuestStage > 2)
        {
            return false;
        }

        // Both visiting the maker and having seen a Substrate in the inventory are needed to
        // advance.
        if (world.data.goalData.hasBeenToSubstrateMaker &&
            world.data.inventory.getSeen(InventoryItemPrototypeId.Substrate))
        {
            AdvanceMainQuestStage(2);
            return false;
        }

        SetHeading("Unlock tech");

        addQuestItem("Go to the substrate maker",
            "",
            world.data.goalData.hasBeenToSubstrateMaker);
        addQuestItem("Take the Tech Substrate",
            "",
            world.data.inventory.getSeen(InventoryItemPrototypeId.Substrate));

        return true;
    }

    private bool questSecondSubstrate()
    {
        if (world.data.goalData.mainQuestStage > 3)
        {
            return false;
        }

        // Advances once more than one Substrate has been claimed; the other five items are
        // guidance and do not gate the stage.
        if (world.data.goalData.substratesClaimed > 1)
        {
            AdvanceMainQuestStage(3);
            return false;
        }

        SetHeading("The second Substrate");

        addQuestItem("Find Data Bypass", "", AnyDataPanelUpgraded());
        addQuestItem("Build the Machine Modification Research node", "", AnyResearchNodeBuilt());
        addQuestItem("Connect the Research node", "Make sure to insert a Substrate.",
            world.data.researchData.getUnlocked(ResearchId.MachineModification));
        addQuestItem("Upgrade the Substrate Maker", "", AnySubstrateMakerUpgraded());
        addQuestItem("Overclock the substrate maker", "Each overclocker that is connected will speed up the process of making a Substrate.", getSatisfiedOverclockers() > 0);
        addQuestItem("Get a second Substrate", "", world.data.goalData.substratesClaimed > 1);

        return true;
    }

    private bool questCrackMaintenanceServer()
    {
        if (world.data.goalData.mainQuestStage > 4)
        {
            return false;
        }

        // Only cracking the server advances; "Find the Server room" ticks when any Registry-sector
        // door other than a hatch is open.
        if (world.IsAccessServerCracked(SectorId.Maintenance))
        {
            AdvanceMainQuestStage(4);
            return false;
        }

        SetHeading("Want it done right?");

        addQuestItem("Research Vent Deconstruction", "", world.data.researchData.getUnlocked(ResearchId.VentDeconstruction));
        addQuestItem("Find the Server room", "", getOpenedDoorCount(SectorId.Registry) > 0);
        addQuestItem("Crack the Maintenance Access Server", "", world.IsAccessServerCracked(SectorId.Maintenance));

        return true;
    }

    private bool questMaintLevelOne()
    {
        if (world.data.goalData.mainQuestStage > 5)
        {
            return false;
        }

        // Needs both a Hack Spike seen in the inventory and Maintenance access of at least 1; the
        // garage-door item does not gate it.
        if (world.data.inventory.getSeen(InventoryItemPrototypeId.HackSpike) &&
            world.getSectorAccessLevel(SectorId.Maintenance) > 0)
        {
            AdvanceMainQuestStage(5);
            return false;
        }

        SetHeading("Fill your toolbox");

        addQuestItem("Reach Maintenance Access 1", "Build a Decrypter at the Access Server",
            world.getSectorAccessLevel(SectorId.Maintenance) > 0);
        addQuestItem("Open up the second workshop", "",
            getOpenedGarageDoorCount(SectorId.Maintenance) > 0);
        addQuestItem("Craft a Hack spike", "Hack Spikes can be crafted in a Keysmith.",
            world.data.inventory.getSeen(InventoryItemPrototypeId.HackSpike));

        return true;
    }

    private bool questOverlook()
    {
        if (world.data.goalData.mainQuestStage > 6)
        {
            return false;
        }

        // Only reaching the overlook advances; the Maintenance Access 2 item does not gate it.
        if (world.data.goalData.hasBeenToOverlook)
        {
            AdvanceMainQuestStage(6);
            return false;
        }

        SetHeading("Find out what is wrong");

        addQuestItem("Reach Maintenance Access 2", "",
            world.getSectorAccessLevel(SectorId.Maintenance) > 1);
        addQuestItem("Reach the Nexus overlook", "", world.data.goalData.hasBeenToOverlook);

        return true;
    }

    private bool questMainQuest()
    {
        if (world.data.goalData.mainQuestStage > 7)
        {
            return false;
        }

        // All three sectors need access level 3 or higher, the same test that ticks the single
        // item.
        if (world.getSectorAccessLevel(SectorId.Fabrication) > 2 &&
            world.getSectorAccessLevel(SectorId.Storage) > 2 &&
            world.getSectorAccessLevel(SectorId.Cryogenics) > 2)
        {
            AdvanceMainQuestStage(7);
            return false;
        }

        SetHeading("Get a closer look");

        addQuestItem("Access the Nexus", "Find and hack all Access Servers.",
            world.getSectorAccessLevel(SectorId.Fabrication) > 2 &&
            world.getSectorAccessLevel(SectorId.Storage) > 2 &&
            world.getSectorAccessLevel(SectorId.Cryogenics) > 2);

        return true;
    }

    private bool questVictory()
    {
        // No stage check and no advance, so stage 8 and above always end here.
        SetHeading("Thank you for playing");

        addQuestItem("Send us your save to help with testing");

        return true;
    }

    /// <summary>
    /// Scans every allocated prop slot: hab panels of types 1, 2, 3 and 8 count when multi-part
    /// slot 0 is collected, type 4 when slot 1 is; questReplaceBrokenPipes runs this full scan
    /// twice per rebuild.
    /// </summary>
    private unsafe int HabHatchesOpened()
    {
        var openedCount = 0;
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated)
            {
                if (prop->prototypeId == PropPrototypeId.HabPanel1 ||
                    prop->prototypeId == PropPrototypeId.HabPanel2 ||
                    prop->prototypeId == PropPrototypeId.HabPanel3 ||
                    prop->prototypeId == PropPrototypeId.HabPanel8)
                {
                    if (prop->data.multiPart.getCollected(0))
                    {
                        ++openedCount;
                    }
                }

                if (prop->prototypeId == PropPrototypeId.HabPanel4)
                {
                    if (prop->data.multiPart.getCollected(1))
                    {
                        ++openedCount;
                    }
                }
            }
        }

        return openedCount;
    }

    /// <summary>
    /// True as soon as any HabPanel5 has upgrade slot 0 set.
    /// </summary>
    private unsafe bool ShowerBypassed()
    {
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated)
            {
                if (prop->prototypeId == PropPrototypeId.HabPanel5)
                {
                    if (prop->getUpgraded(0))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Sums satisfied nodes over the first four node slots of each HabPanel3 found.
    /// </summary>
    private unsafe int PipePuzzleCount()
    {
        var count = 0;

        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated)
            {
                if (prop->prototypeId == PropPrototypeId.HabPanel3)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        var node = world.get(prop->getNode(j));
                        if (node->satisfied)
                        {
                            count++;
                        }
                    }
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Counts open doors of six door types, hatches included; SectorId.None counts doors in any
    /// sector, any other value only that sector.
    /// </summary>
    private unsafe int getOpenedHackSpikeDoorCount(SectorId neededSector = SectorId.None)
    {
        var openCount = 0;
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated)
            {
                switch (prop->prototypeId)
                {
                    case PropPrototypeId.DoorSingleItem:
                    case PropPrototypeId.DoorMaint:
                    case PropPrototypeId.DoorGarageItem:
                    case PropPrototypeId.DoorHatch:
                    case PropPrototypeId.DoorSingleGlass:
                    case PropPrototypeId.DoorTriplePanel:
                        if (prop->data.door.doorOpen)
                        {
                            if (neededSector == SectorId.None || prop->data.door.sector == neededSector)
                            {
                                openCount++;
                            }
                        }

                        break;
                }
            }
        }

        return openCount;
    }

    /// <summary>
    /// Same scan and sector filter as getOpenedHackSpikeDoorCount but without hatch doors.
    /// </summary>
    private unsafe int getOpenedDoorCount(SectorId neededSector = SectorId.None)
    {
        var openCount = 0;
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated)
            {
                switch (prop->prototypeId)
                {
                    case PropPrototypeId.DoorSingleItem:
                    case PropPrototypeId.DoorMaint:
                    case PropPrototypeId.DoorGarageItem:
                    case PropPrototypeId.DoorSingleGlass:
                    case PropPrototypeId.DoorTriplePanel:
                        if (prop->data.door.doorOpen)
                        {
                            if (neededSector == SectorId.None || prop->data.door.sector == neededSector)
                            {
                                openCount++;
                            }
                        }

                        break;
                }
            }
        }

        return openCount;
    }

    /// <summary>
    /// Counts only open garage-item doors, with the same sector filter.
    /// </summary>
    private unsafe int getOpenedGarageDoorCount(SectorId neededSector = SectorId.None)
    {
        var openCount = 0;
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated &&
                prop->prototypeId == PropPrototypeId.DoorGarageItem)
            {
                if (prop->data.door.doorOpen)
                {
                    if (neededSector == SectorId.None || prop->data.door.sector == neededSector)
                    {
                        openCount++;
                    }
                }
            }
        }

        return openCount;
    }

    /// <summary>
    /// True if any DataPanel has upgrade slot 0 set.
    /// </summary>
    private unsafe bool AnyDataPanelUpgraded()
    {
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated)
            {
                if (prop->prototypeId == PropPrototypeId.DataPanel)
                {
                    if (prop->getUpgraded(0))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True once any ResearchNode occupies an allocated slot, whatever its state.
    /// </summary>
    private unsafe bool AnyResearchNodeBuilt()
    {
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated && prop->prototypeId == PropPrototypeId.ResearchNode)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True if any SubstrateMaker has upgrade slot 0 set.
    /// </summary>
    private unsafe bool AnySubstrateMakerUpgraded()
    {
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated && prop->prototypeId == PropPrototypeId.SubstrateMaker)
            {
                if (prop->getUpgraded(0))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Counts EndGoalSink props whose first node is satisfied.
    /// </summary>
    private unsafe int getSatisfiedOverclockers()
    {
        int satisfiedOverclockers = 0;
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated && prop->prototypeId == PropPrototypeId.EndGoalSink)
            {
                var node = world.get(prop->getNode(0));
                if (node->satisfied)
                {
                    satisfiedOverclockers++;
                }
            }
        }

        return satisfiedOverclockers;
    }
}
