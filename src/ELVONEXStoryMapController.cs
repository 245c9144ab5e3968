using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The story map: gives its battle markers (children, shown or not) their tiles, tracks how far
/// right the shown map reaches, and scrolls the camera rig to TargetPosX.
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
			// The camera eases toward centring the target and stops there, which ends the fresh
			// target.
			Transform MainCamera = ELVONEXWorldController.Get().MainCamera.transform;
			float Distance = TargetPosX - MainCamera.position.x;
			if (Mathf.Abs(Distance) < 0.01f)
			{
				TargetPosX = -666.0f;
				IsSomeFreshTarget = false;
			}
			else
			{
				Distance *= Mathf.Clamp(Time.deltaTime * 5.0f, 0.0f, 1.0f);
			}
			MainCamera.position += new Vector3(Distance, 0.0f, 0.0f);
		}
	}
}
