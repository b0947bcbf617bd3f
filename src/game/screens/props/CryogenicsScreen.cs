/*
 * Shows the active and stored human counts, recomputing both on each UpdateScreen from the game's
 * active player count and the world's wasted-humans total.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class CryogenicsScreen : ScreenController
{
    private StatReadoutElement humansStoredReadout;
    private StatReadoutElement humansActiveReadout;

    protected override void BuildScreen(string screenName = "")
    {
        base.BuildScreen("cargo.status");
        var root = doc.rootVisualElement.Q<VisualElement>("content");
        root.AddToClassList("right-justify");

        humansStoredReadout = new StatReadoutElement("Humans in storage", "4,999,999,999");
        root.Add(humansStoredReadout);

        var spacer = new VisualElement();
        spacer.AddToClassList("spacer");
        root.Add(spacer);

        humansActiveReadout = new StatReadoutElement("Humans active", "1");
        root.Add(humansActiveReadout);
    }

    protected override void UpdateScreen()
    {
        base.UpdateScreen();
        var activeHumans = PiperMain.p.game.ActivePlayerCount();
        // Stored is 5,000,000,000 minus wasted minus active, in unsigned arithmetic. For example,
        // 1 active and 0 wasted gives 4,999,999,999, the same figure the readout shows at build
        // time.
        var storedHumans = 5000000000ul - PiperMain.p.game.world.data.humansWasted - (ulong)activeHumans;
        humansActiveReadout.Value = activeHumans.ToString("N0");
        humansStoredReadout.Value = storedHumans.ToString("N0");
    }
}
