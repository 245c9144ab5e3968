using UnityEngine;

public class ELVONEXGenericUILocker : MonoBehaviour {
	private static ELVONEXGenericUILocker CurrentUILocker;

	public static ELVONEXGenericUILocker GetCurrentUILocker() {
		return CurrentUILocker;
	}

	private bool WasShownFrame;

	void OnEnable() {
		CurrentUILocker = this;
		WasShownFrame = false;
	}

	void OnDisable() {
		if ( CurrentUILocker == this ) {
			CurrentUILocker = null;
		}
	}

	void Update() {
		WasShownFrame = true;
	}

	// A locker takes input once it has been up for a frame, so the press that opened it is not one.
	public bool IsInitialized() {
		return WasShownFrame;
	}

	public void OnClick() {
		gameObject.SetActive( false );
	}
}
