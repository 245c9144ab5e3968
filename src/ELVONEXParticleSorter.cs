/*
 * Gives a particle system's renderer a sorting order from its height, so that lower objects draw
 * in front. Awake sets an order right away from the transform, and Start looks up the tile under
 * the object once. Update recomputes the order only when the renderer is visible or
 * ForceUpdateForInvisible is set, and only when x, y or AddZToSorting has changed since the last
 * pass. With SnapToGround and a tile found, the order follows the tile instead of the object.
 * RefreshForEditor runs all three steps in order, so the order can be rebuilt outside play.
 */
using UnityEngine;

public class ELVONEXParticleSorter : MonoBehaviour 
{
	Vector3 CurrentPosition; 
	/// <summary>
	/// Update recomputes whenever this differs from the current x or y, so the first visible Update
	/// recomputes unless the object sits at exactly these coordinates.
	/// </summary>
	[HideInInspector] public Vector3 PreviousPosition = new Vector3(-666, -666, -666); 
	ELVONEXTileController MyTileUnder;
	GameObject VisualParentObject;
	bool IsRend;	
	[HideInInspector] public ParticleSystemRenderer Rend;
    [HideInInspector] public bool ForceUpdateForInvisible;

	float CurrentSortingOrder;
	public float AddZToSorting;
	float PrevAddZToSorting;
	public bool SnapToGround = false;
	/// <summary>
	/// Awake sets this to false and Start sets it to true at its end; Update calls Start while it
	/// is still false, so the tile lookup happens before the first order is computed.
	/// </summary>
	[HideInInspector] public bool WasStart;

	public void RefreshForEditor ()
	{
		// Awake resets WasStart, so the Start that follows always repeats the tile lookup.
		Awake ();
		Start ();
		Update ();
	}

	void Awake ()
	{
		Rend = GetComponent<ParticleSystemRenderer> ();
		if (Rend) {
			IsRend = true;
			// Higher y gives a lower order; y is scaled by 1000 so x (unscaled) only breaks ties.
			// Example: y=2, x=3 gives -2000-3 = -2003, inside the 16-bit range of sorting orders.
			Rend.sortingOrder = -(int)((transform.position.y + AddZToSorting) * 1000);
			Rend.sortingOrder += -(int)transform.position.x;
		} else {
			IsRend = false;
		}
		WasStart = false;
	}

	void Start ()
	{
		if (!WasStart) {			
			
			Vector3 pos = transform.position;
			// Inside a "Visual" child, the tile is looked up from that child's parent (from the
			// child itself when it is a root), so a visual offset does not change which tile is under it.
			for (Transform parent = transform.parent; parent; parent = parent.parent) {
				if (parent.name.Contains ("Visual")) {
					VisualParentObject = parent.gameObject;
					pos = (parent.parent ? parent.parent : parent).position;
					break;
				}
			}		

			// When the lookup finds nothing, MyTileUnder keeps its old value (null on a first
			// run), and Update then uses no tile offset.
			ELVONEXTileController tile = ELVONEXWorldController.Get ().GetTileControllerAt (pos);
			if (tile) {
				MyTileUnder = tile;
			}
		}

		WasStart = true;
	}		

	/// <summary>
	/// Finds the segment of the sorter's edge points, offset by the sorter's position, whose x
	/// range holds this object's x (left end excluded, right end included). It returns minus the
	/// local y interpolated at that x. It returns 0 when the sorter is missing or inactive, has
	/// fewer than two points, or no segment matches. Example: local points (0,0) and (2,1), with
	/// the sorter at the origin and x=1, give t=0.5 and a result of -0.5.
	/// </summary>
	float GetOffsetByEdge(ELVONEXSpriteSorter sorter)
	{
		float result = 0;

		if (sorter && sorter.isActiveAndEnabled && sorter.PointsOfResortingEdges.Count > 1) {		
			for (int i = 1; i < sorter.PointsOfResortingEdges.Count; i++) {
				Vector3 p1 = sorter.transform.position + sorter.PointsOfResortingEdges [i - 1];
				Vector3 p2 = sorter.transform.position + sorter.PointsOfResortingEdges [i];

				if (transform.position.x > p1.x && transform.position.x <= p2.x) {
					float deltaX = p2.x - p1.x;
					float deltaY = p2.y - p1.y;
					float t = (transform.position.x - p1.x) / deltaX;

					result -= (sorter.PointsOfResortingEdges [i - 1].y + deltaY * t);
					break;
				}
			}
		}

		return result;
	}

	public void Update ()
	{		
		// Leaves early when there is no particle renderer, or when it is off-screen and
		// ForceUpdateForInvisible is not set, so hidden particles keep their last order.
		if (!IsRend || (!ForceUpdateForInvisible && !Rend.isVisible)) {
			return;
		}

		if (!WasStart) {
			Start ();
		}

		CurrentPosition = transform.position;
		// z is left out of the comparison, so a move in depth alone never changes the order.
		if (PreviousPosition.x != CurrentPosition.x || PreviousPosition.y != CurrentPosition.y || PrevAddZToSorting != AddZToSorting) {			

			float offsetByEdgeResult = 0;
			float addLocationOffset = 0;

			if (SnapToGround && MyTileUnder && MyTileUnder.TileSpriteRender) {
				// Uses the tile's y minus its sprite's local y offset, plus half a unit, and
				// breaks ties with the sprite's world x. Example: tile y=3 and sprite local y=0.5
				// give -(3.0*1000) = -3000; a sprite x of 4 then gives -3004.
				CurrentSortingOrder = -(int)((0.5f + (MyTileUnder.Position.y - MyTileUnder.TileSpriteRender.transform.localPosition.y) + AddZToSorting) * 1000);
				CurrentSortingOrder += -(int)(MyTileUnder.TileSpriteRender.transform.position.x);
			}
			else {
				float TileSpriteRendererDelta = 0;
				// Subtracting the tile sprite's and the Visual parent's local y offsets sorts the
				// particle as if those offsets were not applied.
				if (MyTileUnder && MyTileUnder.TileSpriteRender) {
					TileSpriteRendererDelta = -MyTileUnder.TileSpriteRender.transform.localPosition.y;
				}
				float targetDelta = 0;
				if (VisualParentObject) {
					targetDelta = -VisualParentObject.transform.localPosition.y;
				}
				CurrentSortingOrder = -(int)((CurrentPosition.y + TileSpriteRendererDelta + targetDelta + AddZToSorting + offsetByEdgeResult + addLocationOffset) * 1000);
				CurrentSortingOrder += -(int)CurrentPosition.x;
			}						

			// Both previous values are stored only after a recompute, so later frames compare
			// against the last state that was actually sorted.
			Rend.sortingOrder = (int)CurrentSortingOrder;								
			PreviousPosition = CurrentPosition;
			PrevAddZToSorting = AddZToSorting;
		}		
	}

	public ELVONEXTileController TileUnder {
		get { return MyTileUnder; }
		set { MyTileUnder = value; }
	}
}
