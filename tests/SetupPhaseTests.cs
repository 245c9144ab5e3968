/*
 * Drives the battle setup phase end to end. NewScene builds a four-tile battlefield with three
 * markers, shop goods, a player 1 items bar, pads and the setup controller. Each test then
 * advances frames with Run and Press, so the controllers' own updates react to button states set
 * through Input. Slot, Offered, Box and Pick read or act on the UI objects the setup controller
 * spawns, reaching them through the current player's inventory and the choice box's children, so
 * they only work after NewScene and a couple of frames. Each scene starts with Host.Reset and a
 * fresh temporary save path. The last test builds its own minimal world to check networked
 * distant-attack bouncing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SetupPhaseTests
{
	/// <summary>
	/// Handles a test needs after NewScene. Markers are indexed by their x position, and Pad2 stays
	/// null unless hotSeat was set.
	/// </summary>
	class Scene
	{
		public ELVONEXWorldController World;
		public ELVONEXIngameUI Ui;
		public ELVONEXMainSetupPhaseController Msp;
		public ELVONEXPadController Pad, Pad2;
		public ELVONEXItemsController Bar;
		public ELVONEXSetupSlotController[] Markers = new ELVONEXSetupSlotController[3];
		public GameObject Knights, Tower, Bomb, Heal, Wall;
	}

	/// <summary>
	/// Each object gets a RectTransform so it can sit under UI parents, and SetParent with
	/// worldPositionStays false keeps its local layout. Creating with active false lets NewScene
	/// add and wire components before Unity runs their Awake and OnEnable.
	/// </summary>
	static GameObject Obj(string name, GameObject parent = null, bool active = true)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent) go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}

	/// <summary>
	/// Steps the host a fixed 0.05 s per frame, so Run(2) is 0.1 s; tests count frames instead of
	/// waiting on time.
	/// </summary>
	static void Run(int frames)
	{
		for (int i = 0; i < frames; i++) Host.Frame(0.05f);
	}

	/// <summary>
	/// Holds the button down for exactly one frame, so a press-edge reaction happens once, then
	/// releases it for two frames so panels and focus settle before the next assertion.
	/// </summary>
	static void Press(string button)
	{
		Input.SetButton(button, true);
		Run(1);
		Input.SetButton(button, false);
		Run(2);
	}

	/// <summary>
	/// Children of the inactive holder are inactive in the hierarchy, so a prefab's components stay
	/// asleep until a copy is made.
	/// </summary>
	static GameObject Prefab(GameObject holder, string name)
	{
		return Obj(name, holder);
	}

	/// <summary>
	/// Each battle item may be used at most 3 times per battle, and its NameID equals the object
	/// name that ShopItem registers it under.
	/// </summary>
	static GameObject Item(GameObject holder, string nameId)
	{
		GameObject go = Prefab(holder, nameId);
		ELVONEXItem item = go.AddComponent<ELVONEXItem>();
		item.NameID = nameId;
		item.MaxQuantityToUsePerBattle = 3;
		return go;
	}

	/// <summary>
	/// Registers a prefab in the shop under the given NameID; the scene uses these ids for the
	/// campaign stock and free items.
	/// </summary>
	static void ShopItem(GameObject category, string nameId, GameObject prefab)
	{
		ELVONEXShopItem item = Obj(nameId, category).AddComponent<ELVONEXShopItem>();
		item.NameID = nameId;
		item.ObjectPrefab = prefab;
	}

	// A battle on tiles x = 0..3 (0 and 1 of PLAYER1, 2 and 3 of PLAYER2) with squad markers on 0 and 2
	// and a building marker on 1. Player 1 owns `knights` soldiers and `towers` towers (bought, or free
	// online), player 2 gets 8 free knights. Player 1's bar has two buttons for bomb 2, heal 3, wall 1,
	// and the save remembers wall as last chosen.
	static Scene NewScene(int knights, int towers, bool hotSeat = false, bool online = false)
	{
		// Clears everything a previous test left behind; the unique temp path below keeps save
		// files from crossing between tests.
		Host.Reset();
		Input.SetMouse(false, Vector3.zero);
		Application.SetPersistentDataPath(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "setuptests-" + System.Guid.NewGuid()));
		Scene s = new Scene();
		// A cap of 10 people per squad is why 12 owned knights place only 10 on a marker.
		// GameSpeed 1.5 is the time scale the tests expect once the battle runs.
		ELVONEXMainConfig.Get().GameplaySettings.PeopleCapPerSquad = 10;
		ELVONEXMainConfig.Get().GameplaySettings.GameSpeed = 1.5f;
		new GameObject("CYETILESMANAGER").AddComponent<ELVONEXTilesManager>();
		GameObject cam = new GameObject("Camera");
		cam.transform.position = new Vector3(0f, 0f, -10f);
		cam.AddComponent<Camera>();
		Host.SetTag(cam, "MainCamera");
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();

		GameObject holder = Obj("Prefabs", null, false);
		s.Knights = Prefab(holder, "Knights");
		GameObject person = Prefab(holder, "Person");
		// The person prefab carries its visual chain three objects deep, with the sprite renderer,
		// animator and sorter on the innermost one.
		GameObject anim = Obj("AnimPerson", Obj("AnimPersonContainer", Obj("VisualPerson", person)));
		anim.AddComponent<SpriteRenderer>();
		anim.AddComponent<Animator>();
		anim.AddComponent<ELVONEXSpriteSorter>();
		person.AddComponent<ELVONEXSquadPersonController>();
		s.Knights.AddComponent<ELVONEXSquadController>().PersonPrefab = person;
		s.Tower = Prefab(holder, "Tower");
		s.Tower.AddComponent<ELVONEXBuildingController>();
		s.Bomb = Item(holder, "bomb");
		s.Heal = Item(holder, "heal");
		s.Wall = Item(holder, "wall");
		GameObject shop = Obj("Shop");
		GameObject category = Obj("Goods", shop);
		category.AddComponent<ELVONEXShopCategory>();
		ShopItem(category, "knights", s.Knights);
		ShopItem(category, "tower", s.Tower);
		foreach (GameObject item in new[] { s.Bomb, s.Heal, s.Wall }) ShopItem(category, item.name, item);
		// The shop controller is added after its category and items exist under it.
		shop.AddComponent<ELVONEXShopController>();

		s.World = new GameObject("World").AddComponent<ELVONEXWorldController>();
		s.World.MainCamera = cam.AddComponent<ELVONEXCameraController>();
		new GameObject("CYESORTERMANAGER").AddComponent<ELVONEXSorterManager>();
		// Tiles x = 0 and 1 belong to PLAYER1, x = 2 and 3 to PLAYER2, so markers 0 and 1 are
		// player 1's and marker 2 is player 2's.
		for (int x = 0; x < 4; x++) {
			GameObject tile = new GameObject("Tile");
			tile.transform.position = new Vector3(x, 0f, 0f);
			tile.AddComponent<ELVONEXTileController>().Player = x < 2 ? ELVONEX_PLAYER.PLAYER1 : ELVONEX_PLAYER.PLAYER2;
		}
		for (int m = 0; m < 3; m++) {
			GameObject marker = new GameObject("Marker");
			marker.transform.position = new Vector3(m, 0f, 0f);
			s.Markers[m] = marker.AddComponent<ELVONEXSetupSlotController>();
		}
		// Only marker 1 takes buildings; markers 0 and 2 keep the default category, which offers
		// the knights.
		s.Markers[1].GoodsCategory = "buildings_category";

		// Created inactive so DialoguePanel is set before the dialogue's own startup runs.
		ELVONEXDialogueUI dialogue = Obj("Dialogue", null, false).AddComponent<ELVONEXDialogueUI>();
		dialogue.DialoguePanel = Obj("DialoguePanel", dialogue.gameObject, false);
		dialogue.gameObject.SetActive(true);

		GameObject ui = Obj("UI", null, false);
		s.Ui = ui.AddComponent<ELVONEXIngameUI>();
		// Sets each named public GameObject field of the in-game UI by reflection. Only GamePanel
		// and SetupPhasePanel start active. A name with no matching field makes GetField return
		// null and the SetValue call throw.
		foreach (string name in new[] { "GamePanel", "PausePanel", "SetupPhasePanel", "ChallengesBar", "PauseButton", "ExitButton", "FasterButton", "PrepareSplash", "SuccessSplash", "FailureSplash", "P1PadCursor", "P2PadCursor" }) {
			typeof(ELVONEXIngameUI).GetField(name).SetValue(s.Ui, Obj(name, ui, name == "GamePanel" || name == "SetupPhasePanel"));
		}
		// The bar stays inactive until its two buttons and three battle items are added, then is
		// switched on below.
		s.Bar = s.Ui.ItemsControllerForPlayer1 = Obj("Bar1", ui, false).AddComponent<ELVONEXItemsController>();
		for (int i = 0; i < 2; i++) {
			GameObject button = Obj("ItemButton" + i, s.Bar.gameObject);
			button.AddComponent<Button>();
			button.AddComponent<ELVONEXSetupPhaseButtonsController>().MyInventoryItemController = button.AddComponent<ELVONEXInventoryItemController>();
			s.Bar.ItemsButtons.Add(button);
		}
		// counts[i] pairs with items[i]: bomb 2, heal 3, wall 1. The first test expects {0, 3, 1}
		// after setup, once the remembered wall has taken the first button.
		int[] counts = { 2, 3, 1 };
		GameObject[] items = { s.Bomb, s.Heal, s.Wall };
		for (int i = 0; i < 3; i++) s.Bar.AvailableItemsInBattle.Add(new ELVONEXAvailableItemInfoData { ItemPrefab = items[i], BeginQuantity = counts[i] });
		s.Ui.ItemsControllerForPlayer2 = Obj("Bar2", ui).AddComponent<ELVONEXItemsController>();
		s.Bar.gameObject.SetActive(true);
		ui.SetActive(true);
		s.Pad = new GameObject("Pad").AddComponent<ELVONEXPadController>();
		Obj("Human1", s.World.gameObject).AddComponent<ELVONEXHumanArmyController>().InputController = s.Pad;
		// A second pad for PLAYER2 reads inputs prefixed "P2_", so its buttons never collide with
		// player 1's.
		if (hotSeat) {
			s.Pad2 = new GameObject("P2").AddComponent<ELVONEXPadController>();
			s.Pad2.Player = ELVONEX_PLAYER.PLAYER2;
			s.Pad2.InputPrefix = "P2_";
			Obj("Human2", s.World.gameObject).AddComponent<ELVONEXHumanArmyController>().InputController = s.Pad2;
		}

		// The remembered last choice that decides which item the bar puts on its first button.
		ELVONEXGameStateController.Get().GameState.LastChoosedItems.Add("wall");
		// Online scenes get a PhotonView and a net army controller whose waiting box the online
		// test checks is hidden once both sides are ready.
		if (online) {
			GameObject net = new GameObject("Net");
			net.AddComponent<PhotonView>();
			net.AddComponent<ELVONEXNetArmyController>().MultiWaitingBox = Obj("Waiting", ui);
		}

		GameObject panel = s.Ui.SetupPhasePanel;
		// The setup controller's object stays inactive until every field and inventory below is
		// set, then is activated last.
		GameObject go = Obj("Setup", ui, false);
		ELVONEXMainSetupPhaseController msp = s.Msp = go.AddComponent<ELVONEXMainSetupPhaseController>();
		msp.SetupPhasePanel = panel;
		msp.SetupPhaseReadyButton = Obj("Ready", panel);
		msp.SetupPhaseDescription = Obj("Description", panel);
		msp.SlotContainer = Obj("Slots", panel);
		msp.UI_SlotPrefab = Obj("Slot", msp.SlotContainer);
		// The slot prefab's Button calls its buttons controller's OnClick, so selecting a slot and
		// pressing A takes the same path as a click.
		msp.UI_SlotPrefab.AddComponent<Button>().onClick.AddListener(msp.UI_SlotPrefab.AddComponent<ELVONEXSetupPhaseButtonsController>().OnClick);
		msp.ChoiceBox = Obj("ChoiceBox", panel);
		msp.CB_Header = Obj("Header", msp.ChoiceBox).AddComponent<Text>();
		msp.SetupsInInventory = Obj("Goods", msp.ChoiceBox);
		msp.CB_ItemBoxPrefab = Obj("Good", msp.SetupsInInventory);
		msp.CB_ItemBoxPrefab.AddComponent<Button>().onClick.AddListener(msp.CB_ItemBoxPrefab.AddComponent<ELVONEXMySetupController>().OnClick);
		msp.CB_InfoBar = Obj("Info", msp.ChoiceBox);
		msp.IB_ChoosenName = Obj("Name", msp.CB_InfoBar).AddComponent<Text>();
		msp.CB_AmountBar = Obj("Amount", msp.ChoiceBox);
		msp.AB_ChoosenNumber = Obj("Number", msp.CB_AmountBar).AddComponent<Text>();
		msp.AB_MinusButton = Obj("Minus", msp.CB_AmountBar).AddComponent<Button>();
		msp.AB_PlusButton = Obj("Plus", msp.CB_AmountBar).AddComponent<Button>();
		// Online, player 1's knights come as free setup items and there are no towers; offline,
		// the campaign stock holds both knights and towers.
		if (online) {
			msp.InventoryForPlayer1.FreeItems.Add(new ELVONEXMainSetupPhaseController.ELVONEXSetupPhaseFreeItemData { NameID = "knights", QuantityToAdd = knights });
		}
		else {
			ELVONEXGameStateController.Get().CurrentCampaign.MyItems.Add(new ELVONEXMyItemState { NameID = "knights", Quantity = knights });
			ELVONEXGameStateController.Get().CurrentCampaign.MyItems.Add(new ELVONEXMyItemState { NameID = "tower", Quantity = towers });
		}
		// Player 2 always gets 8 free knights, which is why player 2's squad spawns with 8 people.
		msp.InventoryForPlayer2.FreeItems.Add(new ELVONEXMainSetupPhaseController.ELVONEXSetupPhaseFreeItemData { NameID = "knights", QuantityToAdd = 8 });
		go.SetActive(true);
		return s;
	}

	/// <summary>
	/// Looks only in the current player's slots, so it returns null for a marker that belongs to
	/// the other player or has no slot.
	/// </summary>
	static ELVONEXSetupPhaseButtonsController Slot(Scene s, int marker)
	{
		return s.Msp.GetInventoryForCurrentPlayer().AvailableSetupPhaseSlots.Find(b => b.ConnectedSetupSlotControllerFromMap == s.Markers[marker]);
	}

	/// <summary>
	/// GetComponentsInChildren without includeInactive skips inactive boxes, so only goods
	/// currently shown are returned.
	/// </summary>
	static List<GameObject> Offered(Scene s)
	{
		List<GameObject> goods = new List<GameObject>();
		foreach (ELVONEXMySetupController box in s.Msp.SetupsInInventory.GetComponentsInChildren<ELVONEXMySetupController>()) goods.Add(box.MySetupPrefab);
		return goods;
	}

	/// <summary>
	/// Returns null when the prefab is not offered in the choice box right now.
	/// </summary>
	static ELVONEXMySetupController Box(Scene s, GameObject prefab)
	{
		foreach (ELVONEXMySetupController box in s.Msp.SetupsInInventory.GetComponentsInChildren<ELVONEXMySetupController>()) {
			if (box.MySetupPrefab == prefab) return box;
		}
		return null;
	}

	// Pad A on the marker's UI slot, then on the good in the choice box: copies of prefabs whose own wiring clicks them.
	static void Pick(Scene s, int marker, GameObject prefab)
	{
		Slot(s, marker).GetComponent<Button>().Select();
		Press(s.Pad.InputPrefix + s.Pad.GetButtonString(ELVONEXPadController.PAD_BUTTON.A));
		Box(s, prefab).GetComponent<Button>().Select();
		Press(s.Pad.InputPrefix + s.Pad.GetButtonString(ELVONEXPadController.PAD_BUTTON.A));
	}

	/// <summary>
	/// Matches squads by the exact position of the marker they spawned on; Unity's Vector3 ==
	/// allows a tiny tolerance.
	/// </summary>
	static ELVONEXSquadController SquadAt(Scene s, float x)
	{
		foreach (ELVONEXSquadController squad in s.World.SquadsContainerObject.GetComponentsInChildren<ELVONEXSquadController>()) {
			if (squad.transform.position == new Vector3(x, 0f, 0f)) return squad;
		}
		return null;
	}

	[Fact]
	public void SetUp_SlotsOfferTheirCategoryAndHoldTheChoiceWhileTheGameIsPaused()
	{
		Scene s = NewScene(12, 1);
		Run(2);
		// A time scale of 0 shows the setup phase holds the game. Two slots appear because only
		// markers 0 and 1 stand on player 1's tiles.
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(2, s.Msp.InventoryForPlayer1.AvailableSetupPhaseSlots.Count);
		// The remembered wall took the first bar button, and the bomb it held went back to stock.
		Assert.Same(s.Wall, s.Bar.AllInventoryItemControllers[0].ItemPrefab);
		Assert.Same(s.Heal, s.Bar.AllInventoryItemControllers[1].ItemPrefab);
		Assert.Equal(new[] { 0, 3, 1 }, s.Bar.AvailableItemsInBattle.ConvertAll(i => i.BeginQuantity).ToArray());
		s.Ui.HidePrepareSlpash();

		// A click on the tower marker's tile through the pad's setup-phase mode, then A on the good the box focuses.
		s.Pad.SetVirtualCursorPosition(Camera.main.WorldToScreenPoint(new Vector3(1f, 0f, 0f)));
		Press(s.Pad.InputPrefix + s.Pad.GetButtonString(ELVONEXPadController.PAD_BUTTON.A));
		Assert.Same(Slot(s, 1), s.Msp.CurrentSelectedSlot);
		Assert.True(s.Markers[1].isSelected);
		Assert.True(s.Msp.ChoiceBox.activeInHierarchy);
		Assert.Equal(new List<GameObject> { s.Tower }, Offered(s));
		Press(s.Pad.InputPrefix + s.Pad.GetButtonString(ELVONEXPadController.PAD_BUTTON.A));
		Assert.Same(s.Tower, s.Markers[1].GetAssignedPrefab());
		Assert.Equal(1, s.Markers[1].GetQuantity());

		Press("Cancel");
		Assert.Null(s.Msp.CurrentSelectedSlot);
		Pick(s, 0, s.Knights);
		Assert.True(s.Msp.ChoiceBox.activeInHierarchy);
		Assert.Equal(new List<GameObject> { s.Knights }, Offered(s));
		Assert.Same(s.Knights, s.Markers[0].GetAssignedPrefab());
		// 12 knights owned and a cap of 10 put 10 on the marker and leave 2. Decreasing steps down
		// by 5: 10 → 5 on the marker and 2 + 5 = 7 back in the box.
		Assert.Equal(10, s.Markers[0].GetQuantity());
		Assert.Equal(2, Box(s, s.Knights).AvailableCount);
		s.Msp.DecreaseOnClick();
		Assert.Equal(5, s.Markers[0].GetQuantity());
		Assert.Equal(7, Box(s, s.Knights).AvailableCount);
	}

	[Fact]
	public void SetUp_WithAnEmptyStockOffersNothingAndStartsEmpty()
	{
		// With no knights or towers owned, marker 0 is hidden, a slot click opens no choice box,
		// and ready starts an empty battle at the normal speed.
		Scene s = NewScene(0, 0);
		Run(2);
		Assert.False(s.Markers[0].gameObject.activeInHierarchy);
		Slot(s, 0).OnClick();
		Run(1);
		Assert.False(s.Msp.ChoiceBox.activeInHierarchy);
		Assert.Empty(Offered(s));
		s.Ui.HidePrepareSlpash();
		s.Msp.OnReadyButtonClick();
		Run(2);
		Assert.Empty(s.World.SquadsContainerObject.GetComponentsInChildren<ELVONEXSquadController>());
		Assert.Empty(s.World.BuildingsContainerObject.GetComponentsInChildren<ELVONEXBuildingController>());
		Assert.Empty(s.World.AllSetupSlots);
		Assert.Equal(1.5f, Time.timeScale);
	}

	[Fact]
	public void ReadyAndStart_HotSeatHandsOverThenSpawnsWhatEachMarkerHolds()
	{
		Scene s = NewScene(12, 1, hotSeat: true);
		Run(2);
		s.Ui.HidePrepareSlpash();
		Pick(s, 0, s.Knights);
		Pick(s, 1, s.Tower);
		s.Msp.OnReadyButtonClick();
		// Player 1's ready hands the turn to PLAYER2 behind the prepare splash, and the game stays
		// unstarted. Player 1's bar contents, heal and wall, become the remembered choices.
		Assert.Equal(ELVONEX_PLAYER.PLAYER2, s.Msp.CurrentPlayer);
		Assert.True(s.Ui.IsPrepareSplashPanelActive());
		Assert.False(s.Msp.IsGameStarted);
		Assert.Equal(new List<string> { "heal", "wall" }, ELVONEXGameStateController.Get().GameState.LastChoosedItems);

		s.Ui.HidePrepareSlpash();
		Pick(s, 2, s.Knights);
		s.Msp.OnReadyButtonClick();
		Run(2);
		ELVONEXSquadController p1 = SquadAt(s, 0f), p2 = SquadAt(s, 2f);
		Assert.Equal(ELVONEX_PLAYER.PLAYER1, p1.Player);
		// Player 1's squad is capped at 10 of 12 knights; player 2's holds all 8 free knights.
		Assert.Equal(10, p1.People.Count);
		Assert.Equal(ELVONEX_PLAYER.PLAYER2, p2.Player);
		Assert.Equal(8, p2.People.Count);
		ELVONEXBuildingController tower = s.World.BuildingsContainerObject.GetComponentInChildren<ELVONEXBuildingController>();
		Assert.Equal(new Vector3(1f, 0f, 0f), tower.transform.position);
		Assert.Empty(s.World.AllSetupSlots);
		// A destroyed Unity object compares equal to null, so this checks that every marker was
		// removed when the battle began.
		Assert.All(s.Markers, m => Assert.True(m == null));
		Assert.Equal(1.5f, Time.timeScale);
		Assert.True(s.Ui.PauseButton.activeInHierarchy);
		Assert.True(s.Ui.FasterButton.activeInHierarchy);
		Assert.False(s.Ui.ExitButton.activeInHierarchy);
		Assert.False(s.Ui.SetupPhasePanel.activeInHierarchy);
		// The pad's cursor, hidden while the setup phase held the game, comes back with the battle.
		Assert.True(s.Ui.P1PadCursor.activeInHierarchy);
	}

	// Hot seat with a pad for each player, through the pads only: each takes its marker and the good the box focuses, gets ready,
	// then each takes hold of its own squad in the battle; so does a spare pad of player 1, made after
	// the setup controller.
	[Fact]
	public void ReadyAndStart_HotSeatPadsEachTakeHoldOfTheirSquad()
	{
		Scene s = NewScene(12, 0, hotSeat: true);
		// The spare pad is made after the setup controller and reads inputs prefixed "P3_"; it
		// belongs to player 1 by default.
		ELVONEXPadController[] pads = { s.Pad, s.Pad2, new GameObject("Spare").AddComponent<ELVONEXPadController>() };
		pads[2].InputPrefix = "P3_";
		Run(2);
		for (int p = 0; p < 2; p++) {
			// Once the prepare splash may go, A takes it away and picks the marker under the cursor.
			Run(10);
			// Player p aims at marker 2p: marker 0 for player 1, marker 2 for player 2.
			pads[p].SetVirtualCursorPosition(Camera.main.WorldToScreenPoint(s.Markers[2 * p].transform.position));
			Press(pads[p].InputPrefix + pads[p].GetButtonString(ELVONEXPadController.PAD_BUTTON.A));
			Press(pads[p].InputPrefix + pads[p].GetButtonString(ELVONEXPadController.PAD_BUTTON.A));
			// The first A dismisses the splash and selects the marker, the second takes the
			// focused good, and Y signals ready.
			Press(pads[p].InputPrefix + pads[p].GetButtonString(ELVONEXPadController.PAD_BUTTON.Y));
		}
		Assert.False(s.Ui.SetupPhasePanel.activeInHierarchy);
		for (int p = 0; p < 3; p++) {
			// p % 2 sends pads 0 and 2 to player 1's squad at x = 0 and pad 1 to player 2's squad
			// at x = 2.
			ELVONEXSquadController squad = SquadAt(s, 2 * (p % 2));
			pads[p].SetVirtualCursorPosition(Camera.main.WorldToScreenPoint(squad.transform.position));
			Input.SetButton(pads[p].InputPrefix + pads[p].GetButtonString(ELVONEXPadController.PAD_BUTTON.A), true);
			Run(1);
			// Holding A on the squad for one frame puts it under control; the release frame clears
			// the button before the next pad tries.
			Assert.True(squad.IsDuringControll);
			Input.SetButton(pads[p].InputPrefix + pads[p].GetButtonString(ELVONEXPadController.PAD_BUTTON.A), false);
			Run(1);
		}
	}

	[Fact]
	public void ReadyAndStart_OnlineWaitsForTheOpponentsReady()
	{
		// Online, 6 knights come as free items, and player 1's squad spawns at once even though
		// the battle waits.
		Scene s = NewScene(6, 0, online: true);
		Run(2);
		s.Ui.HidePrepareSlpash();
		Pick(s, 0, s.Knights);
		s.Msp.OnReadyButtonClick();
		Run(2);
		// Ready sends exactly one RPC to the other clients, and the game stays paused while
		// WaitForOpponent is set.
		SentRPC ready = Assert.Single(PhotonNetwork.Sent);
		Assert.Equal(PhotonTargets.Others, ready.Target);
		Assert.True(s.Msp.WaitForOpponent);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(6, SquadAt(s, 0f).People.Count);

		// The opponent's own ready, the same call, arrives.
		PhotonNetwork.Deliver(ready);
		Assert.False(s.Msp.WaitForOpponent);
		Assert.Equal(1.5f, Time.timeScale);
		Assert.False(s.Ui.SetupPhasePanel.activeInHierarchy);
		Assert.False(ELVONEXNetArmyController.Get().MultiWaitingBox.activeInHierarchy);
	}

	// Squads fill up to the cap and the stock and step by 5; a building slot holds one.
	[Theory]
	[InlineData(0, 12, 10, 10, 5, 7)]
	[InlineData(0, 3, 3, 3, 0, 3)]
	[InlineData(1, 2, 1, 1, 0, 2)]
	public void Amount_StaysWithinStockAndCap(int marker, int stock, int picked, int increased, int decreased, int left)
	{
		Scene s = NewScene(stock, stock);
		Run(2);
		GameObject good = marker == 0 ? s.Knights : s.Tower;
		Pick(s, marker, good);
		Assert.Equal(picked, s.Markers[marker].GetQuantity());
		s.Msp.IncreaseOnClick();
		Assert.Equal(increased, s.Markers[marker].GetQuantity());
		s.Msp.DecreaseOnClick();
		Assert.Equal(decreased, s.Markers[marker].GetQuantity());
		Assert.Equal(left, Box(s, good).AvailableCount);
	}

	// The master broadcasts a squad's bounce; the opponent's copy of the squad mirrors it.
	[Fact]
	public void DistantAttackBounce_ReachesTheOpponentThroughRPC()
	{
		Host.Reset();
		new GameObject("World").AddComponent<ELVONEXWorldController>();
		GameObject net = new GameObject("Net");
		net.AddComponent<PhotonView>();
		net.AddComponent<ELVONEXNetArmyController>();
		ELVONEXSquadController a = new GameObject("A").AddComponent<ELVONEXSquadController>();
		ELVONEXSquadController b = new GameObject("B").AddComponent<ELVONEXSquadController>();
		ELVONEXSquadController c = new GameObject("C").AddComponent<ELVONEXSquadController>();
		ELVONEXSquadDistantAttacks fromA = a.gameObject.AddComponent<ELVONEXSquadDistantAttacks>();
		PhotonNetwork.SetMasterClient(true);
		// Only starting and stopping the forced bounce send messages, so five calls on the master
		// produce two RPCs; the first carries the bouncing squad, the source's squad and the
		// target.
		b.StartForcedDistantAttackBouncing(fromA, c);
		b.BeginDuringDistantAttackBouncing(b.gameObject.AddComponent<ELVONEXSquadDistantAttacks>());
		b.NewTargetSquadForDistantAttackBouncing(c);
		b.FinishDuringDistantAttackBouncing();
		b.StopForcedDistantAttackBouncing();
		Assert.Equal(2, PhotonNetwork.Sent.Count);
		Assert.Equal(new object[] { b, a, c }, PhotonNetwork.Sent[0].Parameters);

		// As a non-master client, delivering the start message sets the source attack and both
		// targets to the received squads, and the stop message clears both targets. Neither
		// delivery sends anything further, so the count stays 2.
		PhotonNetwork.SetMasterClient(false);
		PhotonNetwork.Deliver(PhotonNetwork.Sent[0]);
		Assert.Same(fromA, b.SourceDistantAttack);
		Assert.Same(c, b.ForcedDistantTargetSquad);
		Assert.Same(c, b.CurrentDistantTargetSquad);
		PhotonNetwork.Deliver(PhotonNetwork.Sent[1]);
		Assert.Null(b.ForcedDistantTargetSquad);
		Assert.Null(b.CurrentDistantTargetSquad);
		Assert.Equal(2, PhotonNetwork.Sent.Count);
	}
}
