using UnityEngine;

namespace StorageSign
{
    // Attached to the "Storage Sign" prefab. Implements Interactable directly
    // (removing the Sign component means StorageSign owns the sign's Interact/
    // GetHoverText), and its sign face shows combined contents of nearby chests.
    public class StorageSign : MonoBehaviour, Interactable
    {
        public float signRange = 12f;
        public float refreshInterval = 3f;
        public int maxLines = 6;

        private TMPro.TextMeshProUGUI textWidget;
        private float nextScan;

        private void Awake()
        {
            // Find the sign's TextMeshPro child. With the Sign component
            // removed, there is nothing else writing to it.
            textWidget = GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
            nextScan = 0f;
        }

        private void Update()
        {
            if (Time.time < nextScan) return;
            // Clamped to at least one second, so a zero or negative interval cannot rescan chests
            // every frame.
            nextScan = Time.time + Mathf.Max(1f, refreshInterval);
            RefreshText();
        }

        public void RefreshText()
        {
            // The widget can still be missing if Awake ran before the sign's text child existed,
            // so it is looked up again here; with no widget the refresh is skipped.
            if (textWidget == null)
            {
                textWidget = GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
                if (textWidget == null) return;
            }
            textWidget.text = BuildSummary();
        }

        private string BuildSummary()
        {
            var chests = StorageUtil.FindContainers(transform.position, signRange);
            var entries = StorageUtil.Aggregate(chests);

            // Most-abundant items first on the sign face.
            entries.Sort((a, b) => b.totalCount.CompareTo(a.totalCount));

            var sb = new System.Text.StringBuilder();
            sb.AppendLine(chests.Count + (chests.Count == 1 ? " chest" : " chests"));

            int shown = 0;
            foreach (var e in entries)
            {
                // Only the first maxLines entries are shown; a maxLines of zero or less leaves
                // just the chest count line.
                if (shown >= maxLines) break;
                sb.AppendLine(e.displayName + ": " + e.totalCount);
                shown++;
            }

            // TrimEnd drops the newline AppendLine leaves after the last line.
            return sb.ToString().TrimEnd();
        }

        // ---- Interactable ---------------------------------------------------

        // Interacting opens the overview window instead of editing the text.
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (StorageSignGUI.Instance != null)
            {
                StorageSignGUI.Instance.Open(this);
            }
            // Always reports the interaction as handled, even when no overview window exists.
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            // Returning false means using an item on the sign is not handled.
            return false;
        }

        public string GetHoverText()
        {
            return "Storage Sign\n[<color=yellow>E</color>] Overview";
        }

        public string GetHoverName()
        {
            return "Storage Sign";
        }
    }
}
