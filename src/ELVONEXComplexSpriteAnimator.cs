using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays named sprite animations on the SpriteRenderer of its object. Each set belongs to a group
/// (Player1, Player2, None); the current group picks which set a name plays. Looping sets run until
/// another starts; a one-shot set ends on its last frame and then plays the queued or the default
/// animation.
/// </summary>
public class ELVONEXComplexSpriteAnimator : MonoBehaviour {

    [Serializable]
    public class AnimationSet {
        public string AnimationName = "";
        public string GroupName = "Player1";
        public Sprite[] Frames = new Sprite[0];
        public float FrameTime = 0.1f;
        public bool Loop = false;
    }

    public List<AnimationSet> AnimationSets = new List<AnimationSet>();
    // Played for the name "" and after a one-shot; "" plays nothing.
    public string DefaultAnimationName = "Idle";
    [HideInInspector]
    public bool isPlaying = false;

    private string CurrentGroup = "Player1";
    private AnimationSet CurrentSet = null;
    private string NextAnimationName = null;
    private int FrameIndex = 0;
    private float FrameTimer = 0f;
    private float WaitTimer = 0f;
    private SpriteRenderer Rend = null;

    /// <summary>
    /// Starts the named set of the current group after idleWaitTime seconds; from Awake its first
    /// frame is shown at once, since nothing is shown yet.
    /// </summary>
    public void StartAnimation(string name, float idleWaitTime, bool fromAwake) {
        if (name == string.Empty) {
            name = DefaultAnimationName;
        }
        AnimationSet set = FindSet(name, CurrentGroup);
        if (set == null) {
            return;
        }
        CurrentSet = set;
        NextAnimationName = null;
        FrameIndex = 0;
        FrameTimer = 0f;
        WaitTimer = idleWaitTime;
        isPlaying = true;
        if (fromAwake || WaitTimer <= 0f) {
            ShowFrame();
        }
    }

    /// <summary>
    /// Plays the named set when the current one ends its run (a loop at the end of its cycle).
    /// </summary>
    public void SetNextAnimation(string name) {
        if (CurrentSet == null || !isPlaying) {
            StartAnimation(name, 0f, false);
        } else {
            NextAnimationName = name;
        }
    }

    public AnimationSet GetCurrentAnimationSet() {
        return CurrentSet;
    }

    /// <summary>
    /// Switches to another group; the running set continues with that group's frames.
    /// </summary>
    public void SetCurrentAnimationsGroup(string group) {
        CurrentGroup = group;
        if (CurrentSet != null) {
            AnimationSet set = FindSet(CurrentSet.AnimationName, group);
            if (set != null) {
                CurrentSet = set;
                FrameIndex = Mathf.Min(FrameIndex, set.Frames.Length - 1);
                ShowFrame();
            }
        }
    }

    AnimationSet FindSet(string name, string group) {
        foreach (var set in AnimationSets) {
            if (set.AnimationName == name && set.GroupName == group && set.Frames.Length > 0) {
                return set;
            }
        }
        return null;
    }

    void ShowFrame() {
        if (!Rend) {
            // The person's Awake may start an animation before anything has set Rend.
            Rend = GetComponent<SpriteRenderer>();
        }
        Rend.sprite = CurrentSet.Frames[FrameIndex];
    }

    void Update() {
        if (CurrentSet == null || !isPlaying) {
            return;
        }
        if (WaitTimer > 0f) {
            WaitTimer -= Time.deltaTime;
            if (WaitTimer <= 0f) {
                ShowFrame();
            }
            return;
        }
        FrameTimer += Time.deltaTime;
        while (FrameTimer >= CurrentSet.FrameTime && isPlaying) {
            FrameTimer -= CurrentSet.FrameTime;
            if (FrameIndex < CurrentSet.Frames.Length - 1) {
                ++FrameIndex;
            } else if (NextAnimationName != null) {
                StartAnimation(NextAnimationName, 0f, false);
                return;
            } else if (CurrentSet.Loop) {
                FrameIndex = 0;
            } else {
                isPlaying = false;
                if (DefaultAnimationName != string.Empty && CurrentSet.AnimationName != DefaultAnimationName) {
                    StartAnimation(DefaultAnimationName, 0f, false);
                    return;
                }
            }
            ShowFrame();
        }
    }
}
