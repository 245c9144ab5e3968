/*
 * Runs the in-game HUD: the game and pause panels, the prepare, success and failure splashes, and
 * the two pads' cursors. Update counts down the splash lock and the cursor hide timers on unscaled
 * time, so they keep running while Time.timeScale is 0 during the pause. Showing the pause menu
 * sets the time scale to 0. Hiding it restores the configured game speed and shows again any
 * cursor whose hide timer is still running. The faster button switches between the configured
 * speed and twice that.
 */
using UnityEngine;
using UnityEngine.UI;

public class ELVONEXIngameUI : MonoBehaviour {
	private static ELVONEXIngameUI Instance;

	/// <summary>
	/// Searches the scene only while the cached reference tests as null, so a destroyed instance is
	/// looked up again; returns null when none exists.
	/// </summary>
	public static ELVONEXIngameUI Get() {
		if ( Instance == null ) {
			Instance = FindObjectOfType( typeof( ELVONEXIngameUI ) ) as ELVONEXIngameUI;
		}

		return Instance;
	}

	/// <summary>
	/// Minimum seconds the prepare splash stays up before TryHidePrepareSlpash may hide it, counted
	/// in unscaled time.
	/// </summary>
	private const float PrepareSplashLockTime = 0.5f;
	private const float FasterGameSpeedMultiply = 2.0f;

	public GameObject GamePanel;
	public GameObject PausePanel;
	public GameObject SetupPhasePanel;
	public GameObject ChallengesBar;
	public GameObject PauseButton;
	public GameObject ExitButton;
	public GameObject FasterButton;

	public GameObject PrepareSplash;
	public Text PrepareSplashPlayerText;
	[HideInInspector] public float PrepareSplashTimer;
	public GameObject SuccessSplash;
	public GameObject FailureSplash;

	public GameObject P1PadCursor;
	public GameObject P2PadCursor;
	/// <summary>
	/// Seconds left before Update hides the cursor; ShowUsedPadCursors treats a value above zero as
	/// a pad still in use.
	/// </summary>
	[HideInInspector] public float TimeToHideP1PadCursor;
	[HideInInspector] public float TimeToHideP2PadCursor;

	public ELVONEXItemsController ItemsControllerForPlayer1;
	public ELVONEXItemsController ItemsControllerForPlayer2;

	void Update() {
		if ( PrepareSplashTimer > 0.0f ) {
			// Unscaled time keeps the lock counting down while the game is paused or sped up.
			PrepareSplashTimer -= Time.unscaledDeltaTime;
		}

		// A pad cursor whose pad stopped refreshing its timer hides.
		if ( TimeToHideP1PadCursor > 0.0f ) {
			TimeToHideP1PadCursor -= Time.unscaledDeltaTime;

			if ( TimeToHideP1PadCursor <= 0.0f && P1PadCursor ) {
				P1PadCursor.SetActive( false );
			}
		}

		if ( TimeToHideP2PadCursor > 0.0f ) {
			TimeToHideP2PadCursor -= Time.unscaledDeltaTime;

			if ( TimeToHideP2PadCursor <= 0.0f && P2PadCursor ) {
				P2PadCursor.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Any other value, such as NONE, gets null.
	/// </summary>
	public ELVONEXItemsController GetItemsControllerForPlayer( ELVONEX_PLAYER player ) {
		if ( player == ELVONEX_PLAYER.PLAYER1 ) {
			return ItemsControllerForPlayer1;
		}
		else if ( player == ELVONEX_PLAYER.PLAYER2 ) {
			return ItemsControllerForPlayer2;
		}

		return null;
	}

	public void ShowPrepareSlpash( ELVONEX_PLAYER player ) {
		PrepareSplash.SetActive( true );
		// Every show restarts the lock, so showing the splash again within 0.5 s extends it.
		PrepareSplashTimer = PrepareSplashLockTime;

		if ( PrepareSplashPlayerText ) {
			// NONE leaves the text empty; any other player shows its enum name.
			PrepareSplashPlayerText.text = player == ELVONEX_PLAYER.NONE ? string.Empty : player.ToString();
		}
	}

	public void HidePrepareSlpash() {
		PrepareSplash.SetActive( false );
		// Hiding the splash brings back the cursors of pads whose hide timers are still running.
		ShowUsedPadCursors();
	}

	// The splash stays up until it has been shown for PrepareSplashLockTime.
	public void TryHidePrepareSlpash() {
		if ( PrepareSplashTimer <= 0.0f ) {
			HidePrepareSlpash();
		}
	}

	public bool IsPrepareSplashPanelActive() {
		return PrepareSplash.GetActive();
	}

	public void OnPrepareSplashButtonThingyClick() {
		HidePrepareSlpash();
	}

	public bool IsSuccessSplashActive() {
		return SuccessSplash.GetActive();
	}

	public bool IsFailureSplashPanelActive() {
		return FailureSplash.GetActive();
	}

	public void OnCloseSplashButtonClick() {
		SuccessSplash.SetActive( false );
		FailureSplash.SetActive( false );
	}

	public bool IsPausePanelActive() {
		return PausePanel.GetActive();
	}

	public void SetPausePanelActive( bool active ) {
		PausePanel.SetActive( active );
	}

	public void OnIngameMenuShow() {
		SetPausePanelActive( true );
		SetGamePanelActive( false );
		// A scale of 0 stops scaled time, but the unscaled timers in Update keep running.
		Time.timeScale = 0.0f;
	}

	public void OnIngameMenuHide() {
		// Resumes at the configured speed even if the faster button had doubled it before the
		// pause.
		Time.timeScale = ELVONEXMainConfig.Get().GameplaySettings.GameSpeed;
		ShowUsedPadCursors();
	}

	// The pause and the setup phase hid the pad cursors; those of pads still in use come back with the game.
	void ShowUsedPadCursors() {
		if ( TimeToHideP1PadCursor > 0.0f && P1PadCursor ) {
			P1PadCursor.SetActive( true );
		}

		if ( TimeToHideP2PadCursor > 0.0f && P2PadCursor ) {
			P2PadCursor.SetActive( true );
		}
	}

	public bool IsGamePanelActive() {
		return GamePanel.GetActive();
	}

	public void SetGamePanelActive( bool active ) {
		GamePanel.SetActive( active );
	}

	// Toggles between the normal and the doubled game speed.
	public void FasterButtonOnClick() {
		float gameSpeed = ELVONEXMainConfig.Get().GameplaySettings.GameSpeed;

		// Example with GameSpeed 1: a scale of 1 is not above 1, so it becomes 2; the next press
		// sees 2 above 1 and goes back to 1.
		if ( Time.timeScale > gameSpeed ) {
			Time.timeScale = gameSpeed;
		}
		else {
			Time.timeScale = gameSpeed * FasterGameSpeedMultiply;
		}
	}
}
