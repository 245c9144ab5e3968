/*
 * Keeps a static reference to the most recently enabled hint box; OnDisable clears it only if it
 * still points to this box.
 */
using UnityEngine;
using UnityEngine.UI;

public class ELVONEXHintBox : MonoBehaviour {
	private static ELVONEXHintBox CurrentHintBox;

	public static ELVONEXHintBox GetCurrentHintBox() {
		return CurrentHintBox;
	}

	public Button IGetItButton;

	void OnEnable() {
		CurrentHintBox = this;
	}

	void OnDisable() {
		if ( CurrentHintBox == this ) {
			CurrentHintBox = null;
		}
	}

	public bool IsHintBoxActive() {
		return isActiveAndEnabled;
	}
}
