/*
 * Flips a SpriteRenderer through the Sprites array frame by frame. While playing, it registers a
 * node for itself with the sprite animator manager. UpdateAnimation advances by one tick, waiting
 * DelayBetweenFrames per frame and DelayBetweenLoops between loops, both scaled by AnimationSpeed.
 * The DuringPlaying and IsInManager flags make each play add the node once and each stop remove it
 * once. Stopping also resets the renderer to the first sprite and clears the counters.
 */
using UnityEngine;
using System.Collections.Generic;

public class ELVONEXSpriteAnimator : MonoBehaviour
{
	bool wasDestroy;
	public SpriteRenderer SpriteRendererToAnimate;
	public bool PlayOnEnable = true;
	public float AnimationSpeed = 1;
	public float DelayBetweenFrames = 1;
	public Sprite [] Sprites = new Sprite[0];		
	public Animator SourceAnimator;
	public bool AnimateOnce = false;
	private bool WaitForNextLoop = false;
	private float DelayBetweenFramesCounter = 0;
	public bool LoadOnAwakeFromSourceAnimator = false;
	public bool ReloadFromSourceAnimator = false;
	public float DelayBetweenLoops = 0;
	private float DelayBetweenLoopsCounter = 0;
	int FrameCount = 0;
	private bool DuringPlaying = false;
	private bool WasFirstInitialize = false;

	private bool IsInManager = false;
	/// <summary>
	/// Created once in Awake and passed for every add and remove with the manager.
	/// </summary>
	private LinkedListNode <ELVONEXSpriteAnimator> MeInManager;
	void Awake ()
	{				
		MeInManager = new LinkedListNode <ELVONEXSpriteAnimator> (this);
		// Awake may already start playing; OnEnable's StartAnimation then does nothing, because
		// DuringPlaying is already set.
		if (PlayOnEnable && !WasFirstInitialize) {
			Initialize ();
		}	

		if (LoadOnAwakeFromSourceAnimator) {
			ReloadFromSourceAnimator = true;
		}
		TryReloadFromSourceAnimator ();
	}
		
	void TryReloadFromSourceAnimator ()
	{
		if (ReloadFromSourceAnimator) {			
			Debug.Log ("TryReloadFromSourceAnimator");

			if (SourceAnimator == null) {
				SourceAnimator = GetComponent <Animator> ();
			}

			if (SourceAnimator) {
				// The loop reads only the first clip of the controller before breaking.
				foreach (AnimationClip clip in SourceAnimator.runtimeAnimatorController.animationClips) {
					LoadFromClip (clip);
					break;
				}
			}
			ReloadFromSourceAnimator = false;
		}
	}

	public void RefreshForEditor ()
	{
		TryReloadFromSourceAnimator ();
	}

	void OnEnable ()
	{
		if (PlayOnEnable) {
			StartAnimation ();
		}
	}	

	void OnDestroy ()
	{
		wasDestroy = true;
	}

	void OnApplicationQuit ()
	{
		wasDestroy = true;
	}

	void OnDisable ()
	{		
		// Stopping is skipped when the world controller is gone, the object is being destroyed or
		// the app is quitting, or a level is loading after the world has started; in those cases
		// nothing is reset and the manager is not called.
		if (!ELVONEXWorldController.Get() || wasDestroy || (Application.isLoadingLevel && ELVONEXWorldController.Get().WasStart)) {
			return;
		}
		FrameCount = 0;
		StopMyCoroutine ();	
	}

	public void Initialize ()
	{
		FrameCount = 0;

		if (SpriteRendererToAnimate == null) {
			SpriteRendererToAnimate = GetComponent <Renderer> () as SpriteRenderer;
		}

		if (SourceAnimator == null) {
			SourceAnimator = GetComponent <Animator> ();
		}

		StartMyCoroutine ();
		WasFirstInitialize = true;
	}

	public void StartAnimation ()
	{
		if (!DuringPlaying) {
			FrameCount = 0;
			if (!WasFirstInitialize) {
				Initialize ();
			} else {
				StartMyCoroutine ();
			}
		}
	}

	public void StopAnimation ()
	{
		StopMyCoroutine ();
	}

	void StartMyCoroutine ()
	{
		if (!DuringPlaying) {
			if (!IsInManager) {				
				ELVONEXSpriteAnimatorManager.Get ().AddSpriteAnimator (MeInManager);
				IsInManager = true;
			}
			DuringPlaying = true;
		}
	}

	void StopMyCoroutine ()
	{
		if (DuringPlaying) {
			if (IsInManager) {				
				ELVONEXSpriteAnimatorManager.Get ().RemoveSpriteAnimator (MeInManager);
				IsInManager = false;
			}

			if (Sprites.Length > 0 && Sprites[0] && SpriteRendererToAnimate && SpriteRendererToAnimate.sprite != Sprites[0]) {
				SpriteRendererToAnimate.sprite = Sprites[0];
			}

			DuringPlaying = false;

			WaitForNextLoop = false;
			DelayBetweenLoopsCounter = 0;
			DelayBetweenFramesCounter = 0;		
		}
	}

	public void SetNormalizedTime (float value)
	{		
		if (Sprites.Length > 0) {
			value = Mathf.Clamp (value, 0, 1);
			// Example: with 4 sprites, 0.6 gives position 2.4, frame 2 and a counter of about 0.6.
			// A value of 1 gives a frame equal to the count, so no sprite is set and the next
			// UpdateAnimation treats the loop as finished.
			float framePosition = value * Sprites.Length;

			// The frame is the value's share of the sprites; the counter keeps the rest of that
			// frame's time.
			FrameCount = (int)framePosition;
			DelayBetweenFramesCounter = 1 - (framePosition - FrameCount);

			if (FrameCount >= 0 && FrameCount < Sprites.Length && Sprites[FrameCount] && SpriteRendererToAnimate && SpriteRendererToAnimate.sprite != Sprites[FrameCount]) {
				SpriteRendererToAnimate.sprite = Sprites[FrameCount];
			}
		}
	}

	/// <summary>
	/// Returns the current sprite count when a clip is given and 0 otherwise; Sprites itself is
	/// left unchanged.
	/// </summary>
	public int LoadFromClip (AnimationClip source_clip, bool reverseOrder = false)
	{
		int result = 0;
		if (source_clip) {
			result = Sprites.Length;
		}
		return result;
	}

	public void UpdateAnimation ()
	{
		// With no sprites, playback stops; the loop-end branch below then returns before any
		// sprite is read.
		if (Sprites.Length <= 0) {
			StopMyCoroutine ();
		}

		if (WaitForNextLoop) {
			DelayBetweenLoopsCounter -= Time.deltaTime * AnimationSpeed;
			if (DelayBetweenLoopsCounter <= 0) {
				DelayBetweenLoopsCounter += DelayBetweenLoops;
				WaitForNextLoop = false;
			} else {
				return;
			}
		}

		// At the end of the array it either stops (AnimateOnce) or rewinds and starts the loop
		// delay; that delay is topped up only when not already positive, so leftover time carries
		// over.
		if (FrameCount >= Sprites.Length) {
			if (AnimateOnce) {
				StopMyCoroutine ();
			} else {
				FrameCount = 0;
				WaitForNextLoop = true;
				if (DelayBetweenLoopsCounter <= 0) {
					DelayBetweenLoopsCounter += DelayBetweenLoops;
				}
			}
			return;
		} else {
			DelayBetweenFramesCounter -= Time.deltaTime * AnimationSpeed;

			// Adding the delay back keeps the overshoot: from 0.05 with DelayBetweenFrames 0.1, a
			// 0.13 step leaves 0.02 and advances one frame.
			if (DelayBetweenFramesCounter <= 0) {
				DelayBetweenFramesCounter += DelayBetweenFrames;
			} else {
				return;
			}
		}

		// A null entry is not shown but still counts as a frame.
		if (Sprites [FrameCount] == null) {
		} else {
			if (SpriteRendererToAnimate && SpriteRendererToAnimate.sprite != Sprites [FrameCount]) {
				SpriteRendererToAnimate.sprite = Sprites [FrameCount];
			}
		}

		FrameCount++;
	}

	public bool isPlaying {
		get {			
			return DuringPlaying;
		}
	}
}
