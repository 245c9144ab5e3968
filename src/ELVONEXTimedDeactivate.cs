/*
 * Deactivates its GameObject once TimeToDeactivate seconds have passed, through
 * ELVONEXActivationAnimation when present, and restarts the count.
 */
using UnityEngine;

public class ELVONEXTimedDeactivate : MonoBehaviour {

    public float TimeToDeactivate;
    float Counter;
    public bool FixedTime = false;

    void Awake() {
        Counter = 0;
    }
    public void ResetDeactivateCounter() {
        Counter = 0;
    }
    public void FinishDeactivateCounter() {
        // Puts the counter past the limit so the next Update deactivates.
        Counter = TimeToDeactivate + 0.1f;
    }
    void Update() {
        if (FixedTime) {
            // Unscaled time keeps counting when Time.timeScale is zero.
            Counter += Time.unscaledDeltaTime;
        } else {
            Counter += Time.deltaTime;
        }
        if (Counter >= TimeToDeactivate) {
            Counter = 0;
            if (gameObject.GetComponent<ELVONEXActivationAnimation>()) {
                gameObject.GetComponent<ELVONEXActivationAnimation>().SetNewActivationState(false);
            } else {
                gameObject.SetActive(false);
            }
        }
    }
}
