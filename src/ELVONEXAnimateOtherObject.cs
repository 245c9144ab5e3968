using UnityEngine;

/// <summary>
/// Passes a trigger on to another object's Animator (e.g. "Death" from the person's sprite).
/// </summary>
public class ELVONEXAnimateOtherObject : MonoBehaviour {

    public Animator OtherAnimator = null;

    public void AnimateOther(string trigger) {
        OtherAnimator.SetTrigger(trigger);
    }
}
