/*
 * Draws a full-screen IMGUI window that lists the items stored in chests around one StorageSign,
 * lists those chests, and runs bulk actions on them. Open is reached from a sign's Interact or
 * from the hotkey in Update. It stores the sign and calls RefreshData, which fills the chests and
 * items lists that the draw methods and actions read. Actions that change inventories go through
 * CoClaimAndRun, which claims network ownership, waits three frames and then hands the owned
 * chests to a callback. The shared busy flag ignores further action clicks until that callback or
 * CoRefreshAfter clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StorageSign
{
    // IMGUI overview window. Opened by interacting with a sign or toggled with
    // the configurable hotkey, which reopens the last sign or else picks the
    // nearest one. Interacting with another sign while the window is open just
    // re-points it at the new sign. Scrollable columns, sort controls, select an
    // item and a chest, then move.
    public class StorageSignGUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only if it still points here. StorageSign and the
        /// input patch reach the window through it and skip it when it is null.
        /// </summary>
        public static StorageSignGUI Instance;

        /// <summary>
        /// Gates drawing in OnGUI and, through IsOpen, the input-blocking patch.
        /// </summary>
        private bool open;
        private string status = "";
        /// <summary>
        /// Set by each action before it starts and cleared when its callback or CoRefreshAfter
        /// finishes, so clicks made during the ownership wait start nothing.
        /// </summary>
        private bool busy;

        /// <summary>
        /// Kept after Close, so the hotkey reopens the same sign instead of searching. Once the
        /// sign is destroyed, Unity's overloaded equality makes it compare equal to null, and
        /// TryOpenNearest and RefreshData take their null paths.
        /// </summary>
        private StorageSign currentSign;
        /// <summary>
        /// Replaced, not cleared, by RefreshData. Each action passes a copy of it to its coroutine,
        /// so the list it works through is fixed when the button is pressed.
        /// </summary>
        private List<Container> chests = new List<Container>();
        private List<ItemEntry> items = new List<ItemEntry>();
        private SortMode sortMode = SortMode.Name;

        /// <summary>
        /// Indexes into items and chests, with -1 for no selection. They are reset by Open but kept
        /// across a re-sort or refresh, so the footer checks them against the list counts before
        /// use.
        /// </summary>
        private int selectedItem = -1;
        private int selectedChest = -1;
        private Vector2 itemsScroll;
        private Vector2 chestsScroll;
        /// <summary>
        /// A 1x1 white texture that GUI.color tints to draw the dim backdrop.
        /// </summary>
        private Texture2D whiteTex;

        /// <summary>
        /// Holds the pixel copies Icon builds per sprite, so each icon is copied once and reused on
        /// later OnGUI passes, which run several times per frame.
        /// </summary>
        private readonly Dictionary<Sprite, Texture2D> iconCache = new Dictionary<Sprite, Texture2D>();

        public static bool IsOpen { get { return Instance != null && Instance.open; } }

        private void Awake()
        {
            Instance = this;
            whiteTex = new Texture2D(1, 1);
            whiteTex.SetPixel(0, 0, Color.white);
            whiteTex.Apply();
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        // Called by StorageSign when the player interacts with a sign.
        public void Open(StorageSign sign)
        {
            currentSign = sign;
            // The sort mode is reread from config on each open, so a choice made with the sort
            // buttons lasts only until the window is reopened. If the config entry is unbound, the
            // mode falls back to Name.
            sortMode = (StorageSignPlugin.SortModeSetting != null
                    ? StorageSignPlugin.SortModeSetting.Value
                    : SortMode.Name);
            selectedItem = -1;
            selectedChest = -1;
            status = "";
            open = true;
            // Rescans at open time, so the lists reflect chests as they are now, not as they were
            // when the window last closed.
            RefreshData();
        }

        public void Close()
        {
            // Clearing open also makes IsOpen false, so the input patch stops forcing
            // InInventoryEtc and gameplay takes back the hidden, locked cursor.
            open = false;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        private void Update()
        {
            if (StorageSignPlugin.OpenHotkey != null && StorageSignPlugin.OpenHotkey.Value.IsDown())
            {
                // The hotkey toggles the window. While it is open, the hotkey closes it; otherwise
                // it reopens the last sign or the nearest one.
                if (open) Close(); else TryOpenNearest();
            }

            if (open && Input.GetKeyDown(KeyCode.Escape))
            {
                Close();
            }
        }

        private void TryOpenNearest()
        {
            // A remembered sign wins even if another sign is now closer. Only when no live sign is
            // remembered does the distance search run.
            if (currentSign != null)
            {
                Open(currentSign);
                return;
            }

            var signs = UnityEngine.Object.FindObjectsByType<StorageSign>(FindObjectsSortMode.None);
            StorageSign nearest = null;
            float best = float.MaxValue;
            var player = Player.m_localPlayer;
            if (player != null)
            {
                foreach (var s in signs)
                {
                    if (s == null) continue;
                    // Compares squared distances, which rank signs the same as true distances
                    // without a square root. For signs 3 m and 4 m away this gives 9 and 16, so
                    // the 3 m sign is chosen. With no local player, nothing opens.
                    float d = (s.transform.position - player.transform.position).sqrMagnitude;
                    if (d < best) { best = d; nearest = s; }
                }
            }
            if (nearest != null) Open(nearest);
        }

        private void RefreshData()
        {
            if (currentSign == null)
            {
                chests.Clear();
                items.Clear();
                return;
            }
            // Uses the sign's own signRange, which is the same radius the sign face scans in
            // BuildSummary, so both views count the same chests.
            chests = StorageUtil.FindContainers(currentSign.transform.position, currentSign.signRange);
            items = StorageUtil.Aggregate(chests);
            // Aggregate returns entries in no particular order, so the current sort mode is
            // applied right away.
            SortItems();
        }

        private void SortItems()
        {
            switch (sortMode)
            {
                case SortMode.Type:
                    // Sorts by type, then by name ignoring case, so items of one type appear
                    // together in alphabetical order.
                    items.Sort((a, b) =>
                    {
                        int c = a.itemType.CompareTo(b.itemType);
                        if (c != 0) return c;
                        return string.Compare(a.displayName, b.displayName, StringComparison.OrdinalIgnoreCase);
                    });
                    break;
                case SortMode.Count:
                    // Comparing b with a gives descending order, so the largest totals come first.
                    items.Sort((a, b) => b.totalCount.CompareTo(a.totalCount));
                    break;
                default:
                    items.Sort((a, b) => string.Compare(a.displayName, b.displayName, StringComparison.OrdinalIgnoreCase));
                    break;
            }
        }

        // ---- GUI ------------------------------------------------------------

        private void OnGUI()
        {
            // The cursor is freed here on every GUI pass rather than once in Open, so it stays
            // free for as long as the window is open.
            if (!open) return;

            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            // Dim backdrop.
            GUI.color = new Color(0f, 0f, 0f, 0.72f);
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), whiteTex);
            GUI.color = Color.white;

            // The window covers 86% of each screen dimension and is centred. At 1920x1080 it is
            // 1651.2x928.8, with its corner at (134.4, 75.6).
            float w = Screen.width * 0.86f;
            float h = Screen.height * 0.86f;
            GUILayout.BeginArea(new Rect((Screen.width - w) / 2f, (Screen.height - h) / 2f, w, h), GUI.skin.box);

            DrawHeader();
            GUILayout.Space(4f);

            GUILayout.BeginHorizontal();
            DrawItemsColumn();
            DrawChestsColumn();
            GUILayout.EndHorizontal();

            GUILayout.Space(4f);
            DrawFooter();

            GUILayout.EndArea();
        }

        private void DrawHeader()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Storage Overview", GUI.skin.box, GUILayout.Height(24f));
            GUILayout.Space(8f);

            DrawSortButton("Name", SortMode.Name);
            DrawSortButton("Type", SortMode.Type);
            DrawSortButton("Count", SortMode.Count);

            GUILayout.Space(12f);
            if (GUILayout.Button("Sort All"))     DoSortAll();
            if (GUILayout.Button("Consolidate")) DoConsolidate();
            if (GUILayout.Button("Quick Stack"))  DoQuickStack();

            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Close")) Close();
            GUILayout.EndHorizontal();

            GUILayout.Label("Range: " + (currentSign != null ? currentSign.signRange.ToString("0.#") : "?")
                + "m   |   " + chests.Count + " chests   |   " + items.Count + " item types");
        }

        /// <summary>
        /// Tints the active mode's button and restores the previous background afterwards, so later
        /// controls are unaffected. A click re-sorts the current list in place without rescanning
        /// chests.
        /// </summary>
        private void DrawSortButton(string label, SortMode mode)
        {
            var oldColor = GUI.backgroundColor;
            if (sortMode == mode) GUI.backgroundColor = new Color(0.3f, 0.6f, 1f);
            if (GUILayout.Button(label, GUILayout.Width(58f)))
            {
                sortMode = mode;
                SortItems();
            }
            GUI.backgroundColor = oldColor;
        }

        private void DrawItemsColumn()
        {
            // The width is 48% of the whole screen, not of the window; the chests column expands
            // into whatever space is left.
            GUILayout.BeginVertical(GUI.skin.box, GUILayout.Width(Screen.width * 0.48f), GUILayout.ExpandHeight(true));
            GUILayout.Label("All items");
            itemsScroll = GUILayout.BeginScrollView(itemsScroll, GUILayout.ExpandHeight(true));

            for (int i = 0; i < items.Count; i++)
            {
                var e = items[i];
                var oldColor = GUI.backgroundColor;
                if (selectedItem == i) GUI.backgroundColor = new Color(0.25f, 0.45f, 0.7f);

                GUILayout.BeginHorizontal(GUI.skin.box);
                GUILayout.Label(Icon(e.icon), GUILayout.Width(26f), GUILayout.Height(26f));
                GUILayout.Label(e.displayName, GUILayout.ExpandWidth(true));
                GUILayout.Label(e.totalCount.ToString(), GUILayout.Width(70f));
                // perChest has one key per chest that holds this item, so this is the number of
                // chests it is spread over.
                GUILayout.Label(e.perChest.Count + " chests", GUILayout.Width(80f));
                if (GUILayout.Button("Select", GUILayout.Width(64f))) selectedItem = i;
                GUILayout.EndHorizontal();

                GUI.backgroundColor = oldColor;
            }

            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }

        private void DrawChestsColumn()
        {
            GUILayout.BeginVertical(GUI.skin.box, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
            GUILayout.Label("Chests");
            chestsScroll = GUILayout.BeginScrollView(chestsScroll, GUILayout.ExpandHeight(true));

            for (int i = 0; i < chests.Count; i++)
            {
                var c = chests[i];
                var inv = c.GetInventory();
                int n = inv != null ? inv.NrOfItems() : 0;
                // Shown as NrOfItems over grid size; a 5x4 chest gives a cap of 20. A chest
                // without an inventory shows 0/0.
                int cap = inv != null ? inv.GetWidth() * inv.GetHeight() : 0;

                var oldColor = GUI.backgroundColor;
                if (selectedChest == i) GUI.backgroundColor = new Color(0.25f, 0.45f, 0.7f);

                GUILayout.BeginHorizontal(GUI.skin.box);
                GUILayout.Label(StorageUtil.ChestName(c), GUILayout.ExpandWidth(true));
                GUILayout.Label(n + "/" + cap, GUILayout.Width(90f));
                if (GUILayout.Button("Select", GUILayout.Width(64f))) selectedChest = i;
                GUILayout.EndHorizontal();

                GUI.backgroundColor = oldColor;
            }

            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }

        private void DrawFooter()
        {
            GUILayout.BeginHorizontal();
            if (selectedItem >= 0 && selectedItem < items.Count)
                GUILayout.Label("Selected: " + items[selectedItem].displayName);
            else
                GUILayout.Label("Selected: (none)");

            GUILayout.FlexibleSpace();

            // The move button appears only when both indexes fall inside the current lists, which
            // can shrink after a refresh.
            if (selectedItem >= 0 && selectedItem < items.Count && selectedChest >= 0 && selectedChest < chests.Count)
            {
                if (GUILayout.Button("Move '" + items[selectedItem].displayName + "' to '"
                    + StorageUtil.ChestName(chests[selectedChest]) + "'"))
                {
                    // Passes the item's name token rather than the entry, so the move matches
                    // items by m_shared.m_name at the time it runs.
                    DoMoveToChest(items[selectedItem].key, chests[selectedChest]);
                }
            }
            GUILayout.EndHorizontal();

            if (!string.IsNullOrEmpty(status)) GUILayout.Label(status);
        }

        // ---- Actions --------------------------------------------------------

        private Texture2D Icon(Sprite sprite)
        {
            // Copies the sprite's rectangle out of its atlas texture into a standalone texture,
            // because GUILayout.Label draws a whole texture, not a sprite region. A missing sprite
            // yields null.
            if (sprite == null || sprite.texture == null) return null;
            if (iconCache.TryGetValue(sprite, out var tex)) return tex;

            var r = sprite.textureRect;
            var t = new Texture2D((int)r.width, (int)r.height);
            t.SetPixels(sprite.texture.GetPixels((int)r.x, (int)r.y, (int)r.width, (int)r.height));
            t.Apply();
            iconCache[sprite] = t;
            return t;
        }

        private void DoSortAll()
        {
            if (busy) return;
            busy = true;
            status = "Sorting...";
            // done counts owned chests only. Report compares it with the current chest count to
            // say how many could not be claimed.
            StartCoroutine(CoClaimAndRun(new List<Container>(chests), (owned) =>
            {
                int done = 0;
                foreach (var c in owned) { SortChest(c); done++; }
                status = Report("Sorted", done);
                RefreshData();
                busy = false;
            }));
        }

        private void DoConsolidate()
        {
            if (busy) return;
            busy = true;
            status = "Consolidating...";
            StartCoroutine(CoClaimAndRun(new List<Container>(chests), (owned) =>
            {
                int moved = 0;
                // Visits each pair once with i before j, calling StackAll on the earlier chest's
                // inventory with the later chest's. Four owned chests give six calls.
                for (int i = 0; i < owned.Count; i++)
                {
                    for (int j = i + 1; j < owned.Count; j++)
                    {
                        moved += owned[i].GetInventory().StackAll(owned[j].GetInventory(), false);
                    }
                }
                status = "Consolidated " + moved + " stack(s)." + ReportSkipped(owned.Count);
                RefreshData();
                busy = false;
            }));
        }

        private void DoQuickStack()
        {
            if (busy) return;
            busy = true;

            var player = Player.m_localPlayer;
            // Without a local player, busy is cleared here, because no coroutine will run to clear
            // it.
            if (player == null)
            {
                status = "No local player.";
                busy = false;
                return;
            }

            int count = 0;
            // Calls StackAll on each listed chest directly, without the ownership step. It then
            // waits 1.2 s in CoRefreshAfter before rescanning, and busy stays set until that
            // rescan.
            foreach (var c in chests)
            {
                c.StackAll();
                count++;
            }

            status = "Quick-stack requested for " + count + " chest(s).";
            StartCoroutine(CoRefreshAfter(1.2f));
        }

        private void DoMoveToChest(string key, Container target)
        {
            if (busy) return;
            busy = true;
            status = "Moving...";

            StartCoroutine(CoClaimAndRun(new List<Container>(chests), (owned) =>
            {
                int moved = 0;
                Container targetOwned = null;
                // Finds the target among the owned chests. If it could not be claimed, nothing is
                // moved.
                foreach (var c in owned) if (c == target) targetOwned = c;

                if (targetOwned == null) { status = "Could not take ownership of the target chest."; RefreshData(); busy = false; return; }

                var dst = targetOwned.GetInventory();
                foreach (var c in owned)
                {
                    // Skips the target, so it is never used as its own source.
                    if (c == targetOwned) continue;
                    var src = c.GetInventory();
                    // Matches on the raw name token, the same key Aggregate groups by. FindAll
                    // builds a separate list, so taking items out of src inside the loop does not
                    // disturb the iteration.
                    var matches = src.GetAllItems().FindAll(it => it != null && it.m_shared != null && it.m_shared.m_name == key);
                    foreach (var it in matches)
                    {
                        dst.MoveItemToThis(src, it);
                        moved += it.m_stack;
                    }
                }

                status = "Moved " + moved + " of '" + StorageUtil.Localize(key) + "' to '"
                    + StorageUtil.ChestName(targetOwned) + "'.";
                RefreshData();
                busy = false;
            }));
        }

        private string Report(string verb, int done)
        {
            // With 10 chests listed and 8 sorted, this reads "Sorted 8 chest(s). (2 chest(s) could
            // not be taken ownership of)".
            return verb + " " + done + " chest(s)." + ReportSkipped(done);
        }

        private string ReportSkipped(int ownedCount)
        {
            // Measured against the chests list at report time, which is still the list the action
            // started from, because RefreshData runs only after the status is built.
            int skipped = chests.Count - ownedCount;
            return skipped > 0 ? " (" + skipped + " chest(s) could not be taken ownership of)" : "";
        }

        private IEnumerator CoRefreshAfter(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            RefreshData();
            busy = false;
        }

        // Ensures the local client owns each container's ZNetView, waits for the
        // ownership handshake, then runs mutate() on the chests it now owns.
        private IEnumerator CoClaimAndRun(List<Container> containers, Action<List<Container>> mutate)
        {
            foreach (var c in containers)
            {
                var nview = c.GetComponent<ZNetView>();
                // Only chests this client does not already own are claimed.
                if (nview != null && !nview.IsOwner()) nview.ClaimOwnership();
            }

            // Waits three frames so the claims can take effect before ownership is checked again.
            yield return null;
            yield return null;
            yield return null;

            var owned = new List<Container>();
            foreach (var c in containers)
            {
                var nview = c.GetComponent<ZNetView>();
                // A chest without a ZNetView counts as owned and is included.
                if (nview == null || nview.IsOwner()) owned.Add(c);
            }

            mutate(owned);
        }

        // Reorders chest contents: by item type, then by name, then by stack
        // descending so like items sit together in the grid.
        private static void SortChest(Container c)
        {
            var inv = c.GetInventory();
            if (inv == null) return;

            // Copies the items into a new list so the sorted order still exists after RemoveAll
            // empties the inventory.
            var items = new List<ItemDrop.ItemData>(inv.GetAllItems());
            // Fewer than two items need no reordering.
            if (items.Count < 2) return;

            items.Sort((a, b) =>
            {
                int t = a.m_shared.m_itemType.CompareTo(b.m_shared.m_itemType);
                if (t != 0) return t;
                int n = string.Compare(StorageUtil.Localize(a.m_shared.m_name),
                    StorageUtil.Localize(b.m_shared.m_name), StringComparison.OrdinalIgnoreCase);
                if (n != 0) return n;
                return b.m_stack.CompareTo(a.m_stack);
            });

            int width = inv.GetWidth();
            inv.RemoveAll();
            for (int i = 0; i < items.Count; i++)
            {
                // Refills the grid row by row: item i goes to column i % width and row i / width.
                // With width 8, item 9 lands at (1, 1).
                inv.AddItem(items[i], new Vector2i(i % width, i / width));
            }
        }
    }
}
