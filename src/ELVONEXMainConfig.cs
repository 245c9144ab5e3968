/*
 * Holds the game's settings in serialized groups edited in the Inspector, and plays named sounds.
 * Get returns the scene's config and creates a new object with default values when none exists, so
 * callers always get an instance. PlaySound finds the first entry with a matching ID and passes
 * its clips, the config's position and its volume to the sound manager; an unknown ID plays
 * nothing.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's settings, grouped by area, and the named UI sounds.
/// </summary>
public class ELVONEXMainConfig : MonoBehaviour
{
	[System.Serializable]
	public class ELVONEXGameplaySettings
	{
		public float PeopleCapPerSquad = 10;
		public float DefaultHPFracture = 1;
		public float NoMyTileMoveSpeedMultiply = 1.5f;
		/// <summary>
		/// Base time scale, used when the pause ends, by the faster button and when an online
		/// battle starts.
		/// </summary>
		public float GameSpeed = 1;
	}

	[System.Serializable]
	public class ELVONEXGraphicsSettings
	{
		public float PeopleScale = 1;
		public GameObject BloodSplashPrefab;
		public GameObject BloodExplodeEffectPrefab;
		public float ExplodeDieAnimationProbability = 0.1f;
		public float MinKickbackDieDistance = 0.2f;
		public float MaxKickbackDieDistance = 0.6f;
		public float ExplodeDieAnimAfterHitGroundProbability = 0.05f;
		public float TimeToExplodeAfterDie = 1;
		public float TimeToDestroyPersonAfterDie = 5;
		public int MaxPersonCorpsesOnScene = 50;
		public GameObject WaterSplashEffectPrefab;
		public Vector3 DefaultFlagOffset = new Vector3 (0.2f, 0.35f, 0);
		public List <ELVONEXSpriteCombineContainer> SpritesCombineContainers = new List<ELVONEXSpriteCombineContainer> ();

		public Vector3 GetDefaultFlagOffset ()
		{
			return DefaultFlagOffset;
		}
	}

	[System.Serializable]
	public class ELVONEXAudioSettings
	{
		public float DefaultMinDistance = 10;
		public bool SameVolumeAndMinDistanceForAllSounds = false;
		public AudioClip [] SquadPersonDeathSounds = new AudioClip[0];
	}

	[System.Serializable]
	public class ELVONEXInputSettings
	{
		public bool BlinkingSelectedSquad = true;
		public Color ColorMixSelectedSquad = new Color (1, 1, 0.5f, 1);
	}

	[System.Serializable]
	public class ELVONEXDebugSettings
	{
		public bool CeilingDisplayedSquadCount = false;
	}

	[System.Serializable]
	public class ELVONEXNamedSound
	{
		public string ID;
		public AudioClip [] Clips = new AudioClip[0];
		public float Volume = 1;
	}

	static ELVONEXMainConfig Instance;

	public ELVONEXGameplaySettings GameplaySettings = new ELVONEXGameplaySettings ();
	public ELVONEXGraphicsSettings GraphicsSettings = new ELVONEXGraphicsSettings ();
	public ELVONEXAudioSettings AudioSettings = new ELVONEXAudioSettings ();
	public ELVONEXInputSettings InputSettings = new ELVONEXInputSettings ();
	public ELVONEXDebugSettings DebugSettings = new ELVONEXDebugSettings ();
	public List <ELVONEXNamedSound> Sounds = new List<ELVONEXNamedSound> ();

	[HideInInspector] public float TimeToHideCursor;
	[HideInInspector] public bool WasSomeAlternativeUiNavigation;

	public static ELVONEXMainConfig Get ()
	{
		// Unity's bool test is also false for a destroyed instance, so the scene is searched
		// again.
		if (!Instance) {
			Instance = FindObjectOfType (typeof (ELVONEXMainConfig)) as ELVONEXMainConfig;
			if (!Instance) {
				// The created object holds only default field values, since nothing was set on it
				// in the Inspector.
				Instance = new GameObject ("ELVONEXMainConfig").AddComponent<ELVONEXMainConfig> ();
			}
		}
		return Instance;
	}

	public void PlaySound (string soundId)
	{
		foreach (ELVONEXNamedSound sound in Sounds) {
			// Only the first entry with a given ID is used; later duplicates never play.
			if (sound.ID == soundId) {
				ELVONEXSoundManager.Get ().SpawnRandomSound (sound.Clips, transform.position, sound.Volume);
				return;
			}
		}
	}
}
