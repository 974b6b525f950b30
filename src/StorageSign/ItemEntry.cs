using System.Collections.Generic;
using UnityEngine;

namespace StorageSign;

public sealed class ItemEntry
{
    public string key;
    public string displayName;
    public ItemDrop.ItemData.ItemType itemType;
    public int totalCount;
    public Dictionary<Container, int> perChest = new();
    public Sprite icon;

    /// <summary>
    /// Number of distinct chests holding this item, not the number of stacks.
    /// </summary>
    public int ChestCount => perChest.Count;
}
