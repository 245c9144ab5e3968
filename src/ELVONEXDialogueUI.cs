/*
 * Types the current page out at a fixed rate while the panel is active. Clicks first complete the
 * page, then advance it, and after the last page close the panel. CurrentPage and WrittenChars are
 * shared across Update, FinishWriting and CloseDialogue. Get caches the first instance found.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ELVONEXDialogueUI : MonoBehaviour {
	private static ELVONEXDialogueUI Instance;

	public static ELVONEXDialogueUI Get() {
		if ( Instance == null ) {
			Instance = FindObjectOfType( typeof( ELVONEXDialogueUI ) ) as ELVONEXDialogueUI;
		}

		return Instance;
	}

	private const float CharsPerSecond = 40.0f;

	public GameObject DialoguePanel;
	public Text DialogueText;
	public List<string> Pages = new List<string>();

	public Button BuyButton;
	public Button CloseButton;
	public Button IUnderstandButton;
	public Button SkipButton;

	private int CurrentPage;
	private float WrittenChars;

	void Update() {
		// The open page is written out letter by letter.
		if ( IsDialoguePanelActive() && CurrentPage < Pages.Count ) {
			// Uses unscaled time, so writing continues while the game is paused. For example, 0.5
			// s gives 20 characters. The clamp keeps Substring within the page length.
			WrittenChars = Mathf.Min( WrittenChars + Time.unscaledDeltaTime * CharsPerSecond, Pages[ CurrentPage ].Length );
			DialogueText.text = Pages[ CurrentPage ].Substring( 0, (int)WrittenChars );
		}
	}

	public bool IsDialoguePanelActive() {
		return DialoguePanel.GetActive();
	}

	public void FinishWriting() {
		if ( CurrentPage < Pages.Count ) {
			WrittenChars = Pages[ CurrentPage ].Length;
			DialogueText.text = Pages[ CurrentPage ];
		}
	}

	// A click first completes the page, then turns it; after the last page the dialogue closes.
	public void OnPanelClick() {
		// An empty Pages list skips both branches and closes the dialogue.
		if ( CurrentPage < Pages.Count && (int)WrittenChars < Pages[ CurrentPage ].Length ) {
			FinishWriting();
		}
		else if ( CurrentPage + 1 < Pages.Count ) {
			CurrentPage++;
			WrittenChars = 0.0f;
		}
		else {
			CloseDialogue();
		}
	}

	public void OnIUnderstandClick() {
		CloseDialogue();
	}

	private void CloseDialogue() {
		DialoguePanel.SetActive( false );
		// Resetting means the next time the panel opens, it starts again at page 0 with nothing
		// written.
		CurrentPage = 0;
		WrittenChars = 0.0f;
	}
}
