/*
 * Provides the placement mode for research nodes. On activation it sets the prototype to
 * ResearchNode, refuses placement when a node for researchIdToPlace is already built, and queues a
 * PlaceResearchNodeData action carrying the hologram's rotation. Its tooltips are a workshop
 * tooltip listing the research's input fluids and a tech info tooltip, and both are refreshed by
 * UpdateOverrideTooltips.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ResearchNodePlacerInteraction : ObjectPlacerBase
{
	public ResearchId researchIdToPlace;

	private TechInfoTooltip _techInfoTooltip;

	public override ResearchId requiredResearch => ResearchId.Base;

	public override string GetUIID()
	{
		return "research-node-placer-mode";
	}

	public override string GetEnglishName()
	{
		return "Research Node Placer mode";
	}

	public override void ActivateMode()
	{
		// currentlyPlacing is set before base.ActivateMode runs, so the base activation sees the
		// research-node prototype.
		currentlyPlacing = PropPrototypeId.ResearchNode;
		base.ActivateMode();
	}

	protected override bool IsPlacementAllowed(Utils.PlacementInfo placement, out string reason)
	{
		if (PiperMain.p.game.world.data.researchNodesBuilt.getNodeBuilt(researchIdToPlace))
		{
			// If the research has no description entry, the enum name is used instead.
			string researchName = Constants.researchDescriptions.TryGetValue(researchIdToPlace, out var info)
				? info.name : researchIdToPlace.ToString();
			reason = $"A node for {researchName} is already built";
			return false;
		}
		reason = "";
		return true;
	}

	protected override void DispatchPlacement(Utils.PlacementInfo placement)
	{
		// Placement goes into the input action queue; nothing is placed directly from here.
		PiperMain.p.game.inputActionManager.add(new PlaceResearchNodeData
		{
			propPrototypeId = currentlyPlacing,
			position = (Vec3f)placement.position,
			eulerRotation = (Vec3f)hologramInstance.transform.eulerAngles,
			researchId = researchIdToPlace,
		});
	}

	protected override List<VisualElement> BuildOverrideTooltips()
	{
		// The expected inputs stay empty when the research has no description entry.
		List<ConnectionPointPrototype> expectedInputs = new();
		if (Constants.researchDescriptions.TryGetValue(researchIdToPlace, out var researchInfo))
		{
			foreach (FluidPrototypeId fluidId in researchInfo.inputFluids)
			{
				expectedInputs.Add(new ConnectionPointPrototype
				{
					connectionType = ConnectionPointType.Input,
					staticItemType = fluidId,
				});
			}
		}

		// Both tooltips are created anew on every call. _workshopTooltip is inherited from the
		// base class.
		_workshopTooltip = WorkshopTooltip.Create(currentlyPlacing, expectedInputs);
		_techInfoTooltip = TechInfoTooltip.Create(researchIdToPlace);

		return new List<VisualElement> { _workshopTooltip, _techInfoTooltip };
	}

	protected override void UpdateOverrideTooltips()
	{
		bool nodeBuilt = PiperMain.p.game.world.data.researchNodesBuilt.getNodeBuilt(researchIdToPlace);
		// The null-conditional calls do nothing until BuildOverrideTooltips has created the
		// tooltips.
		_workshopTooltip?.Update(currentlyPlacing, Constants.GetResearchThatUnlocks(currentlyPlacing), nodeBuilt);
		_techInfoTooltip?.Update();
	}
}
