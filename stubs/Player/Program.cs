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
                    int nameEnd = rest.LastIndexOf(' ');   // the name may have spaces, the value is the last word
                    string name = nameEnd < 0 ? rest : rest.Substring(0, nameEnd);
                    string value = nameEnd < 0 ? "" : rest.Substring(nameEnd + 1);
                    if (!UI.Set(name, value))
                        Console.WriteLine("player: no displayed field named " + name);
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
