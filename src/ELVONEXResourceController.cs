using UnityEngine;

/// <summary>
/// A resource on a map tile; it marks its tile in Start.
/// </summary>
public class ELVONEXResourceController : MonoBehaviour
{
	public float Quantity;
	//Local area where the workers stand
	public Rect ExtractingArea;
	
	void Start()
	{
		ELVONEXTileController Tile = ELVONEXWorldController.Get().GetTileControllerAt(transform.position);
		if (Tile)
		{
			Tile.ResourceOnTile = this;
		}
	}
}
