/*
 * Drives one margin tile's appearance from the world tile directly below it. Awake caches the
 * tile's renderer, its "Side" child and an optional "SpriteToMirror" child, which starts hidden
 * and flipped vertically. Awake also adds the object to the world's tile-tagged list. Each
 * LateUpdate shows the side face only when this tile sits more than one unit above the lower tile.
 * When the lower tile is water, the mirrored sprite is placed as a reflection below the water line
 * and shown.
 */
using UnityEngine;

public class ELVONEXMarginTile : MonoBehaviour
{
	private ELVONEXTileController LowerTile;
	
	[HideInInspector]
	public ELVONEXSpriteSorter[] AllSorters;
	
	[HideInInspector]
	public SpriteRenderer SpriteToMirror;
	[HideInInspector]
	public SpriteRenderer TileSpriteRender;
	[HideInInspector]
	public SpriteRenderer TileSideSprite;
	
	private Sprite DefaultSprite;
	
	//This is offset of flipped container of sprite (ready to flip standard size)
	private float DefaultSpriteToMirrorYPos = 0.0f;
	
	private int WasFirstIni = 2;
	
	// Use this for initialization
	void Awake () 
	{
		TileSpriteRender = GetComponent<SpriteRenderer>();
		if (TileSpriteRender)
		{
			DefaultSprite = TileSpriteRender.sprite;
		}
		
		ELVONEXWorldController.Get().AllObjectsWithTileTag.Add(this.gameObject);
		
		Transform TempTileSide = this.transform.Find("Side");
		if (TempTileSide)
		{
			TileSideSprite = TempTileSide.GetComponent<SpriteRenderer>();
		}
		
		Transform SpriteToMirrorTransform = this.transform.Find("SpriteToMirror");
		if (SpriteToMirrorTransform)
		{
			SpriteToMirror = SpriteToMirrorTransform.gameObject.GetComponent<SpriteRenderer>();
			SpriteToMirror.enabled = false;
			DefaultSpriteToMirrorYPos = SpriteToMirror.transform.localPosition.y;
			// Negating the y scale flips the child vertically. Its original local y, read just
			// before, is kept as the offset used in the reflection maths.
			SpriteToMirror.transform.localScale = new Vector3(SpriteToMirror.transform.localScale.x, -SpriteToMirror.transform.localScale.y,
															  SpriteToMirror.transform.localScale.z);
		}
		
		AllSorters = GetComponentsInChildren<ELVONEXSpriteSorter>();
	}
	
	// Use this for initialization
	void Start ()
	{
		LowerTile = ELVONEXWorldController.Get().GetTileControllerAt(transform.position + new Vector3(0, -1, 0));
	}
	
	// Update is called once per frame
	void LateUpdate ()
	{
		if (LowerTile)
		{
			if (TileSideSprite && TileSpriteRender && LowerTile.TileSpriteRender)
			{
				// Example: this sprite at y 3 and the lower one at y 2 differ by exactly 1, so the
				// side is hidden; with the lower sprite at y 1.5 it is shown.
				if (TileSpriteRender.transform.position.y - LowerTile.TileSpriteRender.transform.position.y <= 1.0f)
				{
					if (TileSideSprite.gameObject.GetActive())
					{
						TileSideSprite.gameObject.SetActive(false);
					}
				}
				else
				{
					if (!TileSideSprite.gameObject.GetActive())
					{
						TileSideSprite.gameObject.SetActive(true);
					}
				}
			}
			
			if (LowerTile.IsWater && SpriteToMirror)
			{
				// Half a unit above the lower sprite's centre is the top edge of the water tile.
				float MirrorYStart = LowerTile.TileSpriteObject.transform.position.y + 0.5f;
				float MirrorHeight = TileSpriteRender.transform.position.y + DefaultSpriteToMirrorYPos - MirrorYStart;
				float RealPosOffsetToRightWaterLevel = 0.0f - LowerTile.TileSpriteObject.transform.localPosition.y;
				// The reflection is pushed down from the water edge by the mirror height minus the
				// lower sprite's local offset. Example: lower sprite at y 2 with local y -0.2,
				// this sprite at y 3, offset 0.5. That gives start 2.5, height 1.0 and correction
				// 0.2, so the result is 1.7.
				float MirrorYStartResult = MirrorYStart - (MirrorHeight - RealPosOffsetToRightWaterLevel);
				SpriteToMirror.transform.position = new Vector3(SpriteToMirror.transform.position.x, 
																MirrorYStartResult,
																SpriteToMirror.transform.position.z);
				SpriteToMirror.enabled = true;
								
				if (TileSideSprite)
				{
					if (TileSpriteRender && LowerTile.TileSpriteRender)
					{
						TileSideSprite.sortingOrder = LowerTile.TileSpriteRender.sortingOrder - 1;
					}
					// The side face draws just behind the water tile, and the reflection 150
					// orders further back so it stays beneath both.
					SpriteToMirror.sortingOrder = TileSideSprite.sortingOrder - 150;
				}	
			}
		}
		else if (TileSideSprite)
		{
			// After the destroy takes effect, Unity's null check makes TileSideSprite false, so
			// this runs only once.
			Destroy(TileSideSprite.gameObject);
		}
		
		if (WasFirstIni == 1)
		{
			foreach (Transform child in transform)
			{
				ELVONEXSpriteSorter TempSpriteSorter = child.GetComponent<ELVONEXSpriteSorter>();
				if (TempSpriteSorter)
				{
					TempSpriteSorter.enabled = false;
				}
			}
		}
		
		WasFirstIni = 0;
	}
	
	/// <summary>
	/// Restores the sprite captured in Awake.
	/// </summary>
	public void UpdateTileSprite()
	{
		if (TileSpriteRender)
		{
			TileSpriteRender.sprite = DefaultSprite;
		}
	}
}
