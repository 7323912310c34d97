// Stand-in for the game's shop (not the real game): purchasable items by category, the shop screen that draws one cell per item, the click sound.
using System.Linq;
using TMPro;
using UnityEngine;
using Zorro.Core;

public enum ShopItemCategory { Invalid, Lights, Gadgets, Medical, Misc }

public class ShopItem
{
    public Item Item;
    public int Price;
    public ShopItemCategory Category;
    public ShopItem(Item item) { Item = item; Price = item.price; Category = item.Category; }
}

// No audio here: plays are counted.
public class SFX_Instance
{
    public int timesPlayed;
    public Vector3 lastPosition;
    public void Play(Vector3 pos, bool local, float volume, object parent) { timesPlayed++; lastPosition = pos; }
}

public class ShopHandler : MonoBehaviour
{
    public static ShopHandler Instance;
    public SFX_Instance clickSFX = new SFX_Instance();
    void Awake() { Instance = this; }

    public ShopItem[] GetItems(ShopItemCategory category)
    {
        ItemDatabase db = SingletonAsset<ItemDatabase>.Instance;
        if (db == null) return new ShopItem[0];
        return db.Objects.Where(i => i != null && i.purchasable && i.Category == category).Select(i => new ShopItem(i)).ToArray();
    }
}

public class ShopViewScreen : MonoBehaviour
{
    public ShopItemCategory CurrentCategoryIndex = ShopItemCategory.Lights;
    public ShopItem[] CurrentShopItems { get; private set; }
    public GameObject m_ItemCell;
    public RectTransform m_ItemsGrid;
    public bool IsOpen;

    void Awake() => Init();
    public void Init() { CurrentShopItems = new ShopItem[0]; }
    public void OpenShop() { IsOpen = true; UpdateView(); }
    public void CloseShop() { IsOpen = false; }
    public void ChangeCategory(ShopItemCategory category) { CurrentCategoryIndex = category; UpdateView(); }
    public void SetIndex(int index) => ChangeCategory((ShopItemCategory)index);

    public void UpdateView()
    {
        CurrentShopItems = ShopHandler.Instance != null ? ShopHandler.Instance.GetItems(CurrentCategoryIndex) : new ShopItem[0];
        DrawItems();
    }

    void DrawItems()
    {
        if (m_ItemsGrid == null || m_ItemCell == null) return;
        foreach (Transform c in m_ItemsGrid) Destroy(c.gameObject);
        foreach (ShopItem s in CurrentShopItems)
        {
            ShopInteractibleItem cell = Instantiate(m_ItemCell, m_ItemsGrid).GetComponent<ShopInteractibleItem>();
            if (cell != null) cell.Show(s);
        }
    }
}

public class ShopInteractibleItem : MonoBehaviour
{
    public Behaviour m_icon;
    public TMP_Text m_ItemNameText, m_PriceText;
    public GameObject m_DiscountObject, m_NumberInBagObject;
    public ShopItem item;

    public void Show(ShopItem shopItem)
    {
        item = shopItem;
        if (m_ItemNameText != null) m_ItemNameText.text = shopItem.Item.displayName;
        if (m_PriceText != null) m_PriceText.text = "$" + shopItem.Price;
    }
}
