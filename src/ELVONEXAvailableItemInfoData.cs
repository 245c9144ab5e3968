/*
 * Pairs an item prefab with its starting quantity, serializable for the inspector.
 */
using UnityEngine;

[System.Serializable]
public class ELVONEXAvailableItemInfoData {
	public GameObject ItemPrefab;
	public int BeginQuantity;
}
