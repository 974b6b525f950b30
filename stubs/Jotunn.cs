// Stand-in for the Jotunn modding library (not served): cloned prefabs, build pieces in named piece
// tables filled at each load of the game, and the event raised when the game's prefabs are there.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";

        // The game's prefabs are there, then the pieces added so far go into their tables: a piece
        // added later waits for the next load.
        public static void LoadGame()
        {
            PrefabManager.OnVanillaPrefabsAvailable?.Invoke();
            PieceManager.Instance.RegisterInPieceTables();
        }

        // Starts both managers empty, as at a new start of the game.
        public static void Reset()
        {
            PrefabManager.Instance = new PrefabManager();
            PieceManager.Instance = new PieceManager();
        }
    }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item;
        public int Amount;
        public bool Recover;
    }

    public class PieceConfig
    {
        public string Name;
        public string Description;
        public string PieceTable;
        public string Category;
        public bool Enabled;
        public List<RequirementConfig> Requirements = new List<RequirementConfig>();

        public void AddRequirement(string item, int amount, bool recover)
        {
            Requirements.Add(new RequirementConfig { Item = item, Amount = amount, Recover = recover });
        }
    }
}

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        // The config's name is given to the prefab's Piece.
        public CustomPiece(GameObject prefab, bool fixReference, PieceConfig config)
        {
            PiecePrefab = prefab;
            Config = config;
            var piece = prefab.GetComponent<Piece>();
            if (piece != null) piece.m_name = config.Name;
        }

        public GameObject PiecePrefab { get; }
        public PieceConfig Config { get; }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static Action OnVanillaPrefabsAvailable;
        public static PrefabManager Instance { get; internal set; } = new PrefabManager();

        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private GameObject holder;

        // A copy kept out of the scene, under an inactive object, so it neither wakes nor is found.
        public GameObject CreateClonedPrefab(string name, GameObject baseObject)
        {
            if (holder == null)
            {
                holder = new GameObject("PrefabContainer");
                holder.SetActive(false);
            }
            var clone = UnityEngine.Object.Instantiate(baseObject, holder.transform);
            clone.name = name;
            return clone;
        }

        public void AddPrefab(GameObject prefab) => prefabs[prefab.name] = prefab;

        // Its own prefabs first, then the game's.
        public GameObject GetPrefab(string name)
        {
            if (prefabs.TryGetValue(name, out var prefab)) return prefab;
            return ZNetScene.instance?.m_prefabs.FirstOrDefault(p => p.name == name);
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; internal set; } = new PieceManager();

        private readonly List<CustomPiece> pieces = new List<CustomPiece>();
        private Dictionary<string, List<CustomPiece>> tables = new Dictionary<string, List<CustomPiece>>();

        public void AddPiece(CustomPiece customPiece) => pieces.Add(customPiece);

        internal void RegisterInPieceTables()
        {
            tables = pieces.GroupBy(p => p.Config.PieceTable).ToDictionary(g => g.Key, g => g.ToList());
        }

        // The pieces in a table, as the game's build menu lists them.
        public IReadOnlyList<CustomPiece> GetPieceTable(string name)
        {
            return tables.TryGetValue(name, out var table) ? table : new List<CustomPiece>();
        }
    }
}
