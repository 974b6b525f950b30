using System.Collections.Generic;
using UnityEngine;

namespace StorageSign;

public static class StorageUtil
{
    /// <summary>
    /// Returns active containers within range, excluding any under a StorageSign.
    /// </summary>
    public static List<Container> FindContainers(Vector3 center, float range)
    {
        var result = new List<Container>();
        float r2 = range * range;
        foreach (var c in Object.FindObjectsByType<Container>(FindObjectsSortMode.None))
        {
            if (c == null || !c.isActiveAndEnabled) continue;
            // Skip sign pieces that themselves define a container.
            if (c.GetComponentInParent<StorageSign>() != null) continue;
            // Squared distances avoid a square root per container; 10 units gives 100.
            if ((c.transform.position - center).sqrMagnitude > r2) continue;
            result.Add(c);
        }
        // Nearest first, so the chest list reads from the closest container outward.
        result.Sort((a, b) =>
        {
            var da = (a.transform.position - center).sqrMagnitude;
            var db = (b.transform.position - center).sqrMagnitude;
            return da.CompareTo(db);
        });
        return result;
    }

    public static List<ItemEntry> Aggregate(IEnumerable<Container> containers)
    {
        var map = new Dictionary<string, ItemEntry>();
        foreach (var c in containers)
        {
            var inv = c.GetInventory();
            if (inv == null) continue;
            foreach (var item in inv.GetAllItems())
            {
                if (item == null || item.m_shared == null) continue;
                string key = item.m_shared.m_name;
                if (string.IsNullOrEmpty(key)) continue;

                // Items are keyed by the shared m_name, so the name, type and icon come from the
                // first stack found.
                if (!map.TryGetValue(key, out var entry))
                {
                    entry = new ItemEntry
                    {
                        key = key,
                        displayName = Localize(key),
                        itemType = item.m_shared.m_itemType,
                        icon = item.GetIcon()
                    };
                    map[key] = entry;
                }
                // Several stacks of one item in one chest all add to the same entry.
                entry.totalCount += item.m_stack;
                // A missing chest leaves existing at 0, so the first stack starts its count.
                entry.perChest.TryGetValue(c, out int existing);
                entry.perChest[c] = existing + item.m_stack;
            }
        }
        // The list has no set order here and is left for the caller to sort.
        return new List<ItemEntry>(map.Values);
    }

    public static string Localize(string key)
    {
        if (string.IsNullOrEmpty(key)) return key;
        if (Localization.instance != null)
        {
            var l = Localization.instance.Localize(key);
            if (!string.IsNullOrEmpty(l)) return l;
        }
        // Without a translation a "$wood" token shows as "wood".
        if (key.StartsWith("$")) return key.Substring(1);
        return key;
    }

    public static string ChestName(Container c)
    {
        if (c == null) return "?";
        // Prefer the container's own name, fall back to piece name, then GO name.
        string n = c.m_name;
        if (string.IsNullOrEmpty(n))
        {
            var p = c.GetComponent<Piece>();
            if (p != null && !string.IsNullOrEmpty(p.m_name)) n = p.m_name;
        }
        // The object name is the last fallback, so ChestName never returns an empty string for a
        // live container.
        if (string.IsNullOrEmpty(n)) n = c.gameObject.name;
        return Localize(n);
    }
}
