/*
 * Builds the fixture every test class shares. Each test gets a wiped scene, a fresh temporary
 * working folder, captured console output and a new local player. The plug-in is normally loaded
 * right away. The helpers make item prefabs, ground stacks, placed components and hits, and
 * Dispose removes the plug-in's patches so the next test starts unpatched.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using DropTriplo;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The game's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test gets an empty scene with the local player, in a folder of its own, loads the plug-in as
// BepInEx does and undoes its patches when it ends.
public abstract class HostTest : IDisposable
{
    /// <summary>
    /// Console.Out points here, so tests can check the plug-in's messages.
    /// </summary>
    protected readonly StringWriter output = new StringWriter();
    protected readonly Player me;

    protected HostTest(bool load = true)
    {
        foreach (Object o in Object.FindObjectsOfType<Object>()) Object.Destroy(o);
        // A frame runs with no time added, so the destroys above take effect before the new scene
        // is built.
        Time.RunFrame(0f);
        // The config path BepInEx/config is relative, so each test gets its own config file.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        Console.SetOut(output);
        me = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        if (load) Load();
    }

    protected static void Load()
    {
        // First throws if the assembly holds no type with BepInPlugin.
        Type plugin = typeof(Plugin).Assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        new GameObject("BepInEx_Manager").AddComponent(plugin);
    }

    /// <summary>
    /// Only patches made under this id are removed.
    /// </summary>
    public void Dispose() { new Harmony("renrivo.TripleDrop").UnpatchAll("renrivo.TripleDrop"); }

    protected static Vector3 X(float x) { return new Vector3(x, 0f, 0f); }

    protected static GameObject Prefab(string name, float weight = 1f, int maxStack = 50)
    {
        GameObject prefab = new GameObject(name);
        ItemDrop.ItemData.SharedData shared = new ItemDrop.ItemData.SharedData { m_name = name, m_weight = weight, m_maxStackSize = maxStack };
        prefab.AddComponent<ItemDrop>().m_itemData = new ItemDrop.ItemData { m_shared = shared, m_dropPrefab = prefab };
        return prefab;
    }

    protected static GameObject OnGround(GameObject prefab, int stack, float x = 0f)
    {
        GameObject go = At<ItemDrop>(prefab.name + "(Clone)", x).gameObject;
        // The clone gets its own ItemData with the stack but shares the prefab's SharedData, so
        // name, weight and max stack follow the prefab.
        go.GetComponent<ItemDrop>().m_itemData = new ItemDrop.ItemData { m_shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared, m_dropPrefab = prefab, m_stack = stack };
        return go;
    }

    protected static T At<T>(string name, float x) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.position = X(x);
        return go.AddComponent<T>();
    }

    protected static HitData Hit(Character attacker, float damage = 10f) { return new HitData { m_attacker = attacker, m_damage = damage }; }
}
