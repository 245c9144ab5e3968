/*
 * Fills one player's item bar from AvailableItemsInBattle and keeps it in step with items added
 * during the battle. Awake caches each button's inventory item controller, links it back to this
 * bar and puts on it the next listed item with a positive begin quantity. PutOnButton writes the
 * prefab and count through the button's setup-phase slot component. GetAvailableItemsCountByPrefab
 * reports the stock, with -1 for a prefab that is not listed.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One player's item bar. On waking, its buttons take the battle items in order.
/// </summary>
public class ELVONEXItemsController : MonoBehaviour {
	public List<ELVONEXAvailableItemInfoData> AvailableItemsInBattle = new List<ELVONEXAvailableItemInfoData>();
	public List<GameObject> ItemsButtons = new List<GameObject>();
	// Pad hotkey hints, by button index; shown once the battle starts.
	public List<GameObject> GamePadIcons = new List<GameObject>();

	[HideInInspector]
	public ELVONEXInventoryItemController[] AllInventoryItemControllers;
	[HideInInspector]
	public ELVONEXInventoryItemController CurrentSelectedItem;
	[HideInInspector]
	public int MaxItemsInBar;

	void Awake() {
		MaxItemsInBar = ItemsButtons.Count;
		AllInventoryItemControllers = new ELVONEXInventoryItemController[MaxItemsInBar];
		int info_index = 0;
		for (int i = 0; i < MaxItemsInBar; i++) {
			AllInventoryItemControllers[i] = ItemsButtons[i].GetComponent<ELVONEXInventoryItemController>();
			AllInventoryItemControllers[i].MyItemsController = this;
			// Skips entries whose stock is zero or less. Example: quantities 2, 0, 3 put the first
			// item on button 0 and the third on button 1, and any further buttons stay empty.
			while ((info_index < AvailableItemsInBattle.Count) && (AvailableItemsInBattle[info_index].BeginQuantity <= 0)) {
				info_index++;
			}
			if (info_index < AvailableItemsInBattle.Count) {
				PutOnButton(ItemsButtons[i], AvailableItemsInBattle[info_index]);
				info_index++;
			}
		}
	}

	void PutOnButton(GameObject button, ELVONEXAvailableItemInfoData info) {
		ELVONEXSetupPhaseButtonsController slot = button.GetComponent<ELVONEXSetupPhaseButtonsController>();
		// The prefab must be set first, because SetQuantity passes the assigned prefab on to a
		// linked map slot.
		slot.AssignNewPrefab(info.ItemPrefab);
		slot.SetQuantity(info.BeginQuantity);
	}

	ELVONEXAvailableItemInfoData GetInfoByPrefab(GameObject prefab) {
		foreach (ELVONEXAvailableItemInfoData info in AvailableItemsInBattle) {
			if (info.ItemPrefab == prefab) {
				return info;
			}
		}
		return null;
	}

	public int GetAvailableItemsCountByPrefab(GameObject prefab) {
		ELVONEXAvailableItemInfoData info = GetInfoByPrefab(prefab);
		// -1 marks a prefab that is not listed, which differs from a listed prefab with 0 left.
		if (info == null) {
			return -1;
		}
		return info.BeginQuantity;
	}

	/// <summary>
	/// Adds the items to the battle stock and to the button holding each; with putOnFreeButton an
	/// item no button holds goes to the first empty one.
	/// </summary>
	public void AddNewFreeItemsDuringBattle(ELVONEX_PLAYER player, List<ELVONEXFreeItemInfoData> freeItems, bool putOnFreeButton) {
		foreach (ELVONEXFreeItemInfoData free in freeItems) {
			ELVONEXAvailableItemInfoData info = GetInfoByPrefab(free.ItemPrefab);
			if (info == null) {
				info = new ELVONEXAvailableItemInfoData();
				info.ItemPrefab = free.ItemPrefab;
				AvailableItemsInBattle.Add(info);
			}
			// A new entry starts at 0, so its stock equals the added quantity.
			info.BeginQuantity += free.QuantityToAdd;

			GameObject target = null;
			foreach (GameObject button in ItemsButtons) {
				ELVONEXInventoryItemController iic = button.GetComponent<ELVONEXInventoryItemController>();
				// A button already holding the prefab wins and ends the search. Otherwise, when
				// putOnFreeButton is set, the first empty button seen is kept, since target is
				// already set for any later ones.
				if (iic.ItemPrefab == free.ItemPrefab) {
					target = button;
					break;
				}
				if (putOnFreeButton && !(target) && !(iic.ItemPrefab)) {
					target = button;
				}
			}
			if (target) {
				// The button shows the whole stock, not only the added amount; with no matching or
				// free button, only the stock grows.
				PutOnButton(target, info);
			}
		}
	}

	/// <summary>
	/// Shows the pad hints when finalizing is true and hides them otherwise.
	/// </summary>
	public void UpdateGamePadIcons(bool finalizing) {
		foreach (GameObject icon in GamePadIcons) {
			icon.SetActive(finalizing);
		}
	}
}
