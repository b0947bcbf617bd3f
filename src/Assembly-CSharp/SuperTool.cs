/*
 * Acts as a combined mode over controlledModes. Each frame it runs ModeUpdate on every unlocked
 * mode that reports an object under the cursor. When one of those calls returns true, it marks the
 * mode and switches the selector to it. lastHighlightMode records the latest matching mode and
 * supplies the tooltips and tooltip tags. When nothing matches, the highlight and mouse prompts
 * are cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class SuperTool : InteractionMode
{
	public InteractionMode[] controlledModes;
	public InteractionMode lastHighlightMode;

	public override ResearchId requiredResearch => ResearchId.Base;
	public override string GetUIID()
	{
		return "super-mode";
	}
	public override string GetEnglishName()
	{
		return "Super interaction mode";
	}

	public override bool ModeUpdate()
	{
		bool anyModeOfInterest = false;
		// Several modes can match in one frame. They are processed in array order, and
		// lastHighlightMode ends up as the last match unless a click returns early.
		foreach (InteractionMode mode in controlledModes)
		{
			bool modeUnlocked = PiperMain.p.game.world.data.researchData.getUnlocked(mode.requiredResearch);

			if (modeUnlocked && mode.ObjectOfInterestUnderCursor())
			{
				anyModeOfInterest = true;

				// When the matching mode changes, the previous mode's UpdateHighlight is called
				// before it is replaced.
				if (lastHighlightMode != null && lastHighlightMode != mode)
				{
					lastHighlightMode.UpdateHighlight();
				}

				lastHighlightMode = mode;

				bool clicked = mode.ModeUpdate();

				if (clicked)
				{
					mode.cameFromSuperTool = true;
					// The scene is searched for the selector on every click that switches modes.
					InteractionModeSelector selector = UnityEngine.Object.FindObjectOfType<InteractionModeSelector>();
					selector.SkipToMode(mode);
					return true;
				}
			}
		}

		// Nothing of interest under cursor, de-highlight
		if (!anyModeOfInterest)
		{
			// Set last highlighted back to normal
			if (lastHighlightMode != null)
			{
				lastHighlightMode.UpdateHighlight();
				lastHighlightMode = null;
			}

			gameHud.ChangeLeftClickPrompt("", true, "", false);
			gameHud.ChangeRightClickPrompt("", true, "", false);
			gameHud.ChangeScrollWheelPrompt("", true, "");
		}

		return false;
	}

	public override bool TryOverrideTooltips(out List<VisualElement> tooltips)
	{
		if (lastHighlightMode != null)
		{
			return lastHighlightMode.TryOverrideTooltips(out tooltips);
		}

		tooltips = null;
		return false;
	}

	/// <summary>
	/// Normal is used when no mode is highlighted.
	/// </summary>
	public override TooltipRequestTags RequestedTooltipTags => lastHighlightMode?.RequestedTooltipTags ?? TooltipRequestTags.Normal;
}
