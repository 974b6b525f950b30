using System;
using System.IO;
using System.Linq;
using BepInEx;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using Xunit;

// The engine's state is one static scene, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StorageSign.Tests
{
    // Plays the game's part as example/Program.cs does, in a fresh game for each test.
    public abstract class Game
    {
        protected Game()
        {
            EngineLoop.Clear();
            Jotunn.Main.Reset();
            StorageSignPlugin.PrefabRegistered = false;
            Localization.instance = new Localization();
            // A fresh GUID folder per test keeps one test's config file from being read by the
            // next. The folder itself is created only when a test calls Config.
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "storagesign-tests", Guid.NewGuid().ToString("N"));
        }

        protected static void Config(string text)
        {
            Directory.CreateDirectory(Paths.ConfigPath);
            // The name is the plug-in GUID plus ".cfg", the file the plug-in reads when it wakes.
            // It must therefore be written before LoadPlugin or Start.
            File.WriteAllText(Path.Combine(Paths.ConfigPath, StorageSignPlugin.PluginGUID + ".cfg"), text);
        }

        protected static void LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<StorageSignPlugin>();
        protected static void LoadScene() => new GameObject("_NetScene").AddComponent<ZNetScene>();

        // The plug-in wakes, then the game loads its prefabs and fills the piece tables.
        protected static void Start()
        {
            LoadPlugin();
            LoadScene();
            Jotunn.Main.LoadGame();
        }

        protected static StorageSign Build(float x, float z)
        {
            // Single() needs exactly one piece in the Hammer table, so Build fails both when the
            // piece was never added and when it was added twice.
            var sign = UnityEngine.Object.Instantiate(PieceManager.Instance.GetPieceTable("Hammer").Single().PiecePrefab);
            sign.transform.position = new Vector3(x, 0f, z);
            return sign.GetComponent<StorageSign>();
        }

        // E on the sign, as the player does, and one frame drawn.
        protected static void Open(StorageSign sign)
        {
            sign.GetComponent<Interactable>().Interact(Player.m_localPlayer, false, false);
            EngineLoop.RunFrame();
        }

        protected static ItemDrop.ItemData Item(string name, int stack, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material)
        {
            // Registering "$item_wood" as "Wood" lets Localize give back the plain name that
            // Contents and the GUI lines are compared against. Every item gets a stack limit of
            // 50.
            Localization.instance.AddWord("$item_" + name.ToLower(), name);
            var shared = new ItemDrop.ItemData.SharedData { m_name = "$item_" + name.ToLower(), m_itemType = type, m_maxStackSize = 50 };
            return new ItemDrop.ItemData { m_shared = shared, m_stack = stack };
        }

        protected static Container Chest(float x, float z, params ItemDrop.ItemData[] items)
        {
            // Single() needs exactly one scene prefab named piece_chest_wood.
            var chest = UnityEngine.Object.Instantiate(ZNetScene.instance.m_prefabs.Single(p => p.name == "piece_chest_wood"));
            chest.transform.position = new Vector3(x, 0f, z);
            foreach (var item in items) chest.GetComponent<Container>().GetInventory().AddItem(item);
            return chest.GetComponent<Container>();
        }

        protected static Player LocalPlayer(params ItemDrop.ItemData[] items)
        {
            var player = new GameObject("Player");
            player.AddComponent<PlayerController>();
            var p = player.AddComponent<Player>();
            foreach (var item in items) p.GetInventory().AddItem(item);
            return p;
        }

        // "Name:stack" for each stack, in grid order.
        protected static string Contents(Container chest)
        {
            // Sorting by row, then column, gives grid order. For example, two Wood stacks at (0,0)
            // and (1,0) read "Wood:10 Wood:5".
            return string.Join(" ", chest.GetInventory().GetAllItems().OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x)
                .Select(i => StorageUtil.Localize(i.m_shared.m_name) + ":" + i.m_stack));
        }

        protected static string Face(StorageSign sign) => sign.GetComponentInChildren<TextMeshProUGUI>(true).text;
        /// <summary>
        /// The status is the last GUI line drawn in the most recent frame.
        /// </summary>
        protected static string Status => EngineLoop.LastGUI.Last();
    }
}
