using UnityEngine;

/// <summary>
/// A building on a map tile; it takes its tile in Start and lists itself in the world.
/// </summary>
public class ELVONEXBuildingController : MonoBehaviour
{
	public Sprite SetupPhaseImage;
	//Banner offset from the tile centre
	public Vector3 BannerPosition;
	public bool Incomplete;
	public bool HelperSquadMorph;
	
	[HideInInspector]
	public ELVONEXTileController Tile;
	[HideInInspector]
	public ELVONEXSpriteSorter[] AllSpriteSorters;
	
	void Awake()
	{
		AllSpriteSorters = GetComponentsInChildren<ELVONEXSpriteSorter>();
	}
	
	void Start()
	{
		Tile = ELVONEXWorldController.Get().GetTileControllerAt(transform.position);
		if (Tile)
		{
			Tile.BuildingOnTile = this;
		}
		ELVONEXWorldController.Get().AllBuildings.Add(this);
	}
	
	/// <summary>
	/// A squad standing on the building's tile is housed in it.
	/// </summary>
	public bool HasSquad
	{
		get { return Tile && Tile.SquadsList.Count > 0; }
	}
	
	public Vector3 GetRealBannerPosition()
	{
		return transform.position + BannerPosition;
	}
}
