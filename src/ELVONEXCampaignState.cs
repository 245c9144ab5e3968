using System.Collections.Generic;

/// <summary>
/// The running campaign: the shop currency and the items bought.
/// </summary>
[System.Serializable]
public class ELVONEXCampaignState
{
	public int BeerCount;
	public List <ELVONEXMyItemState> MyItems = new List<ELVONEXMyItemState> ();
}
