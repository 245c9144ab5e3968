/*
 * Builds a field of margin tiles once, in the first Update where MarginPrefabObject is set. The
 * tiles fill every grid cell outside the world's global bounds but within a padded view rectangle,
 * and are parented under a new container beneath the world controller. In the following Update it
 * disables every sprite sorter on those tiles, so each sorter gets one frame to run before it is
 * frozen. Each tile also enlarges MarginBounds. Tiles in the row just above the world's top edge
 * are handed to the world controller's TopMarginTiles.
 */
using UnityEngine;
using System.Collections.Generic;

public class ELVONEXMarginGenerator : MonoBehaviour 
{
	private bool WasDisableSorters = false;
	public GameObject MarginPrefabObject;
	[HideInInspector]
	public bool WasBuild;
	[HideInInspector]
	public Bounds MarginBounds;
	[HideInInspector]
	public List<ELVONEXMarginTile> AllMarginTiles = new List<ELVONEXMarginTile>();
	
	// Use this for initialization
	void Awake () 
	{
		AllMarginTiles.Clear();
	}
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		// WasBuild is set at the end of the build branch below, after this check has already run,
		// so sorters are disabled one Update after the build.
		if (!WasDisableSorters && WasBuild)
		{
			foreach (ELVONEXMarginTile marginTile in AllMarginTiles)
			{
				if (marginTile && marginTile.AllSorters.Length > 0)
				{
					foreach (ELVONEXSpriteSorter spriteSorter in marginTile.AllSorters)
					{
						spriteSorter.enabled = false;
					}
				}
			}
			WasDisableSorters = true;
		}
		if (!WasBuild && MarginPrefabObject)
		{
			Vector3 worldMin = ELVONEXWorldController.Get().GlobalBounds.min;
			Vector3 worldMax = ELVONEXWorldController.Get().GlobalBounds.max;
			Vector3 viewLeftBottom = Camera.main.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, 0.0f));
			Vector3 viewRightUp = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0.0f));
			
			// Widens the horizontal range to at least the world's width, so margins span the whole
			// world even when the view is narrower.
			if (viewLeftBottom.x > worldMin.x)
			{
				viewLeftBottom.x = worldMin.x;
			}
			
			if (viewRightUp.x < worldMax.x)
			{
				viewRightUp.x = worldMax.x;
			}
			
			//To check garbage scroll from side outside view: Margin to each of 4 size +6.0f - start; +6.0f finish
			viewLeftBottom.x -= 6.0f;
			viewRightUp.x += 6.0f;
			
			//To check garbage scroll from top\bottom center (maximum zoom): Margin vertically to each of 2 size +0.25f - start; +0.25f finish
			viewLeftBottom.y -= 0.25f;
			viewRightUp.y += 0.25f;
			
			// Snapping both corners puts the unit steps of the loops below on tile centres.
			viewLeftBottom = ELVONEXWorldController.Get().SnapToTileGrid(viewLeftBottom);
			viewRightUp = ELVONEXWorldController.Get().SnapToTileGrid(viewRightUp);
			
			GameObject TempMarginContainer = new GameObject("MarginsContainer");
			TempMarginContainer.transform.parent = ELVONEXWorldController.Get().transform;
			
			// Both ends are inclusive. Example: snapped x running from -8 to 8 gives 17 columns.
			for (float xIter = viewLeftBottom.x; xIter <= viewRightUp.x; xIter++)
			{
				for (float yIter = viewLeftBottom.y; yIter <= viewRightUp.y; yIter++)
				{
					Vector3 tempTilePos = new Vector3(xIter, yIter, 0.0f);
					// Cells inside the world bounds get no margin tile.
					if (tempTilePos.x < worldMin.x || tempTilePos.x > worldMax.x ||
						tempTilePos.y < worldMin.y || tempTilePos.y > worldMax.y)
					{
						GameObject TempMarginTile = Instantiate(MarginPrefabObject, tempTilePos, Quaternion.identity) as GameObject;
						ELVONEXMarginTile TempMarginTileScript = TempMarginTile.GetComponent<ELVONEXMarginTile>();
						AllMarginTiles.Add(TempMarginTileScript);
						//Adding tile to the ELVONEXMarginGenerator bounds
						Bounds TempBounds = new Bounds(tempTilePos, new Vector3(1, 1, 1));
						// Each margin tile adds its 1x1x1 cell to MarginBounds.
						MarginBounds.Encapsulate(TempBounds);
						TempMarginTile.transform.parent = TempMarginContainer.transform;
						
						// Selects the first row above the world. x must lie within the world span,
						// and y must be strictly between max.y and max.y + 1. Example: with
						// worldMax.y at 4.5, a row at y 5 qualifies and a row at 6 does not.
						if (tempTilePos.x >= worldMin.x && tempTilePos.x <= worldMax.x &&
							tempTilePos.y > worldMax.y && tempTilePos.y < worldMax.y + 1.0f &&
							TempMarginTile.GetComponent<ELVONEXMarginTile>())
						{
							ELVONEXWorldController.Get().TopMarginTiles.Add(TempMarginTile.GetComponent<ELVONEXMarginTile>());
						}
					}
				}
			}
			
			WasBuild = true;
		}
	}
}
