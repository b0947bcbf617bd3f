using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

/// <summary> Runs the built player as a child process with a fresh HOME, a command script and the game's arguments. </summary>
public class PlayerRun
{
    public int exitCode;
    public string output;
    public string home;

    public static string freshHome()
    {
        string home = Path.Combine(Path.GetTempPath(), "piperspace-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        return home;
    }

    public static Process start(string home, params string[] args)
    {
        // The test's own output folder ends in bin/<configuration>/<framework>/. Trimming the last
        // separator lets GetDirectoryName drop the framework folder, e.g. ".../bin/Debug/net10.0/"
        // gives "Debug".
        string configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
        // The player stub is built beside the tests in the same configuration.
        string player = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/Player/bin", configuration, "net10.0/Player.dll"));
        var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(player);
        foreach (var a in args)
            info.ArgumentList.Add(a);
        // The game's Documents/PipeGame files (settings, saves, replays) land under this HOME,
        // which is where the tests read them.
        info.Environment["HOME"] = home;
        return Process.Start(info);
    }

    public static PlayerRun run(string script, params string[] args) => runIn(freshHome(), script, args);

    public static PlayerRun runIn(string home, string script, params string[] args)
    {
        using var p = start(home, args);
        // Stderr is drained in the background while stdout is read. If either pipe filled up
        // unread, the child would block.
        var stderr = p.StandardError.ReadToEndAsync();
        p.StandardInput.Write(script);
        // Closing stdin marks the end of the command script.
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd();
        // Waits at most 120000 ms, then kills the whole process tree.
        if (!p.WaitForExit(120000))
            p.Kill(true);
        // Stderr is appended after stdout, not interleaved with it.
        return new PlayerRun { exitCode = p.ExitCode, output = output + stderr.Result, home = home };
    }
}

/// <summary> The game booted in this process into PlayScene (a game without level chunks), as the player does. </summary>
public static class TestGame
{
    /// <summary>
    /// One game per test process, booted on first use and then shared.
    /// </summary>
    private static PiperGame game;

    public static PiperGame start()
    {
        if (game == null)
        {
            // Set before booting, so the in-process game writes its files under a throwaway
            // folder.
            Environment.SetEnvironmentVariable("HOME", PlayerRun.freshHome());
            Engine.sceneBuilder = Scenes.build;
            SceneManager.LoadScene("PlayScene");
            // PiperMain.p.game is read only after a frame has run the loaded scene.
            Engine.RunFrame();
            game = PiperMain.p.game;
        }
        return game;
    }

    /// <summary> A fresh, empty world in the running game; the props' and pipes' objects follow it, as after a load. </summary>
    public static World newWorld()
    {
        var game = start();
        // Destroys the props' and pipes' objects left from the previous world before the syncer is
        // rebuilt for the new one.
        foreach (var old in Object.FindObjectsByType<PropBehaviour>(FindObjectsSortMode.None)
                     .Concat<MonoBehaviour>(Object.FindObjectsByType<PipeBody>(FindObjectsSortMode.None))
                     .Concat(Object.FindObjectsByType<PipeSplineBehaviour>(FindObjectsSortMode.None)))
            Object.DestroyImmediate(old.gameObject);
        game.world = new World();
        game.syncer = new SystemSync(game.world);
        return game.world;
    }
}
