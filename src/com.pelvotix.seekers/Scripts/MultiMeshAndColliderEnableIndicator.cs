/*
 * Toggles the Collider and MeshRenderer on each listed GameObject with the indicator's state; a
 * target without one of them only has the other toggled.
 */
using UnityEngine;

public class MultiMeshAndColliderEnableIndicator : BaseIndicator
{
	public GameObject[] targets;

	protected override void Initialize()
	{
		// Expects at least one target, and the message expects a parent.
		Debug.Assert(targets.Length != 0, "MultiMeshAndColliderEnablerIndicator: " + gameObject.name + " on " + transform.parent.gameObject.name + " needs targets", gameObject);
	}

	protected override void SetStateOn(bool skip = false)
	{
		base.SetStateOn(skip);
		foreach (GameObject target in targets)
		{
			// GetComponent returns the first collider only, so extra colliders on the same target
			// are left untouched.
			Collider col = target.GetComponent<Collider>();
			MeshRenderer meshRenderer = target.GetComponent<MeshRenderer>();
			if (col != null)
			{
				col.enabled = true;
			}
			if (meshRenderer != null)
			{
				meshRenderer.enabled = true;
			}
		}
	}

	protected override void SetStateOff(bool skip = false)
	{
		base.SetStateOff(skip);
		foreach (GameObject target in targets)
		{
			Collider col = target.GetComponent<Collider>();
			MeshRenderer meshRenderer = target.GetComponent<MeshRenderer>();
			if (col != null)
			{
				col.enabled = false;
			}
			if (meshRenderer != null)
			{
				meshRenderer.enabled = false;
			}
		}
	}
}
