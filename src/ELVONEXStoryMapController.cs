using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The story map: gives its battle markers (children, shown or not) their tiles, tracks how far
/// right the shown map reaches, and scrolls the camera to TargetPosX.
/// </summary>
public class ELVONEXStoryMapController : MonoBehaviour
{
	public ELVONEXSquadController CurrentSquad;
	
	//-666 = no limit
	[HideInInspector]
	public float MaxXVisiblePos = -666.0f;
	[HideInInspector]
	public bool IsSomeFreshTarget;
	//-666 = no target
	[HideInInspector]
	public float TargetPosX = -666.0f;
	[HideInInspector]
	public List<ELVONEXStoryMapBattleController> AllStoryMapBattles = new List<ELVONEXStoryMapBattleController>();
	
	private bool WasInitialized;
	
	void Start()
	{
		AllStoryMapBattles.AddRange(GetComponentsInChildren<ELVONEXStoryMapBattleController>(true));
		foreach (ELVONEXStoryMapBattleController Battle in AllStoryMapBattles)
		{
			Battle.Tile = ELVONEXWorldController.Get().GetTileControllerAt(Battle.transform.position);
			if (Battle.Tile)
			{
				Battle.Tile.StoryBattleOnTile = Battle;
			}
		}
		WasInitialized = true;
	}
	
	public bool IsInitialized()
	{
		return WasInitialized;
	}
	
	void Update()
	{
		MaxXVisiblePos = -666.0f;
		foreach (ELVONEXStoryMapBattleController Battle in AllStoryMapBattles)
		{
			if (Battle && Battle.gameObject.GetActive() && Battle.transform.position.x > MaxXVisiblePos)
			{
				MaxXVisiblePos = Battle.transform.position.x;
			}
		}
		
		if (TargetPosX != -666.0f)
		{
			// The camera eases toward the target and stops there, which ends the fresh target.
			ELVONEXCameraController MainCamera = ELVONEXWorldController.Get().MainCamera;
			float Distance = TargetPosX - MainCamera.transform.position.x;
			if (Mathf.Abs(Distance) < 0.01f)
			{
				MainCamera.OffsetPosition.x += Distance;
				TargetPosX = -666.0f;
				IsSomeFreshTarget = false;
			}
			else
			{
				MainCamera.OffsetPosition.x += Distance * Mathf.Clamp(Time.deltaTime * 5.0f, 0.0f, 1.0f);
			}
		}
	}
}
