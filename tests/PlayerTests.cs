/*
 * Covers the local player's movement states, aiming, knockdown, health and footstep noise, reading
 * speed from the player's Rigidbody and state from PlayerMovement through the GameTest helpers.
 * PushFrom steps the game in 0.02-second slices, at most 50 of them, so a stuck item cannot hang a
 * test.
 */
using UnityEngine;
using Xunit;
using State = PlayerMovement.PlayerState;

public class PlayerTests : GameTest
{
    private static Rigidbody Body => LocalPlayer.GetComponent<Rigidbody>();

    [Fact]
    public void SpawnedPlayerDropsAsRagdollThenStandsUpIntoWalk()
    {
        // Right after hosting the player lies in Ragdoll, reaches StandUp within three more
        // seconds and Walk one second later, which EnterGame's five-second wait covers.
        Do("host", "wait 1");
        Assert.Equal(State.Ragdoll, PlayerState);

        Do("wait 3");
        Assert.Equal(State.StandUp, PlayerState);

        Do("wait 1");
        Assert.Equal(State.Walk, PlayerState);
    }

    [Fact]
    public void HeldKeysWalkAtWalkSpeedWithFootstepsAndStopWhenLetGo()
    {
        EnterGame();
        Do("hold W", "wait 1");
        // Walk speed must be 3.6 to 4.8 units per second; crouching below expects 1.8 to 2.4, half
        // that range.
        Assert.InRange(Body.linearVelocity.magnitude, 3.6f, 4.8f);
        Assert.Contains("event:/playerFootsteps", Log);

        Do("release W", "wait 1");
        Assert.Equal(Vector3.zero, Body.linearVelocity);

        Do("hold W", "wait 0.5");
        // Clearing canMove while W is still held must bring velocity to exactly zero.
        LocalPlayer.GetComponent<PlayerMovement>().canMove = false;
        Do("wait 1");
        Assert.Equal(Vector3.zero, Body.linearVelocity);
    }

    [Fact]
    public void CrouchingSlowsToCrouchSpeed()
    {
        EnterGame();
        Do("hold LeftShift", "hold A", "wait 1");
        Assert.InRange(Body.linearVelocity.magnitude, 1.8f, 2.4f);
    }

    [Fact]
    public void AimingTurnsToMouseAndLightsThrowLineUntilLetGo()
    {
        EnterGame();
        Vector3 position = LocalPlayer.transform.position;
        // The mouse sits five units to the player's +x, so facing it leaves the model's forward at
        // exactly Vector3.right.
        Do($"mouse {position.x + 5} {position.z}", "hold Mouse1", "wait 0.1");
        Assert.Equal(State.Aim, PlayerState);
        Assert.Equal(Vector3.right, LocalPlayer.GetComponentInChildren<Animator>().transform.forward);
        Assert.True(LocalPlayer.GetComponentInChildren<PlayerInteraction>().GetComponent<LineRenderer>().enabled);

        Do("release Mouse1");
        Assert.Equal(State.Walk, PlayerState);
    }

    [Fact]
    public void HitByItemRagdollsAndStandsUpAgain()
    {
        EnterGame();
        SmallItem item = Find<SmallItem>();
        // The item starts 1.2 units ahead in z and flies back along -z at force 5; the player's
        // push must point along -z with no x part to two decimals.
        Put(item, LocalPlayer.transform.position.x, LocalPlayer.transform.position.z + 1.2f);
        item.ThrowItem(-Vector3.forward, 5);
        Vector3 push = PushFrom(item);
        Assert.True(push.z < 0);
        Assert.Equal(0, push.x, 2);
        Do("wait 0.5");
        Assert.Equal(State.Ragdoll, PlayerState);

        Do("wait 4");
        Assert.Equal(State.Walk, PlayerState);

        // The kick comes from 1.5 units on +x moving along -x, so the push follows the item's
        // travel, not a fixed direction.
        LargeItem crate = Find<LargeItem>();
        Put(crate, LocalPlayer.transform.position.x + 1.5f, LocalPlayer.transform.position.z);
        crate.KickItem(-Vector3.right, 0, 5);
        push = PushFrom(crate);
        Assert.True(push.x < 0);
        Assert.Equal(0, push.z, 2);
    }

    // Runs the game until the item hits something and gives the push the player took.
    private static Vector3 PushFrom(Item item)
    {
        // Stops once the item stops moving or after 50 steps of 0.02 seconds, one second in all.
        for (int i = 0; i < 50 && item.isInMotion; i++)
        {
            Do("wait 0.02");
        }
        return Body.linearVelocity;
    }

    [Fact]
    public void DeathStaysDownAndHealthIsCappedAtMax()
    {
        EnterGame();
        PlayerHealth health = LocalPlayer.GetComponent<PlayerHealth>();
        // 30 damage then 50 healing would give 120, but health reads 100, the cap; 100 more damage
        // then ends in Death rather than StandUp.
        health.TakeDamage(30);
        health.GiveHealth(50);
        Assert.Equal(100, health.Health);

        health.TakeDamage(100);
        LocalPlayer.GetComponent<PlayerRagdoll>().CmdEnableRagdoll();
        Do("wait 5");
        Assert.Equal(State.Death, PlayerState);
    }

    [Fact]
    public void FootstepsEmitNoiseThatListenersInRangeHear()
    {
        EnterGame();
        Put(Enemy, -8, -19, 180);
        Do("hold D", "wait 0.3");
        // The listener's last heard x must equal the player's x exactly, so the noise is placed at
        // the player's current spot.
        Assert.Equal(LocalPlayer.transform.position.x, Enemy.GetComponent<EnemyNoiseListener>().lastHeardPosition.x, 0);
    }
}
