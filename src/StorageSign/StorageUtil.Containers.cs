using System.Collections.Generic;
using UnityEngine;

namespace StorageSign;

public static partial class StorageUtil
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
        // Strips the suffixes added to spawned object names, e.g. "piece_chest(Clone)" becomes
        // "piece_chest".
        if (string.IsNullOrEmpty(n)) n = c.gameObject.name.Replace("(ZNetView)", "").Replace("(Clone)", "").Trim();
        if (string.IsNullOrEmpty(n)) return "Chest";
        return Localize(n);
    }
}
