/*
 * Tests for registering the sign prefab and its Hammer build piece. They cover values read from
 * the config file, the scene's prefabs arriving before or after the plug-in wakes, registration
 * turned off, and no vanilla sign prefab to copy. Each test checks Jotunn's PrefabManager and
 * PieceManager after Start or a hand-ordered load.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using Jotunn.Managers;
using Xunit;

namespace StorageSign.Tests
{
    public class PluginTests : Game
    {
        [Fact]
        public void PrefabAndPieceAreRegisteredFromTheConfigFileWhenThePrefabsArriveLater()
        {
            Config("[General]\nSignRange = 20\nRefreshInterval = 5\nSignMaxLines = 3\n");
            Start();

            var prefab = PrefabManager.Instance.GetPrefab("StorageSign");
            // The prefab has no Sign component, while the config values reach the StorageSign
            // fields.
            Assert.Null(prefab.GetComponent<Sign>());
            var sign = prefab.GetComponent<StorageSign>();
            Assert.Equal((20f, 5f, 3), (sign.signRange, sign.refreshInterval, sign.maxLines));
            var piece = Assert.Single(PieceManager.Instance.GetPieceTable("Hammer"));
            Assert.Same(prefab, piece.PiecePrefab);
            Assert.Equal(("Storage Sign", "Misc"), (piece.Config.Name, piece.Config.Category));
            var cost = Assert.Single(piece.Config.Requirements);
            Assert.Equal(("Wood", 5), (cost.Item, cost.Amount));
            var written = File.ReadAllText(Path.Combine(Paths.ConfigPath, StorageSignPlugin.PluginGUID + ".cfg"));
            // The config file is written back with a description above each key, and with defaults
            // for keys the test did not set, such as the hotkey.
            Assert.Contains("# Radius (meters) around a sign that is scanned for chests.\nSignRange = 20\n", written);
            Assert.Contains("OpenHotkey = O + LeftAlt", written);
        }

        [Fact]
        public void WhenThePrefabsAreThereAtAwakeThePrefabIsRegisteredAtOnceAndThePieceAddedOnce()
        {
            // Here the scene is loaded before the plug-in wakes, so the prefab exists at once. The
            // later game load must not add the piece a second time.
            LoadScene();
            LoadPlugin();
            Assert.NotNull(PrefabManager.Instance.GetPrefab("StorageSign"));

            Jotunn.Main.LoadGame();
            Assert.Single(PieceManager.Instance.GetPieceTable("Hammer"));
        }

        [Theory]
        [InlineData("Enabled")]
        [InlineData("AddBuildPiece")]
        public void NothingIsRegisteredWhenTurnedOffInTheConfigFile(string key)
        {
            Config("[General]\n" + key + " = false\n");
            Start();

            Assert.Null(PrefabManager.Instance.GetPrefab("StorageSign"));
            Assert.Empty(PieceManager.Instance.GetPieceTable("Hammer"));
        }

        [Fact]
        public void WithoutASignPrefabAWarningIsLoggedAndNoPieceAdded()
        {
            LoadPlugin();
            LoadScene();
            // Removing every prefab with a Sign leaves nothing to copy. Console output is captured
            // to read the warning, and the finally block restores the console even if LoadGame
            // throws.
            ZNetScene.instance.m_prefabs.RemoveAll(p => p.GetComponent<Sign>() != null);
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try { Jotunn.Main.LoadGame(); }
            finally { Console.SetOut(console); }

            Assert.Contains("[Warning: Storage Sign] StorageSign: could not find a vanilla sign prefab", log.ToString());
            Assert.Empty(PieceManager.Instance.GetPieceTable("Hammer"));
        }
    }
}
