/*
 * Builds a small battle scene object by object and drives it from Main. Templates go under the
 * inactive Prefabs root. The world, tiles, markers, margins, in-game UI and setup-phase controller
 * are then created, most UI and setup objects being given their fields while still inactive. Run
 * steps frames through Host, while Press, Pick and direct input calls act as the two players.
 * After each stage Main prints what it reads back from the game objects: combined tile sprites,
 * margins, setup state, the cursor tile and squad banners.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The start: plays the engine's part for one small battle scene built from the game's own classes.
// The map is 4 x 2 tiles: grass along the bottom, walls and water above; x 0..1 are PLAYER1's, x 2..3 PLAYER2's.
public static class Program
{
	/// <summary>
	/// Parent of the knights and margin templates. Main deactivates it before KnightsPrefab and
	/// MarginPrefab add children, so the templates stay inactive in the hierarchy and their
	/// components do not wake; they are only handed to game fields.
	/// </summary>
	static GameObject Prefabs;

	/// <summary>
	/// Calls Host.Frame once per frame with a step of 0.02. A zero or negative count runs nothing,
	/// which is why Run(150 - Host.FrameCount) is a no-op if frame 150 has already passed.
	/// </summary>
	static void Run(int frames)
	{
		for (int i = 0; i < frames; i++) Host.Frame(0.02f);
	}

	/// <summary>
	/// Holds the player 1 button for exactly one frame, then releases it for one frame, so input
	/// polled each frame sees a down edge followed by an up edge. For example, Press("Start") sets
	/// "P1_Start". Each call costs two frames.
	/// </summary>
	static void Press(string button)
	{
		Input.SetButton("P1_" + button, true);
		Run(1);
		Input.SetButton("P1_" + button, false);
		Run(1);
	}

	/// <summary>
	/// The RectTransform makes the object usable as UI. Parenting without keeping world position
	/// keeps the local layout. Passing active false lets the caller set fields before any component
	/// on it wakes.
	/// </summary>
	static GameObject Obj(string name, GameObject parent = null, bool active = true)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent) go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}

	static GameObject Child(string name, GameObject parent)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// A tile as the level holds it: the root named by its type, a sorted "Sprite" child that
	// combines its quarters from the neighbours (water has one plain sprite).
	static ELVONEXTileController Tile(string type, int x, int y)
	{
		// The root stays inactive until every component below has its fields, so the tile and
		// combine components wake with them set.
		GameObject root = new GameObject(type);
		root.SetActive(false);
		root.transform.position = new Vector3(x, y, 0);
		GameObject sprite = Child("Sprite", root);
		sprite.AddComponent<SpriteRenderer>().sprite = Host.CreateSprite(type);
		sprite.AddComponent<ELVONEXSpriteSorter>();
		// Water gets no quarter renderers, so the printout shows its single sprite and sorting
		// order instead.
		if (type != "Water") {
			ELVONEXTileCombine combine = sprite.AddComponent<ELVONEXTileCombine>();
			combine.MainGameObject = root;
			combine.TileTypeName = type;
			combine.SpriteRendererTL = Child("TL", sprite).AddComponent<SpriteRenderer>();
			combine.SpriteRendererTR = Child("TR", sprite).AddComponent<SpriteRenderer>();
			combine.SpriteRendererBL = Child("BL", sprite).AddComponent<SpriteRenderer>();
			combine.SpriteRendererBR = Child("BR", sprite).AddComponent<SpriteRenderer>();
		}
		ELVONEXTileController tile = root.AddComponent<ELVONEXTileController>();
		tile.Player = x < 2 ? ELVONEX_PLAYER.PLAYER1 : ELVONEX_PLAYER.PLAYER2;
		tile.IsWater = type == "Water";
		// The chained assignment gives both flags the same value, so only walls are closed.
		tile.Enterable = tile.IsRealEnterable = type != "Wall";
		// Activated last, after Player, IsWater and the enterable flags are set.
		root.SetActive(true);
		return tile;
	}

	/// <summary>
	/// Appends a sprite container for one tile type to the config, with the sprites in argument
	/// order. Main registers every container before the first tile is built.
	/// </summary>
	static void Combine(string type, params string[] sprites)
	{
		ELVONEXSpriteCombineContainer container = new ELVONEXSpriteCombineContainer();
		container.TypeName = type;
		foreach (string name in sprites) container.SpritesContainer.Add(Host.CreateSprite(name));
		ELVONEXMainConfig.Get().GraphicsSettings.SpritesCombineContainers.Add(container);
	}

	static string Name(SpriteRenderer r)
	{
		// "-" marks a renderer with no sprite, so empty quarters stay visible in the printout.
		return r.sprite ? r.sprite.name : "-";
	}

	// The knights' squad prefab: its banner is a child, its soldiers come from the person prefab.
	static GameObject KnightsPrefab()
	{
		// The soldier template nests its animated sprite four levels deep: Person, VisualPerson,
		// AnimPersonContainer, AnimPerson.
		GameObject person = Child("Person", Prefabs);
		GameObject anim = Child("AnimPerson", Child("AnimPersonContainer", Child("VisualPerson", person)));
		anim.AddComponent<SpriteRenderer>().sprite = Host.CreateSprite("knight");
		anim.AddComponent<Animator>();
		anim.AddComponent<ELVONEXSpriteSorter>();
		person.AddComponent<ELVONEXSquadPersonController>();
		GameObject knights = Child("Knights", Prefabs);
		GameObject banner = Child("Banner", knights);
		GameObject visual = Child("Visual", banner);
		visual.AddComponent<SpriteRenderer>();
		// PrintBanners reads the banner's soldier count from this TextMesh through SquadFlag.
		Child("Count", visual).AddComponent<TextMesh>();
		ELVONEXSquadController squad = knights.AddComponent<ELVONEXSquadController>();
		squad.PersonPrefab = person;
		squad.SquadFlag = banner.AddComponent<ELVONEXSquadFlag>();
		squad.SquadFlag.VisualPartsObject = visual;
		return knights;
	}

	static GameObject MarginPrefab()
	{
		GameObject margin = Child("Margin", Prefabs);
		margin.AddComponent<SpriteRenderer>();
		margin.AddComponent<ELVONEXSpriteSorter>();
		Child("Side", margin).AddComponent<SpriteRenderer>();
		GameObject mirror = Child("SpriteToMirror", margin);
		// The mirror sits 0.3 above the margin. The margin printout reports its world y whenever
		// it is shown.
		mirror.transform.localPosition = new Vector3(0, 0.3f, 0);
		mirror.AddComponent<SpriteRenderer>();
		margin.AddComponent<ELVONEXMarginTile>();
		return margin;
	}

	// The UI slot of a marker, then the good in the choice box: the player's two clicks.
	static void Pick(ELVONEXMainSetupPhaseController msp, ELVONEXSetupSlotController marker, GameObject good)
	{
		// First click: the current player's inventory slot whose map marker is this marker. The
		// marker must already have a slot in that inventory.
		msp.GetInventoryForCurrentPlayer().AvailableSetupPhaseSlots.Find(b => b.ConnectedSetupSlotControllerFromMap == marker).GetComponent<Button>().onClick.Invoke();
		// A frame passes between the two clicks, as it would between a player's clicks.
		Run(1);
		foreach (ELVONEXMySetupController box in msp.SetupsInInventory.GetComponentsInChildren<ELVONEXMySetupController>()) {
			// Each good box whose prefab matches is clicked, so duplicate boxes would each receive
			// a click.
			if (box.MySetupPrefab == good) box.GetComponent<Button>().onClick.Invoke();
		}
		Run(1);
		// Reads back what the two clicks assigned to the marker: its quantity and prefab name.
		Console.WriteLine("  " + msp.CurrentPlayer + " picks " + marker.GetQuantity() + " " + marker.GetAssignedPrefab().name + " for the marker at " + marker.transform.position);
	}

	static void PrintSetup(string when, ELVONEXWorldController world, ELVONEXIngameUI ui)
	{
		Console.WriteLine("Setup phase " + when + ": timeScale " + Time.timeScale + ", markers left " + world.AllSetupSlots.Count
			+ ", setup panel " + ui.SetupPhasePanel.activeInHierarchy + ", pause button " + ui.PauseButton.activeInHierarchy);
	}

	static void PrintBanners(ELVONEXWorldController world)
	{
		foreach (ELVONEXSquadController squad in world.AllSquads) {
			Console.WriteLine("  " + squad.Player + " squad at " + squad.transform.position + ": " + squad.People.Count + " soldiers, banner shows "
				+ squad.SquadFlag.GetComponentInChildren<TextMesh>().text + " at " + squad.SquadFlag.transform.position);
		}
	}

	static Vector3 CursorTile(ELVONEXIngameUI ui)
	{
		// The pad cursor is a UI object, so its position is treated as a screen point. The main
		// camera turns it into a world point, which is then snapped to the tile grid.
		return ELVONEXWorldController.Get().SnapToTileGrid(Camera.main.ScreenToWorldPoint(ui.P1PadCursor.transform.position));
	}

	public static void Main()
	{
		Host.Reset();
		// A new folder under the temp path for each run, named by a fresh GUID. The game state
		// controller therefore finds no GameState.json and keeps its defaults.
		Application.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "example-save-" + Guid.NewGuid().ToString("N")));
		Input.SetMouse(false, Vector3.zero);
		// With both probabilities at 0, the explode-on-die branches cannot be chosen.
		ELVONEXMainConfig.Get().GraphicsSettings.ExplodeDieAnimationProbability = 0;
		ELVONEXMainConfig.Get().GraphicsSettings.ExplodeDieAnimAfterHitGroundProbability = 0;
		Combine("Grass", "Single", "FTLB", "FTB", "FTLR", "TL_FIX", "TTR", "BLL", "BR");
		Combine("Wall", "FTLB", "FTBR");
		Prefabs = new GameObject("Prefabs");
		// Deactivated before any template is parented, so no template component wakes.
		Prefabs.SetActive(false);
		GameObject knights = KnightsPrefab();

		// Shop: the knights good the setup phase offers.
		GameObject shop = Obj("Shop");
		// The good sits two levels down, Shop/Squads/knights, and its parent holds the category.
		ELVONEXShopItem knightsGood = Obj("knights", Obj("Squads", shop)).AddComponent<ELVONEXShopItem>();
		knightsGood.transform.parent.gameObject.AddComponent<ELVONEXShopCategory>();
		knightsGood.NameID = "knights";
		knightsGood.ObjectPrefab = knights;
		shop.AddComponent<ELVONEXShopController>();

		// Camera, world, managers, tiles, markers and the margins around them.
		GameObject cam = new GameObject("Camera");
		// An orthographic size of 1.5 shows 3 world units of height, centred at x 1 over the 4 x 2
		// map.
		cam.transform.position = new Vector3(1, 0, -10);
		cam.AddComponent<Camera>().orthographicSize = 1.5f;
		// The tag lets Camera.main find this camera, which CursorTile relies on.
		Host.SetTag(cam, "MainCamera");
		ELVONEXWorldController world = new GameObject("World").AddComponent<ELVONEXWorldController>();
		world.MainCamera = cam.AddComponent<ELVONEXCameraController>();
		new GameObject("CYESORTERMANAGER").AddComponent<ELVONEXSorterManager>();
		new GameObject("CYETILESMANAGER").AddComponent<ELVONEXTilesManager>();
		string[] top = { "Wall", "Wall", "Water", "Grass" };
		List<ELVONEXTileController> tiles = new List<ELVONEXTileController>();
		// Each column adds its bottom tile and then its top tile, giving 8 tiles in that order.
		// For example, x = 2 adds Grass at (2,0) and then Water at (2,1).
		for (int x = 0; x < 4; x++) {
			tiles.Add(Tile("Grass", x, 0));
			tiles.Add(Tile(top[x], x, 1));
		}
		ELVONEXSetupSlotController[] markers = new ELVONEXSetupSlotController[2];
		for (int m = 0; m < 2; m++) {
			GameObject marker = new GameObject("Marker");
			// Marker 0 lands at (0,0) on PLAYER1 grass and marker 1 at (3,0) on PLAYER2 grass.
			marker.transform.position = new Vector3(m * 3, 0, 0);
			markers[m] = marker.AddComponent<ELVONEXSetupSlotController>();
		}
		new GameObject("Margins").AddComponent<ELVONEXMarginGenerator>().MarginPrefabObject = MarginPrefab();

		// In-game UI with its panels, item bars, dialogue and the pause button's onClick.
		ELVONEXDialogueUI dialogue = Obj("Dialogue", null, false).AddComponent<ELVONEXDialogueUI>();
		dialogue.DialoguePanel = Obj("DialoguePanel", dialogue.gameObject, false);
		// Activated only after DialoguePanel is set, since the dialogue's Update reads that panel
		// every frame.
		dialogue.gameObject.SetActive(true);
		GameObject canvas = Obj("IngameUI", null, false);
		ELVONEXIngameUI ui = canvas.AddComponent<ELVONEXIngameUI>();
		foreach (string name in new[] { "GamePanel", "PausePanel", "SetupPhasePanel", "ChallengesBar", "ExitButton", "FasterButton", "PrepareSplash", "SuccessSplash", "FailureSplash", "P1PadCursor", "P2PadCursor" }) {
			// Sets each public field of the same name by reflection. Only GamePanel and
			// SetupPhasePanel start active.
			typeof(ELVONEXIngameUI).GetField(name).SetValue(ui, Obj(name, canvas, name == "GamePanel" || name == "SetupPhasePanel"));
		}
		ui.PauseButton = Obj("PauseButton", ui.GamePanel);
		ui.PauseButton.AddComponent<Button>().onClick.AddListener(ui.OnIngameMenuShow);
		ui.ItemsControllerForPlayer1 = Obj("Bar1", canvas).AddComponent<ELVONEXItemsController>();
		ui.ItemsControllerForPlayer2 = Obj("Bar2", canvas).AddComponent<ELVONEXItemsController>();
		// The canvas wakes only once all panels, the pause button and both item bars are assigned.
		canvas.SetActive(true);
		new GameObject("EventSystem").AddComponent<EventSystem>();

		// Hot seat: player 1 on the pad, player 2 on another input.
		ELVONEXPadController pad = new GameObject("Pad").AddComponent<ELVONEXPadController>();
		pad.GamepadType = ELVONEXPadController.EGamepadType.XBOX360;
		Obj("Human1", world.gameObject).AddComponent<ELVONEXHumanArmyController>().InputController = pad;
		ELVONEXInputController p2 = new GameObject("P2Input").AddComponent<ELVONEXInputController>();
		p2.Player = ELVONEX_PLAYER.PLAYER2;
		Obj("Human2", world.gameObject).AddComponent<ELVONEXHumanArmyController>().InputController = p2;

		// Setup phase: player 1 owns 6 knights from the save, player 2 gets 4 free ones.
		ELVONEXGameStateController.Get().CurrentCampaign.MyItems.Add(new ELVONEXMyItemState { NameID = "knights", Quantity = 6 });
		GameObject panel = ui.SetupPhasePanel;
		GameObject setup = Obj("Setup", canvas, false);
		ELVONEXMainSetupPhaseController msp = setup.AddComponent<ELVONEXMainSetupPhaseController>();
		msp.SetupPhasePanel = panel;
		msp.SetupPhaseReadyButton = Obj("Ready", panel);
		msp.SetupPhaseDescription = Obj("Description", panel);
		msp.SlotContainer = Obj("Slots", panel);
		msp.UI_SlotPrefab = Obj("Slot", msp.SlotContainer);
		// The slot template's Button calls the OnClick of the controller added alongside it. Pick
		// triggers this through the button.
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
		// Player 2 owns no knights in the save, so this free entry supplies them.
		msp.InventoryForPlayer2.FreeItems.Add(new ELVONEXMainSetupPhaseController.ELVONEXSetupPhaseFreeItemData { NameID = "knights", QuantityToAdd = 4 });
		setup.SetActive(true);

		// Two frames let the newly activated objects wake and run their first updates.
		Run(2);
		Console.WriteLine("World: " + world.AllTiles.Count + " tiles, bounds " + world.GlobalBounds.min + " .. " + world.GlobalBounds.max);
		Console.WriteLine("Tiles combined:");
		foreach (ELVONEXTileController tile in tiles) {
			ELVONEXTileCombine combine = tile.GetComponentInChildren<ELVONEXTileCombine>();
			// Three cases. With no combine component, the tile shows its main sprite and sorting
			// order. With the main renderer still enabled, that sprite is shown. Otherwise the
			// four quarters are listed as TL TR BL BR.
			string shown = !combine ? Name(tile.TileSpriteRender) + " (no combine, sorting order " + tile.TileSpriteRender.sortingOrder + ")"
				: tile.TileSpriteRender.enabled ? Name(tile.TileSpriteRender)
				: "quarters " + Name(combine.SpriteRendererTL) + " " + Name(combine.SpriteRendererTR) + " " + Name(combine.SpriteRendererBL) + " " + Name(combine.SpriteRendererBR);
			Console.WriteLine("  " + tile.name + " " + tile.transform.position + " " + tile.Player + ": " + shown);
		}
		List<string> topRow = new List<string>();
		foreach (ELVONEXMarginTile margin in world.TopMarginTiles) {
			Transform mirror = margin.transform.Find("SpriteToMirror");
			topRow.Add("x " + margin.transform.position.x + (mirror.GetComponent<SpriteRenderer>().enabled ? " (mirror shown at y " + mirror.position.y.ToString("0.##") + ")" : ""));
		}
		// Indexing TopMarginTiles[0] requires at least one top margin tile.
		Console.WriteLine("Margins: " + world.transform.Find("MarginsContainer").childCount + " built, top row at y " + world.TopMarginTiles[0].transform.position.y + ": " + string.Join(", ", topRow));
		PrintSetup("before ready", world, ui);
		Console.WriteLine("  prepare splash " + ui.IsPrepareSplashPanelActive() + ", current player " + msp.CurrentPlayer);

		// Player 1 closes the splash with B, picks knights and is ready; then player 2 does the same.
		Press("B");
		Run(30);
		Console.WriteLine("  prepare splash " + ui.IsPrepareSplashPanelActive() + " after B on the pad, ready button shown " + msp.SetupPhaseReadyButton.activeInHierarchy);
		Pick(msp, markers[0], knights);
		msp.OnReadyButtonClick();
		Console.WriteLine("  ready: current player " + msp.CurrentPlayer + ", prepare splash " + ui.IsPrepareSplashPanelActive());
		Run(30);
		// Player 2 closes the splash by calling the UI handler directly rather than through the
		// pad.
		ui.OnPrepareSplashButtonThingyClick();
		Pick(msp, markers[1], knights);
		msp.OnReadyButtonClick();
		Run(2);
		PrintSetup("after ready", world, ui);
		Console.WriteLine("  spawned:");
		PrintBanners(world);

		// The battle runs; on the pad Start pauses and resumes, then a stick tap moves the cursor one tile.
		Run(20);
		Console.WriteLine("Pad: cursor visible " + ui.P1PadCursor.activeInHierarchy + " on tile " + CursorTile(ui));
		Press("Start");
		Console.WriteLine("  Start: paused " + ui.IsPausePanelActive() + ", timeScale " + Time.timeScale);
		Press("Start");
		Console.WriteLine("  Start: paused " + ui.IsPausePanelActive() + ", timeScale " + Time.timeScale + ", cursor visible " + ui.P1PadCursor.activeInHierarchy);
		// Full right on the stick for one frame, then centred, as a single tap.
		Input.SetAxis("P1_LS X Axis", 1f);
		Run(1);
		Input.SetAxis("P1_LS X Axis", 0f);
		Run(1);
		Console.WriteLine("  stick right: cursor on tile " + CursorTile(ui));

		// Mid-way one of player 2's soldiers dies, and the banner follows.
		Run(150 - Host.FrameCount);
		Console.WriteLine("Banners at frame " + Host.FrameCount + ":");
		PrintBanners(world);
		// Takes the first soldier of the first PLAYER2 squad in AllSquads.
		ELVONEXSquadPersonController dead = world.AllSquads.Find(s => s.Player == ELVONEX_PLAYER.PLAYER2).People[0];
		dead.SetIsDie(true);
		Console.WriteLine("One PLAYER2 soldier killed at frame " + Host.FrameCount);
		Run(300 - Host.FrameCount);
		Console.WriteLine("Banners at frame " + Host.FrameCount + ":");
		PrintBanners(world);
		// A destroyed object tests false, so the message switches to "is gone".
		Console.WriteLine("Frames run: " + Host.FrameCount + "; the dead soldier " + (dead ? "lies at " + dead.transform.position : "is gone"));
		Host.Quit();
	}
}
