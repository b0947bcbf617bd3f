/*
 * Double-slot workshop visuals: the rack holds two placement holograms, one for builtHere1 and one
 * for builtHere2. resetVisualisation refreshes the rack and the corrupted object.
 * updateVisualisation shows the rack only while upgrade group 0 is applied and refreshes it when
 * it first becomes active.
 */
using UnityEngine;

public class WorkshopDoubleBehaviour : PropBehaviour
{
    public PropPrototypeId _editorOnly_builtHere1;
    public PropPrototypeId _editorOnly_builtHere2;
    public GameObject workshopRack;
    public GameObject corruptedObject;

    public WorkshopDoubleBehaviour() : base(PropPrototypeId.WorkshopDouble) { }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        RefreshRack();
        RefreshCorrupted();
    }

    private unsafe void RefreshRack()
    {
        _editorOnly_builtHere1 = propHandle.p->data.workshop.builtHere1;
        _editorOnly_builtHere2 = propHandle.p->data.workshop.builtHere2;

        // Triggers are matched to slots by their order under the rack: the first serves builtHere1
        // and the second serves builtHere2, so the rack needs at least two, inactive ones
        // included.
        var triggers = workshopRack.GetComponentsInChildren<HologramPlacementModeTrigger>(true);

        if (propHandle.p->data.workshop.builtHere1 == PropPrototypeId.None)
        {
            triggers[0].gameObject.SetActive(false);
        }
        else
        {
            triggers[0].SetWhatToPlace(propHandle.p->data.workshop.builtHere1);
        }

        if (propHandle.p->data.workshop.builtHere2 == PropPrototypeId.None)
        {
            triggers[1].gameObject.SetActive(false);
        }
        else
        {
            triggers[1].SetWhatToPlace(propHandle.p->data.workshop.builtHere2);
        }

        // The upgrade add part stays visible only until upgrade group 0 is applied.
        GetComponentInChildren<UpgradeAddPart>(true).SetAllowVisibility(!propHandle.p->getUpgraded(0));
    }

    private static bool IsTier2(PropPrototypeId id) =>
        id != PropPrototypeId.None && PropPrototypes.instance[id].tier == 2;

    private unsafe void RefreshCorrupted()
    {
        // The corrupted object appears when either slot holds a prototype whose tier is 2; an
        // empty slot never counts.
        bool hasTier2Crafter = IsTier2(propHandle.p->data.workshop.builtHere1) ||
                               IsTier2(propHandle.p->data.workshop.builtHere2);
        corruptedObject.SetActive(hasTier2Crafter);
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();

        bool upgraded = propHandle.p->getUpgraded(0);
        // Returning here skips the SetActive below, which would only repeat the activation just
        // done.
        if (upgraded && !workshopRack.activeSelf)
        {
            workshopRack.SetActive(true);
            RefreshRack();
            return;
        }

        workshopRack.SetActive(upgraded);
    }

}
