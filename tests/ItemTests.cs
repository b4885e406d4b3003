/*
 * Exercises picking up, stacking, throwing, breaking, kicking and dragging items by driving keys
 * and the mouse through Do and inspecting the local player's Inventory and the live SmallItem
 * objects. WorldItems rebuilds its array from Engine.LiveObjects on every read, so each assertion
 * sees the items present at that moment, thrown ones and new instances included. Several tests
 * call CmdAddItem, ThrowItem or World.Set directly to reach states the key commands do not.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ItemTests : GameTest
{
    private static Inventory Inventory => LocalPlayer.GetComponent<Inventory>();

    private static SmallItem[] WorldItems => Engine.LiveObjects().Select(go => go.GetComponent<SmallItem>()).Where(i => i != null).ToArray();

    [Fact]
    public void SpaceNearItemPicksItUp()
    {
        EnterGame();
        Do("press Space");

        // After one pick-up exactly one item stays in the world, so the scene starts with two near
        // the spawn.
        Assert.Single(Inventory.inventory);
        Assert.Single(WorldItems);
        Assert.Contains("event:/itemPickUp", Log);
    }

    [Fact]
    public void ItemsOfOneKindStackUntilFullAndUnknownItemsAreRefused()
    {
        EnterGame();
        Do("press Space", "wait 0.2");
        // The remaining world item is added directly, so the inventory holds two of one kind and
        // the world none.
        Inventory.CmdAddItem(WorldItems[0].gameObject);
        Do("wait 0.02");
        Assert.Equal(2, Inventory.inventory.Count);
        Assert.Empty(WorldItems);

        // Of three more TestItem copies offered, "Inventory is full" is logged and exactly one is
        // left in the world.
        for (int i = 0; i < 3; i++)
        {
            Inventory.CmdAddItem(Object.Instantiate(World.TestItemPrefab));
        }
        Do("wait 0.02");
        Assert.Contains("Inventory is full", Log);
        SmallItem other = Assert.Single(WorldItems);

        // The inventory is emptied so lack of room is not the cause; renaming the item to Rock
        // must then be refused with the logged message.
        Inventory.inventory.Clear();
        World.Set(other, "IdentifierName", "Rock");
        Inventory.CmdAddItem(other.gameObject);
        Assert.Contains("inventory prefabs cannot identify name from TestItem", Log);
        Assert.Empty(Inventory.inventory);
    }

    [Fact]
    public void AimedLeftClickThrowsFirstItemFromInFrontAndEmptyInventoryThrowsNothing()
    {
        EnterGame();
        Do("press Space", "wait 0.2", "mouse -8 0", "hold Mouse1", "press Mouse0", "wait 0.1");
        // Exactly one world item is moving right after the throw, and it starts more than one unit
        // past the player in z, so it leaves from in front.
        SmallItem thrown = WorldItems.Single(i => i.isInMotion);
        Assert.True(thrown.transform.position.z > LocalPlayer.transform.position.z + 1);
        Assert.Empty(Inventory.inventory);

        // With the inventory empty, a second click adds nothing: the world still holds just the
        // thrown item and the one never picked up.
        Do("wait 1.5", "press Mouse0", "wait 0.1");
        Assert.Equal(2, WorldItems.Length);
    }

    [Fact]
    public void ImpactsWearDurabilityUntilItemBreaksAndGoesAfterTwoSeconds()
    {
        EnterGame();
        Do("press Space", "wait 0.2", "mouse -8 0", "hold Mouse1", "press Mouse0", "wait 1");
        // Instantiated copies carry Unity's "(Clone)" suffix, which picks out the thrown item; one
        // impact leaves its durability at 1.
        SmallItem thrown = WorldItems.Single(i => i.name == "TestItem(Clone)");
        Assert.Equal(1, thrown.durability);
        Assert.Contains("event:/itemImpact", Log);

        // A second impact breaks it: the break sound plays, yet the object still exists until
        // about two seconds later.
        thrown.ThrowItem(Vector3.forward, 2);
        Do("wait 0.5");
        Assert.Contains("event:/crateBreak", Log);
        Assert.True(thrown);
        Do("wait 2");
        Assert.False(thrown);
    }

    [Fact]
    public void KickBreaksCrateIntoItemsAndStartsCooldown()
    {
        EnterGame();
        // Walking right and aiming at (10, -10) puts the crate in reach; Space while aiming kicks,
        // and Kick gives way to Walk within 0.4 seconds.
        Do("hold D", "wait 0.3", "release D", "wait 0.5", "mouse 10 -10", "hold Mouse1", "press Space", "wait 0.1");
        Assert.Equal(PlayerMovement.PlayerState.Kick, PlayerState);

        Do("wait 0.3");
        Assert.Equal(PlayerMovement.PlayerState.Walk, PlayerState);
        Assert.Contains("Kicked Crate", Log);

        // The kicked crate breaks some seconds later, leaving no LargeItem in the world.
        Do("wait 3");
        Assert.Contains("event:/crateBreak", Log);
        Assert.Null(Find<LargeItem>());
    }

    [Fact]
    public void NoThrowDuringKickCooldown()
    {
        EnterGame();
        // The kick happens while holding an item; a throw 0.4 seconds after it does nothing, while
        // the click a second later throws, so the cooldown ends between those times.
        Do("press Space", "wait 0.2", "mouse 10 -10", "hold Mouse1", "press Space", "wait 0.4", "release Mouse1", "hold Mouse1", "press Mouse0");
        Assert.Single(Inventory.inventory);

        Do("wait 1", "press Mouse0");
        Assert.Empty(Inventory.inventory);
    }

    [Fact]
    public void DraggedCrateIsPulledAlongUntilLetGo()
    {
        EnterGame();
        // At (-10, -12.5) with the model turned to yaw 180, F can grab the crate; the second
        // LineRenderer under the drag controller shows the link.
        Put(LocalPlayer.transform, -10, -12.5f);
        LocalPlayer.GetComponentInChildren<Animator>().transform.rotation = Quaternion.Euler(0, 180, 0);
        Do("wait 0.2", "press F", "wait 0.1");
        LineRenderer line = LocalPlayer.GetComponentInChildren<PlayerDragController>().GetComponentsInChildren<LineRenderer>()[1];
        Assert.True(line.enabled);

        DraggableItem crate = Find<DraggableItem>();
        // Walking forward must pull the crate's z above -13.5, and G lets go and hides the line.
        Do("hold W", "wait 1.5", "release W", "wait 1");
        Assert.True(crate.transform.position.z > -13.5f);

        Do("press G", "wait 0.1");
        Assert.False(line.enabled);
    }

    [Fact]
    public void DestroyedDraggedCrateLeavesTheOthersPulled()
    {
        EnterGame();
        Put(LocalPlayer.transform, -10, -12.5f);
        LocalPlayer.GetComponentInChildren<Animator>().transform.rotation = Quaternion.Euler(0, 180, 0);
        DraggableItem first = Find<DraggableItem>();
        Do("wait 0.2", "press F", "wait 0.1");
        // The first crate is moved aside and a second is spawned and grabbed too; destroying the
        // first must leave the second still pulled and log no error.
        Put(first, -12, -14);
        GameObject second = Object.Instantiate(World.DraggableCratePrefab, new Vector3(-10, 0.5f, -14), Quaternion.identity);
        Do("wait 0.2", "press F", "wait 0.1");

        Object.Destroy(first.gameObject);
        Do("hold W", "wait 1.5", "release W", "wait 1");
        Assert.True(second.transform.position.z > -13.5f);
        Assert.DoesNotContain("Error", Log);
    }
}
