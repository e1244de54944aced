/*
 * Runs the game from a script on standard input. After fixing the culture and seed and loading
 * Boot, it echoes each line that is not blank or a # comment after "> ", splits it on spaces,
 * hands it to Run and prints an indented status line. The loop ends at end of input or on quit,
 * and then the host shuts down.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

// The host's part: registers the scenes, loads Boot, runs frames and feeds the commands read from standard input
public static class Program
{
    public static int Main()
    {
        // Fixes number formatting, such as the floats in the status line, so output does not vary
        // with the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        UnityEngine.Random.InitState(2017);
        Scenes.RegisterAll();
        SceneManager.LoadScene("Boot");
        EngineHost.Step();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (!Run(words))
            {
                break;
            }
            Console.WriteLine("  " + Status());
        }

        EngineHost.Quit();
        return 0;
    }

    static bool Run(string[] words)
    {
        // The trimmed line is not empty, so words has at least one entry; a command missing its
        // arguments throws when indexed.
        switch (words[0])
        {
            case "wait":
                EngineHost.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "touch":
                // The point is either pixels ("touch 120 300") or an object name ("touch Cog");
                // each input command steps once so a frame sees it.
                EngineHost.TouchDown(ScreenPoint(words));
                EngineHost.Step();
                break;
            case "move":
                EngineHost.TouchMove(ScreenPoint(words));
                EngineHost.Step();
                break;
            case "lift":
                EngineHost.TouchUp();
                EngineHost.Step();
                break;
            case "key":
                // Enum.Parse is case-sensitive here, so the word must match a KeyCode member
                // exactly, as in "key Escape".
                EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                EngineHost.Step();
                break;
            case "send":
                // An optional fourth word is the message's single string argument, null when
                // absent; later words are ignored.
                Find(words[1]).SendMessage(words[2], words.Length > 3 ? words[3] : null);
                EngineHost.Step();
                break;
            case "quit":
                return false;
            default:
                throw new ArgumentException("Unknown command: " + words[0]);
        }
        return true;
    }

    // The scene, the robot and the score after a command
    static string Status()
    {
        string status = "[" + SceneManager.GetActiveScene().name + "]";
        GameObject robot = EngineHost.Find("Robot");
        if (robot != null)
        {
            PlayerScript player = robot.GetComponent<PlayerScript>();
            status += " robot " + player.PlayerState + " at " + robot.transform.position + " facing " + robot.transform.forward;
        }
        return status + " score " + SaveLoad.instance.CurrentScore;
    }

    // Pixels, or the screen point of a named object
    static Vector2 ScreenPoint(string[] words)
    {
        if (words.Length > 2)
        {
            return new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
        }
        // With fewer than three words, word 1 names an object, projected through Camera.main; the
        // Vector2 conversion drops the depth.
        return Camera.main.WorldToScreenPoint(Find(words[1]).transform.position);
    }

    static GameObject Find(string name)
    {
        GameObject found = EngineHost.Find(name);
        if (found == null)
        {
            throw new ArgumentException("No object named " + name);
        }
        return found;
    }
}
