/*
 * Scatters copies of StuffPrefab over a random share of the world's tiles, once, in the first
 * LateUpdate. Awake picks the coverage fraction and gathers every randomizer on the same object.
 * Ini filters the world tiles by name, building and grass, shuffles them, and places objects
 * parented to each tile's sprite object. With WithoutRepetition, a tile is skipped when a sibling
 * randomizer has already used it or a tile near it. Siblings that ran earlier therefore take
 * precedence.
 */
using UnityEngine;
using System.Collections.Generic;

public class ELVONEXStuffOnTileRandomizer : MonoBehaviour 
{
	public bool CanBePlacedUnderBuilding;
	//Comma-separated parts of tile names; a tile matches if its name contains any of them
	public string DestTileTypes = string.Empty;
	public bool WithoutRepetition = true;
	public float MinValueOfMapCoverage;
	public float MaxValueOfMapCoverage;
	private float ValueOfMapCoverage;
	public bool OnlyOnGrass;
	public GameObject StuffPrefab;
	
	private List<ELVONEXTileController> TilesList = new List<ELVONEXTileController>();
	private List<ELVONEXTileController> AllTypedTilesList = new List<ELVONEXTileController>();
	private ELVONEXStuffOnTileRandomizer[] StuffOnTileRandomizers;
	private bool WasIni = false;
	
	// Use this for initialization
	void Awake () 
	{
		MinValueOfMapCoverage = Mathf.Clamp(MinValueOfMapCoverage, 0.0f, 1.0f);
		MaxValueOfMapCoverage = Mathf.Clamp(MaxValueOfMapCoverage, 0.0f, 1.0f);
		// The chosen fraction later becomes a count. Example: 0.3 of 50 matching tiles gives
		// CeilToInt(15) = 15 objects.
		ValueOfMapCoverage = Random.Range(MinValueOfMapCoverage, MaxValueOfMapCoverage);
		
		StuffOnTileRandomizers = GetComponents<ELVONEXStuffOnTileRandomizer>();
	}
	
	// Use this for initialization
	void Ini () 
	{
		if (ValueOfMapCoverage > 0.0f && StuffPrefab)
		{
			//Remove spaces after commas
			DestTileTypes = DestTileTypes.Replace(", ", ",");
			//Divide string to words
			string[] DestTilesArr = DestTileTypes.Split(char.Parse(","));
			
			List<string> AllStrings = new List<string>();
			if (DestTilesArr.Length > 0)
			{
				AllStrings.AddRange(DestTilesArr);
			}
			else
			{
				AllStrings.Add(DestTileTypes);
			}
			
			foreach(ELVONEXTileController TempTile in ELVONEXWorldController.Get().AllTiles)
			{
				bool HasBuildingOnTile = false;
				if (!CanBePlacedUnderBuilding)
				{
					HasBuildingOnTile = TempTile.BuildingOnTile;
				}
				if (!HasBuildingOnTile)
				{
					// An empty type string matches every tile.
					bool HasNeededTiles = (DestTileTypes == string.Empty);
					if (!HasNeededTiles)
					{
						foreach (string EachWord in AllStrings)
						{
							if (TempTile.name.Contains(EachWord))
							{
								HasNeededTiles = true;
								break;
							}
						}
					}
					if (HasNeededTiles)
					{
						if (!OnlyOnGrass || TempTile.IsGrass)
						{
							AllTypedTilesList.Add(TempTile);
						}
					}
				}
			}
			
			int CountOfPlaceStuff = Mathf.CeilToInt(ValueOfMapCoverage * AllTypedTilesList.Count);
			
			// Mixing in the instance hash gives randomizers that run in the same frame different
			// seeds.
			Random.seed = (int)(Time.realtimeSinceStartup * 10000.0f + this.GetHashCode());
			
			// Shuffle in place: each tile swaps with a random one at or before it.
			for (int i = AllTypedTilesList.Count - 1; i > 0; i--)
			{
				int j = Random.Range(0, i + 1);
				ELVONEXTileController TempSwapTile = AllTypedTilesList[i];
				AllTypedTilesList[i] = AllTypedTilesList[j];
				AllTypedTilesList[j] = TempSwapTile;
			}
			
			// BreakCounter sets the spacing for each pass. At 2, a tile must be more than 2.5 from
			// this randomizer's own placements and more than 2.1 from siblings'. Each pass that
			// leaves the count unmet lowers the counter by one. At 0, only reusing the exact tile
			// is forbidden. There are at most three passes, and the loop stops early once the
			// count is met.
			int BreakCounter = 2;
			
			while (true)
			{
				foreach (ELVONEXTileController TempTile in AllTypedTilesList)
				{
					if (WithoutRepetition && StuffOnTileRandomizers.Length > 0)
					{
						bool IsTileFreeOfOtherRandomizers = true;
						foreach (ELVONEXStuffOnTileRandomizer TempStuffOnTileRandomizer in StuffOnTileRandomizers)
						{
							if (TempStuffOnTileRandomizer == this)
							{
								continue;
							}
							
							IsTileFreeOfOtherRandomizers = true;
							foreach (ELVONEXTileController TempRandomerTile in TempStuffOnTileRandomizer.TilesList)
							{
								if (TempRandomerTile == TempTile ||
									(BreakCounter > 0 && 
									(TempRandomerTile.transform.position - TempTile.transform.position).magnitude <= 0.1f + BreakCounter))
								{
									IsTileFreeOfOtherRandomizers = false;
									break;
								}
							}
							if (!IsTileFreeOfOtherRandomizers)
							{
								break;
							}
						}
						if (!IsTileFreeOfOtherRandomizers)
						{
							continue;
						}
					}
					bool IsTileFree = true;
					foreach (ELVONEXTileController EachTile in TilesList)
					{
						if (EachTile == TempTile ||
							(BreakCounter > 0 && 
							(EachTile.transform.position - TempTile.transform.position).magnitude <= 0.5f + BreakCounter))
						{
							IsTileFree = false;
							break;
						}
					}
					if (!IsTileFree)
					{
						continue;
					}
					GameObject TempStuff = Instantiate(StuffPrefab, TempTile.transform.position, TempTile.transform.rotation) as GameObject;
					if (TempTile.TileSpriteObject)
					{
						// As a child of the sprite object, the placed object follows any movement
						// of the tile sprite.
						TempStuff.transform.parent = TempTile.TileSpriteObject.transform;
					}
					else
					{
						TempStuff.transform.parent = TempTile.transform;
					}
					// TilesList is what both this spacing check and sibling randomizers read.
					TilesList.Add(TempTile);
					
					CountOfPlaceStuff--;
					if (CountOfPlaceStuff <= 0)
					{
						break;
					}
				}
				
				if (BreakCounter > 0 && CountOfPlaceStuff > 0)
				{
					BreakCounter--;
				}
				else
				{
					break;
				}
			}
		}
	}
	
	// Update is called once per frame
	void LateUpdate ()
	{
		if (!WasIni)
		{
			Ini();
			WasIni = true;
		}
	}
}
