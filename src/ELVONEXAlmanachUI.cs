using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ELVONEXAlmanachUI : MonoBehaviour {
	private static ELVONEXAlmanachUI Instance;

	public static ELVONEXAlmanachUI Get() {
		if ( Instance == null ) {
			Instance = FindObjectOfType( typeof( ELVONEXAlmanachUI ) ) as ELVONEXAlmanachUI;
		}

		return Instance;
	}

	public GameObject AlmanachPanel;
	public ScrollRect ContentScrollView;
	// Entry pages, named by entry id; the first one is the default page.
	public List<GameObject> Pages = new List<GameObject>();

	public bool IsAlmanachPanelActive() {
		return AlmanachPanel.GetActive();
	}

	// Like the shop, the almanac covers the map HUD and pauses the map.
	public void ShowAlmanach( string entryId ) {
		AlmanachPanel.SetActive( true );

		for ( int i = 0; i < Pages.Count; i++ ) {
			Pages[ i ].SetActive( entryId.Length > 0 ? Pages[ i ].name == entryId : i == 0 );
		}

		ELVONEXStoryMapUI.Get().SetGamePanelActive( false );
		Time.timeScale = 0.0f;
	}

	public void OnCloseClick() {
		AlmanachPanel.SetActive( false );
		ELVONEXStoryMapUI.Get().SetGamePanelActive( true );
		Time.timeScale = 1.0f;
	}
}
