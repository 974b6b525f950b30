using System;
using System.Collections.Generic;
using UnityEngine;

namespace StorageSign
{
    // Sort order of the overview's item list.
    /// <summary>
    /// Orders the item list by display name, item type or total count.
    /// </summary>
    public enum SortMode
    {
        Name,
        Type,
        Count
    }

    // One item type, aggregated across every nearby chest.
    public class ItemEntry
    {
        /// <summary>
        /// Used as the merge key, so items with the same name token share one entry whatever the
        /// language.
        /// </summary>
        public string key;                       // stable key: m_shared.m_name
        public string displayName;               // localized name, e.g. "Copper Ore"
        public ItemDrop.ItemData.ItemType itemType;
        public Sprite icon;
        public int totalCount;
        /// <summary>
        /// Stack totals per chest; its Count is how many chests hold this item.
        /// </summary>
        public Dictionary<Container, int> perChest = new Dictionary<Container, int>();

        /// <summary>
        /// Number of distinct chests holding this item, not the number of stacks.
        /// </summary>
        public int ChestCount => perChest.Count;
    }
}
