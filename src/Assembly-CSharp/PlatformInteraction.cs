using DG.Tweening;
using UnityEngine;

/// <summary>
/// First-person tool that builds platform runs. The first LMB sets a start point. Each later LMB
/// places a segment from the current start to the cursor end, then carries on from the identifier
/// that addPlacePlatform returns.
/// </summary>
public class PlatformInteraction : InteractionMode
{
	public Transform interactorTransform;
	/// <summary>
	/// Starts at the maximum of 30. It is only read while a segment is in progress, and the scroll
	/// wheel keeps it within 3..30.
	/// </summary>
	private float _currentInteractionRange = maxInteractionRange;
	/// <summary>
	/// With no segment in progress, reach is fixed at maxSegmentLength (15), so a scrolled range
	/// never affects picking the first point.
	/// </summary>
	private float currentInteractionRange => startPosition.isInvalid() ? maxSegmentLength : _currentInteractionRange;
	private PlatformPointNetworkIdentifier startPosition = PlatformPointNetworkIdentifier.INVALID;

	private const float maxInteractionRange = 30;
	private const float minInteractionRange = 3;
	private const float interactionRangeStep = 1;
	private const float maxSegmentLength = 15;

	private PlatformHologram platformHologramStart;
	private PlatformHologram platformHologramEnd;

	public override void SetupMode(UnityEngine.UIElements.VisualElement root)
	{
		// Both holograms start hidden. updateHolograms turns them on per frame once there is a
		// point to show.
		base.SetupMode(root);
		PlatformHologram prefab = Resources.Load<PlatformHologram>("PlatformHologram");
		SUtil.ReleaseAssert(prefab != null);
		platformHologramStart = GameObject.Instantiate(prefab);
		platformHologramEnd = GameObject.Instantiate(prefab);

		platformHologramStart.landing.SetActive(false);
		platformHologramStart.strip.SetActive(false);
		platformHologramEnd.landing.SetActive(false);
		platformHologramEnd.strip.SetActive(false);
	}

	public override ResearchId requiredResearch => ResearchId.Platforms;
	public override string GetUIID()
	{
		return "platform-mode";
	}

	public override string GetEnglishName()
	{
		return "Platform manipulation mode";
	}

	public override void DeactivateMode()
	{
		base.DeactivateMode();
		// Clears the start so that re-entering the mode never resumes a half-built segment. The
		// holograms are hidden because ModeUpdate stops running.
		startPosition = PlatformPointNetworkIdentifier.INVALID;
		platformHologramStart.landing.SetActive(false);
		platformHologramStart.strip.SetActive(false);
		platformHologramEnd.landing.SetActive(false);
		platformHologramEnd.strip.SetActive(false);
	}

	public override unsafe bool ModeUpdate()
	{
		World world = PiperMain.p.game.world;

		//While a segment is in progress the scroll wheel moves its floating end nearer or further
		if (!startPosition.isInvalid())
		{
			gameHud.ChangeScrollWheelPrompt("Adjust range", true, "");
			// Each scroll notch moves the range by 1. For example, range 30 with +1 stays at 30,
			// and range 3 with -1 stays at 3.
			_currentInteractionRange = Mathf.Clamp(_currentInteractionRange + InputFixed.mouseScrollDelta.y * interactionRangeStep, minInteractionRange, maxInteractionRange);
		}
		else
		{
			gameHud.ChangeScrollWheelPrompt("", true, "");
		}

		PlatformBehaviour targetPlatformBehaviour = getPlatformUnderCursor();
		Prop* targetPlatform = targetPlatformBehaviour != null ? targetPlatformBehaviour.propHandle.p : null;
		if (targetPlatform == null)
		{
			// A behaviour whose prop no longer resolves is treated as no platform, so later checks
			// on the pointer and on the behaviour agree.
			targetPlatformBehaviour = null;
		}

		//A platform takes no new segment when both its ends are linked, and a segment can't end where it starts
		bool targetPlatformIsInvalidConnectionTarget = false;
		if (targetPlatform != null)
		{
			// Fully linked means both the next and previous links still resolve in the world.
			bool fullyLinked = world.tryGet(targetPlatform->data.platform.next) != null && world.tryGet(targetPlatform->data.platform.previous) != null;
			bool isStart = startPosition.isPlatform && startPosition.u.platform.tryGet(world) == targetPlatform;
			targetPlatformIsInvalidConnectionTarget = fullyLinked || isStart;
		}

		Utils.PlacementInfo attachSurfaceAtCursor = Utils.GetAttachSurfaceAtCursor(currentInteractionRange);
		// While a segment is in progress, an unusable platform is ignored, so the end falls back
		// to a surface or floating point. With no start the target is kept, which suppresses the
		// ground preview.
		PlatformBehaviour connectionTarget = targetPlatformIsInvalidConnectionTarget && !startPosition.isInvalid() ? null : targetPlatformBehaviour;
		FinalPositions finalPositions = calculateFinalPositions(connectionTarget, attachSurfaceAtCursor);

		bool segmentTooLong = false;
		bool tryingToPlaceSecondFloatingPlatform = false;
		if (!startPosition.isInvalid() && finalPositions.start != Utils.INVALID_VECTOR3 && finalPositions.end != Utils.INVALID_VECTOR3)
		{
			// Compared squared to avoid a square root: 15 * 15 = 225.
			segmentTooLong = (finalPositions.end - finalPositions.start).sqrMagnitude > maxSegmentLength * maxSegmentLength;

			//A floating point must be followed by a grounded one
			bool startGrounded;
			if (startPosition.isPlatform)
			{
				Prop* startPlatform = startPosition.u.platform.tryGet(world);
				startGrounded = startPlatform != null && startPlatform->data.platform.grounded;
			}
			else
			{
				startGrounded = startPosition.grounded;
			}
			bool endIsNewFloatingPlatform = !finalPositions.endIdentifier.isPlatform && !finalPositions.endIdentifier.grounded;
			tryingToPlaceSecondFloatingPlatform = !startGrounded && endIsNewFloatingPlatform;
		}
		bool placementError = segmentTooLong || tryingToPlaceSecondFloatingPlatform;

		updateToolLabels(targetPlatform, targetPlatformIsInvalidConnectionTarget, attachSurfaceAtCursor, segmentTooLong, tryingToPlaceSecondFloatingPlatform);
		// The end landing is hidden only when the end actually snapped onto the hovered platform.
		updateHolograms(finalPositions.endIdentifier.isPlatform ? connectionTarget : null, finalPositions.start, finalPositions.end, placementError);

		//RMB cancels the segment in progress, or deletes the platform under the cursor
		if (InputFixed.GetMouseButtonDown(1))
		{
			if (!startPosition.isInvalid())
			{
				startPosition = PlatformPointNetworkIdentifier.INVALID;
				PiperMain.p.game.soundEffectManager.playOnce("Back");
			}
			else if (targetPlatform != null)
			{
				PiperMain.p.game.inputActionManager.add(new DeletePlatformData
				{
					platform = new PropNetworkIdentifier(targetPlatform)
				});
				PiperMain.p.game.soundEffectManager.playOnce("Delete");
			}
			// Returning here means an LMB press in the same frame is not also handled.
			return false;
		}

		if (!InputFixed.GetMouseButtonDown(0))
		{
			return false;
		}

		if (startPosition.isInvalid())
		{
			if (targetPlatform != null)
			{
				if (targetPlatformIsInvalidConnectionTarget)
				{
					return false;
				}
				//Extend the platform under the cursor
				startPosition = new PlatformPointNetworkIdentifier(targetPlatform);
				return true;
			}
			if (finalPositions.start != Utils.INVALID_VECTOR3)
			{
				//Start on the ground; the start is built together with the segment's end
				startPosition = new PlatformPointNetworkIdentifier((Vec3f)finalPositions.start, true);
				return true;
			}
			return false;
		}

		// Nothing is placed while the preview shows an error, the start no longer resolves, or
		// there is no end point.
		if (placementError || finalPositions.start == Utils.INVALID_VECTOR3 || finalPositions.endIdentifier.isInvalid())
		{
			return false;
		}

		//Place the segment and go on from its end (a segment ending on an existing platform finishes the run)
		startPosition = PiperMain.p.game.inputActionManager.addPlacePlatform(startPosition, finalPositions.endIdentifier);
		return true;
	}

	private unsafe void updateToolLabels(Prop* targetPlatform, bool targetPlatformIsInvalidConnectionTarget, Utils.PlacementInfo attachSurfaceAtCursor, bool segmentTooLong, bool tryingToPlaceSecondFloatingPlatform)
	{
		if (startPosition.isInvalid())
		{
			if (targetPlatform != null)
			{
				// This is either going to be "create new start point" or "continue existing segment"
				if (targetPlatformIsInvalidConnectionTarget)
				{
					gameHud.ChangeLeftClickPrompt("", true, "", false);
				}
				else
				{
					//We've got no startingPosition, but we're hovering over a piece of track. Offer the player the choice to "extend" it - this will start a new segment.
					gameHud.ChangeLeftClickPrompt("LMB: extend platform", true, "", false);
				}
				gameHud.ChangeRightClickPrompt("RMB: delete platform", true, "", false);
			}
			else
			{
				//Nothing to extend - can we place a new track?
				if (attachSurfaceAtCursor.valid)
				{
					gameHud.ChangeLeftClickPrompt("LMB: start platform", true, "", false);
				}
				else
				{
					gameHud.ChangeLeftClickPrompt("", true, "", false);
				}
				gameHud.ChangeRightClickPrompt("", true, "", false);
			}
		}
		else
		{
			// We've got a start position, which depends on the previous segment.
			if (segmentTooLong)
			{
				gameHud.ChangeLeftClickPrompt("Segment too long", true, "", false);
			}
			else if (tryingToPlaceSecondFloatingPlatform)
			{
				gameHud.ChangeLeftClickPrompt("Next segment must be grounded", true, "", false);
			}
			else if (targetPlatform != null)
			{
				//Need to branch here. If the tool is orange, the player is placing a floating track. (e.g the first part of a 'cantilevered' track.)
				//In this instance, the *next* segment must connect to the ground.

				if (targetPlatformIsInvalidConnectionTarget)
				{
					gameHud.ChangeLeftClickPrompt("", true, "", false);
				}
				else
				{
					gameHud.ChangeLeftClickPrompt("LMB: connect platform", true, "", false);
				}
			}
			else
			{
				//We've got a startPosition, but nothing to connect to. Update text to tell the player whether or not they currently have a valid end point.
				//Whether or not they do depends on if we previously hit a valid surface. (Or if they're hitting a platform we *don't* want them to snap to)
				if (attachSurfaceAtCursor.valid)
				{
					gameHud.ChangeLeftClickPrompt("LMB: place platform", true, "", false);
				}
				else
				{
					gameHud.ChangeLeftClickPrompt("", true, "", false);
				}
			}
			//We should provide an option to cancel this prop segment
			gameHud.ChangeRightClickPrompt("RMB: cancel platform", true, "", false);
		}
	}

	/// <summary>
	/// Positions only move for valid points. An invalid point keeps its old position but has its
	/// visibility turned off below.
	/// </summary>
	private void updateHolograms(PlatformBehaviour targetPlatformBehaviour, Vector3 finalStart, Vector3 finalEnd, bool placementError)
	{
		if (finalStart != Utils.INVALID_VECTOR3)
		{
			platformHologramStart.transform.position = finalStart;
		}

		if (finalEnd != Utils.INVALID_VECTOR3)
		{
			platformHologramEnd.transform.position = finalEnd;

			platformHologramEnd.strip.transform.position = finalEnd;
			// The strip is anchored at the end and turned toward the start. Its local z is scaled
			// by the segment length, e.g. a start at (0,0,0) and end at (0,0,10) give a z scale of
			// 10.
			platformHologramEnd.strip.transform.LookAt(finalStart);
			platformHologramEnd.strip.transform.localScale = new Vector3(1, 1, Vector3.Distance(finalStart, finalEnd));
		}

		//Only make the start landing visible if we're connecting to a prop
		platformHologramStart.landing.SetActive(finalStart != Utils.INVALID_VECTOR3 && !startPosition.isPlatform);

		//We only display the end landing if we're NOT suggesting to connect a segment onto a platform
		platformHologramEnd.landing.SetActive(finalEnd != Utils.INVALID_VECTOR3 && targetPlatformBehaviour == null);

		platformHologramEnd.strip.SetActive(finalEnd != Utils.INVALID_VECTOR3);

		platformHologramStart.setError(placementError);
		platformHologramEnd.setError(placementError);
	}

	/// <summary>
	/// start and end are INVALID_VECTOR3 when unavailable. end is always read back from
	/// endIdentifier.
	/// </summary>
	private struct FinalPositions
	{
		public Vector3 start;
		public Vector3 end;
		public PlatformPointNetworkIdentifier endIdentifier;
	}

	/// <summary>
	/// With no start, only a ground start preview is produced, and only when not hovering a
	/// platform. With a start, the end is tried in this order: hovered platform within 15, surface
	/// under cursor, then a floating point ahead of the interactor.
	/// </summary>
	private unsafe FinalPositions calculateFinalPositions(PlatformBehaviour targetPlatformBehaviour, Utils.PlacementInfo attachSurfaceAtCursor)
	{
		World world = PiperMain.p.game.world;
		FinalPositions result = new()
		{
			start = Utils.INVALID_VECTOR3,
			end = Utils.INVALID_VECTOR3,
			endIdentifier = PlatformPointNetworkIdentifier.INVALID,
		};

		if (startPosition.isInvalid())
		{
			//Provide a preview of the point we'd place on the ground
			if (attachSurfaceAtCursor.valid && targetPlatformBehaviour == null)
			{
				result.start = calculateOffsetPosition(attachSurfaceAtCursor);
			}
		}
		else
		{
			//Where does our tool start? Is it pinned to an existing platform or floating at a point in the world?
			if (startPosition.isPlatform)
			{
				Prop* platform = startPosition.u.platform.tryGet(world);
				// If the start platform has been deleted, start becomes invalid and no end is
				// proposed at all.
				result.start = platform != null ? platform->position : Utils.INVALID_VECTOR3;
			}
			else
			{
				result.start = startPosition.u.position;
			}

			//Does the platform refer to an existing structure?
			if (result.start != Utils.INVALID_VECTOR3)
			{
				//Yes, it does.
				//Are we hovering over another platform we'd like to connect to?
				if (targetPlatformBehaviour != null && targetPlatformBehaviour.propHandle.p != null)
				{
					result.endIdentifier = new PlatformPointNetworkIdentifier(targetPlatformBehaviour.propHandle.p);

					//We should check that the end position of the platform is also in range.
					Vector3 platformEnd = result.endIdentifier.getPosition(world);
					// A hovered platform further than 15 from the start is dropped here, letting
					// the surface fallback below take over.
					if (platformEnd == Utils.INVALID_VECTOR3 || (platformEnd - result.start).sqrMagnitude > maxSegmentLength * maxSegmentLength)
					{
						result.endIdentifier = PlatformPointNetworkIdentifier.INVALID;
					}
				}

				//Did the above platformEnd get rejected for either not being a platform, or a platform where our current position
				//was not valid? Default to proposing a fresh point on the ground OR a fresh point floating at the interactionRange
				if (result.endIdentifier.getPosition(world) == Utils.INVALID_VECTOR3)
				{
					if (attachSurfaceAtCursor.valid)
					{
						result.endIdentifier = new((Vec3f)calculateOffsetPosition(attachSurfaceAtCursor), true);
					}
				}
			}
		}

		//We've got a start, which can be anchored to the start of a platform OR free floating.
		//Assuming there's no end yet, propose one floating in front of the interactor at the current interaction range
		if (result.start != Utils.INVALID_VECTOR3 && !startPosition.isInvalid() && result.endIdentifier.getPosition(world) == Utils.INVALID_VECTOR3)
		{
			// This floating end can sit up to 30 away, so it is not range-checked here. ModeUpdate
			// marks it as too long when it is beyond 15.
			result.endIdentifier = new PlatformPointNetworkIdentifier((Vec3f)(interactorTransform.position + interactorTransform.forward * currentInteractionRange), false);
		}

		result.end = result.endIdentifier.getPosition(world);
		return result;
	}

	/// <summary>
	/// Lifts the point off the surface along its normal. A floor or ceiling (|normal.y| = 1) gives
	/// 0.1, a wall gives 1.0, and a 45° slope (|y| ≈ 0.707) gives about 0.36.
	/// </summary>
	private unsafe static Vector3 calculateOffsetPosition(Utils.PlacementInfo attachSurface)
	{
		float yOffset = 0;

		float absNormalY = Mathf.Abs(attachSurface.normal.y);
		yOffset = Mathf.Lerp(1.0f, 0.1f, absNormalY);

		return attachSurface.position + attachSurface.normal * yOffset;
	}

	private unsafe PlatformBehaviour getPlatformUnderCursor()
	{
		FirstPersonController fpc = PiperMain.p.game.playerObject;
		if (fpc.raycastHitsCount == 0)
		{
			return null;
		}

		//See if the thing under the cursor is a platform at all
		RaycastHit hit = fpc.raycastHits[0];
		if (hit.distance > currentInteractionRange)
		{
			return null;
		}

		return Utils.getPropBehaviour<PlatformBehaviour>(hit.transform);
	}
}
