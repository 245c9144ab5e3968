using UnityEngine;

/// <summary>
/// Places the four edge sprites on the world bounds once, then turns their sorters off and disables
/// itself.
/// </summary>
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
		// Sorters are switched off on the frame after placement, so they sort once at the final
		// positions.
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
			this.enabled = false;
			WasDisableSorters = true;
		}
		if (!WasRecompose)
		{
			if (TopMargin)
			{
				// The top edge sits at the top of the bounds, centred in x, with z at 0.
				Vector3 TempTransform = ELVONEXWorldController.Get().GlobalBounds.max;
				TempTransform.x = ELVONEXWorldController.Get().GlobalBounds.center.x;
				TempTransform.z = 0.0f;
				TopMargin.transform.position = TempTransform;
			}
			if (BottomMargin)
			{
				Vector3 TempTransform = ELVONEXWorldController.Get().GlobalBounds.min;
				TempTransform.x = ELVONEXWorldController.Get().GlobalBounds.center.x;
				TempTransform.z = 0.0f;
				BottomMargin.transform.position = TempTransform;
			}
			if (LeftMargin)
			{
				// Left and right pieces both sit at the top y of the bounds, at the min and max x.
				Vector3 TempTransform = ELVONEXWorldController.Get().GlobalBounds.min;
				TempTransform.y = ELVONEXWorldController.Get().GlobalBounds.max.y;
				TempTransform.z = 0.0f;
				LeftMargin.transform.position = TempTransform;
			}
			if (RightMargin)
			{
				Vector3 TempTransform = ELVONEXWorldController.Get().GlobalBounds.max;
				TempTransform.y = ELVONEXWorldController.Get().GlobalBounds.max.y;
				TempTransform.z = 0.0f;
				RightMargin.transform.position = TempTransform;
			}
			WasRecompose = true;
		}
	}
}
