using UnityEngine;

/// <summary>
/// A placement marker on a map tile. It keeps the good and the count chosen on its UI slot, which
/// ReleaseSlots spawns here when the battle starts.
/// </summary>
public class ELVONEXSetupSlotController : MonoBehaviour {
	// The choice-box category offered when this marker's UI slot is selected.
	public string GoodsCategory = "squads_category";

	[HideInInspector]
	public bool isHover = false;
	[HideInInspector]
	public bool isSelected = false;

	GameObject AssignedPrefab;
	int Quantity;

	void Awake() {
		ELVONEXWorldController.Get().AllSetupSlots.Add(this);
	}

	void Start() {
		ELVONEXTileController tile = ELVONEXWorldController.Get().GetTileControllerAt(transform.position);
		if (tile) {
			tile.SetupSlotOnTile = this;
		}
	}

	public void SetAssigned(GameObject prefab, int quantity) {
		AssignedPrefab = prefab;
		Quantity = quantity;
	}

	public GameObject GetAssignedPrefab() {
		return AssignedPrefab;
	}

	public int GetQuantity() {
		return Quantity;
	}
}
