using UnityEngine;

/// <summary>
/// Shows or hides its panel by scaling it in or out over AnimationTime (unscaled), instead of a
/// bare SetActive; the panel is deactivated once scaled out.
/// </summary>
public class ELVONEXActivationAnimation : MonoBehaviour
{
	public float AnimationTime = 0.2f;

	Vector3 ShownScale;
	float Progress;
	bool TargetState;
	bool IsAnimating;

	void Awake ()
	{
		ShownScale = transform.localScale;
		Progress = 1;
	}

	public void SetNewActivationState (bool active)
	{
		if (active && !gameObject.activeInHierarchy) {
			gameObject.SetActive (true);
			Progress = 0;
		}
		TargetState = active;
		IsAnimating = true;
	}

	void Update ()
	{
		if (IsAnimating) {
			Progress = Mathf.Clamp (Progress + (TargetState ? Time.unscaledDeltaTime : -Time.unscaledDeltaTime) / AnimationTime, 0, 1);
			transform.localScale = ShownScale * Progress;
			if (Progress == (TargetState ? 1 : 0)) {
				IsAnimating = false;
				if (!TargetState) {
					gameObject.SetActive (false);
				}
			}
		}
	}
}
