using UnityEngine;

/// <summary>
/// A battle marker on the story map; ELVONEXStoryMapController gives it its tile.
/// </summary>
public class ELVONEXStoryMapBattleController : MonoBehaviour
{
	[HideInInspector]
	public ELVONEXTileController Tile;
}
