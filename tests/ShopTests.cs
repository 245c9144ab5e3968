/*
 * Exercises the story-map shop. BuildScene wires a game state, a config with one sound, a sound
 * manager, a world with story map and camera, a shop tree, and the shop UI as the Inspector would.
 * The tree has weapons and beasts categories plus a magic category whose only item is inactive.
 * Tests click through the shop, step frames with Host.Frame, and read back what the UI spawned:
 * Shown, Tabs, Items, Tab and BuyText turn the spawned tabs, item buttons and buy texts into short
 * strings or handles. Each test instance saves under its own directory, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ShopTests : IDisposable
{
    ELVONEXShopUI UI;
    ELVONEXStoryMapUI Map;
    ELVONEXGameStateController State;
    GameObject ShopRoot;
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own GUID-named save directory.
    /// </summary>
    string SaveDir = Path.Combine(Path.GetTempPath(), "shoptests-" + Guid.NewGuid());

    public void Dispose()
    {
        if (Directory.Exists(SaveDir))
        {
            // Recursive delete removes GameState.json and anything else a purchase wrote.
            Directory.Delete(SaveDir, true);
        }
    }

    static GameObject Node(string name, GameObject parent, bool active = true)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent)
        {
            go.transform.SetParent(parent.transform, false);
        }
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, GameObject parent) where T : Component
    {
        return Node(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// Text with a localization term; BuildScene registers the terms, and their [QUANTITY] and
    /// [PRICE] placeholders get filled at display time.
    /// </summary>
    static Text LocText(string name, GameObject parent, string term)
    {
        Text text = Add<Text>(name, parent);
        text.gameObject.AddComponent<Localize>().Term = term;
        return text;
    }

    GameObject Category(string id, string name)
    {
        ELVONEXShopCategory category = Add<ELVONEXShopCategory>(id, ShopRoot);
        category.NameID = id;
        category.Name = name;
        return category.gameObject;
    }

    /// <summary>
    /// Icons are named id_icon and id_big, which Items reads back through the sprite name. The
    /// prefab is a separate active root object.
    /// </summary>
    static void Item(GameObject category, string id, int price, params int[] prices)
    {
        ELVONEXShopItem item = Add<ELVONEXShopItem>(id, category);
        item.NameID = id;
        item.Name = "Shop/" + id;
        item.Description = "Shop/" + id + "_desc";
        item.IconSmall = Host.CreateSprite(id + "_icon");
        item.IconBig = Host.CreateSprite(id + "_big");
        item.Price = price;
        item.PricesPerQuantity.AddRange(prices);
        item.ObjectPrefab = Node(id + "_prefab", null);
    }

    // A story map with its world, config, save and the shop panel wired as the Inspector would.
    void BuildScene(int beer, string axePrices = "3,5", int axesOwned = -1)
    {
        Host.Reset();
        Application.SetPersistentDataPath(SaveDir);
        ScriptLocalization.SetTerm("Shop/Beer", "Beer: [QUANTITY]");
        ScriptLocalization.SetTerm("Shop/Owned", "You have [QUANTITY]");
        ScriptLocalization.SetTerm("Shop/BuyFor", "[QUANTITY] for [PRICE]");
        ScriptLocalization.SetTerm("Shop/Weapons", "Weapons");
        ScriptLocalization.SetTerm("Shop/axe", "Battle axe");
        ScriptLocalization.SetTerm("Shop/bow", "Bow");
        ScriptLocalization.SetTerm("Shop/dragon", "Dragon");
        Node("EventSystem", null).AddComponent<EventSystem>();

        State = Node("State", null).AddComponent<ELVONEXGameStateController>();
        State.CurrentCampaign.BeerCount = beer;
        if (axesOwned >= 0)
        {
            State.CurrentCampaign.MyItems.Add(new ELVONEXMyItemState { NameID = "axe", Quantity = axesOwned });
        }

        ELVONEXMainConfig config = Node("Config", null).AddComponent<ELVONEXMainConfig>();
        // The sound that the buy test expects a purchase to play.
        config.Sounds.Add(new ELVONEXMainConfig.ELVONEXNamedSound { ID = "beer_tribute_pick", Clips = new[] { Host.CreateAudioClip("beer_tribute_pick", 1) } });
        GameObject soundPrefab = Node("SoundObject", null, false);
        Host.SetAudio(soundPrefab.AddComponent<AudioSource>(), null, false, "SFX");
        soundPrefab.AddComponent<ELVONEXSoundObject>();
        Node("Sound", null).AddComponent<ELVONEXSoundManager>().SoundObjectPrefab = soundPrefab;

        // The world stays inactive until its story map and camera are assigned.
        GameObject world = Node("World", null, false);
        ELVONEXStoryMapController storyMap = Add<ELVONEXStoryMapController>("StoryMap", null);
        ELVONEXWorldController worldController = world.AddComponent<ELVONEXWorldController>();
        worldController.StoryMapController = storyMap;
        worldController.MainCamera = Add<ELVONEXCameraController>("Camera", null);
        worldController.MainCamera.gameObject.AddComponent<Camera>();
        Host.SetTag(worldController.MainCamera.gameObject, "MainCamera");
        world.SetActive(true);

        ShopRoot = Node("Shop", null);
        GameObject weapons = Category("weapons", "Shop/Weapons");
        // The axe's base price is 0 plus its per-quantity list; bow, dragon and scroll have flat
        // prices of 4, 10 and 1.
        Item(weapons, "axe", 0, axePrices.Length > 0 ? Array.ConvertAll(axePrices.Split(','), int.Parse) : new int[0]);
        Item(weapons, "bow", 4);
        Item(Category("beasts", "Beasts"), "dragon", 10);
        Item(Category("magic", "Magic"), "scroll", 1);
        // With its only item inactive, the magic category shows no tab, so Tabs lists just Weapons
        // and Beasts.
        ShopRoot.transform.Find("magic/scroll").gameObject.SetActive(false);
        ShopRoot.AddComponent<ELVONEXShopController>();

        GameObject canvas = Node("Canvas", null);
        Map = canvas.AddComponent<ELVONEXStoryMapUI>();
        Map.GamePanel = Node("GamePanel", canvas);
        // Shop, pause and battle panels start hidden; opening the shop swaps ShopPanel in for
        // GamePanel.
        Map.PausePanel = Node("PausePanel", canvas, false);
        Map.BattlePanel = Node("BattlePanel", canvas, false);
        Map.ShopPanel = Node("ShopPanel", canvas, false);
        Map.PadCursor = Node("PadCursor", canvas);
        Map.ExclamationMarkPrefab = Node("Mark", null);
        Map.SmallExclamationMarkPrefab = Node("SmallMark", null);
        Map.BeerCountText = Add<Text>("BeerCount", Map.GamePanel);

        UI = canvas.AddComponent<ELVONEXShopUI>();
        UI.ShopButton = Node("ShopButton", Map.GamePanel);
        UI.SBLeftSeparator = Node("Separator", Map.GamePanel);
        UI.ShopPanel = Map.ShopPanel;
        UI.BeerTitle = LocText("BeerTitle", Map.ShopPanel, "Shop/Beer");
        UI.BeerImage = Add<Image>("BeerImage", Map.ShopPanel);
        UI.PagesPadIcons = Node("PadIcons", Map.ShopPanel);
        UI.BuyingPanel = Node("BuyingPanel", Map.ShopPanel);
        // Named children of the buying panel; the tests read ItemName and ItemCurrentAmountText
        // back by these names.
        Add<Text>("ItemName", UI.BuyingPanel);
        UI.BP_DescBox = Node("DescBox", UI.BuyingPanel);
        Add<Image>("ItemImage", UI.BP_DescBox);
        Add<Text>("ItemDescription", UI.BP_DescBox);
        LocText("ItemCurrentAmountText", UI.BP_DescBox, "Shop/Owned");
        UI.BuyingPanelBuyButton = Add<Button>("BuyButton", UI.BuyingPanel);
        UI.BuyingPanelBuyButton.gameObject.AddComponent<Image>();
        UI.BuyingPanelBuyButtonNewAmountText = LocText("NewAmount", UI.BuyingPanelBuyButton.gameObject, "Shop/BuyFor");
        UI.BuyingPanelBuyButtonNotEnoughText = Add<Text>("NotEnough", UI.BuyingPanelBuyButton.gameObject);
        UI.BuyingPanelBuyButtonMaximumText = Add<Text>("Maximum", UI.BuyingPanelBuyButton.gameObject);
        UI.BuyingPanelBuyButtonBeerIcon = Add<Image>("BeerIcon", UI.BuyingPanelBuyButton.gameObject);

        UI.PagesPanel = Node("PagesPanel", Map.ShopPanel);
        UI.PageActiveButtonPrefab = Node("PageActive", UI.PagesPanel);
        UI.PageInactiveButtonPrefab = Node("PageInactive", UI.PagesPanel);
        // Both page templates carry a PageTitle text and a shop button; Tabs tells the active tab
        // by its clone name.
        foreach (GameObject page in new[] { UI.PageActiveButtonPrefab, UI.PageInactiveButtonPrefab })
        {
            Add<Text>("PageTitle", page);
            Add<ELVONEXShopButton>("Button", page);
        }
        UI.ItemsPanel = Node("ItemsPanel", Map.ShopPanel);
        UI.ItemButtonPrefab = Node("ItemButton", UI.ItemsPanel);
        // The item button template's Button calls its own shop button's OnClick, so pad A on a
        // selected item takes the click path.
        UI.ItemButtonPrefab.AddComponent<Button>().onClick.AddListener(UI.ItemButtonPrefab.AddComponent<ELVONEXShopButton>().OnClick);
        Node("ActiveSet", UI.ItemButtonPrefab);
        Add<Text>("ItemName", UI.ItemButtonPrefab);
        Add<Text>("ItemAmount", UI.ItemButtonPrefab);
        Add<Image>("Icon", UI.ItemButtonPrefab);
    }

    /// <summary>
    /// Skips the template children and sorts by local x, so the order matches the left-to-right
    /// layout.
    /// </summary>
    List<Transform> Shown(GameObject panel, params GameObject[] prefabs)
    {
        List<Transform> shown = new List<Transform>();
        foreach (Transform child in panel.transform)
        {
            if (Array.IndexOf(prefabs, child.gameObject) < 0)
            {
                shown.Add(child);
            }
        }
        shown.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
        return shown;
    }

    /// <summary>
    /// Joins tab titles with a "*" on copies of the active template, e.g. "Weapons* Beasts".
    /// </summary>
    string Tabs()
    {
        string tabs = "";
        foreach (Transform tab in Shown(UI.PagesPanel, UI.PageActiveButtonPrefab, UI.PageInactiveButtonPrefab))
        {
            tabs += tab.Find("PageTitle").GetComponent<Text>().text + (tab.name.StartsWith("PageActive") ? "*" : "") + " ";
        }
        return tabs.Trim();
    }

    /// <summary>
    /// Each item reads "name amount icon" plus " !" when it carries a small-mark copy, each ending
    /// in "; "; Trim drops the last space, so the string ends in ";".
    /// </summary>
    string Items()
    {
        string items = "";
        foreach (Transform item in Shown(UI.ItemsPanel, UI.ItemButtonPrefab))
        {
            items += item.Find("ItemName").GetComponent<Text>().text + " " + item.Find("ItemAmount").GetComponent<Text>().text + " "
                + item.Find("Icon").GetComponent<Image>().sprite.name + (item.Find("SmallMark(Clone)") ? " !" : "") + "; ";
        }
        return items.Trim();
    }

    /// <summary>
    /// Returns null when no shown tab targets that id.
    /// </summary>
    ELVONEXShopButton Tab(string id)
    {
        foreach (Transform tab in Shown(UI.PagesPanel, UI.PageActiveButtonPrefab, UI.PageInactiveButtonPrefab))
        {
            if (tab.GetComponentInChildren<ELVONEXShopButton>().TargetItemID == id)
            {
                return tab.GetComponentInChildren<ELVONEXShopButton>();
            }
        }
        return null;
    }

    /// <summary>
    /// Names the first active text in this fixed order, or "" when none is active.
    /// </summary>
    string BuyText()
    {
        foreach (Text text in new[] { UI.BuyingPanelBuyButtonNewAmountText, UI.BuyingPanelBuyButtonNotEnoughText, UI.BuyingPanelBuyButtonMaximumText })
        {
            if (text.gameObject.GetActive())
            {
                return text.name;
            }
        }
        return "";
    }

    [Fact]
    public void OpenAndBrowseTheShop()
    {
        // Starts with 7 beer, axe prices 3 and 5, and one axe owned.
        BuildScene(7, "3,5", 1);
        // The pad on the story map places its cursor on the party; the party itself stays asleep here.
        ELVONEXWorldController.Get().StoryMapController.CurrentSquad = Node("Party", null, false).AddComponent<ELVONEXSquadController>();
        GameObject padObject = Node("P1", ELVONEXWorldController.Get().gameObject, false);
        ELVONEXPadController pad = padObject.AddComponent<ELVONEXPadController>();
        pad.Player = ELVONEX_PLAYER.PLAYER1;
        padObject.AddComponent<ELVONEXHumanArmyController>().InputController = pad;
        padObject.SetActive(true);
        Host.Frame(0.1f);
        // The shop button shows with a mark copy, since items are still left to buy.
        Assert.True(UI.ShopButton.GetActive());
        Assert.True(UI.ShopButton.transform.Find("Mark(Clone)"));

        Map.OnShopButtonClick();
        // Opening the shop pauses time; one frame later the panels have swapped and the button's
        // mark is gone.
        Assert.Equal(0, Time.timeScale);
        Host.Frame(0.1f);
        Assert.True(Map.ShopPanel.GetActive() && !Map.GamePanel.GetActive());
        Assert.False(UI.ShopButton.transform.Find("Mark(Clone)"));
        Assert.Equal("Beer: 7", UI.BeerTitle.text);
        Assert.Equal("Weapons* Beasts", Tabs());
        // The owned axe shows x1; the unseen bow shows x0 with a small mark.
        Assert.Equal("Battle axe x1 axe_icon; Bow x0 bow_icon !;", Items());

        Tab("beasts").OnClick();
        Host.Frame(0.1f);
        Assert.Equal("Weapons Beasts*", Tabs());
        Assert.Equal("Dragon x0 dragon_icon !;", Items());

        // Pad A on the selected item button, a copy of the prefab that the prefab's own wiring clicks.
        Input.SetButton(pad.InputPrefix + pad.GetButtonString(ELVONEXPadController.PAD_BUTTON.A), true);
        Host.Frame(0.1f);
        Input.SetButton(pad.InputPrefix + pad.GetButtonString(ELVONEXPadController.PAD_BUTTON.A), false);
        Host.Frame(0.1f);
        // Opening the dragon's buying panel removes its small mark from the item list.
        Assert.True(UI.BuyingPanel.GetActive());
        Assert.Equal("Dragon", UI.BuyingPanel.transform.Find("ItemName").GetComponent<Text>().text);
        Assert.Equal("Dragon x0 dragon_icon;", Items());

        // The first back closes the buying panel and keeps the beasts tab; the second returns to
        // the weapons tab.
        UI.OnBackClick();
        Host.Frame(0.1f);
        Assert.False(UI.BuyingPanel.GetActive());
        Assert.Equal("Weapons Beasts*", Tabs());
        UI.OnBackClick();
        Host.Frame(0.1f);
        Assert.Equal("Weapons* Beasts", Tabs());

        // With two tabs, LB from Weapons lands on Beasts.
        Input.SetButton(pad.InputPrefix + pad.GetButtonString(ELVONEXPadController.PAD_BUTTON.LB), true);
        Host.Frame(0.1f);
        Input.SetButton(pad.InputPrefix + pad.GetButtonString(ELVONEXPadController.PAD_BUTTON.LB), false);
        Host.Frame(0.1f);
        Assert.Equal("Weapons Beasts*", Tabs());

        Map.OnCloseShopButtonClick();
        Host.Frame(0.1f);
        // Closing the shop restores normal time and the game panel.
        Assert.Equal(1, Time.timeScale);
        Assert.True(!Map.ShopPanel.GetActive() && Map.GamePanel.GetActive());
    }

    [Fact]
    public void BuySeveralItemsUntilTheBeerRunsOut()
    {
        BuildScene(7);
        ELVONEXShopButton mapButton = Add<ELVONEXShopButton>("BuyAxe", Map.GamePanel);
        mapButton.TargetItemID = "axe";
        Host.Frame(0.6f);

        mapButton.OnClick();
        Host.Frame(0.1f);
        // Owning no axes, the first one costs the first listed price, 3.
        Assert.Equal("You have 0", UI.BP_DescBox.transform.Find("ItemCurrentAmountText").GetComponent<Text>().text);
        Assert.Equal("1 for 3", UI.BuyingPanelBuyButtonNewAmountText.text);
        UI.OnBuyButtonClick();
        Host.Frame(0.1f);
        // 7 − 3 = 4 beer, shown in the map counter and the shop title alike, and the purchase
        // plays its sound.
        Assert.Equal(4, State.CurrentCampaign.BeerCount);
        Assert.Equal("4", Map.BeerCountText.text);
        Assert.Equal("Beer: 4", UI.BeerTitle.text);
        Assert.Equal("beer_tribute_pick", GameObject.Find("SoundObject(Clone)").GetComponent<AudioSource>().clip.name);

        Assert.Equal("2 for 5", UI.BuyingPanelBuyButtonNewAmountText.text);
        // The second axe costs 5, more than the 4 left, so the button is not interactable and
        // clicking it shows NotEnough and spends nothing.
        Assert.False(UI.BuyingPanelBuyButton.interactable);
        UI.TryClickBuyButton();
        UI.OnBuyButtonClick();
        Host.Frame(0.1f);
        Assert.Equal("NotEnough", BuyText());
        Assert.Equal(4, State.CurrentCampaign.BeerCount);

        mapButton.TargetItemID = "bow";
        mapButton.OnClick();
        Host.Frame(0.1f);
        UI.OnBuyButtonClick();
        // The bow's flat 4 takes the beer to 0. Both purchases are counted in the assortment and
        // written to GameState.json.
        Assert.Equal(0, State.CurrentCampaign.BeerCount);
        Assert.Equal(1, ELVONEXShopController.Get().GetItemFromMyAssortment("axe").Quantity);
        Assert.Equal(1, ELVONEXShopController.Get().GetItemFromMyAssortment("bow").Quantity);
        string save = File.ReadAllText(Path.Combine(Application.persistentDataPath, "GameState.json"));
        Assert.Contains("\"bow\"", save);
        Assert.Contains("\"BeerCount\": 0", save);
    }

    /// <summary>
    /// Rows are the axe price list, axes owned, beer, the expected buy text and the text shown. The
    /// axe's base price is set to 7 below.
    /// </summary>
    [Theory]
    [InlineData("3,5,8", 0, 10, "1 for 3", "NewAmount")]
    [InlineData("3,5,8", 2, 10, "3 for 8", "NewAmount")]
    [InlineData("", 5, 10, "6 for 7", "NewAmount")]
    [InlineData("3,5,8", 1, 4, "2 for 5", "NotEnough")]
    [InlineData("3,5,8", 3, 10, "4 for 8", "Maximum")]
    [InlineData("3,5,8", 3, 0, "4 for 8", "Maximum")]
    public void PriceFollowsOwnedCountAndRefusesWhenShortOrAtMaximum(string prices, int owned, int beer, string buyText, string shown)
    {
        BuildScene(beer, prices, owned);
        ShopRoot.transform.Find("weapons/axe").GetComponent<ELVONEXShopItem>().Price = 7;
        Host.Frame(0.1f);
        UI.ShowShop("axe");
        Host.Frame(0.1f);
        UI.TryClickBuyButton();
        Host.Frame(0.1f);
        Assert.Equal(buyText, UI.BuyingPanelBuyButtonNewAmountText.text);
        Assert.Equal(shown, BuyText());

        UI.OnBuyButtonClick();
        bool bought = shown == "NewAmount";
        Assert.Equal(bought ? owned + 1 : owned, ELVONEXShopController.Get().GetItemFromMyAssortment("axe").Quantity);
        // Only a NewAmount row buys; it adds one axe and subtracts the third word of the buy text,
        // e.g. 10 − 8 = 2 for "3 for 8".
        Assert.Equal(bought ? beer - int.Parse(buyText.Split(' ')[2]) : beer, State.CurrentCampaign.BeerCount);
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(2, false)]
    public void ShopButtonShowsWhileSomethingIsLeftToBuy(int axes, bool shown)
    {
        BuildScene(0, "3,5", axes);
        // Hiding the bow and dragon leaves only the axe, so the button depends on axes owned
        // against its two listed prices, not on beer, which is 0 here.
        ShopRoot.transform.Find("weapons/bow").gameObject.SetActive(false);
        ShopRoot.transform.Find("beasts/dragon").gameObject.SetActive(false);
        Host.Frame(0.1f);
        Assert.Equal(shown, UI.ShopButton.GetActive());
    }
}
