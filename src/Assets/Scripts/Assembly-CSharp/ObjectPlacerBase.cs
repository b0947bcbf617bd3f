/*
 * Lets the player place props. While the mode is active, a hologram of the selected prototype
 * follows the surface under the cursor. Each frame it checks cost, subclass rules, existing props
 * and collisions, updates the HUD prompts, and sends a placement action on left click.
 * ActivateMode spawns the hologram and builds the tooltip list, which TryOverrideTooltips
 * refreshes and returns until DeactivateMode destroys the hologram and clears the list. Subclasses
 * can add rules through IsPlacementAllowed, react to the cursor through OnPlacementUpdate, and
 * replace the tooltips or the action that is sent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

public abstract class ObjectPlacerBase : InteractionMode
{
	public GameObject hologramInstance;

	protected int currentPlaceableIndex;

	public PropPrototypeId currentlyPlacing;

	public float maxPlacementDistance = 10f;

	private const float rotateSpeed = 6f;

	protected WorkshopTooltip _workshopTooltip;
	private List<VisualElement> _overrideTooltips;

	/// <summary>
	/// Rotation in degrees passed to ComputeHologramRotation. Scroll input adds to it at
	/// rotateSpeed per unit (a delta of 1 adds 6), and it is never wrapped or reset on activation.
	/// </summary>
	public float rotationAmount = 37f;

	public override void ActivateMode()
	{
		Debug.Log(GetEnglishName() + " activated");
		base.ActivateMode();
		hologramInstance.GetComponentInChildren<HologramProp>().SpawnHologram(currentlyPlacing);
		// The list is built after the hologram spawns. It stays null before activation and after
		// DeactivateMode.
		_overrideTooltips = BuildOverrideTooltips();
	}

	public override void DeactivateMode()
	{
		base.DeactivateMode();
		hologramInstance.GetComponentInChildren<HologramProp>().DestroyHologram();
		OnDeactivateCleanup();
		_overrideTooltips = null;
		enabled = false;
	}

	public override bool TryOverrideTooltips(out List<VisualElement> tooltips)
	{
		// The tooltip is refreshed on every query so it shows the current unlocking research. The
		// method returns true in every case.
		UpdateOverrideTooltips();
		tooltips = _overrideTooltips;
		return true;
	}

	protected virtual List<VisualElement> BuildOverrideTooltips()
	{
		_workshopTooltip = WorkshopTooltip.Create(currentlyPlacing);
		return new List<VisualElement> { _workshopTooltip };
	}

	protected virtual void UpdateOverrideTooltips()
	{
		_workshopTooltip?.Update(currentlyPlacing, Constants.GetResearchThatUnlocks(currentlyPlacing));
	}

	public override bool ModeUpdate()
	{
		base.ModeUpdate();
		// All prompts are cleared first, so each frame sets only the prompts that apply to it.
		gameHud.ChangeRightClickPrompt("", enabled: true, "", isHoldInteraction: false);
		gameHud.ChangeLeftClickPrompt("", enabled: true, "", isHoldInteraction: false);
		gameHud.ChangeScrollWheelPrompt("", enabled: true, "");
		if (cameFromSuperTool)
		{
			gameHud.ChangeRightClickPrompt("Cancel", enabled: true, "", isHoldInteraction: false);
		}
		PropPrototype propPrototype = PropPrototypes.instance[currentlyPlacing];
		// The player can afford the prop when the stock of the cost item is at least craftCost;
		// for example, 3 in stock against a cost of 5 fails.
		bool canAfford = PiperMain.p.game.world.data.inventory.getCount(propPrototype.craftCostItemId) >= propPrototype.craftCost;
		Utils.PlacementInfo attachSurfaceAtCursor = Utils.GetAttachSurfaceAtCursor(maxPlacementDistance);
		OnPlacementUpdate(attachSurfaceAtCursor);
		bool placementAllowed = true;
		string reason = "";
		if (attachSurfaceAtCursor.valid)
		{
			placementAllowed = IsPlacementAllowed(attachSurfaceAtCursor, out reason);
			// A prop found under the cursor within the camera-to-surface distance blocks
			// placement. This is checked only if the subclass rule passed.
			if (placementAllowed && Utils.CheckPropUnderCursor(Vector3.Distance(Camera.main.transform.position, attachSurfaceAtCursor.position)) != null)
			{
				placementAllowed = false;
				reason = "Placement blocked";
			}
			if (placementAllowed)
			{
				// The pose is lifted 0.01 along the surface normal to match the hologram pose set
				// below, so collisions are tested where the prop would appear.
				Vector3 position = attachSurfaceAtCursor.position + attachSurfaceAtCursor.normal * 0.01f;
				Quaternion rotation = Utils.ComputeHologramRotation(attachSurfaceAtCursor.normal, rotationAmount);
				List<PlacementBlock> blocks = PlacementCollision.Check(currentlyPlacing, position, rotation);
				if (blocks.Count > 0)
				{
					placementAllowed = false;
					reason = PlacementCollision.DescribeBlock(blocks);
				}
			}
		}
		bool canPlace = attachSurfaceAtCursor.valid && canAfford && placementAllowed;
		// If the player both can't afford the prop and can't place it here, only "Can't afford" is
		// shown.
		string subtitle = !canAfford ? "Can't afford" : (!placementAllowed ? reason : "");
		gameHud.ChangeLeftClickPrompt("Place", canPlace, subtitle);
		gameHud.SetCrosshairStyle(canPlace ? CrosshairStyle.PropPlace : CrosshairStyle.PlaceNotAllowed);
		hologramInstance.GetComponentInChildren<HologramProp>().SetState(canAfford && placementAllowed);
		// Right click returns to mode 0 before any placement is handled this frame.
		if (cameFromSuperTool && InputFixed.GetMouseButtonDown(1))
		{
			Object.FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
			return false;
		}
		if (!attachSurfaceAtCursor.valid)
		{
			gameHud.ChangeLeftClickPrompt("Place", enabled: false, "Can't place here");
			hologramInstance.SetActive(value: false);
			return false;
		}
		gameHud.ChangeScrollWheelPrompt("Rotate", enabled: true, "");
		rotationAmount += InputFixed.mouseScrollDelta.y * rotateSpeed;
		hologramInstance.SetActive(value: true);
		hologramInstance.transform.position = attachSurfaceAtCursor.position + attachSurfaceAtCursor.normal * 0.01f;
		hologramInstance.transform.rotation = Utils.ComputeHologramRotation(attachSurfaceAtCursor.normal, rotationAmount);
		hologramInstance.transform.localScale = Vector3.one;
		// The hologram keeps tracking the cursor while placement is refused, but clicks do
		// nothing.
		if (!placementAllowed)
		{
			return false;
		}
		if (InputFixed.GetMouseButtonDown(0))
		{
			DispatchPlacement(attachSurfaceAtCursor);
			// Returning true tells the caller that a placement was sent this frame.
			return true;
		}
		return false;
	}

	protected virtual bool IsPlacementAllowed(Utils.PlacementInfo placement, out string reason)
	{
		reason = "";
		return true;
	}

	protected virtual void OnPlacementUpdate(Utils.PlacementInfo placement) { }

	protected virtual void OnDeactivateCleanup() { }

	protected virtual void DispatchPlacement(Utils.PlacementInfo placement)
	{
		// The hologram's Euler angles are used here, so the placed rotation includes this frame's
		// scroll change.
		PiperMain.p.game.inputActionManager.add(new PlacePropWithCostData
		{
			propPrototypeId = currentlyPlacing,
			position = (Vec3f)placement.position,
			eulerRotation = (Vec3f)hologramInstance.transform.eulerAngles
		});
	}
}
