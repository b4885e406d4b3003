// The start: boots the game and turns typed commands, one a line, into what Unity's host would do.
using System;
using System.Linq;
using Mirror;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        World.Boot();
        string line;
        // Stops at end of input, when ReadLine returns null, or at a line that is just quit after
        // trimming.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Execute(line.Trim());
        }
    }

    /// <summary>
    /// Splits on spaces with empty entries dropped, so blank lines are skipped without an echo. Any
    /// exception from Run, such as a missing argument, a number that does not parse or an unknown
    /// connection id, is printed and the loop goes on; for example a bare "leave" throws on
    /// words[1] and prints Cannot do 'leave' with the message.
    /// </summary>
    public static void Execute(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        Console.WriteLine($"> {line}");
        try
        {
            Run(words);
        }
        catch (Exception e)
        {
            Console.WriteLine($"Cannot do '{line}': {e.Message}");
        }
    }

    /// <summary>
    /// Commands that change connections or input run one Engine.Frame so their effect is processed
    /// before the time is printed; host, join, hub, disconnect and mouse only make their call.
    /// </summary>
    private static void Run(string[] words)
    {
        CustomNetworkManager manager = World.Manager;
        switch (words[0])
        {
            case "host":
                manager.GetComponent<SteamScript>().HostLobby();
                break;
            case "join":
                Console.WriteLine($"Client connected as connection {manager.ConnectClient().connectionId}");
                break;
            case "leave":
                // words[1] is a key of NetworkServer.connections, as printed by join; a missing
                // key throws and Execute reports it.
                NetworkServer.connections[int.Parse(words[1])].Disconnect();
                Engine.Frame();
                break;
            case "ready":
            case "unready":
                manager.SetPlayerReady(NetworkServer.connections[int.Parse(words[1])], words[0] == "ready");
                Engine.Frame();
                break;
            case "hub":
                manager.ReturnToPlayerHub();
                break;
            case "disconnect":
                manager.DisconnectHost();
                break;
            case "press":
                // Press also queues the key in a set that Input.EndFrame releases, unlike hold,
                // which stays held until release.
                Input.Press(Enum.Parse<KeyCode>(words[1]));
                Engine.Frame();
                break;
            case "hold":
            case "release":
                // Enum.Parse is case-sensitive and throws for a name outside KeyCode.
                Input.SetKey(Enum.Parse<KeyCode>(words[1]), words[0] == "hold");
                Engine.Frame();
                break;
            case "mouse":
                // Only sets the position; no frame runs, so game code sees it at the next command
                // that advances time.
                Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0);
                break;
            case "wait":
                Engine.Run(float.Parse(words[1]));
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine($"Unknown command '{words[0]}'. Commands: host, join, leave N, ready N, unready N, hub, disconnect, press KEY, hold KEY, release KEY, mouse X Y, wait SECONDS, show, quit");
                return;
        }
        // Reached only by known commands, since the default case returns before it.
        Console.WriteLine($"(t = {Time.time:F2} s)");
    }

    /// <summary>
    /// Lists root objects only, each followed by the playing clips of its enabled animators, the
    /// text of every TMP_Text under it whether enabled or not, and the points of its enabled line
    /// renderers.
    /// </summary>
    private static void Show()
    {
        foreach (GameObject go in Engine.LiveObjects().Where(go => go.transform.parent == null))
        {
            string line = $"  {go.name} at {go.transform.position}";
            foreach (Animator anim in go.GetComponentsInChildren<Animator>().Where(a => a.enabled && a.currentClip != null))
            {
                line += $" playing {anim.currentClip}";
            }
            foreach (TMPro.TMP_Text text in go.GetComponentsInChildren<TMPro.TMP_Text>())
            {
                line += $" text \"{text.text}\"";
            }
            foreach (LineRenderer lit in go.GetComponentsInChildren<LineRenderer>().Where(l => l.enabled))
            {
                line += $" line {string.Join(" -> ", lit.positions)}";
            }
            Console.WriteLine(line);
        }
    }
}
