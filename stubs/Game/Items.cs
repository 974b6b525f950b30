// Stand-in for the game's items and inventories (the host game is not served): an inventory is a
// width x height grid of stacks; items move a whole stack at a time.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public enum ItemType { None, Material, Consumable, Weapon, Armor, Ammo, Tool, Trophy, Misc }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public Sprite[] m_icons = new Sprite[0];
        }

        public SharedData m_shared;
        public int m_stack = 1;
        public Vector2i m_gridPos;

        public Sprite GetIcon() => m_shared.m_icons.FirstOrDefault();
    }
}

public class Inventory
{
    private readonly int m_width, m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, int width, int height)
    {
        m_width = width;
        m_height = height;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public int NrOfItems() => m_inventory.Count;
    public int GetWidth() => m_width;
    public int GetHeight() => m_height;

    // Into the first free slot, row by row; false when the grid is full.
    public bool AddItem(ItemDrop.ItemData item)
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (AddItem(item, new Vector2i(x, y))) return true;
        return false;
    }

    public bool AddItem(ItemDrop.ItemData item, Vector2i pos)
    {
        if (pos.x < 0 || pos.y < 0 || pos.x >= m_width || pos.y >= m_height
            || m_inventory.Any(i => i.m_gridPos.x == pos.x && i.m_gridPos.y == pos.y)) return false;
        item.m_gridPos = pos;
        m_inventory.Add(item);
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    public void RemoveAll() => m_inventory.Clear();

    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        if (!AddItem(item)) return false;
        fromInventory.RemoveItem(item);
        return true;
    }

    // Moves from fromInventory every stack of an item this inventory already holds; returns how
    // many stacks moved.
    public int StackAll(Inventory fromInventory, bool message)
    {
        int moved = 0;
        foreach (var item in fromInventory.GetAllItems().ToList())
        {
            if (m_inventory.Any(i => i.m_shared.m_name == item.m_shared.m_name) && MoveItemToThis(fromInventory, item)) moved++;
        }
        return moved;
    }
}
