/*
 * Extends the mesh toggle by also enabling or disabling colliderTarget after the renderer changes.
 */
using UnityEngine;

public class MeshAndColliderEnableIndicator : MeshEnableIndicator
{
	public Collider colliderTarget;

	protected override void Initialize()
	{
		// The message reads the parent's name, so it expects this object to have a parent.
		Debug.Assert(colliderTarget != null, "MeshAndColliderEnablerIndicator: " + gameObject.name + " on " + transform.parent.gameObject.name + " has no collider set", gameObject);
	}

	protected override void SetStateOn(bool skip = false)
	{
		base.SetStateOn(skip);
		colliderTarget.enabled = true;
	}

	protected override void SetStateOff(bool skip = false)
	{
		base.SetStateOff(skip);
		colliderTarget.enabled = false;
	}
}
