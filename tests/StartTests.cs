/*
 * Runs the player either with a script of frames, keys, clicks and screen dumps, or with a command
 * after "--". Each test checks the output, the exit code and the files left in the player's home
 * folder. When a setting or save must be read back, two runs share the same home.
 */
using System.IO;
using System.Text.Json;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Two frames, New Game, two more frames and Space take a fresh player from the main menu into
    /// a game.
    /// </summary>
    const string newGame = "frames 2\nclick New Game\nframes 2\nkey Space\n";

    // The text of each `screen` command in the player's output.
    static string[] screens(PlayerRun run) => run.output.Split("--- screen ---")[1..];

    [Fact]
    public void runTestsRunsTheGamesOwnSuite()
    {
        // The script is empty, and the argument after "--" picks the action.
        var run = PlayerRun.run("", "--", "run_tests");
        Assert.Contains("all tests passed successfully!", run.output);
        Assert.Contains("EXIT SUCCESS", run.output);
        Assert.Equal(0, run.exitCode);
    }

    [Fact]
    public void inspectPaddingPrintsTheStructLayouts()
    {
        var run = PlayerRun.run("", "--", "inspect_padding");
        // The trailing spaces keep a name such as "struct Prop " from being matched by a longer
        // struct name that starts the same way.
        foreach (var s in new[] { "struct Prop ", "struct PlatformExtraData ", "struct Node ", "struct ConnectionPoint ", "byte pad[" })
            Assert.Contains(s, run.output);
        Assert.Equal(0, run.exitCode);
    }

    [Fact]
    public void anUnknownActionIsAFatalError()
    {
        var run = PlayerRun.run("", "--", "no_such_action");
        Assert.Contains("bad args", run.output);
        Assert.DoesNotContain("EXIT SUCCESS", run.output);
        Assert.Equal(1, run.exitCode);
    }

    [Fact]
    public void bootShowsTheMainMenuAndNewGameStartsAGameWithTheHud()
    {
        var run = PlayerRun.run("frames 2\nscreen\n" + newGame + "screen\n");
        var s = screens(run);
        Assert.Contains("\"New Game\"", s[0]);
        Assert.DoesNotContain("Master Volume", s[0]);   // the panels stay hidden until their button is pressed
        Assert.Contains("#mode-toolbar", s[1]);
        Assert.Contains("OBJECTIVES", s[1]);
        Assert.DoesNotContain("\"New Game\"", s[1]);
        Assert.Equal(0, run.exitCode);
    }

    [Fact]
    public void escapeOpensAndClosesTheEscapeMenu()
    {
        var s = screens(PlayerRun.run(newGame + "key Escape\nframes 2\nscreen\nkey Escape\nframes 2\nscreen\n"));
        Assert.Contains("\"Resume\"", s[0]);
        Assert.Contains("\"Singleplayer\"", s[0]);
        Assert.DoesNotContain("Game Saved", s[0]);
        Assert.DoesNotContain("\"Resume\"", s[1]);
    }

    [Fact]
    public void aSettingsChangeIsSavedAndReadBackAtTheNextStartAndQuitEnds()
    {
        // A fresh home keeps both runs on one settings file, away from other tests.
        string home = PlayerRun.freshHome();
        string file = Path.Combine(home, "Documents", "PipeGame", "settings.json");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // A master volume of 0.25 is written before the first start, so the settings screen should
        // read 25%.
        File.WriteAllText(file, "{\"masterVolume\": 0.25}");
        const string openSettings = "frames 2\nclick Settings\nframes 1\nscreen\n";

        var first = PlayerRun.runIn(home, openSettings + "click Reset\nframes 1\n");
        Assert.Contains("\"25%\"", screens(first)[0]);
        // Reset writes the default of 1 back to the file before the run ends.
        Assert.Equal(1f, JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty("masterVolume").GetSingle());

        var second = PlayerRun.runIn(home, openSettings + "key Escape\nclick Quit\nscreen\n");
        // The second start reads the reset value, so 25% is gone.
        Assert.DoesNotContain("\"25%\"", screens(second)[0]);
        Assert.Single(screens(second));   // Quit ended the player before the last command
        Assert.Equal(0, second.exitCode);
    }

    [Fact]
    public void debugMenuGiveItemsFillsTheInventoryTheHudShows()
    {
        var s = screens(PlayerRun.run(newGame + "key F1\nscreen\nclick Give Items\nframes 2\nscreen\n"));
        Assert.DoesNotContain("#Obtainium-item", s[0]);
        Assert.Contains("\"Give Items\"", s[0]);
        Assert.Contains("#Obtainium-item", s[1]);
        Assert.Contains("#count \"9001\"", s[1]);
    }

    [Fact]
    public void aGameSavedFromTheEscapeMenuIsContinuedAtTheNextStart()
    {
        var first = PlayerRun.run(newGame + "key F1\nclick Give Items\nkey F1\nkey Escape\nclick Save Game\nframes 2\nscreen\nclick Quit to Desktop\nscreen\n");
        Assert.Contains("Game Saved", screens(first)[0]);
        Assert.Single(screens(first));
        Assert.Equal(0, first.exitCode);
        Assert.True(File.Exists(Path.Combine(first.home, "Documents", "PipeGame", "Saves", "save0001.bin")));

        // The second run uses the first run's home, so Continue finds that save, and the 9001
        // items given before saving are back.
        var second = PlayerRun.runIn(first.home, "frames 2\nclick Continue\nframes 2\nkey Space\nframes 2\nscreen\n");
        Assert.Contains("#count \"9001\"", screens(second)[0]);
    }
}
