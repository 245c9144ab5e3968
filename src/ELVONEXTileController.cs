using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One map tile: registers with the world and the tiles manager, tracks its sprite (a child object)
/// each frame and holds what stands on it.
/// </summary>
public class ELVONEXTileController : MonoBehaviour
{
	public ELVONEX_PLAYER Player = ELVONEX_PLAYER.NEUTRAL;
	public bool Enterable = true;
	public bool IsRealEnterable = true;
	public bool IsWater;
	public bool IsGrass;
	public bool AreMountains;
	
	[HideInInspector]
	public bool DuringMorph;
	[HideInInspector]
	public Vector2 TileIndex;
	
	[HideInInspector]
	public SpriteRenderer TileSpriteRender;
	[HideInInspector]
	public bool HaveTileSpriteRender;
	[HideInInspector]
	public GameObject TileSpriteObject;
	[HideInInspector]
	public bool HaveTileSpriteObject;
	[HideInInspector]
	public Vector3 SpritePosition;
	[HideInInspector]
	public Vector3 SpriteLocalPosition;
	[HideInInspector]
	public bool WasSpritePositionChanged;
	
	[HideInInspector]
	public ELVONEXBuildingController BuildingOnTile;
	[HideInInspector]
	public ELVONEXResourceController ResourceOnTile;
	[HideInInspector]
	public ELVONEXStoryMapBattleController StoryBattleOnTile;
	[HideInInspector]
	public ELVONEXSetupSlotController SetupSlotOnTile;
	[HideInInspector]
	public List<ELVONEXSquadController> SquadsList = new List<ELVONEXSquadController>();
	
	public LinkedListNode<ELVONEXTileController> LLNode;
	
	public ELVONEXTileController()
	{
		LLNode = new LinkedListNode<ELVONEXTileController>(this);
	}
	
	public Vector3 Position
	{
		get { return transform.position; }
	}
	
	void Awake()
	{
		TileSpriteRender = GetComponentInChildren<SpriteRenderer>();
		HaveTileSpriteRender = TileSpriteRender;
		if (HaveTileSpriteRender)
		{
			TileSpriteObject = TileSpriteRender.gameObject;
			HaveTileSpriteObject = true;
			SpritePosition = TileSpriteObject.transform.position;
			SpriteLocalPosition = TileSpriteObject.transform.localPosition;
		}
		
		ELVONEXWorldController.Get().AllTiles.Add(this);
		ELVONEXWorldController.Get().AllObjectsWithTileTag.Add(gameObject);
		ELVONEXTilesManager.Get().AddTileController(LLNode);
	}
	
	void Start()
	{
		// All tiles of the scene are registered by now, so the autotiling can see its neighbours.
		foreach (ELVONEXTileCombine TileCombine in GetComponentsInChildren<ELVONEXTileCombine>())
		{
			TileCombine.Recombine();
		}
	}
	
	void OnDestroy()
	{
		if (ELVONEXTilesManager.Get())
		{
			ELVONEXTilesManager.Get().RemoveTileController(LLNode);
		}
		if (ELVONEXWorldController.Get())
		{
			ELVONEXWorldController.Get().AllTiles.Remove(this);
			ELVONEXWorldController.Get().AllObjectsWithTileTag.Remove(gameObject);
		}
	}
	
	/// <summary>
	/// The flag tells of a sprite move since the last frame's late update.
	/// </summary>
	public void UpdateTile()
	{
		WasSpritePositionChanged = false;
		LateUpdateTile();
	}
	
	/// <summary>
	/// Catches the moves made during this frame's updates too, so the flag stays set for the rest
	/// of the frame.
	/// </summary>
	public void LateUpdateTile()
	{
		if (HaveTileSpriteObject && TileSpriteObject.transform.position != SpritePosition)
		{
			WasSpritePositionChanged = true;
			SpritePosition = TileSpriteObject.transform.position;
			SpriteLocalPosition = TileSpriteObject.transform.localPosition;
		}
		// A tile changes shape by moving its sprite.
		DuringMorph = WasSpritePositionChanged;
	}
}
