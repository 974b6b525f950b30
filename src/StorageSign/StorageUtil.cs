using System;
using System.Collections.Generic;
using UnityEngine;

namespace StorageSign
{
    // Shared helpers used by both the sign face and the overview window so the
    // two never disagree about what is stored or where it lives.
    public static class StorageUtil
    {
        // All loaded containers within range of a point.
        public static List<Container> FindContainers(Vector3 point, float range)
        {
            var result = new List<Container>();
            var all = UnityEngine.Object.FindObjectsByType<Container>(FindObjectsSortMode.None);
            float rangeSq = range * range;
            foreach (var c in all)
            {
                if (c == null) continue;
                // Compares squared distances to skip a square root, e.g. range 12 compares against
                // 144; the edge counts as inside.
                if ((c.transform.position - point).sqrMagnitude <= rangeSq)
                {
                    result.Add(c);
                }
            }
            return result;
        }

        // Aggregates items across chests, keyed by each item's shared name
        // token, which does not depend on the current language.
        public static List<ItemEntry> Aggregate(List<Container> chests)
        {
            var byKey = new Dictionary<string, ItemEntry>();
            foreach (var chest in chests)
            {
                var inv = chest.GetInventory();
                if (inv == null) continue;
                foreach (var item in inv.GetAllItems())
                {
                    // Null items, items without shared data, and empty stacks are left out of
                    // every total.
                    if (item == null || item.m_shared == null || item.m_stack <= 0) continue;
                    var key = item.m_shared.m_name;
                    if (string.IsNullOrEmpty(key)) continue;

                    if (!byKey.TryGetValue(key, out var entry))
                    {
                        entry = new ItemEntry
                        {
                            key = key,
                            displayName = Localize(key),
                            itemType = item.m_shared.m_itemType,
                            icon = item.GetIcon()
                        };
                        byKey[key] = entry;
                    }

                    if (entry.perChest.TryGetValue(chest, out var chestCount))
                    {
                        entry.perChest[chest] = chestCount + item.m_stack;
                    }
                    else
                    {
                        entry.perChest[chest] = item.m_stack;
                    }

                    entry.totalCount += item.m_stack;
                }
            }
            return new List<ItemEntry>(byKey.Values);
        }

        // Localized display name for an item name token, falling back to the key.
        public static string Localize(string itemName)
        {
            try
            {
                if (Localization.instance != null && !string.IsNullOrEmpty(itemName))
                {
                    var localized = Localization.instance.Localize(itemName);
                    if (!string.IsNullOrEmpty(localized)) return localized;
                }
            }
            catch { }
            return itemName;
        }

        // Display name for a chest, with a container fallback.
        public static string ChestName(Container c)
        {
            if (c == null) return "?";

            var t = typeof(Container);
            // The name field is read by reflection; if it is missing or not a string, the object
            // name is used.
            var field = t.GetField("m_name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (field != null && field.FieldType == typeof(string))
            {
                try
                {
                    var v = field.GetValue(c) as string;
                    if (!string.IsNullOrEmpty(v)) return v;
                }
                catch { }
            }

            string n = c.gameObject != null ? c.gameObject.name : null;
            if (!string.IsNullOrEmpty(n))
            {
                // Strips the suffixes added to spawned object names, e.g. "piece_chest(Clone)"
                // becomes "piece_chest".
                n = n.Replace("(ZNetView)", "").Replace("(Clone)", "").Trim();
                if (!string.IsNullOrEmpty(n)) return n;
            }
            return "Chest";
        }
    }
}
