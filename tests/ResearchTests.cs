/*
 * Checks research in the running game two ways. The first builds an upgrade bay by hand on a
 * placed prop and drives its error text, interaction and item cost directly. The second is a
 * scripted player run that opens the research node placer once per research and reads the printed
 * screens back in name order.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

/// <summary> What research gates, and the research it offers, in the running game. </summary>
public unsafe class ResearchTests
{
    [Fact]
    public void anUpgradeThatNeedsNoResearchInstallsAndTakesItsItems()
    {
        var game = TestGame.start();
        var world = TestGame.newWorld();
        // The spark source goes two units ahead of the player along z.
        var at = game.playerObject.transform.position + new Vector3(0, 0, 2);
        game.inputActionManager.add(new PlacePropData { propPrototypeId = PropPrototypeId.SourceSpark, position = (Vec3f)at });
        Engine.RunFrame();
        var source = Object.FindObjectsByType<SourceSparkBehaviour>(FindObjectsSortMode.None).Single();

        // Its first output's bay (ResearchId.None), as the prop's art carries it
        var bay = new GameObject("Bay").AddComponent<UpgradeAddPart>();
        // Owner and index 0 tie the bay to the source's first upgrade, which is where Interact
        // later marks the upgrade.
        bay.owner = source.gameObject;
        bay.upgradeIndex = 0;
        Assert.StartsWith("Need 1x", bay.ErrorMessage());
        world.data.inventory.setCount(InventoryItemPrototypeId.Socket, 1);
        Assert.True(bay.IsInteractable(null));
        bay.Interact(null);
        // The frame applies what Interact queued, so the upgrade flag and the spent Socket can
        // only be checked after it.
        Engine.RunFrame();
        Assert.True(source.propHandle.p->getUpgraded(0));
        Assert.Equal(0, world.data.inventory.getCount(InventoryItemPrototypeId.Socket));
    }

    [Fact]
    public void everyResearchInTheDebugMenuOpensItsNodePlacerWithWhatItUnlocks()
    {
        // Sorting by key fixes the order, so screens[i] belongs to names[i].
        var names = Constants.researchDescriptions.OrderBy(r => r.Key).Select(r => r.Value.name).ToArray();
        var script = "frames 5\nclick New Game\nframes 30\nkey Space\nframes 60\n" + string.Concat(names.Select(name =>
            $"key F1\nframes 2\nset researchNodeDropdown {name}\nclick placeResearchNode\nkey F1\nframes 2\nscreen\n"));
        var run = PlayerRun.run(script);
        // The slice drops the text before the first screen marker.
        var screens = run.output.Split("--- screen ---")[1..];
        Assert.Equal(0, run.exitCode);
        Assert.Equal(names.Length, screens.Length);
        for (int i = 0; i < names.Length; i++)
        {
            Assert.Contains("#mode-label \"Research Node Placer mode\"", screens[i]);
            Assert.Contains($"Label #heading \"{names[i]}\"", screens[i]);
        }
        // The Keysmith research unlocks the Keysmith (Constants calls it MachineKit)
        var keysmith = screens[System.Array.IndexOf(names, "Keysmith")];
        Assert.Contains("Label \"This technology unlocks\"\n    Label \"Keysmith\"", keysmith);
    }
}
