using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

/// <summary>
/// What the current interaction mode asks the thing under the crosshair to show.
/// PipeConnection includes Pipe: the pipe tool shows both connection points and pipes.
/// </summary>
[Flags]
public enum TooltipRequestTags
{
    Normal = 1 << 0,
    Pipe = 1 << 1,
    PipeConnection = Pipe | 1 << 2,
    PropRefund = 1 << 3,
    CurrentState = 1 << 4,
}

/// <summary>
/// Something under the crosshair that shows tooltips
/// </summary>
public interface TooltipProvider
{
    List<VisualElement> createTooltips(TooltipRequestTags requestedTags);

    void updateTooltips(TooltipRequestTags requestedTags);
}
