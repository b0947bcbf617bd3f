/*
 * Makes the big pipe splitter a refundable, movable animated machine that can report a connection
 * but never reports satisfaction.
 */
using UnityEngine;

public class BigPipeSplitterBehaviour : AnimatedMachineBehaviour, IAmMovable
{
	public override bool IsRefundable => true;

	public PropHandle GetHandle()
	{
		return propHandle;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

    /// <summary>
    /// Only connection point 0 of node 0 is checked, so any link there counts as connected.
    /// </summary>
    protected override unsafe bool IsConnected() => propHandle.ptr->getNode(0).ptr->getConnectionPoint(0).ptr->connectedTo != null;
    protected override bool IsSatisfied() => false;
	public BigPipeSplitterBehaviour () : base (PropPrototypeId.BigPipeSplitter) { }
}
