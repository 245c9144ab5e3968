using System.IO;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Xunit;

public class ConfigSoundAnimTests
{
	static string NewSaveDir ()
	{
		string dir = Path.Combine (Path.GetTempPath (), "configtests-" + System.Guid.NewGuid ().ToString ("N"));
		Application.SetPersistentDataPath (dir);
		return dir;
	}

	static ELVONEXSoundObject NewSound (string mixer, AudioClip clip, bool loop)
	{
		GameObject go = new GameObject ("Sound");
		Host.SetAudio (go.AddComponent<AudioSource> (), clip, loop, mixer);
		return go.AddComponent<ELVONEXSoundObject> ();
	}

	static void Frames (int count, float dt)
	{
		for (int i = 0; i < count; i++) {
			Host.Frame (dt);
		}
	}

	// A named sound from the config is spawned by the manager, plays at the SFX volume and
	// destroys itself when its clip ends.
	[Fact]
	public void PlaySoundSpawnsOneShotThatEndsItself ()
	{
		Host.Reset ();
		NewSaveDir ();
		AudioClip pick = Host.CreateAudioClip ("pick", 0.5f);
		ELVONEXMainConfig config = new GameObject ("Config").AddComponent<ELVONEXMainConfig> ();
		ELVONEXMainConfig.ELVONEXNamedSound named = new ELVONEXMainConfig.ELVONEXNamedSound ();
		named.ID = "beer_tribute_pick";
		named.Clips = new AudioClip[] { pick };
		named.Volume = 0.8f;
		config.Sounds.Add (named);
		GameObject prefab = new GameObject ("OneShot");
		prefab.SetActive (false);
		Host.SetAudio (prefab.AddComponent<AudioSource> (), null, false, "SFX");
		prefab.AddComponent<ELVONEXSoundObject> ();
		new GameObject ("Sounds").AddComponent<ELVONEXSoundManager> ().SoundObjectPrefab = prefab;
		ELVONEXGameStateController.Get ().GameState.SFXVolume = 0.5f;

		ELVONEXMainConfig.Get ().PlaySound ("beer_tribute_pick");
		Host.Frame (0.1f);

		ELVONEXSoundObject sound = Object.FindObjectOfType (typeof (ELVONEXSoundObject)) as ELVONEXSoundObject;
		Assert.True (sound);
		Assert.Same (pick, sound.GetAudioSource ().clip);
		Assert.True (sound.GetAudioSource ().isPlaying);
		Assert.Equal (0.4f, sound.GetAudioSource ().volume, 4);
		Frames (6, 0.1f);
		Assert.False (sound);
	}

	// A looping music object fades the manager's music out while it plays, and hands back
	// to it (fading it in) when it fades out itself.
	[Fact]
	public void MusicObjectHandsOverWithManagerMusic ()
	{
		Host.Reset ();
		NewSaveDir ();
		GameObject managerObject = new GameObject ("Sounds");
		AudioSource music = managerObject.AddComponent<AudioSource> ();
		Host.SetAudio (music, Host.CreateAudioClip ("theme", 60), true, "Music");
		music.volume = 0.8f;
		ELVONEXSoundManager manager = managerObject.AddComponent<ELVONEXSoundManager> ();
		music.Play ();
		ELVONEXSoundObject battle = NewSound ("Music", Host.CreateAudioClip ("battle", 60), true);

		Frames (10, 0.1f);
		Assert.Same (music, manager.MyAudioSource);
		Assert.Equal (0f, music.volume, 4);
		Assert.Equal (1f, battle.GetAudioSource ().volume, 4);

		battle.doFadeOut = true;
		Frames (5, 0.1f);
		Assert.True (battle);
		Assert.InRange (battle.GetAudioSource ().volume, 0.4f, 0.6f);
		Frames (10, 0.1f);
		Assert.False (battle);
		Assert.Equal (0.8f, music.volume, 4);
	}

	// The mixer group picks which of the player's volumes scales the sound.
	[Theory]
	[InlineData ("Music", 0.3f)]
	[InlineData ("Voice", 0.5f)]
	[InlineData ("SFX", 0.7f)]
	public void MixerGroupPicksPlayerVolume (string mixer, float expected)
	{
		Host.Reset ();
		NewSaveDir ();
		ELVONEXGameState state = ELVONEXGameStateController.Get ().GameState;
		state.MusicVolume = 0.3f;
		state.VoiceVolume = 0.5f;
		state.SFXVolume = 0.7f;
		ELVONEXSoundObject sound = NewSound (mixer, Host.CreateAudioClip ("clip", 10), false);

		Host.Frame (0.1f);
		Assert.Equal (expected, sound.GetAudioSource ().volume, 4);
		// At a higher frame rate it eases toward the same volume.
		Frames (100, 0.02f);
		Assert.Equal (expected, sound.GetAudioSource ().volume, 4);
	}

	// The start delay holds playback back; the pitch follows the time scale, never below half.
	[Fact]
	public void StartDelayAndTimeScalePitch ()
	{
		Host.Reset ();
		NewSaveDir ();
		ELVONEXSoundObject sound = NewSound ("SFX", Host.CreateAudioClip ("clip", 10), false);
		sound.StartDelayTime = 0.25f;

		Frames (2, 0.1f);
		Assert.False (sound.GetAudioSource ().isPlaying);
		Host.Frame (0.1f);
		Assert.True (sound.GetAudioSource ().isPlaying);
		Assert.Equal (1f, sound.GetAudioSource ().pitch, 4);

		Time.timeScale = 0;
		Host.Frame (0.1f);
		Assert.Equal (0.5f, sound.GetAudioSource ().pitch, 4);
	}

	static ELVONEXSpriteAnimator NewAnimator (SpriteRenderer target, Sprite[] sprites, float loopDelay, bool once)
	{
		GameObject go = new GameObject ("Anim");
		go.SetActive (false);
		ELVONEXSpriteAnimator animator = go.AddComponent<ELVONEXSpriteAnimator> ();
		animator.SpriteRendererToAnimate = target;
		animator.Sprites = sprites;
		animator.AnimationSpeed = 2;
		animator.DelayBetweenLoops = loopDelay;
		animator.AnimateOnce = once;
		go.SetActive (true);
		return animator;
	}

	static Sprite[] ThreeSprites ()
	{
		return new Sprite[] { Host.CreateSprite ("s0"), Host.CreateSprite ("s1"), Host.CreateSprite ("s2") };
	}

	// The manager drives a registered animator: frames advance by DelayBetweenFrames over
	// AnimationSpeed, and the loop waits DelayBetweenLoops before frame 0 comes again.
	[Fact]
	public void ManagerAnimatesFramesWithLoopDelay ()
	{
		Host.Reset ();
		SpriteRenderer target = new GameObject ("Renderer").AddComponent<SpriteRenderer> ();
		Sprite[] sprites = ThreeSprites ();
		ELVONEXSpriteAnimator animator = NewAnimator (target, sprites, 2, false);

		string shown = "";
		for (int i = 0; i < 8; i++) {
			Host.Frame (0.5f);
			shown += target.sprite.name + " ";
		}

		Assert.Equal ("s0 s1 s2 s2 s2 s0 s1 s2 ", shown);
		animator.SetNormalizedTime (0.5f);
		Assert.Equal ("s1", target.sprite.name);
	}

	// AnimateOnce stops after one pass and puts the first sprite back.
	[Fact]
	public void AnimateOnceStopsOnFirstSprite ()
	{
		Host.Reset ();
		SpriteRenderer target = new GameObject ("Renderer").AddComponent<SpriteRenderer> ();
		ELVONEXSpriteAnimator animator = NewAnimator (target, ThreeSprites (), 0, true);

		Frames (3, 0.5f);
		Assert.Equal ("s2", target.sprite.name);
		Host.Frame (0.5f);

		Assert.False (animator.isPlaying);
		Assert.Equal ("s0", target.sprite.name);
		Frames (3, 0.5f);
		Assert.Equal ("s0", target.sprite.name);
	}

	// A destroyed animator is dropped by the manager and no longer drives its renderer.
	[Fact]
	public void DestroyedAnimatorIsPruned ()
	{
		Host.Reset ();
		SpriteRenderer target = new GameObject ("Renderer").AddComponent<SpriteRenderer> ();
		ELVONEXSpriteAnimator animator = NewAnimator (target, ThreeSprites (), 0, false);
		Host.Frame (0.5f);

		Object.Destroy (animator.gameObject);
		Frames (4, 0.5f);

		Assert.Equal ("s1", target.sprite.name);
	}

	// The target is activated after the delay, and re-armed with a random delay in range.
	[Fact]
	public void TimedActivateFiresAndReArms ()
	{
		Host.Reset ();
		GameObject target = new GameObject ("Target");
		target.SetActive (false);
		ELVONEXTimedActivate timed = new GameObject ("Timer").AddComponent<ELVONEXTimedActivate> ();
		timed.WhatToActivate = target;
		timed.SecondsToActivate = 1;
		timed.ResetAfterActivate = true;
		timed.NewMinRandomTime = 1.5f;
		timed.NewMaxRandomTime = 1.5f;

		Host.Frame (0.5f);
		Assert.False (target.activeInHierarchy);
		Host.Frame (0.5f);
		Assert.True (target.activeInHierarchy);
		Assert.Equal (1.5f, timed.SecondsToActivate);

		target.SetActive (false);
		Frames (2, 0.5f);
		Assert.False (target.activeInHierarchy);
		Host.Frame (0.5f);
		Assert.True (target.activeInHierarchy);
	}

	// With FixedTime the object hides after its time while the game is paused, scaled out
	// by its activation animation.
	[Fact]
	public void TimedDeactivateHidesThroughActivationAnimation ()
	{
		Host.Reset ();
		GameObject panel = new GameObject ("Panel");
		ELVONEXTimedDeactivate timed = panel.AddComponent<ELVONEXTimedDeactivate> ();
		timed.TimeToDeactivate = 1;
		timed.FixedTime = true;
		panel.AddComponent<ELVONEXActivationAnimation> ().AnimationTime = 1;
		Time.timeScale = 0;

		Frames (2, 0.5f);
		Assert.True (panel.activeInHierarchy);
		Assert.InRange (panel.transform.localScale.x, 0.4f, 1f);
		Frames (2, 0.5f);

		Assert.False (panel.activeInHierarchy);
		Assert.Equal (0f, panel.transform.localScale.x);
	}

	// Without FixedTime a paused game keeps the object; a plain object is hidden at once.
	[Theory]
	[InlineData (true, false)]
	[InlineData (false, true)]
	public void TimedDeactivateTimeKind (bool fixedTime, bool stillActive)
	{
		Host.Reset ();
		GameObject panel = new GameObject ("Panel");
		ELVONEXTimedDeactivate timed = panel.AddComponent<ELVONEXTimedDeactivate> ();
		timed.TimeToDeactivate = 1;
		timed.FixedTime = fixedTime;
		Time.timeScale = 0;

		Frames (2, 0.5f);

		Assert.Equal (stillActive, panel.activeInHierarchy);
	}

	static GameObject NewChildren (int count)
	{
		GameObject parent = new GameObject ("Kids", typeof (RectTransform));
		for (int i = 0; i < count; i++) {
			GameObject child = new GameObject ("Kid" + i, typeof (RectTransform));
			child.transform.SetParent (parent.transform, false);
			child.AddComponent<Text> ();
			child.AddComponent<Localize> ().Term = "kid" + i;
			ScriptLocalization.SetTerm ("kid" + i, "Text of kid " + i);
		}
		return parent;
	}

	// One child is kept, the others are destroyed, and the kept one shows its term's text.
	[Fact]
	public void ChildRandomizerKeepsOneLocalizedChild ()
	{
		Host.Reset ();
		GameObject parent = NewChildren (3);
		parent.AddComponent<ELVONEXSimpleChildRandomizer> ();

		Host.Frame (0.1f);

		Assert.Equal (1, parent.transform.childCount);
		foreach (Transform kid in parent.transform) {
			Assert.Equal ("Text of " + kid.name.Replace ("Kid", "kid "), kid.GetComponent<Text> ().text);
		}
	}

	// With hidden kids each new enable picks again and never repeats the last pick.
	[Fact]
	public void ChildRandomizerAvoidsRecentPick ()
	{
		Host.Reset ();
		GameObject parent = NewChildren (3);
		ELVONEXSimpleChildRandomizer randomizer = parent.AddComponent<ELVONEXSimpleChildRandomizer> ();
		randomizer.HideYourKids = true;
		randomizer.OnlyOnce = false;
		Host.Frame (0.1f);

		string last = null;
		for (int i = 0; i < 20; i++) {
			parent.SetActive (false);
			parent.SetActive (true);
			string shown = null;
			foreach (Transform kid in parent.transform) {
				if (kid.gameObject.activeInHierarchy) {
					Assert.Null (shown);
					shown = kid.name;
				}
			}
			Assert.NotEqual (last, shown);
			last = shown;
		}
	}

	// BeginMove moves the object along the line, here with a speed ramp from 0 to 2.
	[Fact]
	public void SimpleMoverMovesWithSpeedRamp ()
	{
		Host.Reset ();
		ELVONEXSimpleMover mover = new GameObject ("Mover").AddComponent<ELVONEXSimpleMover> ();
		mover.BeginMove (new Vector3 (4, 0, 0), 1, 0, 2);

		float[] xs = new float[4];
		for (int i = 0; i < 4; i++) {
			Host.Frame (1);
			xs[i] = mover.transform.position.x;
		}

		Assert.Equal (new float[] { 0.25f, 1, 2.25f, 4 }, xs);
		Assert.False (mover.IsDuringMovement);

		// 0.2 s a unit over 3 units: half the distance after 0.3 s.
		mover.BeginMove (new Vector3 (4, 3, 0), 0.2f);
		Host.Frame (0.3f);
		Assert.Equal (1.5f, mover.transform.position.y, 3);
		Assert.True (mover.IsDuringMovement);
	}

	// SaveState writes the state to a file under the persistent data path and a new game
	// loads it back; saving the loaded state gives the same file.
	[Fact]
	public void SaveStateRoundTrip ()
	{
		Host.Reset ();
		string dir = NewSaveDir ();
		ELVONEXGameStateController controller = ELVONEXGameStateController.Get ();
		Assert.Equal (1f, controller.GameState.MusicVolume);
		controller.GameState.MusicVolume = 0.25f;
		controller.GameState.LastChoosedItems.Add ("axe");
		controller.GameState.LastChoosedItems.Add ("bomb");
		controller.CurrentCampaign.BeerCount = 17;
		ELVONEXMyItemState item = new ELVONEXMyItemState ();
		item.NameID = "axe";
		item.Quantity = 3;
		controller.CurrentCampaign.MyItems.Add (item);
		controller.SaveState ();
		string[] files = Directory.GetFiles (dir);
		Assert.Single (files);
		string saved = File.ReadAllText (files[0]);

		Host.Reset ();
		Application.SetPersistentDataPath (dir);
		controller = ELVONEXGameStateController.Get ();

		Assert.Equal (0.25f, controller.GameState.MusicVolume);
		Assert.Equal (new string[] { "axe", "bomb" }, controller.GameState.LastChoosedItems);
		Assert.Equal (17, controller.CurrentCampaign.BeerCount);
		Assert.Equal ("axe", controller.CurrentCampaign.MyItems[0].NameID);
		Assert.Equal (3, controller.CurrentCampaign.MyItems[0].Quantity);
		controller.SaveState ();
		Assert.Equal (saved, File.ReadAllText (files[0]));
		Directory.Delete (dir, true);
	}
}
