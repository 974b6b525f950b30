/*
 * Starts the mod: it binds config, patches PlayerController input, creates the persistent overview
 * window, and registers a Storage Sign build piece cloned from a vanilla sign prefab. Registration
 * runs from PrefabManager.OnVanillaPrefabsAvailable, and also directly from Awake when ZNetScene
 * already holds prefabs. The static PrefabRegistered flag makes any later call return early.
 * Range, refresh interval and line count are copied from config into the prefab's StorageSign when
 * it is cloned.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace StorageSign
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public class StorageSignPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.storagesign.storagesign";
        public const string PluginName = "Storage Sign";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// The clone is registered under this name, and AddPiece looks it up again by the same name.
        /// </summary>
        public const string PrefabName = "StorageSign";

        /// <summary>
        /// Set only after the clone has been added to PrefabManager. It blocks repeat registration
        /// and gates AddPiece.
        /// </summary>
        internal static bool PrefabRegistered;

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> AddBuildPiece;
        internal static ConfigEntry<float> SignRange;
        internal static ConfigEntry<float> RefreshInterval;
        internal static ConfigEntry<int> SignMaxLines;
        /// <summary>
        /// Read by StorageSignGUI.Open each time the window opens.
        /// </summary>
        internal static ConfigEntry<SortMode> SortModeSetting;
        internal static ConfigEntry<KeyboardShortcut> OpenHotkey;

        private Harmony harmony;

        private void Awake()
        {
            Enabled = Config.Bind("General", "Enabled", true,
                "Master toggle for StorageSign.");
            AddBuildPiece = Config.Bind("General", "AddBuildPiece", true,
                "Add the 'Storage Sign' piece to the Hammer build menu. Requires a game restart.");
            SignRange = Config.Bind("General", "SignRange", 12f,
                "Radius (meters) around a sign that is scanned for chests.");
            RefreshInterval = Config.Bind("General", "RefreshInterval", 3f,
                "Seconds between sign-face text refreshes.");
            SignMaxLines = Config.Bind("General", "SignMaxLines", 6,
                "How many item lines the sign face shows.");
            SortModeSetting = Config.Bind("General", "SortMode", SortMode.Name,
                "Default sort for the storage overview.");
            OpenHotkey = Config.Bind("Controls", "OpenHotkey", new KeyboardShortcut(KeyCode.O, KeyCode.LeftAlt),
                "Hotkey to open the storage overview for the nearest sign.");

            harmony = new Harmony(PluginGUID);
            // Patches only the nested InputBlockPatch class, not the whole assembly.
            harmony.PatchAll(typeof(InputBlockPatch));

            Logger.LogInfo(PluginName + " " + PluginVersion + " loading...");

            var guiObject = new GameObject("StorageSignGUI");
            // DontDestroyOnLoad keeps the window and its static Instance alive across scene loads.
            DontDestroyOnLoad(guiObject);
            guiObject.AddComponent<StorageSignGUI>();

            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsAvailable;

            // Covers the case where prefabs were already loaded before the handler was attached.
            // If the event fires as well, PrefabRegistered makes that second call do nothing.
            if (IsVanillaPrefabReady()) OnVanillaPrefabsAvailable();
        }

        private void OnDestroy()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsAvailable;
        }

        private void OnVanillaPrefabsAvailable()
        {
            // Disabling either toggle skips registration, and with it the piece.
            if (PrefabRegistered || !Enabled.Value || !AddBuildPiece.Value) return;

            try
            {
                var basePrefab = FindBaseSignPrefab();
                if (basePrefab == null)
                {
                    Logger.LogWarning("StorageSign: could not find a vanilla sign prefab to clone. Build piece was not registered.");
                    return;
                }

                var cloned = PrefabManager.Instance.CreateClonedPrefab(PrefabName, basePrefab);
                if (cloned == null)
                {
                    Logger.LogWarning("StorageSign: failed to clone sign prefab '" + basePrefab.name + "'.");
                    return;
                }

                var sign = cloned.GetComponent<Sign>();
                // The vanilla Sign is removed from the clone so that it does not handle
                // interaction alongside StorageSign.
                if (sign != null) Destroy(sign);

                var component = cloned.AddComponent<StorageSign>();
                // Copied once, at clone time. Nothing here copies them again, so later config
                // changes do not reach signs built from this prefab.
                component.signRange = SignRange.Value;
                component.refreshInterval = RefreshInterval.Value;
                component.maxLines = SignMaxLines.Value;

                PrefabManager.Instance.AddPrefab(cloned);
                PrefabRegistered = true;

                Logger.LogInfo("StorageSign: registered 'StorageSign' cloned from '" + basePrefab.name + "'.");
                AddPiece();
            }
            catch (System.Exception ex)
            {
                // Failures are logged. PrefabRegistered stays false unless AddPrefab completed, so
                // a later event can try again.
                Logger.LogError("StorageSign: failed to register prefab: " + ex);
            }
        }

        private void AddPiece()
        {
            // Runs once the prefab is registered, before the game fills its piece tables at a world
            // load; without a registered prefab no piece is added.
            if (!PrefabRegistered) return;
            try
            {
                // Looks the prefab up again by PrefabName rather than taking the clone directly,
                // so it gets whatever PrefabManager holds under that name.
                var prefab = PrefabManager.Instance.GetPrefab(PrefabName);
                if (prefab == null) return;

                var config = new PieceConfig
                {
                    Name = PluginName,
                    Description = "Shows everything stored in nearby chests. Interact for a full sorting overview.",
                    PieceTable = "Hammer",
                    Category = "Misc",
                    Enabled = true
                };
                config.AddRequirement("Wood", 5, true);

                PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, config));
                Logger.LogInfo("StorageSign: added 'Storage Sign' build piece to the Hammer menu.");
            }
            catch (System.Exception ex)
            {
                Logger.LogError("StorageSign: failed to add build piece: " + ex);
            }
        }

        private static bool IsVanillaPrefabReady()
        {
            // A non-empty prefab list is taken to mean vanilla prefabs are loaded.
            return ZNetScene.instance != null && ZNetScene.instance.m_prefabs != null && ZNetScene.instance.m_prefabs.Count > 0;
        }

        private static GameObject FindBaseSignPrefab()
        {
            if (ZNetScene.instance != null && ZNetScene.instance.m_prefabs != null)
            {
                // The first prefab with a Sign component wins, in ZNetScene's list order. The
                // named fallbacks below are tried only if this scan finds none.
                foreach (var prefab in ZNetScene.instance.m_prefabs)
                {
                    if (prefab != null && prefab.GetComponent<Sign>() != null) return prefab;
                }
            }

            foreach (var name in new[] { "sign", "piece_sign", "sign_notext" })
            {
                // The null-conditional yields null when PrefabManager has no instance, and the
                // check below then skips that name.
                var prefab = PrefabManager.Instance?.GetPrefab(name);
                if (prefab != null && prefab.GetComponent<Sign>() != null) return prefab;
            }

            return null;
        }

        // Keep the game input fully blocked while the overview window is up. The
        // mouse unlock is done in OnGUI; this stops PlayerController from
        // re-locking the cursor or processing gameplay input each frame.
        [HarmonyPatch(typeof(PlayerController), "InInventoryEtc")]
        private static class InputBlockPatch
        {
            private static void Postfix(ref bool __result)
            {
                // Forces InInventoryEtc to report true while the window is open; when it is
                // closed, the game's own result passes through unchanged.
                if (StorageSignGUI.IsOpen) __result = true;
            }
        }
    }
}
