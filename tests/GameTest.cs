using System;
using System.IO;
using Mirror;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh world booted as the example boots it, and drives it with the example's commands.
public abstract class GameTest
{
    private readonly StringWriter _log = new StringWriter();

    protected GameTest()
    {
        Console.SetOut(_log);
        UnityEngine.Random.InitState(1);
        World.Boot();
    }

    protected string Log => _log.ToString();

    protected static void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Execute(command);
        }
    }

    protected static GameObject LocalPlayer => NetworkClient.localPlayer.gameObject;

    protected static PlayerMovement.PlayerState PlayerState => LocalPlayer.GetComponent<PlayerMovement>().CurrentState;

    // Hosts, readies up into the Game scene and waits until the host's player stands in Walk.
    protected static void EnterGame()
    {
        Do("host", "wait 1", "ready 0", "wait 5");
    }
}
