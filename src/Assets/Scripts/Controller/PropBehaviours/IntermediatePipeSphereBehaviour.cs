/*
 * Pipe junction sphere whose collider is sized on reset to the radius of the pipe type on node 0's
 * first connection point.
 */
using UnityEngine;

public class IntermediatePipeSphereBehaviour : PropBehaviour
{
    public IntermediatePipeSphereBehaviour() : base(PropPrototypeId.IntermediatePipeSphere)
    {
    }

#region code

    /// <summary>
    /// Returns a raw pointer to node 0, read through the prop handle.
    /// </summary>
    public unsafe Node* getNode()
    {
        return propHandle.p->getNode(0).p;
    }
    
#endregion


    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        Prop* prop = propHandle.p;
        Node* node = PiperMain.p.game.world.get(prop->getNode(0));
        ConnectionPoint* connectionPoint = PiperMain.p.game.world.get(node->getConnectionPoint(0));
        float radius = Constants.pipeTypeRadii[connectionPoint->pipeType];

        GetComponent<SphereCollider>().radius = radius;
    }
}
