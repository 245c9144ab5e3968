using UnityEngine;

/// <summary>
/// The camera rig: it is moved freely (the story map scrolls it) and shown shifted by
/// OffsetPosition.
/// </summary>
public class ELVONEXCameraController : MonoBehaviour
{
	[HideInInspector]
	public Vector3 OffsetPosition;
	
	private Vector3 AppliedOffsetPosition;
	
	void LateUpdate()
	{
		// Only the change of the offset is applied, so the moves made elsewhere stay.
		transform.position += OffsetPosition - AppliedOffsetPosition;
		AppliedOffsetPosition = OffsetPosition;
	}
}
