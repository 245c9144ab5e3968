/*
 * Opens the shop UI at this button's TargetItemID when clicked.
 */
using UnityEngine;

public class ELVONEXShopButton : MonoBehaviour
{
    public string TargetItemID = string.Empty;

    public void OnClick()
    {
        ELVONEXShopUI.Get().ShowShop(TargetItemID);
    }
}
