/*
 * Places up to four margin sprites on the edges of the world's global bounds in the first
 * LateUpdate. In the next LateUpdate it disables each one's sprite sorter and then switches this
 * component off. Top and bottom are centred horizontally, at the max and min y. Left and right sit
 * at the min and max x, both at the top edge's y.
 */
using UnityEngine;

public class ELVONEXMarginRecompose : MonoBehaviour
{
	public SpriteRenderer TopMargin;
	public SpriteRenderer BottomMargin;
	public SpriteRenderer LeftMargin;
	public SpriteRenderer RightMargin;
	
	private bool WasDisableSorters = false;
	private bool WasRecompose = false;
	
	void LateUpdate()
	{
		// WasRecompose becomes true only after the positioning branch below has run. This gives
		// the sorters one frame at the new positions before they are frozen.
		if (!WasDisableSorters && WasRecompose)
		{
			ELVONEXSpriteSorter TempSpriteSorter = null;
			if (TopMargin)
			{
				TempSpriteSorter = TopMargin.GetComponent<ELVONEXSpriteSorter>();
				if (TempSpriteSorter)
				{
					TempSpriteSorter.enabled = false;
				}
			}
			if (BottomMargin)
			{
				TempSpriteSorter = BottomMargin.GetComponent<ELVONEXSpriteSorter>();
				if (TempSpriteSorter)
				{
					TempSpriteSorter.enabled = false;
				}
			}
			if (LeftMargin)
			{
				TempSpriteSorter = LeftMargin.GetComponent<ELVONEXSpriteSorter>();
				if (TempSpriteSorter)
				{
					TempSpriteSorter.enabled = false;
				}
			}
			if (RightMargin)
			{
				TempSpriteSorter = RightMargin.GetComponent<ELVONEXSpriteSorter>();
				if (TempSpriteSorter)
				{
					TempSpriteSorter.enabled = false;
				}
			}
			// A disabled component gets no more LateUpdate calls, so no further per-frame work is
			// done.
			this.enabled = false;
			WasDisableSorters = true;
		}
		if (!WasRecompose)
		{
			if (TopMargin)
			{
				Vector3 TempPosition = ELVONEXWorldController.Get().GlobalBounds.max;
				TempPosition.x = ELVONEXWorldController.Get().GlobalBounds.center.x;
				// z is forced to 0, so every margin sits on the sprite plane whatever the bounds'
				// depth.
				TempPosition.z = 0.0f;
				TopMargin.transform.position = TempPosition;
			}
			if (BottomMargin)
			{
				Vector3 TempPosition = ELVONEXWorldController.Get().GlobalBounds.min;
				TempPosition.x = ELVONEXWorldController.Get().GlobalBounds.center.x;
				TempPosition.z = 0.0f;
				BottomMargin.transform.position = TempPosition;
			}
			if (LeftMargin)
			{
				Vector3 TempPosition = ELVONEXWorldController.Get().GlobalBounds.min;
				// The left margin is anchored at the top-left corner rather than the vertical
				// centre.
				TempPosition.y = ELVONEXWorldController.Get().GlobalBounds.max.y;
				TempPosition.z = 0.0f;
				LeftMargin.transform.position = TempPosition;
			}
			if (RightMargin)
			{
				Vector3 TempPosition = ELVONEXWorldController.Get().GlobalBounds.max;
				TempPosition.y = ELVONEXWorldController.Get().GlobalBounds.max.y;
				TempPosition.z = 0.0f;
				RightMargin.transform.position = TempPosition;
			}
			WasRecompose = true;
		}
	}
}
