/*
 * Stackable, movable crate that shows one visual object per item in its stack.
 */
using UnityEngine;

public class StackableCrateBehaviour : PropBehaviour, IAmMovable
{
    public GameObject[] stackVisuals;
    public int _editorOnlyStartingStackSize = 1;

    public StackableCrateBehaviour()
        : base(PropPrototypeId.StackableCrate)
    {
    }

    PropHandle IAmMovable.GetHandle() => propHandle;
    GameObject IAmMovable.GetGameObject() => gameObject;

    bool IAmMovable.isStackable => true;

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        // Applies the stack visuals right away instead of waiting for the next update.
        updateVisualisation();
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();

        if (stackVisuals == null)
            return;

        var prop = propHandle.tryGetPointer();
        // With no live prop, the crate shows as a stack of one. For example, stack size 3 with
        // five visuals enables indices 0 to 2 and hides 3 and 4.
        var stackSize = prop != null ? prop->data.stackable.stackSize : 1;

        for (int i = 0; i < stackVisuals.Length; i++)
        {
            if (stackVisuals[i] != null)
            {
                stackVisuals[i].SetActive(i < stackSize);
            }
        }
    }
}
