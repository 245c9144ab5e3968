using UnityEngine;

/// <summary>
/// Marks a story-map battle as a bonus battle, which stays hidden while its tile fades out.
/// </summary>
public class ELVONEXStoryMapBonusBattleController : MonoBehaviour
{
}
