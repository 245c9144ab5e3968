/*
 * Holds one scene's tile map and the lists of what stands on it, reached through the static Get,
 * which caches the instance. Awake makes the building and squad containers. Start derives the
 * bounds, the width and each tile's grid index from AllTiles, and notes which players have a human
 * army controller. Update keeps the running clocks, and the lookups scan AllTiles in order.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The map of one scene: its tiles and the lists of what stands on them, the playable bounds taken
/// from the tiles, and the lookups from a world position to a tile.
/// </summary>
public class ELVONEXWorldController : MonoBehaviour
{
	/// <summary>
	/// Filled lazily by Get; Unity's overloaded == reads a destroyed instance as null, so Get
	/// searches the scene again once the old world is gone.
	/// </summary>
	private static ELVONEXWorldController Instance;
	
	public static bool IsStoryMap;
	
	public ELVONEXStoryMapController StoryMapController;
	public ELVONEXCameraController MainCamera;
	
	[HideInInspector]
	public Bounds GlobalBounds;
	[HideInInspector]
	public int SizeX;
	
	[HideInInspector]
	public List<ELVONEXTileController> AllTiles = new List<ELVONEXTileController>();
	[HideInInspector]
	public List<GameObject> AllObjectsWithTileTag = new List<GameObject>();
	[HideInInspector]
	public List<ELVONEXMarginTile> TopMarginTiles = new List<ELVONEXMarginTile>();
	[HideInInspector]
	public List<ELVONEXBuildingController> AllBuildings = new List<ELVONEXBuildingController>();
	[HideInInspector]
	public List<ELVONEXSquadController> AllSquads = new List<ELVONEXSquadController>();
	[HideInInspector]
	public List<ELVONEXSquadPersonController> AllPersons = new List<ELVONEXSquadPersonController>();
	[HideInInspector]
	public List<ELVONEXSquadFlag> AllFlags = new List<ELVONEXSquadFlag>();
	[HideInInspector]
	public List<ELVONEXSetupSlotController> AllSetupSlots = new List<ELVONEXSetupSlotController>();
	
	[HideInInspector]
	public int CurrentPersonCorpsesOnSceneCount;
	[HideInInspector]
	public float FlagsSwingDelta;
	[HideInInspector]
	public float TimeSinceAwake;
	[HideInInspector]
	public float UnscaledTimeSinceAwake;
	[HideInInspector]
	public bool WasStart;
	[HideInInspector]
	public bool FinishedGame;
	[HideInInspector]
	public bool IsHumanArmyControllerForPlayer1;
	[HideInInspector]
	public bool IsHumanArmyControllerForPlayer2;
	
	[HideInInspector]
	public GameObject BuildingsContainerObject;
	[HideInInspector]
	public GameObject SquadsContainerObject;
	
	public static ELVONEXWorldController Get()
	{
		if (Instance == null)
		{
			Instance = FindObjectOfType(typeof(ELVONEXWorldController)) as ELVONEXWorldController;
		}
		return Instance;
	}
	
	public ELVONEXWaterRender WaterRender
	{
		get { return ELVONEXWaterRender.Get(); }
	}
	
	void Awake()
	{
		// Unity's Object-to-bool conversion: true only when a story map controller is assigned and
		// not destroyed.
		IsStoryMap = StoryMapController;
		
		BuildingsContainerObject = new GameObject("BuildingsContainer");
		BuildingsContainerObject.transform.parent = transform;
		SquadsContainerObject = new GameObject("SquadsContainer");
		SquadsContainerObject.transform.parent = transform;
	}
	
	void Start()
	{
		// Every tile of the scene has registered in its Awake by now; the bounds cover each tile
		// as a 1x1 square around its centre.
		for (int i = 0; i < AllTiles.Count; i++)
		{
			Bounds TileBounds = new Bounds(AllTiles[i].Position, Vector3.one);
			// The first tile seeds the bounds, because encapsulating into the default Bounds would
			// also take in its zero-size box at the origin; with no tiles, GlobalBounds stays
			// default and SizeX is 0.
			if (i == 0)
			{
				GlobalBounds = TileBounds;
			}
			else
			{
				GlobalBounds.Encapsulate(TileBounds);
			}
		}
		// Width in tiles: tiles at x = 0..9 give min.x -0.5 and max.x 9.5, so SizeX is 10.
		SizeX = Mathf.RoundToInt(GlobalBounds.max.x - GlobalBounds.min.x);
		foreach (ELVONEXTileController Tile in AllTiles)
		{
			// Column and row counted from 0: a tile at x = 3 with min.x -0.5 gets 3 + 0.5 - 0.5 =
			// 3; rounding absorbs float error.
			Tile.TileIndex = new Vector2(Mathf.RoundToInt(Tile.Position.x - GlobalBounds.min.x - 0.5f),
										 Mathf.RoundToInt(Tile.Position.y - GlobalBounds.min.y - 0.5f));
		}
		
		// The found controller converts to bool, true when one exists; this is read once, so
		// controllers added later are not reflected.
		IsHumanArmyControllerForPlayer1 = GetHumanArmyController(ELVONEX_PLAYER.PLAYER1);
		IsHumanArmyControllerForPlayer2 = GetHumanArmyController(ELVONEX_PLAYER.PLAYER2);
		WasStart = true;
	}
	
	void Update()
	{
		// Counted from the first Update; the scaled clock stops while Time.timeScale is 0, and the
		// unscaled one keeps going.
		TimeSinceAwake += Time.deltaTime;
		UnscaledTimeSinceAwake += Time.unscaledDeltaTime;
		// Fraction of the current scaled second, from 0 to under 1: at 2.35 s it is 0.35.
		FlagsSwingDelta = TimeSinceAwake % 1.0f;
	}
	
	/// <summary>
	/// The human army controllers are children of the world; each drives the player of its input
	/// controller.
	/// </summary>
	public ELVONEXHumanArmyController GetHumanArmyController(ELVONEX_PLAYER player)
	{
		foreach (ELVONEXHumanArmyController HumanArmyController in GetComponentsInChildren<ELVONEXHumanArmyController>())
		{
			if (HumanArmyController.InputController && HumanArmyController.InputController.Player == player)
			{
				return HumanArmyController;
			}
		}
		return null;
	}
	
	public ELVONEX_PLAYER GetLeadingPlayer()
	{
		// PLAYER2 only when player 2 alone has a human controller; neither or both gives PLAYER1.
		if (!IsHumanArmyControllerForPlayer1 && IsHumanArmyControllerForPlayer2)
		{
			return ELVONEX_PLAYER.PLAYER2;
		}
		return ELVONEX_PLAYER.PLAYER1;
	}
	
	public Vector3 SnapToTileGrid(Vector3 position)
	{
		// Rounds x and y to whole numbers, with Unity rounding halves to even (2.5 to 2, 3.5 to
		// 4); z is kept, and no tile need exist there.
		return new Vector3(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y), position.z);
	}
	
	public Vector3 SnapToEveryTile(Vector3 position)
	{
		// With AllTiles empty the input comes back unchanged; otherwise it returns the nearest
		// tile centre by x/y distance, with that tile's z, and the earlier tile wins a tie.
		Vector3 Result = position;
		float BestDistance = float.MaxValue;
		foreach (ELVONEXTileController Tile in AllTiles)
		{
			float Distance = new Vector2(Tile.Position.x - position.x, Tile.Position.y - position.y).magnitude;
			if (Distance < BestDistance)
			{
				BestDistance = Distance;
				Result = Tile.Position;
			}
		}
		return Result;
	}
	
	/// <summary>
	/// Moves go along the eight directions of the grid: the result is the point on the one closest
	/// to start-to-dest, as far along it as dest reaches.
	/// </summary>
	public Vector3 SnapToPossibleDir(Vector3 start, Vector3 dest)
	{
		Vector3 BestDir = Vector3.zero;
		float BestLength = 0.0f;
		// The 3x3 loop includes (0,0), which normalizes to zero and never beats BestLength.
		// Example: start (0,0) and dest (3,1) project 3 on (1,0) and about 2.83 on the diagonal,
		// so the result is (3,0) with start's z; when dest equals start in x/y, start is returned.
		for (int x = -1; x <= 1; x++)
		{
			for (int y = -1; y <= 1; y++)
			{
				Vector3 Dir = new Vector3(x, y, 0.0f).normalized;
				float Length = (dest.x - start.x) * Dir.x + (dest.y - start.y) * Dir.y;
				if (Length > BestLength)
				{
					BestLength = Length;
					BestDir = Dir;
				}
			}
		}
		return start + BestDir * BestLength;
	}
	
	public ELVONEXTileController GetTileControllerAt(Vector3 position)
	{
		// Edges are inclusive, so a point on a border between tiles gets whichever tile comes
		// first in AllTiles; z is ignored, and null means no tile covers the point.
		foreach (ELVONEXTileController Tile in AllTiles)
		{
			if (Mathf.Abs(Tile.Position.x - position.x) <= 0.5f && Mathf.Abs(Tile.Position.y - position.y) <= 0.5f)
			{
				return Tile;
			}
		}
		return null;
	}
	
	public ELVONEXResourceController GetResourceAt(Vector3 position)
	{
		ELVONEXTileController Tile = GetTileControllerAt(position);
		return Tile ? Tile.ResourceOnTile : null;
	}
	
	public ELVONEXBuildingController GetBuildingAt(Vector3 position)
	{
		ELVONEXTileController Tile = GetTileControllerAt(position);
		return Tile ? Tile.BuildingOnTile : null;
	}
}
