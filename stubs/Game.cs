// Stand-in for the game that loads the plug-in: the characters, items, bags, chests, resources and
// shops that the plug-in patches and reads, each doing its part plainly. It has no world, network or
// rendering; what the extra copies come to is the plug-in's work alone.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class HitData
{
    public Character m_attacker;
    public float m_damage;

    public Character GetAttacker() { return m_attacker; }
}

public class Character : MonoBehaviour
{
    public float m_health = 100f;
    private bool dead;

    public bool IsPlayer() { return this is Player; }
    public bool IsDead() { return dead; }
    public float GetHealth() { return m_health; }

    public void Damage(HitData hit)
    {
        m_health -= hit.m_damage;
        if (m_health <= 0f && !dead) OnDeath();
    }

    // A creature dies and its object goes at the end of the frame.
    public virtual void OnDeath()
    {
        dead = true;
        Object.Destroy(gameObject);
    }
}

public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory(8, 4);
    public GameObject[] m_defaultItems = new GameObject[0];

    public Inventory GetInventory() { return m_inventory; }

    // Takes what fits of the ground stack; the rest stays on it, and an emptied one goes.
    public bool Pickup(GameObject go)
    {
        ItemDrop.ItemData item = go.GetComponent<ItemDrop>().m_itemData;
        int n = Math.Min(item.m_stack, m_inventory.Room(item));
        if (n < 1) return false;
        m_inventory.Put(item, n);
        if (n < item.m_stack) item.m_stack -= n;
        else Object.Destroy(go);
        return true;
    }

    public ItemDrop.ItemData PickupPrefab(GameObject prefab, int stackSize)
    {
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData;
        if (m_inventory.Room(item) < stackSize) return null;
        return m_inventory.Put(item, stackSize);
    }

    public void GiveDefaultItems()
    {
        foreach (GameObject prefab in m_defaultItems) PickupPrefab(prefab, 1);
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public float GetMaxCarryWeight() { return 300f; }

    public void Message(MessageHud.MessageType type, string msg) { Console.WriteLine(msg); }

    // The player comes back at full health; its object stays.
    public override void OnDeath() { m_health = 100f; }
}

public class MessageHud
{
    public enum MessageType { Center }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData;

    // The game calls this on an item that the player drops on the ground.
    public void OnPlayerDrop() { }

    public class ItemData
    {
        public int m_stack = 1;
        public SharedData m_shared;
        public GameObject m_dropPrefab;

        public float GetWeight(int stack) { return m_shared.m_weight * stack; }

        public class SharedData
        {
            public string m_name;
            public float m_weight;
            public int m_maxStackSize = 1;
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() { instance = this; }

    public GameObject GetItemPrefab(string name) { return m_items.Find(p => p.name == name); }
}

// A bag of width × height slots, one stack a slot.
public class Inventory
{
    private readonly int m_width, m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(int width, int height) { m_width = width; m_height = height; }

    public List<ItemDrop.ItemData> GetAllItems() { return m_inventory; }

    public float GetTotalWeight()
    {
        float sum = 0f;
        foreach (ItemDrop.ItemData item in m_inventory) sum += item.GetWeight(item.m_stack);
        return sum;
    }

    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData;
        if (Room(item) < amount) return false;
        Put(item, amount);
        return true;
    }

    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        Take(fromInventory, item, Math.Min(item.m_stack, Room(item)));
    }

    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        if (amount > item.m_stack || amount > Room(item)) return false;
        Take(fromInventory, item, amount);
        return true;
    }

    public void MoveAll(Inventory fromInventory)
    {
        foreach (ItemDrop.ItemData item in fromInventory.m_inventory.ToArray())
            Take(fromInventory, item, Math.Min(item.m_stack, Room(item)));
    }

    // How many of the item still fit: the room on its stacks and in the free slots.
    internal int Room(ItemDrop.ItemData item)
    {
        int room = (m_width * m_height - m_inventory.Count) * item.m_shared.m_maxStackSize;
        foreach (ItemDrop.ItemData have in m_inventory)
            if (have.m_shared.m_name == item.m_shared.m_name) room += item.m_shared.m_maxStackSize - have.m_stack;
        return room;
    }

    // Puts n of the item in, onto its stacks first and then into free slots; answers the last stack.
    internal ItemDrop.ItemData Put(ItemDrop.ItemData item, int n)
    {
        ItemDrop.ItemData last = null;
        foreach (ItemDrop.ItemData have in m_inventory)
        {
            if (n < 1 || have.m_shared.m_name != item.m_shared.m_name) continue;
            int k = Math.Min(n, item.m_shared.m_maxStackSize - have.m_stack);
            have.m_stack += k;
            n -= k;
            last = have;
        }
        for (; n > 0; n -= last.m_stack)
        {
            last = new ItemDrop.ItemData { m_shared = item.m_shared, m_dropPrefab = item.m_dropPrefab, m_stack = Math.Min(n, item.m_shared.m_maxStackSize) };
            m_inventory.Add(last);
        }
        return last;
    }

    private void Take(Inventory fromInventory, ItemDrop.ItemData item, int n)
    {
        Put(item, n);
        item.m_stack -= n;
        if (item.m_stack < 1) fromInventory.m_inventory.Remove(item);
    }
}

public class Container : MonoBehaviour
{
    public Inventory m_inventory = new Inventory(5, 2);
    public GameObject m_wagon;

    public Inventory GetInventory() { return m_inventory; }
}

public class Piece : MonoBehaviour
{
    public bool m_placedByPlayer;

    public bool IsPlacedByPlayer() { return m_placedByPlayer; }
}

public class TombStone : MonoBehaviour { }

// Rocks, trees, logs and other breakables take hits; what they drop is out of this stand-in's part.
public class MineRock : MonoBehaviour { public void Damage(HitData hit) { } }

public class MineRock5 : MonoBehaviour { public void Damage(HitData hit) { } }

public class TreeBase : MonoBehaviour { public void Damage(HitData hit) { } }

public class TreeLog : MonoBehaviour { public void Damage(HitData hit) { } }

public class Destructible : MonoBehaviour { public void Damage(HitData hit) { } }

public class Smelter : MonoBehaviour { public void OnEmpty(Humanoid user) { } }

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    private bool m_picked;
    private bool m_pickedLocal;

    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (m_picked || m_pickedLocal) return false;
        m_picked = m_pickedLocal = true;
        character.GetInventory().AddItem(m_itemPrefab, m_amount);
        return true;
    }
}

public class FishingFloat : MonoBehaviour
{
    public void Catch(GameObject fish, Humanoid owner) { owner.GetInventory().AddItem(fish, 1); }
}

public class Trader
{
    public class TradeItem
    {
        public ItemDrop m_prefab;
        public int m_stack = 1;
    }
}

public class StoreGui : MonoBehaviour
{
    public Trader.TradeItem m_selectedItem;

    public void BuySelectedItem()
    {
        if (m_selectedItem == null) return;
        Player.m_localPlayer.GetInventory().AddItem(m_selectedItem.m_prefab.gameObject, m_selectedItem.m_stack);
    }
}
