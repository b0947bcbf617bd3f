/*
 * Three checks on scene objects in the running game. A scripted run shows and hides the main menu.
 * A sound source is followed from the live list to the free list across one frame. A fridge zone
 * is built by hand around the player, and its effect is read from the vignette material.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary> What the scene's objects do for the game: the main menu, sounds and the cold effect. </summary>
public unsafe class SceneTests
{
    [Fact]
    public void theMainMenuHidesInAGameAndShowsAgainAfterQuitToMenu()
    {
        var run = PlayerRun.run("frames 2\nclick New Game\nframes 2\nkey Space\nscreen\nkey Escape\nclick Quit to Menu\nframes 2\nscreen\n");
        var s = run.output.Split("--- screen ---")[1..];
        Assert.DoesNotContain("\"New Game\"", s[0]);
        Assert.Contains("\"New Game\"", s[1]);
        Assert.Equal(0, run.exitCode);
    }

    [Fact]
    public void aSoundEffectsSourceComesBackToThePoolWhenItEnds()
    {
        var game = TestGame.start();
        game.soundEffectManager.playOnce("Ping");
        Transform live = game.liveListObject.transform;
        // The source just played is taken to be the live list's last child.
        Transform source = live.GetChild(live.childCount - 1);
        Engine.RunFrame();
        Assert.Same(game.freeListObject.transform, source.parent);
    }

    [Fact]
    public void aPlayerInAFridgeZoneSeesTheColdVignetteRise()
    {
        World w = TestGame.newWorld();
        var context = SystemSync.buildAllocatorContext(w, 0);
        Prop* zone = w.get(w.props.allocate(context));
        zone->prototypeId = PropPrototypeId.FridgeZone;
        PropLogic.setupProp(w, zone, context);
        zone->data.fridgeZone.worldCenter = (Vec3f)TestGame.start().playerObject.transform.position;
        // Half extents of 1000 keep the player well inside the zone.
        zone->data.fridgeZone.halfExtents = new Vec3f(1000, 1000, 1000);
        w.data.dirty = true;

        // The material is a private field, read by reflection from the scene's
        // ScreenEffectsController.
        var material = (Material)typeof(ScreenEffectsController).GetField("coldVignetteMaterial", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(Object.FindFirstObjectByType<ScreenEffectsController>());
        Engine.RunFrame();
        float first = material.GetFloat("_Intensity");
        Engine.RunFrame();
        // A higher value on the second frame shows the intensity rising over frames rather than
        // being set once.
        Assert.True(material.GetFloat("_Intensity") > first);
    }
}
