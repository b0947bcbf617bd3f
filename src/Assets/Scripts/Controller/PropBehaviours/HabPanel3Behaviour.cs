/*
 * Habitat panel with a door: every removed-panel indicator follows whether multi-part piece 0 is
 * collected, and the door animator's openness is the count of this prop's satisfied nodes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

public class HabPanel3Behaviour : MultiPartCollectable
{
    public BaseIndicator[] panelRemovedIndicators;
    public Animator doorAnimator;
    public BaseIndicator doorAccessIndicator;

    public HabPanel3Behaviour() : base(PropPrototypeId.HabPanel3)
    {
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();

        foreach (var indicator in panelRemovedIndicators)
        {
            indicator.SetState(propHandle.p->data.multiPart.getCollected(0), false);
        }

        // Counts satisfied nodes across all of the prop's nodes; with 3 of 4 satisfied the door
        // gets openness 3 and the access indicator stays off, lighting only at exactly 4.
        int poweredNodes = 0;
        for (int i = 0; i < propHandle.p->nodeCount; i++)
        {
            if (PiperMain.p.game.world.get(propHandle.p->getNode(i))->satisfied)
            {
                poweredNodes++;
            }
        }

        doorAnimator.SetInteger("openness", poweredNodes);
        doorAccessIndicator.SetState(poweredNodes == 4);
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        bool terminalRemoved = propHandle.p->data.multiPart.getCollected(0);
        foreach (var indicator in panelRemovedIndicators)
        {
            indicator.SetState(terminalRemoved, true);
        }
        
        // On reset the access indicator is forced off rather than computed from the node count;
        // updateVisualisation sets it from that count.
        doorAccessIndicator.SetState(false, true);
        int poweredNodes = 0;
        for (int i = 0; i < propHandle.p->nodeCount; i++)
        {
            if (PiperMain.p.game.world.get(propHandle.p->getNode(i))->satisfied)
            {
                poweredNodes++;
            }
        }

        doorAnimator.SetInteger("openness", poweredNodes);
    }
}
