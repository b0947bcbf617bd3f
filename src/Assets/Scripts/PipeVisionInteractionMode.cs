using UnityEngine;

/// <summary>
/// X-ray view of the pipe network (V toggles it): the HUD switches to the pipe-view style and tooltips show pipes.
/// </summary>
public class PipeVisionInteractionMode : InteractionMode
{
    /// <summary>
    /// Whether pipe vision is on, for the renderer that draws the pipe network through walls
    /// </summary>
    public static bool pipeVisionActive { get; private set; }

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID()
    {
        return "pipe-vision-mode";
    }

    public override string GetEnglishName()
    {
        return "Pipe vision";
    }

    /// <summary>
    /// Tooltips in this mode are requested for pipes.
    /// </summary>
    public override TooltipRequestTags RequestedTooltipTags => TooltipRequestTags.Pipe;

    public override void ActivateMode()
    {
        base.ActivateMode();
        gameHud.SetPipeGUIStyle(true);
        pipeVisionActive = true;
    }

    /// <summary>
    /// Mirrors ActivateMode. The static flag stays true until this runs, so every activation needs
    /// a matching deactivation.
    /// </summary>
    public override void DeactivateMode()
    {
        base.DeactivateMode();
        gameHud.SetPipeGUIStyle(false);
        pipeVisionActive = false;
    }
}
