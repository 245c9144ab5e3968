/*
 * Inspector data for an item: its name ID, its use limit per battle and its large sprite.
 */
using UnityEngine;

public class ELVONEXItem : MonoBehaviour {
	public string NameID = string.Empty;
	public int MaxQuantityToUsePerBattle = 1;
	public Sprite ItemBigSprite;
}
