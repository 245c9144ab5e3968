/*
 * Counts up to SecondsToActivate, then activates WhatToActivate once and sets the delay to zero.
 * With ResetAfterActivate and NewMaxRandomTime above zero, a new random delay is drawn in that
 * same frame.
 */
using UnityEngine;

public class ELVONEXTimedActivate : MonoBehaviour {

    public float SecondsToActivate;
    float LastSecondsToActivate;
    int LastSecondsToActivateLessThanHalfCount;
    public bool ResetAfterActivate;
    public float NewMinRandomTime;
    public float NewMaxRandomTime;
    public GameObject WhatToActivate = null;
    float counter;

    void Start() {
        LastSecondsToActivate = SecondsToActivate;
    }

    void Update() {
        if (WhatToActivate && SecondsToActivate > 0) {
            counter += Time.deltaTime;
            if (counter >= SecondsToActivate) {
                counter = 0;
                LastSecondsToActivate = SecondsToActivate;
                SecondsToActivate = 0;

                WhatToActivate.SetActive(true);
            }
        }
        // Every delay below the range midpoint is counted, and the third one sends the next draw
        // to the upper half. Example: min 2, max 6, midpoint 4; delays 3, 5, 2.5, 3.5 reach a
        // count of 3, so the next delay comes from 4 to 6.
        if (ResetAfterActivate && counter == 0 && SecondsToActivate == 0 && NewMaxRandomTime > 0) {
            if (LastSecondsToActivate < (NewMinRandomTime + NewMaxRandomTime) * 0.5f) {
                LastSecondsToActivateLessThanHalfCount++;
            }
            if (LastSecondsToActivateLessThanHalfCount > 2) {
                SecondsToActivate = Random.Range((NewMinRandomTime + NewMaxRandomTime) * 0.5f, NewMaxRandomTime);
                LastSecondsToActivateLessThanHalfCount = 0;
            } else {
                SecondsToActivate = Random.Range(NewMinRandomTime, NewMaxRandomTime);
            }
        }
    }
}
