// Stand-in for the game's item data (not the real game): item assets, the item database singleton asset, held instances, pickups, per-item data entries.
using System;
using System.Linq;
using UnityEngine;
using Zorro.Core;

public class Item : ScriptableObject
{
    public int id;
    public string displayName;
    public bool purchasable, spawnable = true;
    public int price;
    public ShopItemCategory Category;
}

public class ItemDatabase : SingletonAsset<ItemDatabase>
{
    public Item[] Objects = new Item[0];
}

public class ItemInstanceData
{
    public Guid m_guid;
    public ItemInstanceData(Guid guid) { m_guid = guid; }
}

public class ItemInstance : MonoBehaviour
{
    public Item item;
    public Component itemBody;
    public ItemInstanceData instanceData;
    void OnDestroy() { item = null; } // a destroyed instance no longer carries its item
}

// Stand-in only: an item lying in the world.
public class ItemPickup : MonoBehaviour
{
    public Item item;
    public ItemInstanceData instanceData;
}

// Per-item data entries; SetDirty marks the entry for syncing.
public abstract class ItemDataEntry
{
    public bool dirty;
    public void SetDirty() { dirty = true; }
}

public class BatteryEntry : ItemDataEntry
{
    public float m_charge, m_maxCharge;
}

public class IntEntry : ItemDataEntry
{
    public int i;
}

namespace Zorro.Core
{
    // The one live asset of type T, found on first use (again after it is destroyed).
    public class SingletonAsset<T> : ScriptableObject where T : SingletonAsset<T>
    {
        static T instance;
        public static T Instance
        {
            get
            {
                if (instance == null) instance = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();
                return instance;
            }
        }
    }
}
