/*
 * Builds a fixed all-clear status screen on the "system.status" base layout, reusing the
 * status-message classes with an extra status-ok class on the title.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class OverallSystemStatusScreen : ScreenController
{
    protected override void BuildScreen(string screenName = "")
    {
        // The passed screenName is ignored, so the layout name is always this one.
        base.BuildScreen("system.status");

        VisualElement content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("status-message-content");

        Label title = new Label("SYSTEM STATUS: OK");
        title.AddToClassList("status-message-title");
        title.AddToClassList("status-ok");
        content.Add(title);

        Label subtext = new Label("No problems detected");
        subtext.AddToClassList("status-message-subtext");
        content.Add(subtext);
    }
}
