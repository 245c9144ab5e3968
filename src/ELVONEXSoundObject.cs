/*
 * Drives one AudioSource through an optional start delay, fade-in, playback and fade-out, then
 * destroys its own object. Ini captures the source's default volume and pitch once and mutes the
 * source. Each frame, Update checks the fade-out triggers (a timer, or a watched object being
 * destroyed) and honours pause. It blends minDistance and volume toward targets built from the
 * fade state and the player's music, voice or SFX volume. Looping music also hands off with the
 * sound manager's own music track.
 */
using UnityEngine;

[RequireComponent (typeof (AudioSource))]
public class ELVONEXSoundObject : MonoBehaviour 
{	
	AudioSource MyAudioSource;

	[HideInInspector] public float fadeInTime;
	float fadeInCounter;
	[HideInInspector] public bool Is3D;

	[HideInInspector] public bool doFadeOut = false;
	public float FadeOutAfterTime;
	float FadeOutAfterTimer;
	bool DoFadeOutWhenObjectGone;
	public GameObject FadeOutWhenObjectGone;
	[HideInInspector] public float FadeOutSpeed = 1;

	[HideInInspector] public float StartDelayTime;
	[HideInInspector] public bool PauseWhenIsPause;
	
	[HideInInspector] public float TargetMinDistance = 10;
	[HideInInspector] public bool DoPitch = true;

	bool WasSetDefaulVolume = false;
	float DefaulVolume = 1;
	float fadeOutDelta = 1;

	float DefaulMinDistance = 10;

	bool WasSetDefaulPitch = false;
	float DefaulPitch = 1;

	bool IsMusic;
	bool IsVoice;

	void Awake()
	{
		Ini ();
	}

	/// <summary>
	/// May run again from Update when the source reference is lost; the flags keep the first
	/// captured volume and pitch, so the muted 0 is never taken as the default.
	/// </summary>
	public void Ini()
	{
		MyAudioSource = GetComponent <AudioSource> ();

		if (MyAudioSource) {			
			if (!WasSetDefaulVolume) {
				DefaulVolume = MyAudioSource.volume;
				// Volume starts at 0, so Update's per-frame blend ramps it up to the target
				// instead of jumping.
				MyAudioSource.volume = 0;
				MyAudioSource.playOnAwake = false;
				WasSetDefaulVolume = true;
			}

			if (!WasSetDefaulPitch) {
				DefaulPitch = MyAudioSource.pitch;
				WasSetDefaulPitch = true;
			}

			TargetMinDistance = DefaulMinDistance = ELVONEXMainConfig.Get ().AudioSettings.DefaultMinDistance;
			// The mixer group name picks which player volume Update applies; any other group
			// counts as SFX.
			IsMusic = MyAudioSource.outputAudioMixerGroup.name == "Music";
			IsVoice = MyAudioSource.outputAudioMixerGroup.name == "Voice";

			// A negative fadeInTime applies the full minDistance immediately.
			if (fadeInTime < 0) {
				MyAudioSource.minDistance = TargetMinDistance;
			}

			if (!DoFadeOutWhenObjectGone && FadeOutWhenObjectGone) {
				DoFadeOutWhenObjectGone = true;
			}

		} else {
			Destroy (gameObject);
		}
	}

	public void SetFadeOutWhenObjectGone (GameObject obj)
	{
		if (obj) {
			FadeOutWhenObjectGone = obj;
			DoFadeOutWhenObjectGone = true;
		}
	}

	public void Update()
	{		
		if (!MyAudioSource) {
			Ini ();
		}


		// Count Time To FadeOut
		if (!doFadeOut && FadeOutAfterTime > 0) {
			FadeOutAfterTimer += Time.deltaTime;
			if (FadeOutAfterTimer > FadeOutAfterTime) {
				doFadeOut = true;
			}
		}

		// Start FadeOut When Object Gone
		if (!doFadeOut && DoFadeOutWhenObjectGone && FadeOutWhenObjectGone == null) {
			doFadeOut = true;
		}

		if (PauseWhenIsPause) {
			// Stays paused while time is stopped and for the first half second after the world
			// controller wakes, returning before any timer or fade moves.
			if (Time.timeScale <= 0 || ELVONEXWorldController.Get ().TimeSinceAwake <= 0.5f) {
				MyAudioSource.Pause ();
				return;
			} else {
				MyAudioSource.UnPause ();
			}
		}

		// Delays and fades run on scaled time plus a small fixed amount; music and unpitched
		// sounds use unscaled time instead, so they keep fading when the game is slowed or paused.
		float deltaTime = Time.deltaTime + 0.0016666667f;
		if (IsMusic || !DoPitch) {
			deltaTime = Time.unscaledDeltaTime;
		}

		// Start Delay
		if (StartDelayTime >= 0) {
			StartDelayTime -= deltaTime;
			if (StartDelayTime < 0) {
				if (MyAudioSource) {
					if (MyAudioSource.time >= MyAudioSource.clip.length) {
						MyAudioSource.time = 0;
					}
					MyAudioSource.Play();
				}
			} else {
				return;
			}
		}

		// Fade In
		if (fadeInTime > 0) {
			if (fadeInCounter < fadeInTime) {
				// On the first fade-in frame minDistance drops almost to zero; the counter then
				// stays frozen once fade-out starts.
				if (fadeInCounter == 0) {
					MyAudioSource.minDistance = 0.0001f;
				}
				if (!doFadeOut) {
					fadeInCounter += deltaTime;
					if (fadeInCounter > fadeInTime) {
						fadeInCounter = fadeInTime;
					}
				}
			}
		}

		// Fade Out
		if (doFadeOut) {
			// Example: a FadeOutSpeed of 2 takes fadeOutDelta from 1 to 0 in about half a second
			// of deltaTime.
			fadeOutDelta -= deltaTime * FadeOutSpeed;
			if (fadeOutDelta < 0) {
				fadeOutDelta = 0;
			}

			if (IsMusic && MyAudioSource.loop) {
				ELVONEXSoundManager.Get ().FadeInMusic ();
			}
		} else if (IsMusic && MyAudioSource.loop) {			
			// While this looping music plays, the manager's music is faded out if it has no source
			// or holds a different clip; once this one fades out, the manager's music is faded
			// back in.
			if (!ELVONEXSoundManager.Get ().MyAudioSource || (MyAudioSource && ELVONEXSoundManager.Get ().MyAudioSource.clip != MyAudioSource.clip)) {											
				ELVONEXSoundManager.Get ().FadeOutMusic ();
			}
		}

		// Set minDistance
		float targetMinDistance = Mathf.Lerp (doFadeOut ? 0f : 0.0001f, TargetMinDistance, fadeOutDelta * (fadeInTime > 0 ? fadeInCounter / fadeInTime : 1));
		MyAudioSource.minDistance = Mathf.Lerp (MyAudioSource.minDistance, targetMinDistance, 0.75f);

		// Pitch
		if (DoPitch) {
			// Pitch follows time scale: a timeScale of 0.5 gives 75% of the default pitch.
			MyAudioSource.pitch = DefaulPitch * (0.5f + Time.timeScale * 0.5f);
		}		

		// Volume By Type
		float volumeByTypeResult = 1;
		if (IsMusic) {
			volumeByTypeResult = ELVONEXGameStateController.Get ().GameState.MusicVolume;
		} else if (IsVoice) {
			volumeByTypeResult = ELVONEXGameStateController.Get ().GameState.VoiceVolume;
		} else {
			volumeByTypeResult = ELVONEXGameStateController.Get ().GameState.SFXVolume;
		}


		//Volume
		if (doFadeOut || fadeInTime > 0) {
			// The fade factor scales volume only for music or non-3D sounds; 3D sounds fade
			// through minDistance alone.
			if (IsMusic || !Is3D) {
				volumeByTypeResult *= fadeOutDelta * (fadeInTime > 0 ? fadeInCounter / fadeInTime : 1);
			}
		}
		MyAudioSource.volume = Mathf.Lerp (MyAudioSource.volume, DefaulVolume * volumeByTypeResult, Mathf.Clamp (deltaTime * 10, 0, 1));

		// This setting replaces the pitch and the smoothed volume with 1 and the raw per-type
		// volume every frame.
		if (ELVONEXMainConfig.Get ().AudioSettings.SameVolumeAndMinDistanceForAllSounds) {
			MyAudioSource.pitch = 1;
			MyAudioSource.volume = volumeByTypeResult;
		}

		// Reached only after the start delay has passed, so a sound still waiting is never
		// destroyed for not playing.
		if (!MyAudioSource.isPlaying || (doFadeOut && (MyAudioSource.volume <= 0.0001f || MyAudioSource.minDistance <= 0.0001f))) {
			Destroy (gameObject);
		}
	}

	/// <summary>
	/// Marking the default as set keeps this value when Ini runs again, instead of reading the
	/// source's current volume.
	/// </summary>
	public void SetVolume (float value)
	{
		DefaulVolume = value;
		WasSetDefaulVolume = true;
	}

	public float GetPitch ()
	{
		return DefaulPitch;
	}

	public void SetPitch (float value)
	{
		DefaulPitch = value;
		WasSetDefaulPitch = true;
	}

	public AudioSource GetAudioSource ()
	{
		return MyAudioSource;
	}
}
