/*
 * Placement mode that loads settings for the prop being placed when activated, and allows a
 * placement only if a prop needing cold passes the world's cold check.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ObjectPlacerInteraction : ObjectPlacerBase
{
	private VisualElements.ToolbarElement prefabBar;

	private VisualElement prefabBarHolder;

	private PropPlacementSettings _settings;

	public override ResearchId requiredResearch => ResearchId.Base;

	public override string GetUIID()
	{
		return "placer-mode";
	}

	public override string GetEnglishName()
	{
		return "Object Placer mode";
	}

	public override void ActivateMode()
	{
		// Leaves _settings null when currentlyPlacing has no entry, so IsPlacementAllowed then
		// accepts every position.
		Constants.propPlacementSettings.TryGetValue(currentlyPlacing, out _settings);
		base.ActivateMode();
	}

	protected override bool IsPlacementAllowed(Utils.PlacementInfo placement, out string reason)
	{
		if (_settings != null && _settings.needsCold)
		{
			return PropLogic.CanPlaceNeedsCold(PiperMain.p.game.world, placement.position, PropHandle.Null, _settings.usesColdCapacity, out reason);
		}
		reason = "";
		return true;
	}
}
