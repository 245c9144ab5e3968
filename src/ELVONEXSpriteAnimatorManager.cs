using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Calls UpdateAnimation on every playing ELVONEXSpriteAnimator each frame and drops destroyed ones.
/// </summary>
public class ELVONEXSpriteAnimatorManager : MonoBehaviour
{
	static ELVONEXSpriteAnimatorManager Instance;

	LinkedList <ELVONEXSpriteAnimator> SpriteAnimators = new LinkedList<ELVONEXSpriteAnimator> ();

	public static ELVONEXSpriteAnimatorManager Get ()
	{
		if (!Instance) {
			Instance = FindObjectOfType (typeof (ELVONEXSpriteAnimatorManager)) as ELVONEXSpriteAnimatorManager;
			if (!Instance) {
				Instance = new GameObject ("ELVONEXSpriteAnimatorManager").AddComponent<ELVONEXSpriteAnimatorManager> ();
			}
		}
		return Instance;
	}

	public void AddSpriteAnimator (LinkedListNode <ELVONEXSpriteAnimator> node)
	{
		SpriteAnimators.AddLast (node);
	}

	public void RemoveSpriteAnimator (LinkedListNode <ELVONEXSpriteAnimator> node)
	{
		if (node.List == SpriteAnimators) {
			SpriteAnimators.Remove (node);
		}
	}

	void Update ()
	{
		// The next node is taken first, as an animator may remove itself while it updates.
		LinkedListNode <ELVONEXSpriteAnimator> node = SpriteAnimators.First;
		while (node != null) {
			LinkedListNode <ELVONEXSpriteAnimator> next = node.Next;
			if (node.Value) {
				node.Value.UpdateAnimation ();
			} else {
				SpriteAnimators.Remove (node);
			}
			node = next;
		}
	}
}
