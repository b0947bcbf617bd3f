/*
 * Lets the player remove a refundable prop within 20 units by holding the left button on it for
 * 1.5 seconds, which queues a removal-with-refund input action. Each frame ModeUpdate finds the
 * prop under the cursor, shows a slightly enlarged hologram copy of it, and advances or resets the
 * hold. The hold state lives in _holdTarget and _holdTimer, and DeactivateMode clears both.
 */
using System;
using UnityEngine;

public class RemovePropInteraction : InteractionMode
{
	public GameObject hologramInstance;

	// Prevent accidental removal when mouse is stuck/jammed
	private const float holdTime = 1.5f;
	private const float maxRemovalDistance = 20.0f; // Max distance at which you can remove props

	private float _holdTimer = 0f;
	private PropBehaviour _holdTarget = null;

	/// <summary>
	/// Records the prototype the hologram currently shows, so the hologram is rebuilt only when the
	/// targeted prop's prototype changes. None means nothing is spawned yet.
	/// </summary>
	private PropPrototypeId _lastHologramId = PropPrototypeId.None;

	public override TooltipRequestTags RequestedTooltipTags => TooltipRequestTags.PropRefund;

	public override ResearchId requiredResearch => ResearchId.Base;
	public override string GetUIID()
	{
		return "remove-prop-mode";
	}

	public override string GetEnglishName()
	{
		return "Remove Mode";
	}

	public override void ActivateMode()
	{
		base.ActivateMode();
		hologramInstance.SetActive(false);
	}

	public override void DeactivateMode()
	{
		_holdTarget = null;
		_holdTimer = 0f;
		gameHud.ClearCrosshairProgress();

		hologramInstance.GetComponentInChildren<HologramProp>().DestroyHologram();
		hologramInstance.SetActive(false);
		_lastHologramId = PropPrototypeId.None;
		base.DeactivateMode();
	}

	public override bool ModeUpdate()
	{
		base.ModeUpdate();
		gameHud.ChangeRightClickPrompt("", true, "", false);
		if (cameFromSuperTool)
		{
			gameHud.ChangeRightClickPrompt("Cancel", true, "", false);
		}

		PropBehaviour targetBehaviour = Utils.CheckPropUnderCursor(maxRemovalDistance);

		bool isValidTarget = targetBehaviour != null && targetBehaviour.IsRefundable;
		bool releaseRequired = false;

		if (_holdTarget != null)
		{
			// A hold breaks when the cursor leaves refundable props, moves to another prop, or the
			// left button is released. A break also stops a new hold from starting later in this
			// same frame.
			if (!isValidTarget || targetBehaviour != _holdTarget || !(InputFixed.GetMouseButton(0)))
			{
				_holdTarget = null;
				_holdTimer = 0f;
				gameHud.ClearCrosshairProgress();

				// Prevent accidental double removals in case mouse jams after confirming hold
				releaseRequired = true;
			}
		}

		if (isValidTarget)
		{
			HologramProp holo = hologramInstance.GetComponentInChildren<HologramProp>();
			if (_lastHologramId != targetBehaviour.PropPrototypeId)
			{
				holo.DestroyHologram();
				holo.SpawnHologram(targetBehaviour.PropPrototypeId);
				_lastHologramId = targetBehaviour.PropPrototypeId;
			}
			hologramInstance.SetActive(true);
			holo.SetState(false);
			hologramInstance.transform.position = targetBehaviour.transform.position;
			hologramInstance.transform.rotation = targetBehaviour.transform.rotation;
			hologramInstance.transform.localScale = Vector3.one * 1.1f;

			string propName = PropPrototypes.instance[targetBehaviour.PropPrototypeId].name;
			gameHud.ChangeLeftClickPrompt("Remove " + propName, true, "", true);
			gameHud.SetCrosshairStyle(CrosshairStyle.PropRemove);

			// A hold starts only on a fresh press. Keeping the button down after a removal or a
			// broken hold does not start another.
			if (_holdTarget == null && !releaseRequired && InputFixed.GetMouseButtonDown(0))
			{
				_holdTarget = targetBehaviour;
				_holdTimer = 0f;
			}

			if (_holdTarget == targetBehaviour)
			{
				// Progress is the fraction held, so 0.75 s of the 1.5 s hold shows 0.5. At 1.5 s
				// or more the removal is queued once and the hold clears.
				_holdTimer += Time.deltaTime;
				gameHud.SetCrosshairProgress(_holdTimer / holdTime);

				if (_holdTimer >= holdTime)
				{
					PiperMain.p.game.inputActionManager.add(new RemovePropWithCraftCostRefundData
					{
						prop = new PropNetworkIdentifier(_holdTarget),
					});

					_holdTarget = null;
					_holdTimer = 0f;
					gameHud.ClearCrosshairProgress();
				}
			}
		}
		else
		{
			hologramInstance.SetActive(false);
			_lastHologramId = PropPrototypeId.None;
			gameHud.ChangeLeftClickPrompt("", true, "", false);
		}

		// When the mode was entered from the super tool, a right click switches the selector back
		// to its first mode.
		if (cameFromSuperTool && InputFixed.GetMouseButtonDown(1))
		{
			InteractionModeSelector selector = UnityEngine.Object.FindObjectOfType<InteractionModeSelector>();
			selector.SkipToMode(0);
		}

		return false;
	}
}
