/*
 * Runs the shop screen: a pausing overlay with category tabs, item buttons and a buying panel that
 * sells one more unit of an item for the currency held in CurrentCampaign.BeerCount. ShowShop
 * opens it on an item or category, pauses the game and clears WasRebuildContent. Update then
 * rebuilds the title, tabs and item buttons once, steps pad tab switching, the buy-button text
 * states and the amount-text pulse, and resets the selection whenever the shop is closed.
 * UpdateCurrentQuantityToBuy computes the offered total and price from what the player owns, and
 * OnBuyButtonClick applies the purchase, saves and forces a rebuild.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ELVONEXShopUI : MonoBehaviour
{
    /// <summary>
    /// Cached instance returned by Get; filled on first lookup.
    /// </summary>
    private static ELVONEXShopUI m_Instance = null;
    /// <summary>
    /// Category whose items are listed; null means none chosen, and the next rebuild then falls
    /// back to the first category.
    /// </summary>
    private ELVONEXShopController.ItemsByCategory CurrentCategory;
    /// <summary>
    /// Item shown in the buying panel; while non-null Update keeps BuyingPanel open.
    /// </summary>
    private ELVONEXShopItem CurrentItem;

    /// <summary>
    /// Price of the next unit, taken from PricesPerQuantity or Price by UpdateCurrentQuantityToBuy.
    /// </summary>
    private int CurrentPriceSum;
    /// <summary>
    /// Target owned total after buying, which is the owned quantity plus one, not the number of
    /// units added.
    /// </summary>
    private int CurrentQuantityToBuy;

    [HideInInspector]
    public bool JustBuyedSomeStuff = false;

    public GameObject ShopButton;
    /// <summary>
    /// Exclamation mark on ShopButton shown when a fresh delivery arrives; destroyed the first time
    /// the opened shop is updated.
    /// </summary>
    private GameObject SBExclamationMarkObject;
    public GameObject SBLeftSeparator;
    public GameObject ShopPanel;
    public GameObject SimplePanel;

    /// <summary>
    /// Position of a mark found already under ShopButton; a newly instantiated mark is moved here
    /// only once this differs from the initial (666, 666).
    /// </summary>
    Vector2 DefaultSBExclamationMarkPosition = new Vector2(666, 666);

    /// <summary>
    /// Buy-button text state: 2 shows the maximum text, 1 the not-enough text with icon, anything
    /// else the new-amount text with icon; -1 forces a refresh in the next Update.
    /// </summary>
    private int CurrentBuyButtonTextState = 0;
    private int NextBuyButtonTextState = 0;
    private int DefaultBuyButtonTextState = 0;
    /// <summary>
    /// State shown for one second after TryClickBuyButton; differs from DefaultBuyButtonTextState
    /// only when the price exceeds the currency.
    /// </summary>
    private int AfterTryClickBuyButtonTextState = 0;       // Hold on.....
    /// <summary>
    /// Starts large so the default state is shown until a click resets it to zero.
    /// </summary>
    private float TimeSinceClickBuyButton = 9999.0f;

    public GameObject BuyingPanel;
    public GameObject BP_DescBox;

    public GameObject ItemsPanel;
    public GameObject PagesPanel;

    public Text BeerTitle;
    private float BeerTitleAnimDelta = 0;
    public Image BeerImage;
    private float BeerImageAnimDelta = 0;

    public Selectable BuyingPanelBuyButton;
    public Text BuyingPanelBuyButtonNewAmountText;
    public Text BuyingPanelBuyButtonNotEnoughText;
    public Text BuyingPanelBuyButtonMaximumText;
    public Image BuyingPanelBuyButtonBeerIcon;

    Text BuyingPanelItemName;
    Text BuyingPanelItemDesc;
    Text BuyingPanelCurrentAmounText;
    /// <summary>
    /// Progress of the amount-text pulse in 0..1; zero means idle, and PlayAmountTextAnim nudges it
    /// above zero to start a pulse.
    /// </summary>
    float AmountTextAnimDelta;
    Image BuyingPanelItemImage;

    public GameObject PagesPadIcons;

    public GameObject PageActiveButtonPrefab;
    public GameObject PageInactiveButtonPrefab;
    public GameObject ItemButtonPrefab;

    /// <summary>
    /// Set in Awake; when true Update leaves ShopButton's active state to others.
    /// </summary>
    bool IsArchetypeScene = false;

    /// <summary>
    /// False means Update must destroy and rebuild all tabs and item buttons on its next frame with
    /// the shop open.
    /// </summary>
    bool WasRebuildContent = false;

    /// <summary>
    /// Display data copied from a shop item for one rebuild, plus the spawned button so the next
    /// rebuild can destroy it.
    /// </summary>
    public class ItemButtonSet
    {
        public string Name;
        public string Description;
        public string TargetNameID;
        public int Quantity = 0;
        public int Price = 0;
        public bool IsFreshDelivery = false;
        public Sprite IconSmall = null;
        public Sprite IconBig = null;
        public GameObject ButtonObject = null;
    }
    List<ItemButtonSet> ItemButtons = new List<ItemButtonSet>();

    /// <summary>
    /// Tab buttons of categories with a non-empty NameID, in tab order; used for RB/LB cycling.
    /// </summary>
    List<ELVONEXShopButton> PageButtons = new List<ELVONEXShopButton>();

    /// <summary>
    /// Finds the scene instance on the first call and caches it; returns null if none exists.
    /// </summary>
    public static ELVONEXShopUI Get()
    {
        if (m_Instance == null)
        {
            m_Instance = (ELVONEXShopUI)FindObjectOfType(typeof(ELVONEXShopUI));
        }
        return m_Instance;
    }

    void Awake()
    {
        // Decided by the GameObject's name, once, before Start.
        if (name.Contains("Archetype"))
        {
            IsArchetypeScene = true;
        }
    }

    void Start()
    {
        // Child objects are looked up by fixed names, so renaming them in the hierarchy breaks
        // these lookups.
        BuyingPanelItemName = BuyingPanel.transform.FindChild("ItemName").GetComponent<Text>();
        BuyingPanelItemImage = BP_DescBox.transform.FindChild("ItemImage").GetComponent<Image>();
        BuyingPanelItemDesc = BP_DescBox.transform.FindChild("ItemDescription").GetComponent<Text>();
        BuyingPanelCurrentAmounText = BP_DescBox.transform.FindChild("ItemCurrentAmountText").GetComponent<Text>();

        // The prefabs live inside the panels as hidden templates; the rebuild clears panels but
        // skips them by reference.
        PageActiveButtonPrefab.SetActive(false);
        PageInactiveButtonPrefab.SetActive(false);
        ItemButtonPrefab.SetActive(false);      // Bleh
    }

    /// <summary>
    /// Two-step back: first leaves the item and shows its category, then clears the category, which
    /// the rebuild replaces with the first one.
    /// </summary>
    public void OnBackClick()
    {
        WasRebuildContent = false;
        if (CurrentItem)
        {
            CurrentItem = null;
        } else
        {
            CurrentCategory = null;
        }
    }

    /// <summary>
    /// targetItemID is matched first against item NameIDs, then against category NameIDs; empty or
    /// unmatched leaves both null so the rebuild shows the first category.
    /// </summary>
    public void ShowShop(string targetItemID = "")
    {
        if (ShopPanel == null)
        {
            return;
        }

        // Kept disabled until UpdateCurrentQuantityToBuy decides whether the item can be bought.
        if (BuyingPanelBuyButton)
        {
            BuyingPanelBuyButton.interactable = false;
        }

        ELVONEXStoryMapUI.Get().SetShopPanelActive(true);
        ELVONEXStoryMapUI.Get().SetGamePanelActive(false);

        // Pauses gameplay; Update treats any positive timeScale as the shop being closed, and all
        // shop timing here uses unscaled time.
        Time.timeScale = 0;

        if (targetItemID == string.Empty)
        {
            CurrentItem = null;
            CurrentCategory = null;
        } else
        {
            // We gonna try find item....
            CurrentItem = null;

            CurrentPriceSum = 0;
            CurrentQuantityToBuy = 0;

            foreach (ELVONEXShopItem SI in ELVONEXShopController.Get().AllShopItems)
            {
                if (SI.NameID == targetItemID)
                {
                    CurrentItem = SI;
                    // Computes the offered quantity and price for the found item; CurrentCategory
                    // is left as it was.
                    UpdateCurrentQuantityToBuy(0);
                    break;
                }
            }
            if (CurrentItem == null)
            {
                // We gonna try find Category!

                CurrentCategory = null;
                foreach (ELVONEXShopController.ItemsByCategory SIBC in ELVONEXShopController.Get().ShopItemsByCategory)
                {
                    if (SIBC.ShopCategory.NameID == targetItemID)
                    {
                        CurrentCategory = SIBC;
                        // Opening a category directly counts as seeing its fresh delivery.
                        CurrentCategory.ShopCategory.IsSomeFreshDelivery = false;
                        break;
                    }
                }
            }
        }

        WasRebuildContent = false;
    }

    /// <summary>
    /// Adds one ItemButtonSet per item that has a state with a non-empty NameID; items without a
    /// state never get a button.
    /// </summary>
    private void AddItemButtons(List<ELVONEXShopItem> list, ELVONEXShopController.ItemsByCategory category = null)
    {
        foreach (ELVONEXShopItem SI in list)
        {
            if (SI.ShopItemState == null || SI.ShopItemState.NameID.Length <= 0)
            {
                continue;
            }

            ItemButtonSet IB = new ItemButtonSet();

            IB.TargetNameID = SI.NameID;
            IB.Name = SI.Name;
            IB.Description = SI.Description;
            IB.IconSmall = SI.IconSmall;
            IB.IconBig = SI.IconBig;
            IB.Price = SI.Price;
            IB.IsFreshDelivery = SI.ShopItemState.IsFreshDelivery;
            IB.Quantity = SI.ShopItemState.AvailableQuantity;

            ItemButtons.Add(IB);
        }
    }

    void LateUpdate()
    {
        if (SBLeftSeparator)
        {
            // Runs after Update, so the separator follows the button's active state set in this
            // frame.
            SBLeftSeparator.SetActive(ShopButton.GetActive());
        }
    }

    void Update()
    {
        if (ShopButton)
        {
            if (!IsArchetypeScene)
            {
                // Shown only when the shop has items and at least one can be bought.
                ShopButton.SetActive(ELVONEXShopController.Get().AllShopItems.Count > 0 && ELVONEXShopController.Get().AvailableItemsToBuy > 0);
            }

            if (ShopButton.GetActive() && ELVONEXShopController.Get().IsSomeFreshDelivery)
            {
                // A mark is only added while the shop is closed and none is held; the
                // fresh-delivery flag is consumed at the end either way.
                if (SBExclamationMarkObject == null && ShopPanel && !ELVONEXStoryMapUI.Get().IsShopPanelActive())
                {
                    bool alreadyInstantiated = false;
                    // Includes inactive children, so a mark left hidden from earlier is reused
                    // instead of duplicated.
                    Transform[] allT = ShopButton.GetComponentsInChildren<Transform>(true);

                    foreach (Transform t in allT)
                    {
                        if (t.name.Contains(ELVONEXStoryMapUI.Get().ExclamationMarkPrefab.name))
                        {
                            SBExclamationMarkObject = t.gameObject;
                            SBExclamationMarkObject.SetActive(true);
                            DefaultSBExclamationMarkPosition = SBExclamationMarkObject.transform.position;

                            alreadyInstantiated = true;
                            break;
                        }
                    }

                    if (!alreadyInstantiated)
                    {
                        // No mark found: spawn one at the button, parent it and match the button's
                        // scale.
                        SBExclamationMarkObject = Instantiate(ELVONEXStoryMapUI.Get().ExclamationMarkPrefab, ShopButton.transform.position, Quaternion.identity) as GameObject;

                        SBExclamationMarkObject.transform.parent = ShopButton.transform;
                        SBExclamationMarkObject.transform.localScale = ShopButton.transform.localScale;
                        if (DefaultSBExclamationMarkPosition.x != 666 || DefaultSBExclamationMarkPosition.y != 666)
                        {
                            SBExclamationMarkObject.transform.position = DefaultSBExclamationMarkPosition;
                        }
                    }
                }
                // Cleared so the mark is created once per delivery rather than every frame.
                ELVONEXShopController.Get().IsSomeFreshDelivery = false;
            }
        }

        // Lets handle  ItemPanel.............
        if (CurrentItem != null)
        {
            if (BuyingPanel.GetComponent<ELVONEXActivationAnimation>())
            {
                BuyingPanel.GetComponent<ELVONEXActivationAnimation>().SetNewActivationState(true);
            }
            if (BuyingPanel.GetActive() == false)
            {
                BuyingPanel.SetActive(true);
            }
        }
        else
        {
            if (BuyingPanel.GetComponent<ELVONEXActivationAnimation>())
            {
                BuyingPanel.GetComponent<ELVONEXActivationAnimation>().SetNewActivationState(false);
            }
            else
            {
                if (BuyingPanel.GetActive() == true)
                {
                    BuyingPanel.SetActive(false);
                }
            }
        }

        // Closed or unpaused shop: drop the selection so the next ShowShop starts fresh, and skip
        // the rebuild.
        if (ShopPanel == null || !ELVONEXStoryMapUI.Get().IsShopPanelActive() || Time.timeScale > 0)
        {
            WasRebuildContent = false;
            CurrentCategory = null;
            CurrentItem = null;
            return;
        }

        // First update with the shop open: copy fresh-delivery flags to categories and remove the
        // shop-button mark.
        if (SBExclamationMarkObject)
        {
            foreach (ELVONEXShopItem SI in ELVONEXShopController.Get().AllShopItems)
            {
                // Each item under a category object overwrites that category's flag, so the last
                // such item in AllShopItems decides it.
                if (SI.transform.parent && SI.transform.parent.GetComponent<ELVONEXShopCategory>())
                {
                    if (SI.ShopItemState != null && SI.ShopItemState.IsFreshDelivery)
                    {
                        SI.transform.parent.GetComponent<ELVONEXShopCategory>().IsSomeFreshDelivery = true;
                    }
                    else
                    {
                        SI.transform.parent.GetComponent<ELVONEXShopCategory>().IsSomeFreshDelivery = false;
                    }
                }
            }
            Destroy(SBExclamationMarkObject);
        }

        if (!WasRebuildContent)
        {
            // The selected object's name is kept so the same item can be reselected after its
            // button is recreated under that name.
            GameObject currSelObj = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            string lastChoose = string.Empty;
            if (currSelObj)
            {
                lastChoose = currSelObj.name;
            }

            // Buttons from the previous rebuild are destroyed before the list is refilled.
            foreach (ItemButtonSet itemB in ItemButtons)
            {
                if (itemB.ButtonObject)
                {
                    Destroy(itemB.ButtonObject);
                }
            }
            ItemButtons.Clear();

            ELVONEXShopController.Get().UpdateAvailableItemsToBuy();

            //////////////  REBUILD TITLE
            Localize locA = BeerTitle.GetComponent<Localize>();

            // The Localize term holds a [QUANTITY] placeholder; the component is enabled only to
            // read it and disabled again, and an empty translation falls back to the raw term.
            if (locA)
            {
                locA.enabled = true;
                BeerTitle.text = I2.Loc.ScriptLocalization.Get(locA.Term);
                if (BeerTitle.text.Length <= 0)
                {
                    BeerTitle.text = locA.Term;
                }
                locA.enabled = false;

                BeerTitle.text = BeerTitle.text.Replace("[QUANTITY]", ELVONEXGameStateController.Get().CurrentCampaign.BeerCount.ToString());   // Oh god.........
            }
            //////////////

            if (CurrentItem)
            {
                // Fills the buying panel for the selected item, using the raw name or description
                // when no translation exists.
                BuyingPanelItemImage.sprite = CurrentItem.IconBig;
                BuyingPanelItemImage.SetNativeSize();

                string locText = I2.Loc.ScriptLocalization.Get(CurrentItem.Name);
                BuyingPanelItemName.text = locText;
                if (locText.Length <= 0)
                {
                    BuyingPanelItemName.text = CurrentItem.Name;
                }

                locText = I2.Loc.ScriptLocalization.Get(CurrentItem.Description);
                BuyingPanelItemDesc.text = locText;
                if (locText.Length <= 0)
                {
                    BuyingPanelItemDesc.text = CurrentItem.Description;
                }

                // Recomputes quantity, price and buy-button state for the current owned quantity.
                UpdateCurrentQuantityToBuy(0);

                // Viewing an item clears its fresh-delivery flag, so its small mark is not spawned
                // on later rebuilds.
                CurrentItem.ShopItemState.IsFreshDelivery = false;
            }

            if (CurrentItem == null && CurrentCategory == null)
            {
                // No selection falls back to the first category; assumes ShopItemsByCategory is
                // not empty.
                CurrentCategory = ELVONEXShopController.Get().ShopItemsByCategory[0];
            }

            if (CurrentCategory != null)
            {
                AddItemButtons(CurrentCategory.ShopItems, CurrentCategory);
            }

            PageButtons.Clear();
            PagesPadIcons.SetActive(false);

            // CLEAR OLD PAGE BUTTONS!
            Transform[] allChildren = PagesPanel.GetComponentsInChildren<Transform>(true);           // Bleh....

            // Walks backwards over direct children of PagesPanel, destroying earlier tabs but
            // keeping both hidden templates.
            for (int i = allChildren.Length - 1; i >= 0; i--)
            {
                if (allChildren[i].gameObject != PageInactiveButtonPrefab && allChildren[i].gameObject != PageActiveButtonPrefab && allChildren[i].parent == PagesPanel.transform)
                {
                    Destroy(allChildren[i].gameObject);
                }
            }

            // Tabs collected here are reordered after creation so the active tab is drawn on top.
            List<Transform> listOfCurrentActiveButtons = new List<Transform>();         // FOR USE SetAsLastSibling()
            Transform transformOfTheActiveButton = null;

            // BUILD NEW BUTTONS

            int PageButtonsPrefabIndex = 0;
            // Counts only tabs actually created and sets their horizontal slot.
            int PageButtonActualIndex = 0;
            foreach (ELVONEXShopController.ItemsByCategory SIBC in ELVONEXShopController.Get().ShopItemsByCategory)
            {
                PageButtonsPrefabIndex++;

                // Categories with no items, or none with AvailableQuantity above zero, get no tab.
                if (SIBC.ShopItems.Count <= 0)
                {
                    continue;
                }

                bool allEmptyInCategory = true;
                foreach (ELVONEXShopItem SI in SIBC.ShopItems)
                {
                    if (SI.ShopItemState != null && SI.ShopItemState.AvailableQuantity > 0)
                    {
                        allEmptyInCategory = false;
                        break;
                    }
                }
                if (allEmptyInCategory)
                {
                    continue;
                }

                GameObject prefab = PageInactiveButtonPrefab;
                if (SIBC == CurrentCategory)
                {
                    prefab = PageActiveButtonPrefab;
                }

                GameObject go = Instantiate(prefab, Vector2.zero, Quaternion.identity) as GameObject;
                go.SetActive(true);
                go.transform.parent = PagesPanel.transform;
                go.transform.localPosition = prefab.transform.localPosition;        // Bleh?
                // Each shown tab sits 89 units right of the previous one, from the active prefab's
                // position: the third tab is at +178.
                go.transform.localPosition = PageActiveButtonPrefab.transform.localPosition + new Vector3(89 * PageButtonActualIndex, 0, 0);
                go.transform.localScale = prefab.transform.localScale;

                listOfCurrentActiveButtons.Add(go.transform);
                if (SIBC == CurrentCategory)
                {
                    transformOfTheActiveButton = go.transform;
                }

                Text pageTitle = go.transform.FindChild("PageTitle").GetComponent<Text>();
                string locText = I2.Loc.ScriptLocalization.Get(SIBC.ShopCategory.Name);
                pageTitle.text = locText;
                if (locText.Length <= 0)
                {
                    pageTitle.text = SIBC.ShopCategory.Name;
                }

                // Tabs of categories without a NameID are drawn but not added to PageButtons, so
                // RB/LB skips them.
                if (SIBC.ShopCategory.NameID != string.Empty)
                {
                    ELVONEXShopButton btn = go.GetComponentInChildren<ELVONEXShopButton>();
                    if (btn)
                    {
                        PageButtons.Add(btn);

                        btn.name = SIBC.ShopCategory.NameID;
                        btn.TargetItemID = SIBC.ShopCategory.NameID;
                    }
                }

                PageButtonActualIndex++;
            }
            // Pad shoulder-button hints are shown only with two or more tabs.
            if (PageButtonActualIndex > 1)
            {
                PagesPadIcons.SetActive(true);
            }

            // SETUP SetAsLastSibling()
            for (int a = listOfCurrentActiveButtons.Count - 1; a >= 0; a--)
            {
                // Moving from last to first reverses the order, so with tabs A, B, C the result is
                // C, B, A and left tabs draw over right ones; the active tab then goes last, above
                // all.
                listOfCurrentActiveButtons[a].SetAsLastSibling();
            }
            if (transformOfTheActiveButton)
            {
                transformOfTheActiveButton.SetAsLastSibling();
            }

            // CLEAR OLD ITEM BUTTONS!
            allChildren = ItemsPanel.GetComponentsInChildren<Transform>(true);           // Bleh....

            // Same cleanup as for tabs: direct children of ItemsPanel except the template.
            for (int i = allChildren.Length - 1; i >= 0; i--)
            {
                if (allChildren[i].gameObject != ItemButtonPrefab && allChildren[i].parent == ItemsPanel.transform)
                {
                    Destroy(allChildren[i].gameObject);
                }
            }

            // BUILD NEW ITEM BUTTONS

            int ItemButtonIndex = 0;
            foreach (ItemButtonSet itemB in ItemButtons)
            {
                // Template size and position are read per button; every button starts at the
                // template's local position and is arranged by the panel.
                Vector2 prefabSize = ItemButtonPrefab.transform.GetComponent<RectTransform>().sizeDelta;
                Vector2 prefabPos = ItemButtonPrefab.transform.GetComponent<RectTransform>().localPosition;

                GameObject go = Instantiate(ItemButtonPrefab, Vector2.zero, Quaternion.identity) as GameObject;
                go.SetActive(true);
                go.transform.parent = ItemsPanel.transform;
                go.transform.localPosition = prefabPos;        // Bleh?
                go.transform.localScale = Vector3.one;

                itemB.ButtonObject = go;

                GameObject activeSet = go.transform.FindChild("ActiveSet").gameObject;

                Text itemName = go.transform.FindChild("ItemName").GetComponent<Text>();
                Text amountText = go.transform.FindChild("ItemAmount").GetComponent<Text>();
                Image icon = go.transform.FindChild("Icon").GetComponent<Image>();

                icon.sprite = itemB.IconSmall;
                icon.SetNativeSize();

                string locText = I2.Loc.ScriptLocalization.Get(itemB.Name);
                itemName.text = locText;

                if (locText.Length <= 0)
                {
                    itemName.text = itemB.Name;
                }

                int quantity = 0;

                if (itemB.TargetNameID != string.Empty)
                {
                    // The button is named after the item NameID, which is what the saved selection
                    // name is compared with.
                    go.name = itemB.TargetNameID;

                    if (lastChoose.Length > 0)
                    {
                        // The first button is selected first, and a later name match overrides it,
                        // so the previous choice wins when it still exists.
                        if (lastChoose == itemB.TargetNameID || ItemButtonIndex == 0)
                        {
                            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(go);     // Make the thing select....
                        }
                    }
                    else
                    {
                        if (ItemButtonIndex == 0)
                        {
                            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(go);     // Make the thing select....
                        }
                    }


                    if (go.GetComponent<ELVONEXShopButton>())
                    {
                        go.GetComponent<ELVONEXShopButton>().TargetItemID = itemB.TargetNameID;
                    }

                    // Get from ShopState If We have some of this item?
                    ELVONEXMyItemState itemState = ELVONEXShopController.Get().GetItemFromMyAssortment(itemB.TargetNameID);     // Get From Our items
                    // The count shown is what the player owns, not the shop's stock; 0 when
                    // nothing is owned.
                    if (itemState != null)
                    {
                        quantity = itemState.Quantity;
                    }
                }
                amountText.text = "x" + quantity.ToString();

                // Items with a fresh delivery get a small mark parented to their button, removed
                // with it on the next rebuild.
                if (itemB.IsFreshDelivery)
                {
                    GameObject exclamationMark = Instantiate(ELVONEXStoryMapUI.Get().SmallExclamationMarkPrefab, go.transform.position, Quaternion.identity) as GameObject;
                    if (exclamationMark)
                    {
                        exclamationMark.transform.parent = go.transform;
                        exclamationMark.transform.localScale = Vector3.one;
                    }
                }

                // Highlights the button of the item open in the buying panel.
                if (CurrentItem != null && itemB.TargetNameID == CurrentItem.NameID)
                {
                    activeSet.SetActive(true);
                }
                else
                {
                    activeSet.SetActive(false);
                }

                ItemButtonIndex += 1;
            }


            WasRebuildContent = true;
            // Forces the buy-button text to be reapplied in this Update.
            CurrentBuyButtonTextState = -1;
        }

        // Handle RB/LB
        if (PageButtons.Count > 1 && CurrentCategory != null)
        {
            // Shoulder buttons are read from the leading player's army input controller.
            ELVONEXHumanArmyController CHAC = ELVONEXWorldController.Get().GetHumanArmyController(ELVONEXWorldController.Get().GetLeadingPlayer());

            // The exact type must be ELVONEXPadController. A subclass would not match this check.
            if (CHAC && CHAC.InputController && CHAC.InputController.GetType() == typeof(ELVONEXPadController))
            {
                ELVONEXPadController PAD = (ELVONEXPadController)CHAC.InputController;

                bool RB_D = PAD.GetButtonDown(ELVONEXPadController.PAD_BUTTON.RB);
                bool LB_D = PAD.GetButtonDown(ELVONEXPadController.PAD_BUTTON.LB);

                if (RB_D || LB_D)
                {
                    // Defaults before the search; both are replaced below.
                    ELVONEXShopButton leftButton = PageButtons[PageButtons.Count - 1];
                    ELVONEXShopButton rightButton = PageButtons[1];
                    int index = 0;
                    // Finds the current category's tab by name; with no match index equals Count,
                    // so right wraps to the first tab and left is the last.
                    foreach (ELVONEXShopButton btn in PageButtons)
                    {
                        if (btn && btn.name == CurrentCategory.ShopCategory.NameID)
                        {
                            break;
                        }
                        index += 1;
                    }

                    // Wraps around: with three tabs and index 2, right is tab 0; with index 0,
                    // left is tab 2.
                    if (index + 1 < PageButtons.Count)
                    {
                        rightButton = PageButtons[index + 1];
                    }
                    else
                    {
                        rightButton = PageButtons[0];
                    }

                    if (index - 1 >= 0)
                    {
                        leftButton = PageButtons[index - 1];
                    }
                    else
                    {
                        leftButton = PageButtons[PageButtons.Count - 1];
                    }

                    ELVONEXShopButton buttonToClick = null;

                    // LB takes precedence when both are pressed in the same frame.
                    if (LB_D && leftButton)
                    {
                        buttonToClick = leftButton;
                    }
                    else if (RB_D && rightButton)
                    {
                        buttonToClick = rightButton;
                    }

                    if (buttonToClick)
                    {
                        buttonToClick.OnClick();
                    }
                }
            }
        }

        // Unscaled, because the shop runs with timeScale at zero.
        TimeSinceClickBuyButton += Time.unscaledDeltaTime;

        // For one second after a click the after-click state is shown, then the default returns.
        if (TimeSinceClickBuyButton < 1.0f)
        {
            NextBuyButtonTextState = AfterTryClickBuyButtonTextState;
        } else
        {
            NextBuyButtonTextState = DefaultBuyButtonTextState;
        }

        if (CurrentBuyButtonTextState != NextBuyButtonTextState)
        {
            CurrentBuyButtonTextState = NextBuyButtonTextState;

            if (CurrentBuyButtonTextState == 2)
            {
                BuyingPanelBuyButtonMaximumText.gameObject.SetActive(true);

                BuyingPanelBuyButtonNewAmountText.gameObject.SetActive(false);
                BuyingPanelBuyButtonNotEnoughText.gameObject.SetActive(false);
                BuyingPanelBuyButtonBeerIcon.gameObject.SetActive(false);
            }
            else if (CurrentBuyButtonTextState == 1)
            {
                BuyingPanelBuyButtonNotEnoughText.gameObject.SetActive(true);

                BuyingPanelBuyButtonBeerIcon.gameObject.SetActive(true);
                BuyingPanelBuyButtonNewAmountText.gameObject.SetActive(false);
                BuyingPanelBuyButtonMaximumText.gameObject.SetActive(false);
            }
            else
            {
                BuyingPanelBuyButtonNewAmountText.gameObject.SetActive(true);

                BuyingPanelBuyButtonBeerIcon.gameObject.SetActive(true);
                BuyingPanelBuyButtonNotEnoughText.gameObject.SetActive(false);
                BuyingPanelBuyButtonMaximumText.gameObject.SetActive(false);
            }
        }

        // Runs while a pulse is in progress or the scale has not yet returned to one.
        if (BuyingPanelCurrentAmounText.transform.localScale != Vector3.one || AmountTextAnimDelta > 0)
        {
            // No pulse during the first half second after the world wakes.
            if (ELVONEXWorldController.Get().TimeSinceAwake > 0.5f)
            {
                // Progress rises at 2 per second, so one pulse lasts half a second before wrapping
                // to zero and resetting the scale.
                AmountTextAnimDelta += Time.unscaledDeltaTime * 2.0f;
                if (AmountTextAnimDelta > 1.0f)
                {
                    AmountTextAnimDelta = 0;
                }

                if (AmountTextAnimDelta == 0)
                {
                    BuyingPanelCurrentAmounText.transform.localScale = Vector3.one;
                }
                else
                {
                    // MATH
                    float scaleX = Vector3.one.x + 0.3f * (Mathf.Cos((AmountTextAnimDelta - 0.5f) * Mathf.PI * 2) * 0.5f + 0.5f);
                    // Scale = 1 + 0.3 × (cos((d − 0.5)·2π)·0.5 + 0.5): 1.0 at d = 0 and 1, peaking
                    // at 1.3 at d = 0.5.
                    BuyingPanelCurrentAmounText.transform.localScale = new Vector3(scaleX, scaleX, scaleX);
                }

                // Title and image pulse together with the amount text.
                BeerTitle.transform.localScale = BuyingPanelCurrentAmounText.transform.localScale;
                BeerImage.transform.localScale = BuyingPanelCurrentAmounText.transform.localScale;
            }
        }

        // Only reached while the shop is open; with exactly two categories and none selected,
        // opens the second category by its NameID.
        if (ELVONEXShopController.Get().ShopItemsByCategory.Count == 2 && CurrentCategory == null)     // HACK FOR FIRST TIME!!!
        {
            ELVONEXShopUI.Get().ShowShop(ELVONEXShopController.Get().ShopItemsByCategory[1].ShopCategory.NameID);
        }
    }

    /// <summary>
    /// Moving the delta above zero starts the pulse that Update then drives.
    /// </summary>
    public void PlayAmountTextAnim()
    {
        AmountTextAnimDelta += Time.unscaledDeltaTime;

        // Sound
        ELVONEXMainConfig.Get().PlaySound("beer_tribute_pick");
    }

    /// <summary>
    /// Starts the one-second after-click text only when it would differ, which is the
    /// not-enough-currency case.
    /// </summary>
    public void TryClickBuyButton()
    {
        if (AfterTryClickBuyButtonTextState != DefaultBuyButtonTextState)
        {
            TimeSinceClickBuyButton = 0.0f;
        }
    }

    /// <summary>
    /// Both buttons recompute the offer from the owned quantity through UpdateCurrentQuantityToBuy.
    /// </summary>
    public void OnAddQuantityButtonClick()
    {
        UpdateCurrentQuantityToBuy(1);
    }

    public void OnSubQuantityButtonClick()
    {
        UpdateCurrentQuantityToBuy(-1);
    }

    private void UpdateCurrentQuantityToBuy(int diff)
    {
        // Nothing to sell: the button is disabled and quantity and price keep their old values.
        if (CurrentItem == null || CurrentItem.ShopItemState == null || CurrentItem.ShopItemState.AvailableQuantity <= 0)     // Why not be safe ??
        {
            BuyingPanelBuyButton.interactable = false;
            return;
        }

        int QToBuy = 0;

        // We gonna find how many of them we have in stock? How many more we wanna buy?
        int myQuantity = 0;
        QToBuy = myQuantity;
        // The offered total starts from the owned quantity, 0 when the player has none.
        ELVONEXMyItemState itemState = ELVONEXShopController.Get().GetItemFromMyAssortment(CurrentItem.NameID);     // Get From Our Items
        if (itemState != null)
        {
            myQuantity = QToBuy = itemState.Quantity;
        }

        int tempPrice = CurrentItem.Price;

        // DOING MATH those stupid beer prices!!!!!
        if (CurrentItem.PricesPerQuantity.Count > 0)
        {
            // With tiered prices the owned count indexes the list, clamped to its last entry:
            // owning 2 with prices [10, 20, 30] costs 30 for the third unit.
            tempPrice = CurrentItem.PricesPerQuantity[Mathf.Clamp(QToBuy, 0, CurrentItem.PricesPerQuantity.Count - 1)];
        }
        QToBuy += 1;

        TimeSinceClickBuyButton = 9999;
        CurrentBuyButtonTextState = -1;
        NextBuyButtonTextState = 0;

        // Owning every tier blocks buying: owning 3 with three prices gives a total of 4, above
        // the tier count, so the maximum text shows; without tiers there is no maximum.
        if (CurrentItem.PricesPerQuantity.Count > 0 && QToBuy > CurrentItem.PricesPerQuantity.Count)
        {
            BuyingPanelBuyButton.interactable = false;
            BuyingPanelBuyButton.image.color = new Color(1, 1, 1, 0.5f);
            DefaultBuyButtonTextState = 2;
            AfterTryClickBuyButtonTextState = 2;
        }
        else if (tempPrice > ELVONEXGameStateController.Get().CurrentCampaign.BeerCount)
        {
            BuyingPanelBuyButton.interactable = false;
            BuyingPanelBuyButton.image.color = new Color(1, 1, 1, 0.5f);
            DefaultBuyButtonTextState = 0;
            AfterTryClickBuyButtonTextState = 1;
        } else
        {
            BuyingPanelBuyButton.interactable = true;
            BuyingPanelBuyButton.image.color = new Color(1, 1, 1, 1f);
            DefaultBuyButtonTextState = 0;
            AfterTryClickBuyButtonTextState = 0;
        }

        // A BIT HACKING....
        Image[] allImages = BuyingPanelBuyButton.transform.GetComponentsInChildren<Image>(true);
        foreach (Image im in allImages)
        {
            if (im && im.gameObject != BuyingPanelBuyButton.gameObject && im.transform.parent == BuyingPanelBuyButton.transform)
            {
                im.color = BuyingPanelBuyButton.image.color;
            }
        }
        Text[] allTexts = BuyingPanelBuyButton.transform.GetComponentsInChildren<Text>(true);
        foreach (Text txt in allTexts)
        {
            if (txt && txt.gameObject != BuyingPanelBuyButton.gameObject && txt.transform.parent == BuyingPanelBuyButton.transform)
            {
                txt.color = BuyingPanelBuyButton.image.color;
            }
        }


        CurrentQuantityToBuy = QToBuy;
        CurrentPriceSum = tempPrice;

        // And now we have to update our text lels??

        Localize locA = BuyingPanelCurrentAmounText.GetComponent<Localize>();

        if (locA)
        {
            locA.enabled = true;
            BuyingPanelCurrentAmounText.text = I2.Loc.ScriptLocalization.Get(locA.Term);
            if (BuyingPanelCurrentAmounText.text.Length <= 0)
            {
                BuyingPanelCurrentAmounText.text = locA.Term;
            }
            locA.enabled = false;

            // The current-amount text shows the owned quantity; the buy text below shows the new
            // total and its price.
            BuyingPanelCurrentAmounText.text = BuyingPanelCurrentAmounText.text.Replace("[QUANTITY]", myQuantity.ToString());   // Oh god.........
        }

        locA = BuyingPanelBuyButtonNewAmountText.GetComponent<Localize>();

        if (locA)
        {
            locA.enabled = true;
            BuyingPanelBuyButtonNewAmountText.text = I2.Loc.ScriptLocalization.Get(locA.Term);
            if (BuyingPanelBuyButtonNewAmountText.text.Length <= 0)
            {
                BuyingPanelBuyButtonNewAmountText.text = locA.Term;
            }
            locA.enabled = false;

            BuyingPanelBuyButtonNewAmountText.text = BuyingPanelBuyButtonNewAmountText.text.Replace("[QUANTITY]", CurrentQuantityToBuy.ToString());   // Oh god.........
            BuyingPanelBuyButtonNewAmountText.text = BuyingPanelBuyButtonNewAmountText.text.Replace("[PRICE]", CurrentPriceSum.ToString());   // Oh god.........
        }
    }

    public void OnBuyButtonClick()
    {
        // Clicks on a disabled button only go through TryClickBuyButton.
        if (!BuyingPanelBuyButton.interactable)
        {
            return;
        }
        // Recomputed first so the charged price and target total match the currently owned
        // quantity.
        UpdateCurrentQuantityToBuy(0);

        if (CurrentItem == null || CurrentItem.ShopItemState == null || CurrentItem.ShopItemState.AvailableQuantity <= 0)
        {
            return;
        }

        ELVONEXMyItemState itemState = ELVONEXShopController.Get().GetItemFromMyAssortment(CurrentItem.NameID);     // Get From Our Items
        // The target total must exceed what is owned; otherwise the purchase is refused without
        // charging.
        if (itemState != null && itemState.Quantity >= CurrentQuantityToBuy)
        {
            Debug.Log("Buying "+CurrentItem.NameID+"fail - You have already more or equal Quantity then You wanna buy.");
            return;
        }

        // Charges the price, then sets the owned amount to the target total rather than adding to
        // it.
        ELVONEXGameStateController.Get().CurrentCampaign.BeerCount -= CurrentPriceSum;
        PlayAmountTextAnim();

        ELVONEXMyItemState finalState = ELVONEXShopController.Get().SetItemInMyAssortment(CurrentItem.NameID, CurrentQuantityToBuy);

        if (CurrentQuantityToBuy > 0)
        {
            JustBuyedSomeStuff = true;
        }


        Debug.Log("Buyed " + CurrentQuantityToBuy + " of " + CurrentItem.NameID);

        CurrentPriceSum = 0;
        CurrentQuantityToBuy = 0;

        // Saved after the currency and assortment changes so both are stored together.
        ELVONEXGameStateController.Get().SaveState();

        ELVONEXStoryMapUI.Get().UpdateStatisticsPanel();

        // Update!
        Localize locA = BeerTitle.GetComponent<Localize>();
        // Refreshes the title with the reduced currency count, as in the rebuild.
        if (locA)
        {
            locA.enabled = true;
            BeerTitle.text = I2.Loc.ScriptLocalization.Get(locA.Term);
            if (BeerTitle.text.Length <= 0)
            {
                BeerTitle.text = locA.Term;
            }
            locA.enabled = false;

            BeerTitle.text = BeerTitle.text.Replace("[QUANTITY]", ELVONEXGameStateController.Get().CurrentCampaign.BeerCount.ToString());   // Oh god.........
        }

        // Recomputes the offer for the next unit, and clearing WasRebuildContent rebuilds buttons
        // so owned counts update.
        UpdateCurrentQuantityToBuy(0);
        WasRebuildContent = false;
    }
}
