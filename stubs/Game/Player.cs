// Stand-in for the game's own player, item and item database types (global namespace, as the game has
// them): the local player's item slots and the database of item prefabs by id.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player localPlayer;

    public ItemSlot[] itemSlots = { new ItemSlot(0), new ItemSlot(1), new ItemSlot(2) };
    public ItemSlot tempFullSlot = new ItemSlot(250);

    private void Awake() => localPlayer = this;

    public void EmptySlot(Optionable<byte> slot, bool sync)
    {
        if (!slot.IsSome) return;
        foreach (ItemSlot s in itemSlots)
            if (s.itemSlotID == slot.Value) s.prefab = null;
        if (tempFullSlot.itemSlotID == slot.Value) tempFullSlot.prefab = null;
    }
}

public class ItemSlot
{
    public byte itemSlotID;
    public Item prefab;

    public ItemSlot(byte id) { itemSlotID = id; }

    public bool IsEmpty() => prefab == null;
}

public class Item : MonoBehaviour
{
    /// <summary>The name the game shows for the item.</summary>
    public string displayName;
    /// <summary>The last push that ApplyForceRPC gave the item.</summary>
    public Vector3 lastForce;

    public string GetItemName(object data = null) => displayName;

    [PunRPC]
    public void ApplyForceRPC(Vector3 force, Vector3 torque)
    {
        lastForce = force;
        transform.position += force * Time.deltaTime;
    }
}

public class ItemDatabase : Object
{
    public Dictionary<ushort, Item> itemLookup = new Dictionary<ushort, Item>();

    public bool TryGetItemPrefab(string name, out Item prefab)
    {
        foreach (Item item in itemLookup.Values)
            if (item.gameObject.name == name) { prefab = item; return true; }
        prefab = null;
        return false;
    }
}

public struct Optionable<T>
{
    public bool IsSome { get; private set; }
    public T Value { get; private set; }

    public static Optionable<T> None => default;
    public static Optionable<T> Some(T value) => new Optionable<T> { IsSome = true, Value = value };
}
