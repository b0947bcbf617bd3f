/*
 * Shows and hides the parts of a multi-part collectable from a per-part collected flag kept in the
 * prop's data, and queues collection requests. resetVisualisation rebuilds the whole state from
 * those flags, while updateVisualisation only hides parts whose flag has since been set.
 * CollectPart does not change the flag itself. It queues one CollectPartData input action per
 * index the part returns, and the part disappears on a later updateVisualisation once the flag is
 * set. Subclasses can call placePartsInRandomSlots to spread the parts over slot transforms in an
 * order derived from the prop's position.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class MultiPartCollectable : PropBehaviour {
    public MultiPartCollectable(PropPrototypeId id) : base(id) {
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer) {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        // Every part is switched on and initialised before any is hidden, so a part that was
        // hidden earlier is initialised too; the third loop then hides the parts already
        // collected.
        foreach (CollectablePart collectablePart in this.parts.OfType<CollectablePart>()) {
            collectablePart.gameObject.SetActive(true);
        }

        foreach (CollectablePart collectablePart in this.parts.OfType<CollectablePart>()) {
            collectablePart.Init();
        }

        foreach (CollectablePart collectablePart in this.parts.OfType<CollectablePart>()) {
            collectablePart.gameObject.SetActive(!(*this.propHandle.p).data.multiPart.getCollected(collectablePart.partIndex));
        }
    }

    public string CanCollectPart(CollectablePart part) {
        return part.ErrorMessage();
    }

    public void CollectPart(CollectablePart part) {
        // An empty error message is the only case that counts as allowed; any other text blocks
        // the whole collection.
        if (this.CanCollectPart(part) == "") {
            foreach (int partIndex in part.GetIndexesToCollect()) {
                PiperMain.p.game.inputActionManager.add(new CollectPartData {
                    prop = new PropNetworkIdentifier(this),
                    partIndex = partIndex
                });
            }
        }
    }

    public override unsafe void updateVisualisation() {
        base.updateVisualisation();
        foreach (CollectablePart collectablePart in this.parts.OfType<CollectablePart>()) {
            // This only hides parts and never shows one again, so a part whose flag is cleared
            // only reappears on resetVisualisation.
            if (collectablePart.gameObject.activeSelf && (*this.propHandle.p).data.multiPart.getCollected(collectablePart.partIndex)) {
                collectablePart.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Parts are taken in partIndex order and handed out in groups of groupSize, one slot per
    /// group. A partial shuffle fills only the last groupCount entries of slotOrder, using values
    /// from StableRandom that depend on the prop position and i. Example: 5 slots, 4 parts,
    /// groupSize 2 gives groupCount 2. Step i=4 swaps with an index in 0..4 and step i=3 with one
    /// in 0..3, then parts 0–1 go to slotOrder[3] and parts 2–3 to slotOrder[4].
    /// </summary>
    protected unsafe void placePartsInRandomSlots(Transform[] slotPool, int groupSize = 1, int partCount = -1) {
        CollectablePart[] orderedParts = (from p in this.parts.OfType<CollectablePart>()
        orderby p.partIndex
        select p).ToArray<CollectablePart>();
        // A negative partCount, or one at or above the number of parts, keeps every part.
        if (partCount >= 0 && partCount < orderedParts.Length) {
            orderedParts = orderedParts.Take(partCount).ToArray<CollectablePart>();
        }

        int[] slotOrder = Enumerable.Range(0, slotPool.Length).ToArray<int>();
        // Integer division, so parts beyond the last full group are never moved; 5 parts with
        // groupSize 2 place only 4.
        int groupCount = orderedParts.Length / groupSize;
        for (int i = slotPool.Length - 1; i >= slotPool.Length - groupCount; i--) {
            int stableRange = StableRandom.GetStableRange((*this.propHandle.p).position, 0, i, true, (uint)i);
            int swapped = slotOrder[i];
            slotOrder[i] = slotOrder[stableRange];
            slotOrder[stableRange] = swapped;
        }

        for (int j = 0; j < groupCount; j++) {
            Transform slot = slotPool[slotOrder[slotPool.Length - groupCount + j]];
            // A null slot skips its whole group, and those parts keep their current transforms.
            if (!(slot == null)) {
                for (int k = 0; k < groupSize; k++) {
                    CollectablePart collectablePart = orderedParts[j * groupSize + k];
                    if (!(collectablePart == null)) {
                        collectablePart.transform.position = slot.position;
                        collectablePart.transform.rotation = slot.rotation;
                    }
                }
            }
        }
    }
}
