/*
 * Lets the player use a teleport pad when its first node is satisfied, moving them to another
 * allocated pad of the same group. On its first call Update paints every child mesh with the
 * group's material, and on every call it caches the satisfied flag used by GetPrimaryVerb.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class TeleportPadBehavior : PropBehaviour, IInteractable
{
	[FormerlySerializedAs("group")]
	public int editorOnly_group;

	[FormerlySerializedAs("fluidRequired")]
	public FluidPrototypeId editorOnly_fluidRequired;

	/// <summary>
	/// Cached by Update for the verb text. Interact re-reads node 0 directly instead.
	/// </summary>
	private bool satisfied = false;

	public Material[] groupMaterials;

	private bool materialSet = false;

	public TeleportPadBehavior() : base(PropPrototypeId.TeleportPad) { }

	public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
	{
		text = "Teleport";
		actionEnabled = satisfied;
		errorMessage = satisfied ? "" : "Missing fluid input";
	}

	public unsafe void Interact(InteractionMode interactionMode)
	{
		var prop = propHandle.p;
		if (!prop->getNode(0).p->satisfied)
		{
			return;
		}
		World world = PiperMain.p.game.world;
		var slabs = world.props.slabs;
		// This is a linear scan where the first match wins. With three or more pads in a group,
		// the destination is always the matching pad at the lowest slab index other than this one.
		for (int i = 0; i < slabs.size; ++i)
		{
			Prop* other = slabs.get(i);
			if (other->slabHeader.allocated && other->prototypeId == PropPrototypeId.TeleportPad && other->data.telepad.group == prop->data.telepad.group && other != prop)
			{
				PiperMain.p.game.playerObject.teleportViaPad(other->position);
				return;
			}
		}
		SUtil.ReleaseAssert(false, "A player interacted with a pad and no destinations were found, this should never happen");
	}

	public bool IsInteractable(InteractionMode interactionMode)
	{
		return true;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public unsafe override void Update()
	{
		base.Update();

		var prop = propHandle.p;
		if (!materialSet)
		{
			materialSet = true;
			var renderers = GetComponentsInChildren<MeshRenderer>();
			foreach (var meshRenderer in renderers)
			{
				// group is used as an index into groupMaterials, so it must be below that array's
				// length.
				meshRenderer.material = groupMaterials[prop->data.telepad.group];
			}
		}
		satisfied = PiperMain.p.game.world.get(prop->getNode(0))->satisfied;
	}
}
