// Stand-in for Unity's player: builds the first scene, runs the frame loop and reads the player's commands from standard input.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        // The game reads its own command line (Environment.GetCommandLineArgs), as Unity passes it on.
        Engine.sceneBuilder = Scenes.build;
        SceneManager.LoadScene("LoadingScene");

        string line;
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (command)
            {
                case "frames":
                    int count = int.Parse(rest);
                    for (int i = 0; i < count && !Engine.quitRequested; i++)
                        Engine.RunFrame();
                    break;
                case "key":
                    KeyCode pressed = parseKey(rest);
                    Engine.PressKey(pressed);
                    UI.Navigate(pressed);
                    Engine.RunFrame();
                    break;
                case "hold":
                    Engine.SetKeyHeld(parseKey(rest), true);
                    break;
                case "release":
                    Engine.SetKeyHeld(parseKey(rest), false);
                    break;
                case "click":
                    if (!UI.Click(rest))
                        Console.WriteLine("player: nothing displayed to click: " + rest);
                    break;
                case "set":
                    // The name and the value may both have spaces: the first split whose name sets a field is taken.
                    bool done = false;
                    for (int nameEnd = rest.IndexOf(' '); nameEnd >= 0 && !done; nameEnd = rest.IndexOf(' ', nameEnd + 1))
                        done = UI.Set(rest.Substring(0, nameEnd), rest.Substring(nameEnd + 1));
                    if (!done && !UI.Set(rest, ""))
                        Console.WriteLine("player: no displayed field to set: " + rest);
                    break;
                case "screen":
                    Console.WriteLine("--- screen ---");
                    Console.Write(UI.Screen());
                    Console.WriteLine("--- end screen ---");
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("player: unknown command: " + line);
                    break;
            }
            Console.Out.Flush();
        }

        Engine.Shutdown();
        Console.Out.Flush();
        return Engine.exitCode;
    }

    private static KeyCode parseKey(string name)
    {
        return Enum.Parse<KeyCode>(name, true);
    }
}
