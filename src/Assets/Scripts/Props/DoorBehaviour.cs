/*
 * Base behaviour for door props that mirrors the door's simulation data into Unity visuals and
 * handles direct opening. resetVisualisation sets indicators, control panels and sector materials
 * in one pass, while Update refreshes the open, hack and access indicators every frame. A
 * direct-open door is interacted with through IInteractable, which queues an OpenDoorData input
 * action instead of changing door state itself. ErrorMessage decides both whether that action is
 * enabled and whether the highlight shows as ready, and tooltips are built only while the door is
 * closed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

[SelectionBase]
public abstract class DoorBehaviour : PropBehaviour, IInteractable, IGetHighlighted
{
    public  BaseIndicator doorAnimIndicator;
    public  BaseIndicator doorAccessPossibleIndicator;
    public  BaseStep accessStateIndicator;
    public Material[]     sectorMaterials;
    public  GameObject[]  panelObjects;
    public  SectorId      _editorOnlySector           = SectorId.None;
    public  int           _editorOnlyAccessLevel;
    public  bool          _editorOnlyDoorStartsOpen;
    public  InventoryItemPrototypeId  _editorOnlyRequiredItem = InventoryItemPrototypeId.HackSpike;

    public HologramObject highlight;
    public BaseIndicator openIndicator;
    public GameObject directOpenObject; // if door opens directly, the enabled control panel needs to be assigned here

    DoorTooltip    _doorTooltip;
    ItemInfoTooltip _itemTooltip;

    protected DoorBehaviour(PropPrototypeId propPrototypeId) : base(propPrototypeId)
    {
    }
    /// <summary>
    /// Maps legacy research to a sector and access level. Base or None keeps the editor values,
    /// TemperatureSplitting becomes Cryogenics level 1, and any other research also falls back to
    /// the editor values.
    /// </summary>
    public static (SectorId, int) ResolveEditorAccess(ResearchId legacyResearch, SectorId editorSector, int editorAccessLevel)    
    {    
        if (legacyResearch == ResearchId.Base || legacyResearch == ResearchId.None)    
        {    
            return (editorSector, editorAccessLevel);    
        }    

        switch (legacyResearch)    
        {
            case ResearchId.TemperatureSplitting:    
                // Door uses: TemperatureSplitting blueprint + TemperatureControl research    
                return (SectorId.Cryogenics, 1);    
            default:
                return (editorSector, editorAccessLevel);    
        }
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        // Copy open-ness
        bool open = propHandle.p->data.door.doorOpen;
        // Unlike in Update, skip: true is passed for the indicators set during a reset.
        doorAnimIndicator.SetState(open, skip: true);


        SectorId sector = propHandle.p->data.door.sector;

        if (directOpenObject != null)
            directOpenObject.SetActive(propHandle.p->data.door.opensDirectly);

        openIndicator?.SetState(false, skip: true);

        if (doorAccessPossibleIndicator != null)
        {
            doorAccessPossibleIndicator.SetState(
                propHandle.p->data.door.hasSufficientAccess(PiperMain.p.game.world), skip: true
            );
        }

        if (accessStateIndicator != null)
        {
            // State 2 means open, 1 means closed with enough access, and 0 means closed without
            // it; Init is then called on the step.
            accessStateIndicator.state = ComputeAccessState();
            accessStateIndicator.Init();
        }

        if (highlight != null)
        {
            highlight.SetState(false);
            highlight.HologramVisibility(false);
        }

        // Configuration for panels
        if (panelObjects != null)
        {
            // Panel 1
            if (panelObjects.Length > 0 && panelObjects[0] != null)
            {
                // The panel's position and rotation come from door data and are applied only when
                // the panel is active.
                bool panel1Active = propHandle.p->data.door.panel1Active;
                panelObjects[0].SetActive(panel1Active);
                if (panel1Active)
                {
                    panelObjects[0].transform.localPosition = propHandle.p->data.door.panel1Pos;
                    panelObjects[0].transform.localEulerAngles = propHandle.p->data.door.panel1Rot;
                }
            }

            // Panel 2
            if (panelObjects.Length > 1 && panelObjects[1] != null)
            {
                bool panel2Active = propHandle.p->data.door.panel2Active;
                panelObjects[1].SetActive(panel2Active);
                if (panel2Active)
                {
                    panelObjects[1].transform.localPosition = propHandle.p->data.door.panel2Pos;
                    panelObjects[1].transform.localEulerAngles = propHandle.p->data.door.panel2Rot;
                }
            }

            // Apply sector material to both panels
            if (sector != SectorId.None && sectorMaterials.Length > (int)sector)
            {
                // The sector value indexes sectorMaterials directly, so the array order must
                // follow SectorId. The Length check skips sectors that have no material.
                Material sectorMat = sectorMaterials[(int)sector];
                if (panelObjects.Length > 0 && panelObjects[0] != null)
                    panelObjects[0].GetComponent<DoorControlPanel>().SetSectorMaterial(sectorMat);
                if (panelObjects.Length > 1 && panelObjects[1] != null)
                    panelObjects[1].GetComponent<DoorControlPanel>().SetSectorMaterial(sectorMat);
            }
        }

        if (propHandle.p->data.door.opensDirectly && directOpenObject != null && sector != SectorId.None)
        {
            DoorControlPanel dcp = directOpenObject.GetComponent<DoorControlPanel>();
            if (dcp != null)
            {
                Material sectorMat = sectorMaterials[(int)sector];
                dcp.SetSectorMaterial(sectorMat);
            }
        }


        // Apply sector material to door frame parts
        if (sector != SectorId.None && sectorMaterials.Length > (int)sector)
        {
            Material sectorMat = sectorMaterials[(int)sector];
            // The inactive flag is not passed, so only active children get the sector material.
            DoorSectorMaterialChanger[] changers = GetComponentsInChildren<DoorSectorMaterialChanger>();
            foreach (DoorSectorMaterialChanger changer in changers)
            {
                changer.SetMaterial(sectorMat);
            }
        }
    }

    public override unsafe void Update()
    {
        // Assigns the door status indicator's state to the door state
        bool open = propHandle.p->data.door.doorOpen;
        doorAnimIndicator.SetState(open);

        // The open indicator lights only for a door that needs an item and is open.
        if (openIndicator != null)
            openIndicator.SetState(propHandle.p->data.door.requiredItem != InventoryItemPrototypeId.None && open);

        if (doorAccessPossibleIndicator != null)
        {
            doorAccessPossibleIndicator.SetState(
                propHandle.p->data.door.hasSufficientAccess(PiperMain.p.game.world)
            );
        }

        accessStateIndicator?.SetState(ComputeAccessState());
    }

    private unsafe int ComputeAccessState()
    {
        // Open takes precedence over access; for example, an open door without access still
        // returns 2.
        if (propHandle.p->data.door.doorOpen) return 2;

        return propHandle.p->data.door.hasSufficientAccess(PiperMain.p.game.world) ? 1 : 0;
    }

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        // Doors that need an item are labelled Hack; all others are labelled Open.
        text = propHandle.p->data.door.requiredItem == InventoryItemPrototypeId.None ? "Open" : "Hack";

        errorMessage = ErrorMessage();
        // The action is enabled only when ErrorMessage returns an empty string.
        actionEnabled = errorMessage == "";
    }

    public unsafe string ErrorMessage()
    {
        // Access is checked first, so a door lacking both access and the item reports only
        // insufficient access.
        if (propHandle.p->data.door.hasSufficientAccess(PiperMain.p.game.world) == false)
        {
            return "Insufficient access";
        }

        InventoryItemPrototypeId requiredItem = propHandle.p->data.door.requiredItem;
        string required = "";
        if (requiredItem != InventoryItemPrototypeId.None)
        {
            required = InventoryItemPrototypes.instance[requiredItem].name;
        }
        // Any count above zero in the world inventory passes the check; the message asks for one
        // unit.
        if (requiredItem != InventoryItemPrototypeId.None &&
            PiperMain.p.game.world.data.inventory.getCount(requiredItem) == 0)
        {
            return $"Requires 1x {required}";
        }

        return "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        OpenDoorData inputActionData = new OpenDoorData {
            prop = new PropNetworkIdentifier(this)
        };
        // The door does not open here; the input action manager applies the queued action. The
        // tooltip is marked dirty so that it is rebuilt with the new state.
        PiperMain.p.game.inputActionManager.add(inputActionData);
        UnityEngine.Object.FindAnyObjectByType<GameHud>().MarkTooltipDirty();
    }

    public unsafe bool IsHighlightable(InteractionMode interactionMode)
    {
        // Only finger interaction highlights, and only on closed direct-open doors. IsInteractable
        // applies the same door checks without the finger check.
        return interactionMode is FingerInteraction
               && propHandle.p->data.door.opensDirectly
               && propHandle.p->data.door.doorOpen == false;
    }

    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        return propHandle.p->data.door.opensDirectly
               && propHandle.p->data.door.doorOpen == false;
    }

    public override unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // Refund requests are answered before the normal check and return only the refund tooltip.
        if (requestedTags.HasFlag(TooltipRequestTags.PropRefund))
        {
            if (IsRefundable == false)
                return new List<VisualElement>();

            return new List<VisualElement> { PropRefundInfoTooltip.Create(propHandle) };
        }


        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return new List<VisualElement>();


        // Cleared before building so that updateTooltips never refreshes a tooltip from an earlier
        // build, including when the door is open and nothing is built.
        _doorTooltip = null;
        _itemTooltip = null;

        var elements = new List<VisualElement>();

        if (propHandle.p->data.door.doorOpen)
        {
            return elements;
        }

        // A door counts as locked only with a sector and a positive access level; level 0 means no
        // lock.
        bool isLocked = propHandle.p->data.door.sector != SectorId.None && propHandle.p->data.door.accessLevel > 0;
        bool hasRequirement = propHandle.p->data.door.requiredItem != InventoryItemPrototypeId.None;

        if (isLocked || hasRequirement)
        {
            _doorTooltip = DoorTooltip.Create(propHandle);
            elements.Add(_doorTooltip);
        }
        if (hasRequirement)
        {
            _itemTooltip = ItemInfoTooltip.Create(propHandle.p->data.door.requiredItem);
            elements.Add(_itemTooltip);
        }

        return elements;
    }

    public override void updateTooltips(TooltipRequestTags requestedTags)
    {
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return;

        // Only the door tooltip is refreshed; the item tooltip stays as it was created.
        if (_doorTooltip != null)
        {
            _doorTooltip.Update(propHandle);
        }
    }

    public unsafe void HighlightOn()
    {
        if( highlight == null)
            return;

        if( propHandle.p->data.door.opensDirectly == false )
            return;

        if( propHandle.p->data.door.doorOpen )
            return;

        // The ready state follows ErrorMessage, while the hologram is shown only for doors that
        // need an item.
        highlight.SetState(ErrorMessage() == "");
        highlight.HologramVisibility(propHandle.p->data.door.requiredItem != InventoryItemPrototypeId.None);
    }

    public void HighlightOff()
    {
        if (highlight == null)
            return;

        // Only the hologram is hidden; its ready state is set again by the next HighlightOn or
        // resetVisualisation.
        highlight.HologramVisibility(false);
    }

    public GameObject GetGameObject() => gameObject;
}
