/*
 * Checks how many of an item reach the local player's bag, as read by Plugin.Contar. SettingsTests
 * write or read the config file before the plug-in loads. PickupTests load it at once and cover
 * ground pickups, items the player dropped, the area around the player's death spot, the starting
 * kit, the weight and bag limits, and the warnings printed to the console.
 */
using System.IO;
using DropTriplo;
using UnityEngine;
using Xunit;

public class SettingsTests : HostTest
{
    /// <summary>
    /// The plug-in is not loaded here, so each test can write the config file first.
    /// </summary>
    public SettingsTests() : base(load: false) { }

    [Fact]
    public void LoadingWritesTheConfigFile()
    {
        Load();
        string text = File.ReadAllText("BepInEx/config/renrivo.TripleDrop.cfg");
        // With no file present, loading writes one with the defaults: Enabled true and Times 3.
        Assert.Contains("Enabled = True", text);
        Assert.Contains("Times = 3", text);
    }

    /// <summary>
    /// From a stack of 10, Times 5 gives 50, and Times 9 gives the same 50. Times 1 or a lowercase
    /// Enabled = false leaves the plain 10.
    /// </summary>
    [Theory]
    [InlineData("Times = 5", 50)]
    [InlineData("Times = 9", 50)]
    [InlineData("Times = 1", 10)]
    [InlineData("Enabled = false", 10)]
    public void TheConfigFileSetsHowManyTimesAStackComesIn(string line, int expected)
    {
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText("BepInEx/config/renrivo.TripleDrop.cfg", "[General]\n" + line + "\n");
        Load();
        me.Pickup(OnGround(Prefab("Wood"), 10));
        Assert.Equal(expected, Plugin.Contar("Wood"));
    }
}

public class PickupTests : HostTest
{
    [Fact]
    public void AGroundStackComesInThreeTimesAndLeavesTheGround()
    {
        GameObject ground = OnGround(Prefab("Wood"), 10);
        // Pickup returns true for the normal stack even though extras are added.
        Assert.True(me.Pickup(ground));
        Time.RunFrame(0.02f);
        Assert.Equal(30, Plugin.Contar("Wood"));
        // Unity's overloaded == reports a destroyed object as null, which Assert.Null would miss.
        Assert.True(ground == null);
        Assert.Contains("Extra Wood x20", output.ToString());
    }

    [Fact]
    public void DroppedItemsAndThoseNearTheOwnDeathSpotComeBackAtTheNormalAmount()
    {
        GameObject wood = Prefab("Wood");
        GameObject dropped = OnGround(wood, 10, 100f);
        // A stack marked as dropped by the player comes back at its own 10.
        dropped.GetComponent<ItemDrop>().OnPlayerDrop();
        me.Pickup(dropped);
        Assert.Equal(10, Plugin.Contar("Wood"));

        // The player dies at X(0). A stack 17 away then comes in at the normal amount, while one
        // 19 away is tripled (20 + 30 = 50). After 7201 seconds the death spot no longer counts.
        me.Damage(Hit(null, 500f));
        me.Pickup(OnGround(wood, 10, 17f));
        Assert.Equal(20, Plugin.Contar("Wood"));
        me.Pickup(OnGround(wood, 10, 19f));
        Assert.Equal(50, Plugin.Contar("Wood"));
        Time.RunFrame(7201f);
        me.Pickup(OnGround(wood, 10, 17f));
        Assert.Equal(80, Plugin.Contar("Wood"));
    }

    [Fact]
    public void PickupPrefabGetsExtrasButTheStartingKitDoesNot()
    {
        me.m_defaultItems = new[] { Prefab("Club") };
        me.GiveDefaultItems();
        // The starting kit gives one club, with no extras.
        Assert.Equal(1, Plugin.Contar("Club"));
        Assert.NotNull(me.PickupPrefab(Prefab("Feathers"), 2));
        Assert.Equal(6, Plugin.Contar("Feathers"));
    }

    [Fact]
    public void ItemDataWithoutADropPrefabFindsItInTheObjectDB()
    {
        GameObject wood = Prefab("Wood");
        new GameObject("ObjectDB").AddComponent<ObjectDB>().m_items.Add(wood);
        GameObject ground = OnGround(wood, 10);
        // The drop prefab is cleared, so the extras can only come from the ObjectDB entry added
        // above.
        ground.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = null;
        me.Pickup(ground);
        Assert.Equal(30, Plugin.Contar("Wood"));
    }

    [Fact]
    public void ExtrasStopAtTheCarryWeightWithAWarningEveryThreeSeconds()
    {
        GameObject stone = Prefab("Stone", weight: 6f);
        // The clock moves 4 seconds, more than the 3-second gap between warnings, before the first
        // pickup.
        Time.RunFrame(4f);
        me.Pickup(OnGround(stone, 20));
        // 20 stones plus 40 extras would make 60. The extras stop at 50 stones, 300 weight, and
        // the warning is printed.
        Assert.Equal(50, Plugin.Contar("Stone"));
        Assert.Contains("Carry weight is full.", output.ToString());

        // The single stone still goes in past the limit. No second warning comes within three
        // seconds, and no bag-full message either.
        me.Pickup(OnGround(stone, 1));
        Assert.Equal(51, Plugin.Contar("Stone"));
        Assert.Single(output.ToString().Split('\n'), l => l.StartsWith("Carry weight is full"));
        Assert.DoesNotContain("Bag is full", output.ToString());

        Time.RunFrame(4f);
        me.Pickup(OnGround(stone, 1));
        Assert.Contains("Carry weight is full. The extra did not go in.", output.ToString());

        // Weightless feathers get their full extras whatever the load.
        me.Pickup(OnGround(Prefab("Feathers", weight: 0f), 10));
        Assert.Equal(30, Plugin.Contar("Feathers"));
    }

    [Fact]
    public void AFullBagTakesNoExtras()
    {
        // The one-slot bag is filled by the single sword, so its extras have no slot.
        me.m_inventory = new Inventory(1, 1);
        me.Pickup(OnGround(Prefab("Sword", maxStack: 1), 1));
        Assert.Equal(1, Plugin.Contar("Sword"));
        Assert.Contains("Bag is full. The extra did not fit.", output.ToString());
    }
}
