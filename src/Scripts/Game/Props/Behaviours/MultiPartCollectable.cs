using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class MultiPartCollectable : PropBehaviour {
    public MultiPartCollectable(PropPrototypeId id) : base(id) {
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer) {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        foreach (CollectablePart collectablePart in this.parts.OfType<CollectablePart>()) {
            collectablePart.gameObject.SetActive(true);
        }

        foreach (CollectablePart collectablePart2 in this.parts.OfType<CollectablePart>()) {
            collectablePart2.Init();
        }

        foreach (CollectablePart collectablePart3 in this.parts.OfType<CollectablePart>()) {
            collectablePart3.gameObject.SetActive(!(*this.propHandle.p).data.multiPart.getCollected(collectablePart3.partIndex));
        }
    }

    public string CanCollectPart(CollectablePart part) {
        return part.ErrorMessage();
    }

    public void CollectPart(CollectablePart part) {
        if (this.CanCollectPart(part) == "") {
            foreach (int num in part.GetCollectedIndexes()) {
                PiperMain.p.game.inputActionManager.add(new CollectPartData {
                    prop = new PropNetworkIdentifier(this),
                    partIndex = num
                });
            }
        }
    }

    public override unsafe void updateVisualisation() {
        base.updateVisualisation();
        foreach (CollectablePart collectablePart in this.parts.OfType<CollectablePart>()) {
            if (collectablePart.gameObject.activeSelf && (*this.propHandle.p).data.multiPart.getCollected(collectablePart.partIndex)) {
                collectablePart.gameObject.SetActive(false);
            }
        }
    }

    protected unsafe void placePartsInRandomSlots(Transform[] slotPool, int groupSize = 1, int partCount = -1) {
        CollectablePart[] array = (from p in this.parts.OfType<CollectablePart>()
        orderby p.partIndex
        select p).ToArray<CollectablePart>();
        if (partCount >= 0 && partCount < array.Length) {
            array = array.Take(partCount).ToArray<CollectablePart>();
        }

        int[] array2 = Enumerable.Range(0, slotPool.Length).ToArray<int>();
        int num = array.Length / groupSize;
        for (int i = slotPool.Length - 1; i >= slotPool.Length - num; i--) {
            int stableRange = StableRandom.GetStableRange((*this.propHandle.p).position, 0, i, true, (uint)i);
            int num2 = array2[i];
            int num3 = array2[stableRange];
            array2[i] = num3;
            array2[stableRange] = num2;
        }

        for (int j = 0; j < num; j++) {
            Transform transform = slotPool[array2[slotPool.Length - num + j]];
            if (!(transform == null)) {
                for (int k = 0; k < groupSize; k++) {
                    CollectablePart collectablePart = array[j * groupSize + k];
                    if (!(collectablePart == null)) {
                        collectablePart.transform.position = transform.position;
                        collectablePart.transform.rotation = transform.rotation;
                    }
                }
            }
        }
    }
}
