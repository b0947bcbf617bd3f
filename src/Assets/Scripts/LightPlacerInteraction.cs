/*
 * Places a lamp on the surface under the cursor with a left click and removes a lamp under the
 * cursor with a right click, queuing the placement as an input action. Each frame it refreshes
 * both prompts first, and it returns true only on the frame an action is taken.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class LightPlacerInteraction : InteractionMode
{
    public override ResearchId requiredResearch => ResearchId.Lights;

    public override string GetUIID() => "light-mode";
    public override string GetEnglishName() => "Spawn Light mode";

    public override bool ModeUpdate()
    {
        // The surface is searched within interactDistance. The right-click target comes separately
        // from the player's first raycast hit.
        Utils.PlacementInfo placement = Utils.GetAttachSurfaceAtCursor(interactDistance);
        PlaceableLampBehavior targetLamp = null;
        gameHud.ChangeLeftClickPrompt(placement.valid ? "Place Light" : "", true, "");
        if (PiperMain.p.game.playerObject.raycastHitsCount > 0 && PiperMain.p.game.playerObject.raycastHits[0].distance <= interactDistance)
        {
            targetLamp = Utils.getPropBehaviour<PlaceableLampBehavior>(PiperMain.p.game.playerObject.raycastHits[0].transform);
        }
        gameHud.ChangeRightClickPrompt(targetLamp != null ? "Remove Lamp" : "", true, "");
        // Placing needs a valid surface and at least one LightUnit in the inventory. The lamp is
        // rotated to align with the surface normal.
        if (InputFixed.GetMouseButtonDown(0) && placement.valid && PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.LightUnit) > 0)
        {
            PiperMain.p.game.inputActionManager.add(new PlacePropWithCostData
            {
                propPrototypeId = PropPrototypeId.PlaceableLamp,
                position = (Vec3f)placement.position,
                eulerRotation = (Vec3f)Utils.alignObjectToSurface(placement.normal)
            });
            return true;
        }

        if (InputFixed.GetMouseButtonDown(1) && targetLamp != null)
        {
            // Removal goes through the lamp's IDisintegrate component rather than through an input
            // action.
            targetLamp.GetComponent<IDisintegrate>().Disintegrate(this);
            return true;
        }
        return false;
    }
}
