using System;
using System.Collections.Generic;
using UnityEngine;

namespace StorageSign
{
    // Shared helpers used by both the sign face and the overview window so the
    // two never disagree about what is stored or where it lives.
    public static partial class StorageUtil
    {
        // Aggregates items across chests, keyed by each item's shared name
        // token, which does not depend on the current language.
        public static List<ItemEntry> Aggregate(IEnumerable<Container> chests)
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
            // Without a translation a "$wood" token shows as "wood".
            if (itemName != null && itemName.StartsWith("$")) return itemName.Substring(1);
            return itemName;
        }
    }
}
