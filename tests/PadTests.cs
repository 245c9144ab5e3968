/*
 * Tests the player 1 gamepad controller by faking Input buttons and axes named "P1_" plus a
 * layout's input name, then stepping Host.Frame by 0.1 s. The tests cover how each pad type and
 * platform maps buttons and axes, and how the pad moves the EventSystem selection and clicks
 * buttons in menus and in stacked modal windows. They also cover how it steers a tile cursor in
 * battles and on the story map. Each test calls Host.Reset first and builds its objects with the
 * helpers below. Pad then creates the EventSystem and the controller and empties the shared Clicks
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using PB = ELVONEXPadController.PAD_BUTTON;
using PA = ELVONEXPadController.PAD_AXIS;
using PT = ELVONEXPadController.EGamepadType;

public class PadTests {
	/// <summary>
	/// Holds the names of clicked buttons in click order. Listeners added by Btn append to it, and
	/// only Pad empties it, so every assert on it relies on Pad having run in the same test.
	/// </summary>
	static List<string> Clicks = new List<string>();

	static GameObject Obj(string name, bool active = true, GameObject parent = null) {
		GameObject go = new GameObject(name, typeof(RectTransform));
		// worldPositionStays is false, so the new object keeps local position zero and sits
		// exactly on its parent.
		if (parent) go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}

	static Button Btn(string name, GameObject parent, float x = 0f, float y = 0f) {
		GameObject go = Obj(name, true, parent);
		// Set after parenting, so x and y are world positions, which is what selectable navigation
		// and the pad cursor compare.
		go.transform.position = new Vector3(x, y, 0f);
		Button b = go.AddComponent<Button>();
		b.onClick.AddListener(() => Clicks.Add(name));
		return b;
	}

	// Player 1's pad, an Xbox 360 pad off macOS, as the scene's EventSystem sees it.
	static ELVONEXPadController Pad() {
		Clicks.Clear();
		new GameObject("EventSystem").AddComponent<EventSystem>();
		ELVONEXPadController pad = new GameObject("Pad").AddComponent<ELVONEXPadController>();
		pad.GamepadType = PT.XBOX360;
		return pad;
	}

	static void Frames(int n) { for (int i = 0; i < n; i++) Host.Frame(0.1f); }
	/// <summary>
	/// Press and Axis each take two frames, one with the input held and one after it is released,
	/// so the down edge and the up edge each fall in a frame of their own.
	/// </summary>
	static void Press(string button) { Input.SetButton("P1_" + button, true); Frames(1); Input.SetButton("P1_" + button, false); Frames(1); }
	static void Axis(string axis, float value) { Input.SetAxis("P1_" + axis, value); Frames(1); Input.SetAxis("P1_" + axis, 0f); Frames(1); }
	static string Selected() { GameObject go = EventSystem.current.currentSelectedGameObject; return go ? go.name : null; }

	/// <summary>
	/// Lays out unit tiles for x from minX to maxX and y from -rows to rows, so World(false, -1, 1)
	/// gives 9 tiles. It also adds a tagged main camera at z -10 and a world controller.
	/// </summary>
	static ELVONEXWorldController World(bool storyMap, int minX, int maxX, int rows = 1) {
		new GameObject("CYETILESMANAGER").AddComponent<ELVONEXTilesManager>();
		GameObject cam = new GameObject("Camera");
		cam.transform.position = new Vector3(0f, 0f, -10f);
		cam.AddComponent<Camera>();
		Host.SetTag(cam, "MainCamera");
		GameObject wgo = new GameObject("World");
		// Kept inactive until the camera and the optional story map controller are assigned, so
		// both are in place when the world object becomes active.
		wgo.SetActive(false);
		ELVONEXWorldController world = wgo.AddComponent<ELVONEXWorldController>();
		world.MainCamera = cam.AddComponent<ELVONEXCameraController>();
		if (storyMap) world.StoryMapController = wgo.AddComponent<ELVONEXStoryMapController>();
		wgo.SetActive(true);
		for (int x = minX; x <= maxX; x++) {
			for (int y = -rows; y <= rows; y++) {
				GameObject tile = new GameObject("Tile");
				tile.transform.position = new Vector3(x, y, 0f);
				tile.AddComponent<ELVONEXTileController>();
			}
		}
		return world;
	}

	static ELVONEXSquadController Squad(int x, int y, ELVONEX_PLAYER player = ELVONEX_PLAYER.PLAYER1) {
		GameObject go = new GameObject("Squad");
		go.transform.position = new Vector3(x, y, 0f);
		ELVONEXSquadController squad = go.AddComponent<ELVONEXSquadController>();
		// Disabled so that only its tile registration and selection state matter, not its own
		// updates.
		squad.enabled = false;
		squad.Player = player;
		// Needs the tiles from World, so World must be built before any Squad.
		squad.SquadTile = ELVONEXWorldController.Get().GetTileControllerAt(go.transform.position);
		squad.SquadTile.SquadsList.Add(squad);
		return squad;
	}

	static ELVONEXStoryMapUI StoryMapUI() {
		GameObject ui = Obj("StoryMapUI");
		ELVONEXStoryMapUI sm = ui.AddComponent<ELVONEXStoryMapUI>();
		// The cursor starts hidden; the tests show the UI places and shows it over the current
		// squad.
		sm.PadCursor = Obj("MapCursor", false, ui);
		sm.GamePanel = Obj("Game", true, ui);
		sm.PausePanel = Obj("Pause", false, ui);
		sm.BattlePanel = Obj("BattlePanel", false, ui);
		return sm;
	}

	static ELVONEXIngameUI IngameUI() {
		GameObject ui = Obj("IngameUI");
		ELVONEXIngameUI ig = ui.AddComponent<ELVONEXIngameUI>();
		ig.GamePanel = Obj("GamePanel", true, ui);
		ig.PausePanel = Obj("PausePanel", false, ui);
		ig.PrepareSplash = Obj("PrepareSplash", false, ui);
		ig.SuccessSplash = Obj("SuccessSplash", false, ui);
		ig.FailureSplash = Obj("FailureSplash", false, ui);
		ig.P1PadCursor = Obj("P1PadCursor", false, ui);
		ig.PauseButton = Btn("Pause", ig.GamePanel).gameObject;
		ig.ExitButton = Btn("Exit", ig.GamePanel, 50f).gameObject;
		ig.FasterButton = Obj("Faster", true, ig.GamePanel);
		return ig;
	}

	static Vector2 CursorTile(GameObject cursor) {
		// The cursor's position is in screen space. It goes through the main camera back into the
		// world and is rounded to the nearest whole tile.
		Vector3 w = Camera.main.ScreenToWorldPoint(cursor.transform.position);
		return new Vector2(Mathf.RoundToInt(w.x), Mathf.RoundToInt(w.y));
	}

	[Theory]
	[InlineData(PT.XBOX360, RuntimePlatform.LinuxPlayer, PB.START, "Start", true)]
	[InlineData(PT.XBOX360, RuntimePlatform.LinuxPlayer, PB.LB, "LB", true)]
	[InlineData(PT.XBOX360, RuntimePlatform.OSXPlayer, PB.A, "16", true)]
	[InlineData(PT.XBOX360, RuntimePlatform.OSXEditor, PB.START, "RS", true)]
	[InlineData(PT.GENERIC, RuntimePlatform.LinuxPlayer, PB.X, "Y", true)]
	[InlineData(PT.GENERIC, RuntimePlatform.LinuxPlayer, PB.RB, "Start", true)]
	[InlineData(PT.AMAZON_TV, RuntimePlatform.LinuxPlayer, PB.A, "A", false)]
	public void PadButtonsReadTheirLayoutsInputName(PT type, RuntimePlatform platform, PB button, string inputName, bool mapped) {
		Host.Reset();
		Application.SetPlatform(platform);
		ELVONEXPadController pad = Pad();
		pad.GamepadType = type;
		// Holds the mapped input name for one frame and then releases it. The press frame must
		// read as down and held, and the release frame as up. AMAZON_TV's A does not answer to
		// "A", so all three reads are false.
		Input.SetButton("P1_" + inputName, true);
		Frames(1);
		Assert.Equal(mapped, pad.GetButtonDown(button));
		Assert.Equal(mapped, pad.GetButton(button));
		Input.SetButton("P1_" + inputName, false);
		Frames(1);
		Assert.Equal(mapped, pad.GetButtonUp(button));
		Assert.False(pad.GetButton(button));
	}

	[Theory]
	[InlineData(PT.GENERIC, RuntimePlatform.LinuxPlayer, PA.D_X_AXIS, "RS Y Axis", 1f, 1f)]
	[InlineData(PT.AMAZON_TV, RuntimePlatform.LinuxPlayer, PA.D_Y_AXIS, "D-Pad X Axis", 1f, -1f)]
	[InlineData(PT.XBOX360, RuntimePlatform.LinuxPlayer, PA.RT, "RT", 0.5f, 0.5f)]
	[InlineData(PT.XBOX360, RuntimePlatform.OSXPlayer, PA.LT, "RS Y Axis", 0.6f, 0.8f)]
	[InlineData(PT.XBOX360, RuntimePlatform.OSXPlayer, PA.LT, "RS Y Axis", 0.5f, 0f)]
	[InlineData(PT.XBOX360, RuntimePlatform.OSXPlayer, PA.TRIGGERS, "Triggers", 1f, 0f)]
	public void PadAxesReadTheirLayoutsInputNameAndScale(PT type, RuntimePlatform platform, PA axis, string inputName, float raw, float expected) {
		Host.Reset();
		Application.SetPlatform(platform);
		ELVONEXPadController pad = Pad();
		pad.GamepadType = type;
		// No frame is stepped, so GetAxis reads Input at call time. The cases show per-layout
		// remapping. AMAZON_TV flips the sign. On macOS, Xbox LT turns 0.6 into 0.8 but 0.5 into
		// 0, and TRIGGERS reads 0 from a raw 1.
		Input.SetAxis("P1_" + inputName, raw);
		Assert.Equal(expected, pad.GetAxis(axis), 4);
	}

	[Fact]
	public void MacXboxDPadIsRebuiltFromButtons() {
		Host.Reset();
		Application.SetPlatform(RuntimePlatform.OSXPlayer);
		ELVONEXPadController pad = Pad();
		// On macOS the Xbox d-pad is built from buttons. "Start" alone reads -1 on X, adding "LS"
		// cancels it to 0, and "RB" gives 1 on Y, all without a frame between.
		Input.SetButton("P1_Start", true);
		Assert.Equal(-1f, pad.GetAxis(PA.D_X_AXIS));
		Input.SetButton("P1_LS", true);
		Assert.Equal(0f, pad.GetAxis(PA.D_X_AXIS));
		Input.SetButton("P1_RB", true);
		Assert.Equal(1f, pad.GetAxis(PA.D_Y_AXIS));
	}

	[Fact]
	public void MainMenuAndMessageBoxTakeThePadFromTheStart() {
		Host.Reset();
		GameObject canvas = Obj("Canvas");
		ELVONEXMainMenuUI menu = canvas.AddComponent<ELVONEXMainMenuUI>();
		menu.MainPanel = menu.CurrentPanel = Obj("Main", true, canvas);
		Btn("Play", menu.MainPanel);
		Button battles = Btn("Battles", menu.MainPanel, 100f);
		menu.MultiChooseBattlePanel = Obj("Choose", false, canvas);
		menu.MCBP_PrevBattleButton = Btn("Prev", menu.MultiChooseBattlePanel, 0f, 50f);
		menu.MCBP_NextBattleButton = Btn("Next", menu.MultiChooseBattlePanel, 100f, 50f);
		menu.CreditsPanel = Obj("Credits", false, canvas);
		menu.PadCursor = Obj("MenuCursor", true, canvas);
		battles.onClick.AddListener(() => menu.OnOpenPanelButtonClick(menu.MultiChooseBattlePanel));
		GameObject box = Obj("Box", false, canvas);
		ELVONEXGenericMessageBox msg = box.AddComponent<ELVONEXGenericMessageBox>();
		msg.YesButton = Btn("Yes", box, 0f, -50f);
		msg.YesButton.onClick.AddListener(() => box.SetActive(false));
		ELVONEXPadController pad = Pad();

		// One frame with nothing selected is enough for the menu to select the first button of its
		// panel, Play.
		Frames(1);
		Assert.Equal("Play", Selected());
		Axis("LS X Axis", 1f);
		Assert.Equal("Battles", Selected());
		// The cursor follows the selection to Battles' x of 100.
		Assert.Equal(100f, menu.PadCursor.transform.position.x);
		Press("A");
		Assert.Same(menu.MultiChooseBattlePanel, menu.CurrentPanel);
		Assert.Equal("Prev", Selected());
		// RB clicks Next even though Prev is selected. B then returns to the main panel without
		// adding a click.
		Press("RB");
		Press("B");
		Assert.Same(menu.MainPanel, menu.CurrentPanel);
		Assert.Equal(new[] { "Battles", "Next" }, Clicks.ToArray());

		box.SetActive(true);
		Frames(1);
		// While the box is open nothing is selected at first. A stick move followed by A then
		// clicks Yes, the box's only button, whose listener hides the box.
		Assert.Null(Selected());
		Axis("LS X Axis", 1f);
		Press("A");
		Assert.False(box.activeInHierarchy);
		Assert.Equal(new[] { "Battles", "Next", "Yes" }, Clicks.ToArray());
	}

	[Fact]
	public void StickAutoRepeatsAfterAHoldWhileTheDPadStepsOnEachChange() {
		Host.Reset();
		GameObject canvas = Obj("Canvas");
		for (int i = 0; i < 5; i++) Btn("B" + i, canvas, i * 100f);
		ELVONEXPadController pad = Pad();
		EventSystem.current.SetSelectedGameObject(GameObject.Find("B0"));
		Frames(1);
		Input.SetAxis("P1_LS X Axis", 1f);
		Frames(1);
		Assert.Equal("B1", Selected());
		Frames(1);
		Assert.Equal("B1", Selected());
		// The held stick gives one step at once, none on the next frame, and a repeat within the
		// three frames after that, so B1 becomes B2.
		Frames(3);
		Assert.Equal("B2", Selected());
		Input.SetAxis("P1_LS X Axis", 0f);
		Frames(1);
		// The stick is released first so that it adds no steps. Each d-pad Axis call changes the
		// value twice, from 1 to 0, and steps once per push: B2, then B3, then B4.
		Axis("D-Pad X Axis", 1f);
		Axis("D-Pad X Axis", 1f);
		Assert.Equal("B4", Selected());
	}

	[Fact]
	public void OnlyTheTopmostModalLayerTakesThePad() {
		Host.Reset();
		GameObject canvas = Obj("Canvas");
		GameObject fade = Obj("Fade", true, canvas);
		fade.AddComponent<ELVONEXLoadingScreenUI>().FadeImage = fade.AddComponent<Image>();
		GameObject lockGo = Obj("Locker", true, canvas);
		lockGo.AddComponent<ELVONEXGenericUILocker>();
		GameObject box = Obj("Box", true, canvas);
		ELVONEXGenericMessageBox msg = box.AddComponent<ELVONEXGenericMessageBox>();
		msg.NoButton = Btn("No", box);
		msg.NoButton.onClick.AddListener(() => box.SetActive(false));
		GameObject prem = Obj("Premium", false, canvas);
		ELVONEXPremiumSummaryMessage premium = prem.AddComponent<ELVONEXPremiumSummaryMessage>();
		premium.NoButton = Btn("PremiumNo", prem);
		premium.NoButton.onClick.AddListener(() => prem.SetActive(false));
		premium.NextPageButton = Btn("NextPage", prem);
		premium.Pages = new List<GameObject> { Obj("Page0", true, prem), Obj("Page1", false, prem) };
		prem.SetActive(true);
		GameObject hint = Obj("Hint", true, canvas);
		hint.AddComponent<ELVONEXHintBox>().IGetItButton = Btn("IGetIt", hint);
		hint.GetComponent<ELVONEXHintBox>().IGetItButton.onClick.AddListener(() => hint.SetActive(false));
		GameObject dlg = Obj("Dialogue", true, canvas);
		ELVONEXDialogueUI dialogue = dlg.AddComponent<ELVONEXDialogueUI>();
		dialogue.DialoguePanel = Obj("Panel", true, dlg);
		dialogue.DialogueText = dialogue.DialoguePanel.AddComponent<Text>();
		dialogue.Pages = new List<string> { new string('a', 400), "Bye." };
		dialogue.IUnderstandButton = Btn("IUnderstand", dialogue.DialoguePanel);
		dialogue.IUnderstandButton.gameObject.SetActive(false);
		ELVONEXPadController pad = Pad();

		// An opaque fade image keeps the pad from acting, so this B press leaves the locker up.
		fade.GetComponent<Image>().color = new Color(0, 0, 0, 1);
		Press("B");
		Assert.True(lockGo.activeInHierarchy);
		Frames(5);
		// After five more frames and another B, the locker is gone while the message box, next in
		// line, is still open. Each later press is taken by one layer only.
		Press("B");
		Assert.False(lockGo.activeInHierarchy);
		Assert.True(box.activeInHierarchy);
		Press("B");
		Assert.False(box.activeInHierarchy);
		Assert.True(prem.activeInHierarchy);
		Press("RB");
		Assert.True(premium.Pages[1].activeInHierarchy);
		// LB pages back without clicking a button, so Clicks gains nothing.
		Press("LB");
		Assert.True(premium.Pages[0].activeInHierarchy);
		Press("B");
		Assert.False(prem.activeInHierarchy);
		Press("Back");
		Assert.False(hint.activeInHierarchy);
		Assert.Equal(new[] { "No", "NextPage", "PremiumNo", "IGetIt" }, Clicks.ToArray());
		// The first A shows the full 400-character page. The second A turns to "Bye.", which
		// appears after two frames, and the third closes the dialogue.
		Press("A");
		Assert.Equal(400, dialogue.DialogueText.text.Length);
		Press("A");
		Frames(2);
		Assert.Equal("Bye.", dialogue.DialogueText.text);
		Press("A");
		Assert.False(dialogue.IsDialoguePanelActive());
	}

	[Fact]
	public void BattleSplashesPauseAndFasterAnswerTheirButtons() {
		Host.Reset();
		World(false, -1, 1);
		ELVONEXIngameUI ig = IngameUI();
		ig.PauseButton.GetComponent<Button>().onClick.AddListener(ig.OnIngameMenuShow);
		ELVONEXPadController pad = Pad();
		ig.ShowPrepareSlpash(ELVONEX_PLAYER.PLAYER1);
		Press("B");
		Assert.False(ig.IsPrepareSplashPanelActive());
		// Start acts through the Pause button's click, which is the only entry in Clicks at the
		// end. Its listener opens the menu with time stopped.
		Press("Start");
		Assert.True(ig.IsPausePanelActive());
		Assert.False(ig.IsGamePanelActive());
		Assert.Equal(0f, Time.timeScale);
		Press("B");
		Assert.False(ig.IsPausePanelActive());
		Assert.True(ig.IsGamePanelActive());
		// Unpausing restores the configured game speed rather than 1.
		Assert.Equal(ELVONEXMainConfig.Get().GameplaySettings.GameSpeed, Time.timeScale);
		// D-pad up doubles the speed. Faster has no Button, so nothing is added to Clicks.
		Axis("D-Pad Y Axis", 1f);
		Assert.Equal(2f * ELVONEXMainConfig.Get().GameplaySettings.GameSpeed, Time.timeScale);
		ig.SuccessSplash.SetActive(true);
		Press("B");
		Assert.False(ig.IsSuccessSplashActive());
		Assert.Equal(new[] { "Pause" }, Clicks.ToArray());
	}

	[Fact]
	public void StoryMapMenusScreensAndBattlePanelAnswerTheirButtons() {
		Host.Reset();
		ELVONEXWorldController world = World(true, 0, 6);
		ELVONEXStoryMapUI sm = StoryMapUI();
		GameObject ui = sm.gameObject;
		sm.ShopPanel = Obj("Shop", false, ui);
		sm.NotEnoughRespect = Obj("NotEnoughRespect", false, sm.BattlePanel);
		sm.BP_LetsFightButton = Btn("LetsFight", sm.BattlePanel).gameObject;
		sm.EpilogueScreen = Obj("Epilogue", false, ui);
		sm.CredtitsScreen = Obj("Credits", false, ui);
		world.StoryMapController.CurrentSquad = Squad(2, 0);
		ELVONEXPadController pad = Pad();
		// Four frames let the story map place the cursor over the current squad at (2, 0).
		Frames(4);
		Assert.Equal(new Vector2(2, 0), CursorTile(sm.PadCursor));

		Press("Start");
		Assert.True(sm.IsPausePanelActive());
		Assert.False(sm.IsGamePanelActive());
		Assert.Equal(0f, Time.timeScale);
		Press("Start");
		Assert.False(sm.IsPausePanelActive());
		// On the story map, unpausing gives back a timeScale of 1.
		Assert.Equal(1f, Time.timeScale);

		Axis("LS X Axis", 1f);
		Assert.Equal(new Vector2(3, 0), CursorTile(sm.PadCursor));
		sm.BattlePanel.SetActive(true);
		Frames(1);
		Assert.Equal("LetsFight", Selected());
		Press("A");
		Assert.Equal(new[] { "LetsFight" }, Clicks.ToArray());
		// B closes the battle panel, brings back the game panel and shows the cursor again. The
		// cursor returns to the squad's tile (2, 0), not the (3, 0) it was moved to.
		Press("B");
		Assert.False(sm.IsBattlePanelActive());
		Assert.True(sm.IsGamePanelActive());
		Assert.True(sm.PadCursor.activeInHierarchy);
		Assert.Equal(new Vector2(2, 0), CursorTile(sm.PadCursor));

		sm.SetShopPanelActive(true);
		Time.timeScale = 0f;
		// B closes the shop and sets timeScale back to 1, even though it was 0 beforehand.
		Press("B");
		Assert.False(sm.IsShopPanelActive());
		Assert.Equal(1f, Time.timeScale);

		sm.EpilogueScreen.SetActive(true);
		// B on the epilogue moves on to the credits, and Start then closes them.
		Press("B");
		Assert.True(sm.CredtitsScreen.activeInHierarchy);
		Press("Start");
		Assert.False(sm.CredtitsScreen.activeInHierarchy);
	}

	[Fact]
	public void StickStepsAndShouldersJumpTheCursorBetweenOwnSquads() {
		Host.Reset();
		World(false, -3, 3);
		ELVONEXIngameUI ig = IngameUI();
		ELVONEXSquadController left = Squad(-2, 0);
		Squad(2, 1);
		Squad(0, -1, ELVONEX_PLAYER.PLAYER2);
		ELVONEXPadController pad = Pad();

		Frames(1);
		Assert.True(ig.P1PadCursor.activeInHierarchy);
		// The battle cursor starts at (0, 0) rather than on a squad.
		Assert.Equal(new Vector2(0, 0), CursorTile(ig.P1PadCursor));
		Axis("LS X Axis", 1f);
		Assert.Equal(new Vector2(1, 0), CursorTile(ig.P1PadCursor));
		// A positive LS Y moves the cursor down one tile, to y -1.
		Axis("LS Y Axis", 1f);
		Assert.Equal(new Vector2(1, -1), CursorTile(ig.P1PadCursor));
		// RB and LB jump only between player 1's squads. RB goes to (2, 1) and LB to (-2, 0), and
		// the player 2 squad at (0, -1) is skipped.
		Press("RB");
		Assert.Equal(new Vector2(2, 1), CursorTile(ig.P1PadCursor));
		Press("LB");
		Assert.Equal(new Vector2(-2, 0), CursorTile(ig.P1PadCursor));

		// The squad under the cursor counts as selected only while A is held, and it drops the
		// selection on release.
		Input.SetButton("P1_A", true);
		Frames(1);
		Assert.True(left.IsSelected);
		Input.SetButton("P1_A", false);
		Frames(1);
		Assert.False(left.IsSelected);
	}

	[Fact]
	public void HeldStickGlidesAndDiagonalsSnapTo45Degrees() {
		Host.Reset();
		World(false, -5, 5, 5);
		ELVONEXIngameUI ig = IngameUI();
		ELVONEXPadController pad = Pad();
		Frames(1);
		Input.SetAxis("P1_LS X Axis", 0.5f);
		Input.SetAxis("P1_LS Y Axis", -0.4f);
		// The stick (0.5, -0.4) is not at 45 degrees, yet the first step lands on (1, 1). The
		// direction snaps to the diagonal, and a negative Y goes up.
		Frames(1);
		Assert.Equal(new Vector2(1, 1), CursorTile(ig.P1PadCursor));
		Frames(3);
		Assert.Equal(new Vector2(1, 1), CursorTile(ig.P1PadCursor));
		// After no movement for three frames, holding for fifteen more glides the cursor along the
		// diagonal, keeping x equal to y.
		Frames(15);
		Vector2 glided = CursorTile(ig.P1PadCursor);
		Assert.True(glided.x > 1 && glided.x == glided.y);
	}

	[Fact]
	public void StoryMapCursorStaysInBoundsAndScrollsTheMap() {
		Host.Reset();
		ELVONEXWorldController world = World(true, 0, 30);
		ELVONEXStoryMapUI sm = StoryMapUI();
		world.StoryMapController.CurrentSquad = Squad(1, 0);
		GameObject battle = new GameObject("Battle");
		battle.transform.position = new Vector3(12f, 0f, 0f);
		battle.transform.SetParent(world.transform);
		battle.AddComponent<ELVONEXStoryMapBattleController>();
		ELVONEXPadController pad = Pad();
		Frames(4);
		Axis("LS X Axis", -1f);
		Axis("LS X Axis", -1f);
		// Two left moves from (1, 0) stop at x 0, the first tile, and the map target stays at its
		// sentinel value.
		Assert.Equal(new Vector2(0, 0), CursorTile(sm.PadCursor));
		Assert.Equal(-666f, world.StoryMapController.TargetPosX);
		for (int i = 0; i < 7; i++) Axis("LS X Axis", 1f);
		Assert.Equal(new Vector2(7, 0), CursorTile(sm.PadCursor));
		// Up to x 7 the camera has not scrolled.
		Assert.Equal(0f, Camera.main.transform.position.x);
		for (int i = 0; i < 12; i++) Axis("LS X Axis", 1f);
		Assert.True(Camera.main.transform.position.x > 5f);
		// Twelve more moves from 7 stop the cursor at 13, one tile past the battle at x 12, while
		// the camera has scrolled beyond x 5.
		Assert.Equal(new Vector2(13, 0), CursorTile(sm.PadCursor));
	}
}
