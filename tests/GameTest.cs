using System;
using System.IO;
using Mirror;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh world booted as the example boots it, and drives it with the example's commands.
public abstract class GameTest
{
    private readonly StringWriter _log = new StringWriter();

    protected GameTest()
    {
        // Each test gets its own writer, so Log holds only what this test's world printed.
        Console.SetOut(_log);
        // A fixed seed makes the game's random choices repeat from run to run.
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

    protected static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

    protected static EnemyAI Enemy => Find<EnemyAI>();

    // Moves an object on the floor as a setup step, facing the given yaw.
    protected static void Put(Component c, float x, float z, float yaw = 0)
    {
        c.transform.position = new Vector3(x, c.transform.position.y, z);
        c.transform.rotation = Quaternion.Euler(0, yaw, 0);
        // The agent is sent to where it now stands so it does not go on toward its earlier
        // destination. Objects without an agent skip this step.
        c.GetComponent<UnityEngine.AI.NavMeshAgent>()?.SetDestination(c.transform.position);
    }

    // Hosts, readies up into the Game scene and waits until the host's player stands in Walk.
    protected static void EnterGame()
    {
        Do("host", "wait 1", "ready 0", "wait 5");
    }
}
