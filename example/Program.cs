// Plays the host's part: loads the plug-in as BepInEx does, then the local player picks up a stack
// of 10 Wood in a frame of the game, and the bag is printed.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using DropTriplo;
using UnityEngine;

Type plugin = typeof(Plugin).Assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
new GameObject("BepInEx_Manager").AddComponent(plugin);

Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
GameObject wood = new GameObject("Wood");
ItemDrop.ItemData.SharedData shared = new ItemDrop.ItemData.SharedData { m_name = "Wood", m_weight = 2f, m_maxStackSize = 50 };
wood.AddComponent<ItemDrop>().m_itemData = new ItemDrop.ItemData { m_shared = shared, m_dropPrefab = wood };
GameObject onGround = new GameObject("Wood(Clone)");
onGround.AddComponent<ItemDrop>().m_itemData = new ItemDrop.ItemData { m_shared = shared, m_dropPrefab = wood, m_stack = 10 };

Time.RunFrame(0.02f);
Player.m_localPlayer.Pickup(onGround);
Time.RunFrame(0.02f);
Console.WriteLine("Bag: Wood x" + Plugin.Contar("Wood"));
