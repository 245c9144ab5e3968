using UnityEngine;

/// <summary>
/// The camera rig: it stands at its start position shifted by OffsetPosition.
/// </summary>
public class ELVONEXCameraController : MonoBehaviour
{
	[HideInInspector]
	public Vector3 OffsetPosition;
	
	private Vector3 StartPosition;
	
	void Awake()
	{
		StartPosition = transform.position;
	}
	
	void LateUpdate()
	{
		transform.position = StartPosition + OffsetPosition;
	}
}
