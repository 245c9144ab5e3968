using UnityEngine;
using UnityEngine.UI;

public class ELVONEXGenericMessageBox : MonoBehaviour {
	private static ELVONEXGenericMessageBox CurrentMessageBox;

	public static ELVONEXGenericMessageBox GetCurrentMessageBox() {
		return CurrentMessageBox;
	}

	public Button NoButton;
	public Button YesButton;
	public Button CustomButton;

	private bool WasShownFrame;

	void OnEnable() {
		CurrentMessageBox = this;
		WasShownFrame = false;
	}

	void OnDisable() {
		if ( CurrentMessageBox == this ) {
			CurrentMessageBox = null;
		}
	}

	void Update() {
		WasShownFrame = true;
	}

	// A box takes answers once it has been up for a frame, so the press that opened it is not one.
	public bool IsInitialized() {
		return WasShownFrame;
	}
}
