// Stand-in for the game's world objects (the host game is not served): players, chests, pieces,
// signs, network views, the prefab scene and the translations.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
    string GetHoverText();
    string GetHoverName();
}

public class Humanoid : MonoBehaviour
{
    protected Inventory m_inventory = new Inventory("Inventory", 8, 4);

    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    private void Awake() => m_localPlayer = this;

    private void OnDestroy()
    {
        if (m_localPlayer == this) m_localPlayer = null;
    }
}

public class PlayerController : MonoBehaviour
{
    // Whether gameplay input reaches the player.
    public bool TakeInput() => !InInventoryEtc();

    // The stand-in game has no inventory screen or menu of its own to be in.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool InInventoryEtc() => false;
}

public class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 5;
    public int m_height = 2;
    private Inventory m_inventory;

    private void Awake() => m_inventory = new Inventory(m_name, m_width, m_height);

    public Inventory GetInventory() => m_inventory;

    // Pulls from the local player the items this chest already holds.
    public void StackAll() => m_inventory.StackAll(Player.m_localPlayer.GetInventory(), true);
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
}

public class Sign : MonoBehaviour { }

// A chest or piece is owned by one peer at a time; a claim on one another player owns is refused.
public class ZNetView : MonoBehaviour
{
    public const long LocalPeer = 1;
    public long m_owner;

    public bool IsOwner() => m_owner == LocalPeer;

    public void ClaimOwnership()
    {
        if (m_owner == 0) m_owner = LocalPeer;
    }
}

// Holds the game's prefabs, out of the scene under an inactive object.
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
        var holder = new GameObject("prefabs");
        holder.transform.SetParent(transform);
        holder.SetActive(false);

        var sign = Prefab("sign", holder, "$piece_sign");
        sign.AddComponent<Sign>();
        var text = new GameObject("Text");
        text.transform.SetParent(sign.transform);
        text.AddComponent<TextMeshProUGUI>();

        Prefab("piece_chest_wood", holder, "$piece_chestwood").AddComponent<Container>().m_name = "$piece_chestwood";
    }

    private GameObject Prefab(string name, GameObject holder, string pieceName)
    {
        var prefab = new GameObject(name);
        prefab.transform.SetParent(holder.transform);
        prefab.AddComponent<Piece>().m_name = pieceName;
        prefab.AddComponent<ZNetView>();
        m_prefabs.Add(prefab);
        return prefab;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

public class Localization
{
    public static Localization instance;

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>
    {
        { "$piece_sign", "Sign" },
        { "$piece_chestwood", "Wood chest" }
    };

    public void AddWord(string token, string word) => m_translations[token] = word;

    // The translation of a token; null when the table has none.
    public string Localize(string text) => m_translations.TryGetValue(text, out var word) ? word : null;
}
