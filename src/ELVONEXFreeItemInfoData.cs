/*
 * Pairs an item prefab with a quantity to add, serializable for the inspector.
 */
using UnityEngine;

[System.Serializable]
public class ELVONEXFreeItemInfoData {
	public GameObject ItemPrefab;
	public int QuantityToAdd;
}
