/*
 * A shop entry with its texts, icons, prices and the prefab it grants; ELVONEXShopController
 * creates its stock state once the item's object is active.
 */
using System.Collections.Generic;
using UnityEngine;

public class ELVONEXShopItem : MonoBehaviour
{
    public string NameID = string.Empty;
    public string Name = string.Empty;
    public string Description = string.Empty;

    public Sprite IconSmall;
    public Sprite IconBig;

    public int Price = 0;
    /// <summary>
    /// A non-empty list caps the owned quantity at its count when the shop tallies buyable items.
    /// </summary>
    public List<int> PricesPerQuantity = new List<int>();

    public GameObject ObjectPrefab;

    [HideInInspector]
    public ELVONEXShopItemState ShopItemState = null;

    public string GetCompiledName()
    {
        string locText = I2.Loc.ScriptLocalization.Get(Name);
        if (locText.Length <= 0)
        {
            return Name;
        }
        return locText;
    }
}
