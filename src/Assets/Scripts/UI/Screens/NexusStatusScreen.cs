/*
 * Builds a core-corruption alert on the "nexus.status" base layout, adding the optional corrupted
 * stylesheet, then blinks the subtext on each update. BuildScreen must run first because it
 * creates the subtext label that UpdateScreen dims.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class NexusStatusScreen : ScreenController
{
    public StyleSheet corruptedStyles;

    Label subtext;
    bool blinkVisible = true;
    float blinkTimer = 0f;

    protected override void BuildScreen(string screenName = "")
    {
        base.BuildScreen("nexus.status");

        if (corruptedStyles != null)
        {
            doc.rootVisualElement.styleSheets.Add(corruptedStyles);
        }

        VisualElement content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("status-message-content");

        Label title = new Label("CORE CORRUPTION CRITICAL");
        title.AddToClassList("status-message-title");
        content.Add(title);

        subtext = new Label("Physical inspection recommended");
        subtext.AddToClassList("status-message-subtext");
        subtext.AddToClassList("orange");
        content.Add(subtext);
    }

    protected override void UpdateScreen()
    {
        base.UpdateScreen();

        blinkTimer += Time.deltaTime;
        if (blinkTimer >= 0.5f)
        {
            // Subtracting rather than zeroing keeps the overshoot, so a timer at 0.52 becomes 0.02
            // and the blink period doesn't drift with frame time.
            blinkTimer -= 0.5f;
            blinkVisible = !blinkVisible;
            subtext.style.opacity = blinkVisible ? 1f : 0.15f;
        }
    }
}
