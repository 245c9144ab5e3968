/*
 * Front for the story map's UI: it toggles the game, pause, shop and battle panels, stops and
 * restarts game time around the in-map menu and the shop, and writes the campaign's beer count to
 * its text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ELVONEXStoryMapUI : MonoBehaviour {
	private static ELVONEXStoryMapUI Instance;

	/// <summary>
	/// Finds the scene's instance on the first call and caches it; returns null if the scene has
	/// none.
	/// </summary>
	public static ELVONEXStoryMapUI Get() {
		if ( Instance == null ) {
			Instance = FindObjectOfType( typeof( ELVONEXStoryMapUI ) ) as ELVONEXStoryMapUI;
		}

		return Instance;
	}

	public GameObject PadCursor;

	public GameObject GamePanel;
	public GameObject PausePanel;
	public GameObject ShopPanel;
	public GameObject BattlePanel;
	public GameObject BP_LetsFightButton;
	public GameObject NotEnoughRespect;
	public GameObject UILockingObject;
	public GameObject EpilogueScreen;
	public GameObject CredtitsScreen;

	public GameObject ExclamationMarkPrefab;
	public GameObject SmallExclamationMarkPrefab;
	public Text BeerCountText;

	[HideInInspector] public bool IsBattlePanelJustHidded;

	void LateUpdate() {
		// The flag lives for the frame the panel closed in.
		IsBattlePanelJustHidded = false;
	}

	public bool IsGamePanelActive() {
		return GamePanel.GetActive();
	}

	public void SetGamePanelActive( bool active ) {
		GamePanel.SetActive( active );
	}

	public bool IsPausePanelActive() {
		return PausePanel.GetActive();
	}

	public void SetPausePanelActive( bool active ) {
		PausePanel.SetActive( active );
	}

	public void OnInStoryMapMenuShow() {
		// A time scale of zero halts scaled time, which pauses anything on the map driven by
		// Time.deltaTime.
		Time.timeScale = 0.0f;
	}

	// The pad hid the map cursor while the menu paused the map; it comes back with the map.
	public void OnInStoryMapMenuHide() {
		Time.timeScale = 1.0f;
		PadCursor.SetActive( true );
	}

	public bool IsShopPanelActive() {
		return ShopPanel.GetActive();
	}

	public void SetShopPanelActive( bool active ) {
		ShopPanel.SetActive( active );
	}

	public void OnShopButtonClick() {
		ELVONEXShopUI.Get().ShowShop();
	}

	// ShowShop paused the map; closing resumes it.
	public void OnCloseShopButtonClick() {
		SetShopPanelActive( false );
		SetGamePanelActive( true );
		Time.timeScale = 1.0f;
	}

	public void UpdateStatisticsPanel() {
		// Reads the count from the current campaign on each call, so it must be called again after
		// the count changes.
		BeerCountText.text = ELVONEXGameStateController.Get().CurrentCampaign.BeerCount.ToString();
	}

	public bool IsBattlePanelActive() {
		return BattlePanel.GetActive();
	}

	public void HideBattlePanel() {
		BattlePanel.SetActive( false );
		// Lets code running later in this frame tell that the panel has just been closed.
		IsBattlePanelJustHidded = true;
	}

	public GameObject GetUILockingObject() {
		// Returns the locking object only while it exists and is active, so a null result means no
		// locking object is showing.
		if ( UILockingObject && UILockingObject.GetActive() ) {
			return UILockingObject;
		}

		return null;
	}
}
