/*
 * Shows one pipe mesh for a broken pipe prop, chosen by the mesh index in the world's prop data.
 */
using UnityEngine;

public class BrokenPipeBehaviour : PropBehaviour
{
	public GameObject[] pipeObjects;
	public int meshIndex = 0;

	public BrokenPipeBehaviour () : base (PropPrototypeId.BrokenPipe) { }

	public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		var prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId.BrokenPipe);

		// One object is active when the stored index is within pipeObjects' range; any other index
		// hides them all.
		for(int i = 0; i < pipeObjects.Length; ++i) {
			pipeObjects[i].SetActive(prop->data.junk.meshIndex == i);
		}
	}
}
