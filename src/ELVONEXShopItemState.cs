/// <summary>
/// Runtime shop stock for one item, matched to it by NameID.
/// </summary>
public class ELVONEXShopItemState
{
    public string NameID = string.Empty;
    public bool IsFreshDelivery = false;
    public int AvailableQuantity = 0;
}
