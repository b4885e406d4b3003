/*
 * Checks the enemy's state machine by booting the game through GameTest, placing the enemy with
 * Put and advancing time with Do commands, then reading Enemy.CurrentState and the captured
 * console log. GameTest's constructor seeds Random with 1 and reboots the world, so positions and
 * timings repeat between runs.
 */
using UnityEngine;
using Xunit;
using State = EnemyAI.EnemyState;

public class EnemyTests : GameTest
{
    [Fact]
    public void PatrolsTowardDestinationPoints()
    {
        EnterGame();
        Vector3 start = Enemy.transform.position;
        Do("wait 1");

        Assert.Equal(State.Patrol, Enemy.CurrentState);
        // Over one second the enemy must move between 1.5 and 2.1 units from where it started, so
        // a change to patrol speed or to the wait shows up here.
        Assert.InRange(Vector3.Distance(start, Enemy.transform.position), 1.5f, 2.1f);
    }

    [Fact]
    public void ChasesPlayerInViewButNotBehind()
    {
        EnterGame();
        // At the same spot only yaw 180 leads to Chase while yaw 0 stays in Patrol, so the pair of
        // checks separates facing from distance.
        Put(Enemy, -8, -3, 0);
        Do("wait 0.5");
        Assert.Equal(State.Patrol, Enemy.CurrentState);

        Put(Enemy, -8, -3, 180);
        Do("wait 0.3");
        Assert.Equal(State.Chase, Enemy.CurrentState);
        Assert.Contains("event:/enemyChaseStarted", Log);
    }

    [Fact]
    public void IgnoresRagdolledPlayer()
    {
        // Unlike EnterGame, this waits only 0.1 seconds after ready, so the player is still in
        // Ragdoll when the enemy faces it; the PlayerState assertion confirms that precondition.
        Do("host", "wait 1", "ready 0", "wait 0.1");
        Put(Enemy, -8, -5, 180);
        Do("wait 0.5");
        Assert.Equal(PlayerMovement.PlayerState.Ragdoll, PlayerState);
        Assert.Equal(State.Patrol, Enemy.CurrentState);
    }

    [Fact]
    public void AttackHitsDamagesAndKnocksDownPlayerThenBacksOffAndPatrols()
    {
        EnterGame();
        // Facing the player from 6.5 units, the enemy strikes within 1.2 seconds and one hit of 50
        // leaves 50 health.
        Put(Enemy, -8, -6.5f, 180);
        Do("wait 1.2");
        PlayerHealth health = LocalPlayer.GetComponent<PlayerHealth>();
        Assert.Equal(50, health.Health);
        Assert.Contains("Damage Take 50. Current Health 50", Log);
        Assert.Equal(PlayerMovement.PlayerState.Ragdoll, PlayerState);

        Do("wait 3");
        Assert.Equal(State.Patrol, Enemy.CurrentState);

        // The enemy is moved 3.5 units from the player in z to strike again; the second hit makes
        // isDead true, and Death follows only after five more seconds.
        Do("wait 1.5");
        Put(Enemy, LocalPlayer.transform.position.x, LocalPlayer.transform.position.z + 3.5f, 180);
        Do("wait 1.2");
        Assert.True(health.isDead);
        Do("wait 5");
        Assert.Equal(PlayerMovement.PlayerState.Death, PlayerState);
    }

    [Fact]
    public void NoiseIgnoredWhileChasing()
    {
        EnterGame();
        Put(Enemy, -8, -3, 180);
        Do("wait 0.3");
        // DetectNoise is called directly, so only the listener's handling during Chase is tested,
        // not hearing.
        Enemy.GetComponent<EnemyNoiseListener>().DetectNoise(new Vector3(0, 0, 0));
        Do("wait 0.1");
        Assert.Equal(State.Chase, Enemy.CurrentState);
    }

    [Fact]
    public void InvestigatesFootstepsThenPatrols()
    {
        EnterGame();
        Put(Enemy, -8, -19, 180);
        Do("hold A", "wait 0.3", "release A");
        Assert.Equal(State.Investigate, Enemy.CurrentState);
        Assert.Contains("event:/enemyNoiseHeard", Log);

        // The player is moved far off so nothing draws the enemy on, and four seconds lets it
        // return to Patrol.
        Put(LocalPlayer.transform, 10, -10);
        Do("wait 4");
        Assert.Equal(State.Patrol, Enemy.CurrentState);
    }

    [Fact]
    public void ThrownItemKnocksEnemyDownUntilItStandsUp()
    {
        EnterGame();
        Put(Enemy, -8, -5, 0);
        // Space picks up an item, then aiming with Mouse1 and clicking Mouse0 throws it, which
        // must knock the enemy into Ragdoll with its NavMeshAgent off.
        Do("press Space", "wait 0.2", "mouse -8 0", "hold Mouse1", "press Mouse0", "wait 0.5");
        Assert.Equal(State.Ragdoll, Enemy.CurrentState);
        Assert.False(Enemy.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled);

        // The enemy stays down about three seconds, StandUp ends within 1.6 more, and the child
        // TMP_Text shows the state name.
        Do("wait 3");
        Assert.Equal(State.StandUp, Enemy.CurrentState);
        Do("wait 1.6");
        Assert.Equal(State.Patrol, Enemy.CurrentState);
        Assert.Equal("Patrol", Enemy.GetComponentInChildren<TMPro.TMP_Text>().text);
    }
}
