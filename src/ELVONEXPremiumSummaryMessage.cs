/*
 * Pages through a message panel: ShowPage clamps the index to the page list and shows only that
 * page. Awake wires the next button, while ShowPrevPage is public for other hooks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ELVONEXPremiumSummaryMessage : MonoBehaviour {
	private static ELVONEXPremiumSummaryMessage Instance;

	public static ELVONEXPremiumSummaryMessage Get() {
		if ( Instance == null ) {
			Instance = FindObjectOfType( typeof( ELVONEXPremiumSummaryMessage ) ) as ELVONEXPremiumSummaryMessage;
		}

		return Instance;
	}

	public Button NoButton;
	public Button RestoreButton;
	public Button BuyButton;
	public Button NextPageButton;
	public List<GameObject> Pages = new List<GameObject>();

	private int CurrentPage;

	void Awake() {
		NextPageButton.onClick.AddListener( ShowNextPage );
	}

	private void ShowNextPage() {
		ShowPage( CurrentPage + 1 );
	}

	public void ShowPrevPage() {
		ShowPage( CurrentPage - 1 );
	}

	private void ShowPage( int page ) {
		// Example with 3 pages: index 3 clamps to 2 and -1 to 0, so paging past either end stays
		// on the last or first page.
		CurrentPage = Mathf.Clamp( page, 0, Pages.Count - 1 );

		for ( int i = 0; i < Pages.Count; i++ ) {
			Pages[ i ].SetActive( i == CurrentPage );
		}
	}
}
