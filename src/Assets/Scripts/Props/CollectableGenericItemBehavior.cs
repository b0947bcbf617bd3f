/*
 * On the first Update, swaps the collectable's visual to the child object named after the item it
 * gives.
 */
using UnityEngine;

public class CollectableGenericItemBehavior : CollectableItemBehavior
{
	public bool visSet = false;

	public CollectableGenericItemBehavior () : base(PropPrototypeId.CollectableGeneric) { }

    public override unsafe void Update() {
        base.Update();
		if(visSet) { return; }
		var givenItem = propHandle.ptr->data.collectable.givenItem;
		var itemName = givenItem.ToString();
		for(int i = 0; i < transform.childCount; ++i)
		{
			if(transform.GetChild(i).gameObject.name == itemName)
			{
				// Child 0 is the default visual and is hidden only on a match. With no match it
				// stays visible, and visSet still stops later searches.
				transform.GetChild(0).gameObject.SetActive(false);
				transform.GetChild(i).gameObject.SetActive(true);
				break;
			}
		}
		visSet = true;
    }
}
