using UnityEngine;

/// <summary>
/// Marks a story-map battle as a village, which stays hidden while its tile fades out.
/// </summary>
public class ELVONEXStoryMapVillage : MonoBehaviour
{
}
