// Stand-in for the game's shop (not the real game): purchasable items by category, the shop screen that draws one cell per item in its grid, the click sound.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zorro.Core;

public enum ShopItemCategory { Invalid, Lights, Gadgets, Medical, Misc }

public class ShopItem
{
    public Item Item;
    public int Price;
    public ShopItem(Item item) { Item = item; Price = item.price; }
}

// No audio here: plays are counted.
public class SFX_Instance
{
    public int timesPlayed;
    public void Play(Vector3 pos, bool local, float volume, object parent) { timesPlayed++; }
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

// Stand-in only: the match's open shop, a world-space screen 3 m behind the local player's start (clear of what
// is ahead); its 330x220 grid of 100x100 cells (spacing 10) shows 3x2 cells, fewer than the Lights (9) or Gadgets (7) for sale.
public static class ShopStand
{
    static readonly (string name, ShopItemCategory cat)[] Extra =
    {
        ("Lantern", ShopItemCategory.Lights), ("Headlamp", ShopItemCategory.Lights), ("Glow Stick", ShopItemCategory.Lights),
        ("Spotlight", ShopItemCategory.Lights), ("Desk Lamp", ShopItemCategory.Lights), ("UV Light", ShopItemCategory.Lights),
        ("Neon Tube", ShopItemCategory.Lights), ("Lava Lamp", ShopItemCategory.Lights), ("Boom Mic", ShopItemCategory.Gadgets),
        ("Walkie Talkie", ShopItemCategory.Gadgets), ("Night Vision", ShopItemCategory.Gadgets), ("Radio", ShopItemCategory.Gadgets),
        ("Tripod", ShopItemCategory.Gadgets), ("Sound Meter", ShopItemCategory.Gadgets),
    };

    public static void Build()
    {
        ItemDatabase db = SingletonAsset<ItemDatabase>.Instance;
        db.Objects = db.Objects.Concat(Extra.Select((e, i) => Match.NewItem(101 + i, e.name, true, true, 10 * (i + 1), e.cat))).ToArray();

        var cell = new GameObject("ShopItemCell", typeof(RectTransform)) { layer = LayerMask.NameToLayer("Interactable") };
        cell.SetActive(false);
        cell.AddComponent<Collider>().size = new Vector3(100f, 100f, 10f);
        ShopInteractibleItem si = cell.AddComponent<ShopInteractibleItem>();
        si.m_ItemNameText = Child(cell, "Name").AddComponent<TextMeshProUGUI>();
        si.m_PriceText = Child(cell, "Price").AddComponent<TextMeshProUGUI>();
        si.m_icon = Child(cell, "Icon").AddComponent<Behaviour>();
        si.m_DiscountObject = Child(cell, "Discount");
        si.m_NumberInBagObject = Child(cell, "InBag");
        Resources.Add("ShopItemCell", cell);

        var screen = new GameObject("ShopScreen", typeof(RectTransform));
        screen.transform.position = new Vector3(0f, 1.8f, -3f);
        screen.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        screen.transform.localScale = Vector3.one * 0.005f;
        ((RectTransform)screen.transform).sizeDelta = new Vector2(400f, 300f);
        GameObject grid = Child(screen, "ItemsGrid");
        ((RectTransform)grid.transform).sizeDelta = new Vector2(330f, 220f);
        grid.AddComponent<GridLayoutGroup>().spacing = new Vector2(10f, 10f);
        new GameObject("ShopHandler").AddComponent<ShopHandler>();
        ShopViewScreen view = screen.AddComponent<ShopViewScreen>();
        view.m_ItemCell = cell;
        view.m_ItemsGrid = (RectTransform)grid.transform;
        view.OpenShop();
    }

    static GameObject Child(GameObject parent, string name)
    {
        var g = new GameObject(name, typeof(RectTransform));
        g.transform.SetParent(parent.transform, false);
        return g;
    }
}
