using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Base for full-screen panels that live inside the shared UIDocument.
/// Subclass this for LoadGamePanel, SettingsPanel, etc.
/// </summary>
public class MenuViewPanel : VisualElement
{
    public MenuViewPanel()
    {
        AddToClassList("menu-view-panel");
        pickingMode = PickingMode.Ignore;
        focusable   = true;
        tabIndex    = -1;            // -1 = programmatic focus only (not Tab-navigable)
    }

    public virtual void Show()
    {
        pickingMode = PickingMode.Position;
        AddToClassList("visible");
    }

    public virtual void Hide()
    {
        RemoveFromClassList("visible");
        pickingMode = PickingMode.Ignore;
    }

    /// <summary>
    /// Moves focus to the first focusable, visible descendant.
    /// Falls back to the panel itself if no focusable child exists.
    /// </summary>
    public void FocusFirst()
    {
        var target = this
            .Query<VisualElement>()
            .Where(e => e.focusable && e.tabIndex >= 0 && e.enabledInHierarchy)
            .First();

        if (target != null)
            target.Focus();
        else
            Focus();
    }
}
