using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sets a sprite's sorting order from its map position by the rule of ELVONEXParticleSorter, so
/// lower objects draw in front. ELVONEXSorterManager calls UpdateSorter each frame; a disabled
/// sorter keeps its last order.
/// </summary>
public class ELVONEXSpriteSorter : MonoBehaviour
{
	Vector3 CurrentPosition;
	Vector3 PreviousPosition = new Vector3(-666, -666, -666);
	ELVONEXTileController MyTileUnder;
	GameObject VisualParentObject;
	ELVONEXSquadPersonController MyPerson;
	ELVONEXParabolicMove MyParabolicMove;
	bool IsRend;
	[HideInInspector] public SpriteRenderer Rend;
	[HideInInspector] public bool ForceUpdateForInvisible;
	
	public bool ReflectInWater;
	public float AddZToSorting;
	float PrevAddZToSorting;
	public bool SnapToGround = false;
	public bool BringToFrontWhenOutOfBounds;
	public bool CanCalculateHitTheGround;
	public bool CanCheckResortings;
	/// <summary>
	/// Local polyline, left to right, of the ground edge of this sprite (a building's base).
	/// </summary>
	public List<Vector3> PointsOfResortingEdges = new List<Vector3>();
	
	[HideInInspector] public bool IsOutOfBounds;
	[HideInInspector] public Vector3 PositionOnStart;
	bool WasStart;
	bool WasHitTheGround;
	bool CanSnapToAllGroundTypes = true;
	
	public LinkedListNode<ELVONEXSpriteSorter> LLNode;
	
	public ELVONEXSpriteSorter()
	{
		LLNode = new LinkedListNode<ELVONEXSpriteSorter>(this);
	}
	
	public void RefreshForEditor()
	{
		PreviousPosition = new Vector3(-666, -666, -666);
		UpdateSorter();
	}
	
	void Awake()
	{
		Rend = GetComponent<SpriteRenderer>();
		IsRend = Rend;
	}
	
	public void Start()
	{
		if (!WasStart)
		{
			Vector3 pos = transform.position;
			PositionOnStart = pos;
			for (Transform parent = transform.parent; parent; parent = parent.parent)
			{
				if (parent.name.Contains("Visual"))
				{
					VisualParentObject = parent.gameObject;
					pos = (parent.parent ? parent.parent : parent).position;
					break;
				}
			}
			ELVONEXTileController tile = ELVONEXWorldController.Get().GetTileControllerAt(pos);
			if (tile)
			{
				MyTileUnder = tile;
			}
			ELVONEXSorterManager.Get().AddSpriteSorter(LLNode);
		}
		WasStart = true;
	}
	
	void OnDestroy()
	{
		if (WasStart && ELVONEXSorterManager.Get())
		{
			ELVONEXSorterManager.Get().RemoveSpriteSorter(LLNode);
		}
	}
	
	public void SetIsSquad(ELVONEXSquadPersonController person)
	{
		MyPerson = person;
	}
	
	public void SetParabolicMove(ELVONEXParabolicMove parabolicMove)
	{
		MyParabolicMove = parabolicMove;
	}
	
	public void SetCanSnapToAllGroundTypes(bool canSnap)
	{
		CanSnapToAllGroundTypes = canSnap;
	}
	
	/// <summary>
	/// A landed sprite sorts on the ground line, except over water when it may not snap to every
	/// ground type.
	/// </summary>
	public void SetWasHitTheGround(bool wasHit)
	{
		WasHitTheGround = wasHit;
		if (wasHit && (CanSnapToAllGroundTypes || !MyTileUnder || !MyTileUnder.IsWater))
		{
			SnapToGround = true;
		}
	}
	
	float GetOffsetByEdge(ELVONEXSpriteSorter sorter)
	{
		float result = 0;
		if (sorter && sorter.isActiveAndEnabled && sorter.PointsOfResortingEdges.Count > 1)
		{
			for (int i = 1; i < sorter.PointsOfResortingEdges.Count; i++)
			{
				Vector3 p1 = sorter.transform.position + sorter.PointsOfResortingEdges[i - 1];
				Vector3 p2 = sorter.transform.position + sorter.PointsOfResortingEdges[i];
				if (transform.position.x > p1.x && transform.position.x <= p2.x)
				{
					float t = (transform.position.x - p1.x) / (p2.x - p1.x);
					result -= (sorter.PointsOfResortingEdges[i - 1].y + (p2.y - p1.y) * t);
					break;
				}
			}
		}
		return result;
	}
	
	public void UpdateSorter()
	{
		// Without a renderer, disabled, or off screen and not forced, the order is left as it was.
		if (!IsRend || !enabled || (!ForceUpdateForInvisible && !Rend.isVisible))
		{
			return;
		}
		if (!WasStart)
		{
			Start();
		}
		// A person's sprite follows the tile its owner walks on.
		if (MyPerson && MyPerson.HaveTileUnderPerson)
		{
			MyTileUnder = MyPerson.TileUnderPerson;
		}
		
		CurrentPosition = transform.position;
		Bounds WorldBounds = ELVONEXWorldController.Get().GlobalBounds;
		IsOutOfBounds = CurrentPosition.x < WorldBounds.min.x || CurrentPosition.x > WorldBounds.max.x ||
						CurrentPosition.y < WorldBounds.min.y || CurrentPosition.y > WorldBounds.max.y;
		// Landing: the flight (if any) is over and the sprite is back at its ground reference.
		if (CanCalculateHitTheGround && !WasHitTheGround && !(MyParabolicMove && MyParabolicMove.enabled) &&
			CurrentPosition.y <= PositionOnStart.y + (MyTileUnder ? MyTileUnder.SpriteLocalPosition.y + 0.01f : 0f))
		{
			SetWasHitTheGround(true);
		}
		
		if (PreviousPosition.x != CurrentPosition.x || PreviousPosition.y != CurrentPosition.y || PrevAddZToSorting != AddZToSorting)
		{
			float CurrentSortingOrder;
			if (SnapToGround && MyTileUnder && MyTileUnder.TileSpriteRender)
			{
				CurrentSortingOrder = -(int)((0.5f + (MyTileUnder.Position.y - MyTileUnder.TileSpriteRender.transform.localPosition.y) + AddZToSorting) * 1000);
				CurrentSortingOrder += -(int)(MyTileUnder.TileSpriteRender.transform.position.x);
			}
			else
			{
				float TileSpriteRendererDelta = 0;
				if (MyTileUnder && MyTileUnder.TileSpriteRender)
				{
					TileSpriteRendererDelta = -MyTileUnder.TileSpriteRender.transform.localPosition.y;
				}
				float targetDelta = 0;
				if (VisualParentObject)
				{
					targetDelta = -VisualParentObject.transform.localPosition.y;
				}
				// Behind a building's base edge the sprite sorts as if that much lower.
				float offsetByEdgeResult = 0;
				if (CanCheckResortings && MyTileUnder && MyTileUnder.BuildingOnTile)
				{
					foreach (ELVONEXSpriteSorter sorter in MyTileUnder.BuildingOnTile.AllSpriteSorters)
					{
						offsetByEdgeResult += GetOffsetByEdge(sorter);
					}
				}
				CurrentSortingOrder = -(int)((CurrentPosition.y + TileSpriteRendererDelta + targetDelta + AddZToSorting + offsetByEdgeResult) * 1000);
				CurrentSortingOrder += -(int)CurrentPosition.x;
			}
			// Off the map it is drawn above everything on it, in the same order among its kind, as
			// long as the map is less than 20 units high (the order stays within 16 bits).
			if (IsOutOfBounds && BringToFrontWhenOutOfBounds)
			{
				CurrentSortingOrder += 20000;
			}
			
			Rend.sortingOrder = (int)CurrentSortingOrder;
			PreviousPosition = CurrentPosition;
			PrevAddZToSorting = AddZToSorting;
		}
	}
	
	public ELVONEXTileController TileUnder
	{
		get { return MyTileUnder; }
		set { MyTileUnder = value; }
	}
}
