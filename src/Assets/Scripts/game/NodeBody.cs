/*
 * Links a scene object to one native Node inside its owning prop and wires up the connection point
 * bodies below it. setup stores the owner and index that getNode uses to reach the native node,
 * then numbers each connection point body by its list position; getNode must not be called before
 * setup. Each frame, Update copies the node's satisfied flag to the indicator if one is assigned.
 */
using System.Collections.Generic;
using UnityEngine;

public class NodeBody : MonoBehaviour
{
    private PropBehaviour owner;
    private int indexInOwner;
    public BaseIndicator activeIndicator;
    public bool editorOnly_dependsOnNode0 = false;

    private bool _connectionsInitialized = false;
    private List<ConnectionPointBody> _myConnectionPointBodies;
    public virtual void Awake()
    {
    }

    public unsafe Node* getNode()
    {
        return owner.propHandle.p->getNode(indexInOwner).p;
    }

    public void setup(PropBehaviour owner, int indexInOwner)
    {
        this.owner = owner;
        this.indexInOwner = indexInOwner;
        for (int i = 0; i < myConnectionPointBodies.Count; i++)
        {
            myConnectionPointBodies[i].setup(this, i);
        }
    }

    /// <summary>
    /// Found once on first access, including disabled children and in a fixed order, then cached;
    /// the cache is never refreshed, so children added later are not picked up.
    /// </summary>
    public List<ConnectionPointBody> myConnectionPointBodies
    {
        get
        {
            if (!_connectionsInitialized)
            {
                _connectionsInitialized = true;
                _myConnectionPointBodies = Utils.getComponentsInChildrenFixedOrderIncludingDisabled<ConnectionPointBody>(gameObject);
            }
            return _myConnectionPointBodies;
        }
    }


    public unsafe virtual void Update()
    {
        if (activeIndicator == null) return;
        activeIndicator.SetState(getNode()->satisfied, false);
    }
}
