using Xunit;

public class PlayerTests : GameTest
{
    [Fact]
    public void SpawnedPlayerDropsAsRagdollThenStandsUpIntoWalk()
    {
        Do("host", "wait 1");
        Assert.Equal(PlayerMovement.PlayerState.Ragdoll, PlayerState);

        Do("wait 3");
        Assert.Equal(PlayerMovement.PlayerState.StandUp, PlayerState);

        Do("wait 1");
        Assert.Equal(PlayerMovement.PlayerState.Walk, PlayerState);
    }
}
