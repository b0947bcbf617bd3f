/*
 * Drives the built player with newline-separated command scripts, then checks the printed screens,
 * settings.json and saved worlds. The commands reach widgets by label, CSS class and arrow keys.
 */
using System.IO;
using System.Text.Json;
using UnityEngine;
using Xunit;

/// <summary> The player's commands reach the menus' fields and buttons as a user would: by a row's label, by class, by arrow keys. </summary>
public class PlayerCommandTests
{
    // Where the game's saved world has its one player.
    private static Vector3 savedPosition(string home, string save)
    {
        // The in-process game is started before a World is built, as the other tests do.
        TestGame.start();
        var world = new World();
        world.load(File.ReadAllBytes(Path.Combine(home, "Documents/PipeGame/Saves", save)));
        // Returns the first occupied slot. Assert.Fail throws, so the default return is never
        // reached.
        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
            if (world.data.players.get(i).id != NetUid.Empty)
                return world.data.players.get(i).position;
        Assert.Fail("no player in " + save);
        return default;
    }

    [Fact]
    public void aSliderAndAToggleSetByTheirLabelsAreSavedAndTakeEffect()
    {
        // Opening the menu, saving, then closing it, done twice, produces save0001 before the walk
        // and save0002 after it.
        const string save = "key Escape\nclick Save Game\nframes 2\nkey Escape\n";
        var run = PlayerRun.run("frames 2\nclick Settings\nclick Controls\nset Move Speed 18\nclick Graphics\nclick VSync\nscreen\n"
            + "click Back\nclick New Game\nframes 2\nkey Space\nframes 30\n" + save + "hold W\nframes 60\nrelease W\n" + save);
        Assert.Contains("Toggle \"VSync\" = false", run.output);
        var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(run.home, "Documents/PipeGame/settings.json"))).RootElement;
        Assert.Equal(18f, settings.GetProperty("moveSpeed").GetSingle());
        Assert.False(settings.GetProperty("vsyncEnabled").GetBoolean());
        Vector3 walked = savedPosition(run.home, "save0002.bin") - savedPosition(run.home, "save0001.bin");
        // Sixty held frames at Move Speed 18 are expected to cover 18 units.
        Assert.Equal(18f, walked.magnitude, 0.01f);
    }

    [Fact]
    public void theMainMenusIconButtonIsClickedByClassAndArrowKeysMoveTheFocus()
    {
        var run = PlayerRun.run("frames 5\nscreen\nkey DownArrow\nscreen\nkey UpArrow\nkey UpArrow\nscreen\nclick .menu-social-icon-btn--reddit\n");
        // Splitting on the screen marker and dropping the leading text leaves one entry per screen
        // command.
        string[] s = run.output.Split("--- screen ---")[1..];
        Assert.Contains("Button .menu-social-icon-btn .menu-social-icon-btn--reddit", s[0]);
        Assert.Contains("\"New Game\" (focused)", s[0]);
        Assert.Contains("\"Join Game\" (focused)", s[1]);
        // Down moves focus to Join Game, and two Ups pass New Game and wrap to Quit.
        Assert.Contains("\"Quit\" (focused)", s[2]);   // up from the first wraps around
        Assert.Contains("OpenURL: https://forum.example/r/game", run.output);
    }
}
