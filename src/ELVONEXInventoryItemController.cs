using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An item-bar button: the item it holds and how many are left.
/// </summary>
public class ELVONEXInventoryItemController : MonoBehaviour {
	public GameObject ItemPrefab;
	[HideInInspector]
	public ELVONEXItemsController MyItemsController;
	// An extra cap on how many the setup may put here, when 0 or more.
	public int MaxAvailableCount = -1;
	public Text CountText;

	int Count;

	public void SetCount(int count) {
		Count = count;
		if (CountText) {
			CountText.text = count.ToString();
		}
	}

	public void OnClick() {
		ELVONEXMainSetupPhaseController setup = ELVONEXMainSetupPhaseController.Get();
		if ((setup) && !(setup.WasReadyAndStart)) {
			// During the setup the button is a bar slot: choose what it holds.
			GetComponent<ELVONEXSetupPhaseButtonsController>().OnClick();
			return;
		}
		if ((ItemPrefab) && (Count > 0)) {
			MyItemsController.CurrentSelectedItem = this;
		}
	}
}
