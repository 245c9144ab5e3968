/*
 * Indexes the shop's items by category at Awake, then counts how many of them the player can still
 * buy. Stock state is created for an item the first time its object is found active, and it is
 * checked against the current campaign's owned items, which are matched by NameID. Lookups by
 * prefab and by item ID walk the lists built at Awake, so they only see items that were direct
 * children of a category then. Start runs the count once, and the count method is public so it can
 * be run again.
 */
using System.Collections.Generic;
using UnityEngine;

public class ELVONEXShopController : MonoBehaviour
{
    private static ELVONEXShopController Instance = null;

    /// <summary>
    /// One tab's category together with the items that are direct children of its object, in
    /// hierarchy order.
    /// </summary>
    public class ItemsByCategory
    {
        public ELVONEXShopCategory ShopCategory;
        public List<ELVONEXShopItem> ShopItems = new List<ELVONEXShopItem>();
    }

    [HideInInspector]
    public List<ELVONEXShopItem> AllShopItems = new List<ELVONEXShopItem>();
    [HideInInspector]
    public List<ItemsByCategory> ShopItemsByCategory = new List<ItemsByCategory>();

    [HideInInspector]
    public int AvailableItemsToBuy = 0;
    [HideInInspector]
    public bool IsSomeFreshDelivery = false;

    /// <summary>
    /// Finds the scene's controller on the first call and caches it; it creates none, so it returns
    /// null if the scene has no controller.
    /// </summary>
    public static ELVONEXShopController Get()
    {
        if (Instance == null)
        {
            Instance = FindObjectOfType(typeof(ELVONEXShopController)) as ELVONEXShopController;
        }
        return Instance;
    }

    void Awake()
    {
        // Categories are the children of this object, in tab order; items are the children of a category.
        foreach (ELVONEXShopCategory category in GetComponentsInChildren<ELVONEXShopCategory>(true))
        {
            ItemsByCategory SIBC = new ItemsByCategory();
            SIBC.ShopCategory = category;
            foreach (Transform child in category.transform)
            {
                // Only direct children are checked, so an item nested deeper inside a category is
                // not listed.
                ELVONEXShopItem SI = child.GetComponent<ELVONEXShopItem>();
                if (SI)
                {
                    SIBC.ShopItems.Add(SI);
                    AllShopItems.Add(SI);
                }
            }
            ShopItemsByCategory.Add(SIBC);
        }
    }

    void Start()
    {
        UpdateAvailableItemsToBuy();
    }

    public void UpdateAvailableItemsToBuy()
    {
        // The count is rebuilt from zero on each call, so repeated calls do not add up.
        AvailableItemsToBuy = 0;
        foreach (ItemsByCategory SIBC in ShopItemsByCategory)
        {
            foreach (ELVONEXShopItem SI in SIBC.ShopItems)
            {
                ELVONEXMyItemState myItem = GetItemFromMyAssortment(SI.NameID);

                // An item the scene has switched on is delivered to the shop; one the player never bought is new stock.
                if (SI.ShopItemState == null && SI.gameObject.GetActive())
                {
                    // State is created only once per item; after that, deactivating the object
                    // does not remove it, so the item keeps counting while its quantity is above
                    // zero.
                    SI.ShopItemState = new ELVONEXShopItemState();
                    SI.ShopItemState.NameID = SI.NameID;
                    SI.ShopItemState.AvailableQuantity = 1;
                    SI.ShopItemState.IsFreshDelivery = (myItem == null);
                    if (SI.ShopItemState.IsFreshDelivery)
                    {
                        // Nothing in this class sets these flags back to false.
                        SIBC.ShopCategory.IsSomeFreshDelivery = true;
                        IsSomeFreshDelivery = true;
                    }
                }

                if (SI.ShopItemState == null || SI.ShopItemState.AvailableQuantity <= 0)
                {
                    continue;
                }
                // With a price list, the item is sold out once the player owns as many as there
                // are prices. For example, with prices {10, 20, 30}, an owned quantity of 3 skips
                // the item and a quantity of 2 counts it. An empty list sets no such cap.
                if (SI.PricesPerQuantity.Count > 0 && myItem != null && myItem.Quantity >= SI.PricesPerQuantity.Count)
                {
                    continue;
                }
                AvailableItemsToBuy++;
            }
        }
    }

    /// <summary>
    /// Linear search of the current campaign's owned items; returns the first entry with a matching
    /// NameID, or null.
    /// </summary>
    public ELVONEXMyItemState GetItemFromMyAssortment(string nameID)
    {
        foreach (ELVONEXMyItemState myItem in ELVONEXGameStateController.Get().CurrentCampaign.MyItems)
        {
            if (myItem.NameID == nameID)
            {
                return myItem;
            }
        }
        return null;
    }

    /// <summary>
    /// Creates the owned entry if it is missing and overwrites its quantity rather than adding to
    /// it. For example, owning 2 and passing 1 leaves 1.
    /// </summary>
    public ELVONEXMyItemState SetItemInMyAssortment(string nameID, int quantity)
    {
        ELVONEXMyItemState myItem = GetItemFromMyAssortment(nameID);
        if (myItem == null)
        {
            myItem = new ELVONEXMyItemState();
            myItem.NameID = nameID;
            ELVONEXGameStateController.Get().CurrentCampaign.MyItems.Add(myItem);
        }
        myItem.Quantity = quantity;
        return myItem;
    }

    /// <summary>
    /// Matches by prefab reference and returns the first item that uses it; returns null when no
    /// item does.
    /// </summary>
    public ELVONEXShopItem GetShopItemByPrefab(GameObject prefab)
    {
        foreach (ELVONEXShopItem SI in AllShopItems)
        {
            if (SI.ObjectPrefab == prefab)
            {
                return SI;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the category of the first item with that ID, searching in category order; returns
    /// null when no item has it.
    /// </summary>
    public ELVONEXShopCategory GetShopCategoryFromItemNameID(string nameID)
    {
        foreach (ItemsByCategory SIBC in ShopItemsByCategory)
        {
            foreach (ELVONEXShopItem SI in SIBC.ShopItems)
            {
                if (SI.NameID == nameID)
                {
                    return SIBC.ShopCategory;
                }
            }
        }
        return null;
    }
}
