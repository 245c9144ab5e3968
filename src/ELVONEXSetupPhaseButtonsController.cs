using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A setup-phase slot button: a UI slot linked to a map marker, or an item-bar button. It holds the
/// chosen good and count; selecting it opens the choice box with the goods it takes.
/// </summary>
public class ELVONEXSetupPhaseButtonsController : MonoBehaviour {
	public ELVONEX_PLAYER Player;
	[HideInInspector]
	public ELVONEXSetupSlotController ConnectedSetupSlotControllerFromMap;
	public ELVONEXInventoryItemController MyInventoryItemController;
	[HideInInspector]
	public ELVONEXMainSetupPhaseController.ELVONEXSetupPhaseItemData AssignedSetupPhaseItemData;

	public Text NameText;
	public Text QuantityText;
	public Image IconImage;

	GameObject AssignedPrefab;
	int Quantity;
	bool WasSelected = false;

	// A selection made elsewhere (a click on the marker's tile) opens the box as a click here does.
	void Update() {
		ELVONEXMainSetupPhaseController setup = ELVONEXMainSetupPhaseController.Get();
		bool selected = (setup) && (setup.CurrentSelectedSlot == this);
		if (selected && !WasSelected) {
			setup.ShowChoiceBox(GetGoodsCategory());
		}
		WasSelected = selected;
	}

	public void OnClick() {
		ELVONEXMainSetupPhaseController setup = ELVONEXMainSetupPhaseController.Get();
		setup.CurrentSelectedSlot = this;
		WasSelected = true;
		setup.ShowChoiceBox(GetGoodsCategory());
	}

	string GetGoodsCategory() {
		if (MyInventoryItemController) {
			return "items_category";
		}
		return ConnectedSetupSlotControllerFromMap.GoodsCategory;
	}

	public void AssignNewPrefab(GameObject prefab) {
		AssignedPrefab = prefab;
		if (MyInventoryItemController) {
			MyInventoryItemController.ItemPrefab = prefab;
		}
	}

	public GameObject GetAssignedPrefab() {
		return AssignedPrefab;
	}

	public int GetQuantity() {
		return Quantity;
	}

	public void SetQuantity(int quantity) {
		Quantity = quantity;
		if (QuantityText) {
			QuantityText.text = quantity.ToString();
		}
		if (ConnectedSetupSlotControllerFromMap) {
			ConnectedSetupSlotControllerFromMap.SetAssigned(AssignedPrefab, quantity);
		}
		if (MyInventoryItemController) {
			MyInventoryItemController.SetCount(quantity);
		}
	}

	public void SetName(string name) {
		if (NameText) {
			NameText.text = name;
		}
	}

	public void SetNewSprite(Sprite sprite) {
		if (IconImage) {
			IconImage.sprite = sprite;
		}
	}
}
