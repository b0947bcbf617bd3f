/*
 * Lets the player take a collectable prop. The item name and the required research both come from
 * the prop's collectable data. The research check gates the verb, IsInteractable and Interact
 * alike. A successful interaction only queues a CollectCollectableData action with the input
 * manager and does not change the world directly. Tooltips show either refund info or collectable
 * info, depending on the requested tags.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class CollectableItemBehavior : PropBehaviour, IInteractable
{
    /// <summary>
    /// Keeps values serialized under the old name givenItem. Runtime code here reads the item from
    /// the prop data, not from this field.
    /// </summary>
    [FormerlySerializedAs("givenItem")]
	public InventoryItemPrototypeId editorOnly_givenItem = InventoryItemPrototypeId.GreenSlate;

    [FormerlySerializedAs("amount")]
	public int editorOnly_amount = 1;
	public ResearchId editorOnly_requiredResearch = ResearchId.Base;

	public CollectableItemBehavior (PropPrototypeId propPrototypeId) : base(propPrototypeId) { }

	public virtual float interactionTime() { return 0f; }

	public unsafe virtual void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
	{
		text = "Take " + InventoryItemPrototypes.instance[propHandle.ptr->data.collectable.givenItem].name; 
		errorMessage = ErrorMessage();
		// An empty error string is the only signal that the action is allowed.
		actionEnabled = errorMessage == "";
	}

	public unsafe string ErrorMessage() {
		if(!(PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.ptr->data.collectable.requiredId)))
		{
			return $"Requires research {propHandle.ptr->data.collectable.requiredId}";
		}
		return "";
	}

	public unsafe void Interact(InteractionMode interactionMode)
	{
		if(!(PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.ptr->data.collectable.requiredId)))
		{
			return;
		}
		PiperMain.p.game.inputActionManager.add(new CollectCollectableData {
			prop = new PropNetworkIdentifier(this)
		});
	}

	public bool IsInteractable(InteractionMode interactionMode)
	{
		return ErrorMessage() == "";
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
		// Checked before Normal, so a request with both flags gets only the refund list, which is
		// empty when the prop is not refundable.
		if(requestedTags.HasFlag(TooltipRequestTags.PropRefund)) {
			if(!IsRefundable) { return new List<VisualElement> {}; }
			return new List<VisualElement> {
				PropRefundInfoTooltip.Create(propHandle),
			};
        }

        if(!requestedTags.HasFlag(TooltipRequestTags.Normal)) { return new List<VisualElement> {}; }

		return new List<VisualElement> {
			PropRefundInfoTooltip.CreateForCollectable(propHandle),
		};
	}
    public override void updateTooltips(TooltipRequestTags requestedTags) {}
	public virtual void StartVisuals() {}
	public virtual void EndVisuals() {}
    public virtual void UpdateVisuals() {}
	public virtual void ResetVisuals() {}
	public virtual bool IsBeingInteractedWith() => false;
	public virtual CrosshairStyle GetCrosshairStyle() => CrosshairStyle.Collecting;
}
