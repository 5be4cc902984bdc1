/*
 * Checks extras from sources other than ground stacks: a fishing catch, a trader purchase, items
 * moved out of containers and harvested plants. Each test compares Plugin.Contar on the local bag
 * with the plain amount. It also checks that actions by other players, and wagons, graves and
 * player-built containers, give no extras.
 */
using DropTriplo;
using UnityEngine;
using Xunit;

public class SourceTests : HostTest
{
    [Fact]
    public void ACatchGetsItsExtrasOnceAndOnlyIntoTheLocalBag()
    {
        GameObject fish = Prefab("Fish");
        FishingFloat rod = At<FishingFloat>("FishingFloat", 0f);
        // A catch of one fish brings two extras, for 3 in all.
        rod.Catch(fish, me);
        Assert.Equal(3, Plugin.Contar("Fish"));
        // A plain AddItem of the same fish gets no extras, so the catch was counted only once.
        me.GetInventory().AddItem(fish, 1);
        Assert.Equal(4, Plugin.Contar("Fish"));

        Player other = At<Player>("Other", 0f);
        // Another player's catch lands in their own bag as 1 and leaves the local count at 4.
        rod.Catch(fish, other);
        Assert.Equal(1, other.GetInventory().GetAllItems()[0].m_stack);
        Assert.Equal(4, Plugin.Contar("Fish"));
    }

    [Fact]
    public void BuyingGetsExtrasForWhatWasBought()
    {
        StoreGui store = At<StoreGui>("Store", 0f);
        // With nothing selected the purchase adds nothing.
        store.BuySelectedItem();
        Assert.Empty(me.GetInventory().GetAllItems());

        store.m_selectedItem = new Trader.TradeItem { m_prefab = Prefab("Arrow").GetComponent<ItemDrop>(), m_stack = 5 };
        store.BuySelectedItem();
        Assert.Equal(15, Plugin.Contar("Arrow"));
    }

    /// <summary>
    /// Makes a container at X(0) holding 20 of each named item, each from a new prefab.
    /// </summary>
    private static Container Chest(string name, params string[] items)
    {
        Container chest = At<Container>(name, 0f);
        foreach (string item in items) chest.GetInventory().AddItem(Prefab(item), 20);
        return chest;
    }

    [Fact]
    public void TakingFromALootChestGetsExtrasForWhatLeftIt()
    {
        Container chest = Chest("Chest", "Coins", "Amber", "Ruby");
        // An added Piece that isn't player-placed still leaves the chest as loot.
        chest.gameObject.AddComponent<Piece>();
        Inventory from = chest.GetInventory();
        ItemDrop.ItemData coins = from.GetAllItems()[0];

        // 5 coins move in and bring 10 extras: 15.
        Assert.True(me.GetInventory().MoveItemToThis(from, coins, 5, 0, 0));
        Assert.Equal(15, Plugin.Contar("Coins"));
        // The 15 coins left move in with 30 extras: 15 + 45 = 60.
        me.GetInventory().MoveItemToThis(from, coins);
        Assert.Equal(60, Plugin.Contar("Coins"));
        // With the coins gone, index 0 is the amber. Set to 2, MoveAll then gives 6 amber and 60
        // ruby.
        from.GetAllItems()[0].m_stack = 2;
        me.GetInventory().MoveAll(from);
        Assert.Equal(6, Plugin.Contar("Amber"));
        Assert.Equal(60, Plugin.Contar("Ruby"));
    }

    [Fact]
    public void WagonsTombstonesAndBuiltChestsGiveNoExtras()
    {
        Container wagon = Chest("Cart", "Coins");
        wagon.m_wagon = wagon.gameObject;
        Container grave = Chest("Grave", "Coins");
        grave.transform.parent = At<TombStone>("Marker", 0f).transform;
        Container named = Chest("Box", "Coins");
        named.transform.parent = new GameObject("Player_TombStone").transform;
        Container built = Chest("Box", "Coins");
        built.transform.parent = At<Piece>("Wall", 0f).transform;
        built.transform.parent.GetComponent<Piece>().m_placedByPlayer = true;

        // Four containers of 20 coins each: a wagon, one under a TombStone, one under an object
        // named Player_TombStone and one under a player-placed Piece. A total of 80 means none of
        // them gave extras.
        foreach (Container chest in new[] { wagon, grave, named, built }) me.GetInventory().MoveAll(chest.GetInventory());
        Assert.Equal(80, Plugin.Contar("Coins"));
    }

    [Fact]
    public void HarvestGetsExtrasOnlyWhenTheLocalPlayerPicksThePlant()
    {
        Pickable bush = At<Pickable>("RaspberryBush", 0f);
        bush.m_itemPrefab = Prefab("Raspberry");
        bush.m_amount = 2;
        Assert.True(bush.Interact(me, false, false));
        // A second pick of the same bush fails and adds nothing: 2 raspberries plus 4 extras make
        // 6.
        Assert.False(bush.Interact(me, false, false));
        Assert.Equal(6, Plugin.Contar("Raspberry"));

        Pickable empty = At<Pickable>("Mushroom", 0f);
        empty.m_itemPrefab = Prefab("Mushroom");
        empty.m_amount = 0;
        empty.Interact(me, false, false);
        // With m_amount 0, the bag ends with 2 mushrooms.
        Assert.Equal(2, Plugin.Contar("Mushroom"));

        Player other = At<Player>("Other", 0f);
        Pickable theirs = At<Pickable>("RaspberryBush", 0f);
        theirs.m_itemPrefab = Prefab("Raspberry");
        // Another player picks this bush, and the local raspberry count stays at 6.
        theirs.Interact(other, false, false);
        Assert.Equal(6, Plugin.Contar("Raspberry"));
    }
}
