/*
 * Switches the main menu's panels, with one tracked as CurrentPanel while the credits panel opens
 * on top and closes on its own. Opening a panel hides the current one first. The back button
 * closes the credits when they are shown, and otherwise returns to the main panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ELVONEXMainMenuUI : MonoBehaviour {
	private static ELVONEXMainMenuUI Instance;

	public static ELVONEXMainMenuUI Get() {
		if ( Instance == null ) {
			Instance = FindObjectOfType( typeof( ELVONEXMainMenuUI ) ) as ELVONEXMainMenuUI;
		}

		return Instance;
	}

	public GameObject PadCursor;

	public GameObject MainPanel;
	public GameObject CurrentPanel;
	public GameObject CreditsPanel;
	public GameObject MultiChooseBattlePanel;
	public Button MCBP_PrevBattleButton;
	public Button MCBP_NextBattleButton;

	public bool IsCreditsPanelActive() {
		return CreditsPanel.GetActive();
	}

	// The first active button of the open panel.
	public GameObject GetDefaultButton() {
		// GetComponentInChildren skips inactive objects by default, so hidden buttons are passed
		// over; null when none is found.
		Button button = CurrentPanel.GetComponentInChildren<Button>();

		return button ? button.gameObject : null;
	}

	public void OnOpenPanelButtonClick( GameObject panel ) {
		CurrentPanel.SetActive( false );
		panel.SetActive( true );
		CurrentPanel = panel;
	}

	// Back closes the credits, else returns from a sub-panel to the main panel.
	public void OnBackButtonClick() {
		if ( IsCreditsPanelActive() ) {
			CreditsPanel.SetActive( false );
		}
		else if ( CurrentPanel != MainPanel ) {
			CurrentPanel.SetActive( false );
			MainPanel.SetActive( true );
			CurrentPanel = MainPanel;
		}
	}
}
