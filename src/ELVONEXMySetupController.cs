using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One good offered in the setup choice box, with the stock left of it.
/// </summary>
public class ELVONEXMySetupController : MonoBehaviour {
	[HideInInspector]
	public GameObject MySetupPrefab;
	public Image SetupImage;
	public Text NameText;
	public Text CountText;
	[HideInInspector]
	public int AvailableCount;

	public void Ini(string displayName, int availableQuantity) {
		if (NameText) {
			NameText.text = displayName;
		}
		SetCount(availableQuantity);
	}

	public void SetCount(int left) {
		AvailableCount = left;
		if (CountText) {
			CountText.text = left.ToString();
		}
	}

	/// <summary>
	/// Picks this good for the selected slot. A slot already holding it only restores the choice
	/// (ShowChoiceBox calls this for it); another good held there goes back to stock first, and
	/// the box is rebuilt to show the new counts.
	/// </summary>
	public void OnClick() {
		ELVONEXMainSetupPhaseController setup = ELVONEXMainSetupPhaseController.Get();
		ELVONEXSetupPhaseButtonsController slot = setup.CurrentSelectedSlot;
		setup.CurrentSelectedItemBox = this;
		if (!(slot) || (slot.GetAssignedPrefab() == MySetupPrefab)) {
			return;
		}
		if ((slot.GetAssignedPrefab()) && (slot.GetQuantity() > 0)) {
			setup.SetupSelectedSlot(slot.GetAssignedPrefab(), -slot.GetQuantity());
		}
		setup.SetupSelectedSlot(MySetupPrefab, AvailableCount);
		setup.ShowChoiceBox(setup.GetCategoryByObject(MySetupPrefab));
	}
}
