using UnityEngine;

/// <summary>
/// Plays the music on its own source, fading it out while another music track plays and back in
/// afterwards, and spawns one-shot sounds.
/// </summary>
public class ELVONEXSoundManager : MonoBehaviour
{
	static ELVONEXSoundManager Instance;

	public AudioSource MyAudioSource;
	// An inactive object with an AudioSource (effects mixer group) and an ELVONEXSoundObject.
	public GameObject SoundObjectPrefab;
	public float MusicFadeSpeed = 1;

	float MusicVolume = 1;
	bool IsMusicFadingOut;

	public static ELVONEXSoundManager Get ()
	{
		if (!Instance) {
			Instance = FindObjectOfType (typeof (ELVONEXSoundManager)) as ELVONEXSoundManager;
			if (!Instance) {
				Instance = new GameObject ("ELVONEXSoundManager").AddComponent<ELVONEXSoundManager> ();
			}
		}
		return Instance;
	}

	void Awake ()
	{
		if (!MyAudioSource) {
			MyAudioSource = GetComponent <AudioSource> ();
		}
		if (MyAudioSource) {
			MusicVolume = MyAudioSource.volume;
		}
	}

	void Update ()
	{
		if (MyAudioSource) {
			// The music moves linearly toward silence or toward its volume scaled by the player's
			// music volume.
			float target = IsMusicFadingOut ? 0 : MusicVolume * ELVONEXGameStateController.Get ().GameState.MusicVolume;
			float step = Time.unscaledDeltaTime * MusicFadeSpeed;
			MyAudioSource.volume = Mathf.Clamp (target, MyAudioSource.volume - step, MyAudioSource.volume + step);
		}
	}

	public void FadeInMusic ()
	{
		IsMusicFadingOut = false;
	}

	public void FadeOutMusic ()
	{
		IsMusicFadingOut = true;
	}

	public void SpawnRandomSound (AudioClip [] clips, Vector3 position, float volume)
	{
		if (clips.Length > 0) {
			GameObject soundObject = Instantiate (SoundObjectPrefab, position, Quaternion.identity) as GameObject;
			soundObject.GetComponent <AudioSource> ().clip = clips [Random.Range (0, clips.Length)];
			soundObject.SetActive (true);
			soundObject.GetComponent <ELVONEXSoundObject> ().SetVolume (volume);
		}
	}
}
