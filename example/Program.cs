// The start: plays the game's part for the plug-in. It loads StorageSignPlugin on a GameObject as
// the mod loader does, lets the game load, then carries out a world file, a player's action a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Jotunn.Entities;
using Jotunn.Managers;
using TMPro;
using UnityEngine;

namespace StorageSign.Example
{
    public static class Program
    {
        /// <summary>
        /// Item kinds declared by item lines, keyed by their token. Player and chest lines look up
        /// their TOKEN:COUNT words here, so an item must be declared first; otherwise the lookup
        /// throws and the line is skipped.
        /// </summary>
        private static readonly Dictionary<string, ItemDrop.ItemData.SharedData> items = new Dictionary<string, ItemDrop.ItemData.SharedData>();
        private static readonly Texture2D blank = new Texture2D(32, 32);
        /// <summary>
        /// The plug-in's piece, as found in the Hammer table after the game load. It is null when
        /// no piece of that name was filed, and then a build line throws and is skipped.
        /// </summary>
        private static CustomPiece storageSign;
        /// <summary>
        /// The sign from the latest build line. Look and use act on it, so they need a build before
        /// them.
        /// </summary>
        private static StorageSign lastSign;

        public static void Main(string[] args)
        {
            // The plug-in goes on before LoadGame, which files only the pieces added so far into
            // their tables.
            new GameObject("BepInEx_Manager").AddComponent<StorageSignPlugin>();
            // Its Awake builds the game's prefabs, which chest lines copy, and sets
            // ZNetScene.instance.
            new GameObject("_NetScene").AddComponent<ZNetScene>();
            Localization.instance = new Localization();
            Jotunn.Main.LoadGame();

            storageSign = PieceManager.Instance.GetPieceTable("Hammer").FirstOrDefault(p => p.Config.Name == "Storage Sign");
            Console.WriteLine(storageSign == null ? "Hammer: no Storage Sign piece" : "Hammer: " + storageSign.Config.Name
                + " (" + storageSign.Config.Category + "), costs "
                + string.Join(", ", storageSign.Config.Requirements.Select(r => r.Amount + " " + r.Item)));

            // The world file is the first argument, or example/world.txt under the working folder
            // when none is given.
            var lines = File.ReadAllLines(args.Length > 0 ? args[0] : "example/world.txt");
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                try
                {
                    // Quoted text stays one word, without its quotes. For example, item $wood
                    // "Fine wood" material 50 gives five words: item, $wood, Fine wood, material,
                    // 50.
                    var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
                    if (!Do(words)) Console.WriteLine("  line " + (i + 1) + ": no such action, skipped");
                }
                catch (Exception e)
                {
                    // A missing word, a bad number or an unknown name throws here, so that one
                    // line is reported and the file goes on.
                    Console.WriteLine("  line " + (i + 1) + " skipped: " + e.Message);
                }
            }
        }

        private static bool Do(string[] a)
        {
            switch (a[0])
            {
                case "item":
                    // item TOKEN NAME TYPE MAXSTACK. Declaring a token again replaces its kind.
                    // TYPE is matched ignoring case, and every kind shares the one blank 32x32
                    // icon.
                    items[a[1]] = new ItemDrop.ItemData.SharedData
                    {
                        m_name = a[1],
                        m_itemType = Enum.Parse<ItemDrop.ItemData.ItemType>(a[3], true),
                        m_maxStackSize = int.Parse(a[4]),
                        m_icons = new[] { new Sprite(blank, new Rect(0f, 0f, 32f, 32f)) }
                    };
                    // Adds the name to the translations, so the token localizes to it.
                    Localization.instance.AddWord(a[1], a[2]);
                    return true;
                case "player":
                    var player = new GameObject("Player");
                    // Words 1 to 3 are x, y and z, parsed in invariant culture so that 1.5 reads
                    // the same in any locale.
                    player.transform.position = Position(a);
                    player.AddComponent<PlayerController>();
                    // Player's Awake makes this the local player that use and screen refer to, so
                    // a later player line takes its place.
                    Fill(player.AddComponent<Player>().GetInventory(), a);
                    return true;
                case "chest":
                    // Copies the first prefab that has a Container. The copy wakes with its own
                    // empty inventory.
                    var chest = UnityEngine.Object.Instantiate(ZNetScene.instance.m_prefabs.First(p => p.GetComponent<Container>() != null));
                    chest.transform.position = Position(a);
                    Fill(chest.GetComponent<Container>().GetInventory(), a);
                    return true;
                case "build":
                    var sign = UnityEngine.Object.Instantiate(storageSign.PiecePrefab);
                    sign.transform.position = Position(a);
                    lastSign = sign.GetComponent<StorageSign>();
                    return true;
                case "wait":
                    // wait SECONDS runs whole frames: 0.5 seconds at 0.02 seconds a frame is 25
                    // frames.
                    EngineLoop.Run(float.Parse(a[1], CultureInfo.InvariantCulture));
                    return true;
                case "look":
                    // Strips rich-text tags and joins the lines, so the hover text prints as one
                    // line.
                    Console.WriteLine("  " + Regex.Replace(lastSign.GetComponent<Interactable>().GetHoverText(), "<[^>]*>", "").Replace("\n", " "));
                    foreach (var l in lastSign.GetComponentInChildren<TextMeshProUGUI>(true).text.Split('\n')) Console.WriteLine("  | " + l);
                    return true;
                case "use":
                    // Hold and alt are both false. The 0.1 seconds that follow (5 frames) let
                    // Update and OnGUI react.
                    lastSign.GetComponent<Interactable>().Interact(Player.m_localPlayer, false, false);
                    EngineLoop.Run(0.1f);
                    return true;
                case "key":
                    // Key names are matched ignoring case, and all of them are down in the same
                    // next frame, so key O LeftAlt is a chord.
                    EngineLoop.Press(a.Skip(1).Select(k => Enum.Parse<KeyCode>(k, true)).ToArray());
                    EngineLoop.Run(0.1f);
                    return true;
                case "click":
                    // click TEXT [WORD]. The optional word picks the row whose cells contain it.
                    if (!EngineLoop.Click(a[1], a.Length > 2 ? a[2] : null)) Console.WriteLine("  no such button on screen");
                    EngineLoop.Run(0.1f);
                    return true;
                case "screen":
                    if (!StorageSignGUI.IsOpen) Console.WriteLine("  (overview closed)");
                    else foreach (var l in EngineLoop.LastGUI) Console.WriteLine("  " + l);
                    var controller = Player.m_localPlayer?.GetComponent<PlayerController>();
                    Console.WriteLine("  gameplay input: " + (controller == null ? "no player" : controller.TakeInput() ? "taken" : "blocked"));
                    return true;
            }
            // False makes Main report the line as an unknown action.
            return false;
        }

        private static Vector3 Position(string[] a)
        {
            return new Vector3(float.Parse(a[1], CultureInfo.InvariantCulture), float.Parse(a[2], CultureInfo.InvariantCulture),
                float.Parse(a[3], CultureInfo.InvariantCulture));
        }

        // TOKEN:COUNT words after the position; counts over the stack size make several stacks.
        private static void Fill(Inventory inventory, string[] a)
        {
            // Words 0 to 3 are the action and the position.
            foreach (var word in a.Skip(4))
            {
                var shared = items[word.Split(':')[0]];
                // Splits a count into stacks of at most the stack size. For example, Wood:120 with
                // a maximum of 50 adds 50, 50 and 20.
                for (int left = int.Parse(word.Split(':')[1]); left > 0; left -= shared.m_maxStackSize)
                {
                    var stack = new ItemDrop.ItemData { m_shared = shared, m_stack = Math.Min(left, shared.m_maxStackSize) };
                    // Stacks added before the one that fails stay in the inventory, while the
                    // words after it are not read.
                    if (!inventory.AddItem(stack)) throw new InvalidOperationException("no room for " + word);
                }
            }
        }
    }
}
