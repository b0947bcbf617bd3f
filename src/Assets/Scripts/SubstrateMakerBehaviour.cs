/*
 * Drives the substrate maker prop from world goal data and PropLogic queries. Each frame Update
 * reads how many substrates are available and sets the ready indicators, the progress bar, the
 * ring emitter, the animator's "complete" flag, and the visibility of the workshop and the upgrade
 * adder. resetVisualisation repeats the discrete parts of that work, passing true as the extra
 * SetState argument. Interact queues a CollectSubstrateData input action and plays one of two
 * particle systems, chosen by whether the claim count has reached Constants.FINAL_SUBSTRATE. Once
 * the count passes that threshold, the tooltip, the verb and the ready indicator switch to shards,
 * and the crystal and lights are recoloured once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class SubstrateMakerBehaviour : PropBehaviour, IInteractable
{
	public BaseIndicator substrateReadyIndicator;
	[FormerlySerializedAs("substrateReadyIndicator2")]
	public BaseIndicator normalSubstrateReady;
	public BaseIndicator shardedSubstrateReady;
	public BaseContinuousIndicator substrateProgressIndicator;
	public BaseIndicator particleIndicator;
	public BaseIndicator ringEmitterIndicator;

	public ParticleSystem collectSystem;
	public ParticleSystem shardCollectSystem;

	public GameObject overclockerWorkshop;
	public UpgradeAddPart upgradeAdder;

	public MeshRenderer crystalMeshRenderer;
	public Light doneLight;
	public Light buildLight;

	/// <summary>
	/// Some channels exceed 1.0; Color does not clamp them. ApplyFinalVisuals writes these to the
	/// crystal material and to both lights.
	/// </summary>
	private static readonly Color FinalItemColor = new Color(0.9f, 0.05f, 1.3f);
	private static readonly Color FinalEdgeColor = new Color(2.3f, 0.15f, 3.0f);
	private static readonly Color FinalLightColor = new Color(0.72f, 0.35f, 1.0f);

	public SubstrateMakerBehaviour()
		: base(PropPrototypeId.SubstrateMaker)
	{
	}

	/// <summary>
	/// Uses &gt;= where HasRevealed uses &gt;. With substratesClaimed equal to FINAL_SUBSTRATE this
	/// returns true while HasRevealed is still false, so Interact already plays the shard effect
	/// and recolours for the claim that first crosses the threshold.
	/// </summary>
	private static bool WillGrantShards(World world)
	{
		return world.data.goalData.substratesClaimed >= Constants.FINAL_SUBSTRATE;
	}

	private static bool HasRevealed(World world)
	{
		return world.data.goalData.substratesClaimed > Constants.FINAL_SUBSTRATE;
	}

	/// <summary>
	/// Makes ApplyFinalVisuals do its work once. resetVisualisation clears the flag so a rebuilt
	/// visual is recoloured again.
	/// </summary>
	private bool appliedFinalVisuals = false;

	private void ApplyFinalVisuals()
	{
		if (appliedFinalVisuals) return;
		appliedFinalVisuals = true;

		if (crystalMeshRenderer != null)
		{
			// Reading Renderer.material gives this renderer its own material instance, so the
			// colour change stays on this crystal and does not alter the shared asset.
			Material crystalMaterial = crystalMeshRenderer.material;
			crystalMaterial.SetColor("_ItemColor", FinalItemColor);
			crystalMaterial.SetColor("_EdgeColor", FinalEdgeColor);
		}

		if (doneLight != null)
		{
			doneLight.color = FinalLightColor;
		}

		if (buildLight != null)
		{
			buildLight.color = FinalLightColor;
		}
	}

	/// <summary>
	/// Refund requests get the refund tooltip, or nothing when the prop cannot be refunded. Normal
	/// requests show item info only while a substrate is waiting, and that item is Shard once
	/// shards are revealed.
	/// </summary>
	public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
	{
		if (requestedTags.HasFlag(TooltipRequestTags.PropRefund))
		{
			if (!IsRefundable)
			{
				return new List<VisualElement>();
			}
			return new List<VisualElement> { PropRefundInfoTooltip.Create(propHandle) };
		}
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return new List<VisualElement>();
		}
		if (PropLogic.getAvailableSubstrates(PiperMain.p.game.world) <= 0)
		{
			return new List<VisualElement>();
		}
		InventoryItemPrototypeId itemId = HasRevealed(PiperMain.p.game.world) ? InventoryItemPrototypeId.Shard : InventoryItemPrototypeId.Substrate;
		return new List<VisualElement> { ItemInfoTooltip.Create(itemId) };
	}

	public override void updateTooltips(TooltipRequestTags requestedTags)
	{
		// nothing to update after using ItemInfoTooltip
	}

	public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
	{
		// The label follows HasRevealed, not WillGrantShards. At substratesClaimed ==
		// FINAL_SUBSTRATE it still reads "Take Tech Substrate" even though Interact plays the
		// shard effect.
		text = HasRevealed(PiperMain.p.game.world) ? "Take Shards" : "Take Tech Substrate";
		actionEnabled = PropLogic.getAvailableSubstrates(PiperMain.p.game.world) > 0;
		errorMessage = "";
	}

	public void Interact(InteractionMode interactionMode)
	{
		PiperMain.p.game.inputActionManager.add(new CollectSubstrateData());
		// Decides from the claim count as it stands when Interact runs, alongside queuing the
		// collect action.
		if (WillGrantShards(PiperMain.p.game.world))
		{
			ApplyFinalVisuals();
			shardCollectSystem.Play();
		}
		else
		{
			collectSystem.Play();
		}
		// Lets the HUD rebuild this tooltip, since availability and the Substrate/Shard choice can
		// change after collecting.
		FindAnyObjectByType<GameHud>().MarkTooltipDirty();
	}

	public bool IsHighlightable(InteractionMode interactionMode)
	{
		return PropLogic.getAvailableSubstrates(PiperMain.p.game.world) > 0;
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

		World world = PiperMain.p.game.world;
		bool revealed = HasRevealed(world);

		if (revealed)
		{
			ApplyFinalVisuals();
		}

		var availableSubstrates = PropLogic.getAvailableSubstrates(world);

		// Progress is pinned to 1 while anything is ready. Otherwise PropLogic supplies the
		// fraction for the next substrate.
		float completion = availableSubstrates > 0 ? 1 : PropLogic.GetNextSubstrateCompletion(world);

		// The general ready indicator is on whenever a substrate waits. The normal and sharded
		// variants split that state by revealed, so at most one of them is on.
		substrateReadyIndicator.SetState(availableSubstrates > 0);
		normalSubstrateReady.SetState(availableSubstrates > 0 && !revealed);
		shardedSubstrateReady.SetState(availableSubstrates > 0 && revealed);

		// This is the inverse of ready: particles run only while nothing is waiting.
		particleIndicator.SetState(availableSubstrates <= 0);

		// The comparison is strict: effort equal to the current build's minEffort leaves the
		// emitter off.
		ringEmitterIndicator.SetState(PropLogic.calculateSubstrateEffort(world) > PropLogic.GetCurrentSubstrateBuildData(world).minEffort);

		substrateProgressIndicator.SetState(availableSubstrates > 0 ? 1 : completion);

		// The animator counts as complete either when output is waiting or when PropLogic reports
		// the build halted.
		bool complete = availableSubstrates > 0 || PropLogic.IsSubstrateHalted(world);
		GetComponent<Animator>().SetBool("complete", complete);

		// The workshop model follows upgrade slot 0. The upgrade adder is offered only while no
		// substrate is waiting.
		overclockerWorkshop.SetActive(propHandle.p->getUpgraded(0));
		upgradeAdder.SetAllowVisibility(availableSubstrates <= 0);
	}

	public unsafe override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);

		World world = PiperMain.p.game.world;
		bool revealed = HasRevealed(world);

		// Clears the one-shot guard before reapplying, so the current renderer and lights get the
		// final colours even if an earlier call had already set the flag.
		appliedFinalVisuals = false;
		if (revealed)
		{
			ApplyFinalVisuals();
		}

		var availableSubstrates = PropLogic.getAvailableSubstrates(world);

		// These SetState calls get true as their extra argument, which Update never passes.
		// Progress, particles, the animator and the upgrade adder are left for the next Update.
		substrateReadyIndicator.SetState(availableSubstrates > 0, true);
		normalSubstrateReady.SetState(availableSubstrates > 0 && !revealed, true);
		shardedSubstrateReady.SetState(availableSubstrates > 0 && revealed, true);

		ringEmitterIndicator.SetState(PropLogic.calculateSubstrateEffort(world) > PropLogic.GetCurrentSubstrateBuildData(world).minEffort, true);

		overclockerWorkshop.SetActive(propHandle.p->getUpgraded(0));
	}
}
