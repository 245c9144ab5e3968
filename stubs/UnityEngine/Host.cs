// Not Unity API: the host's side of the stand-in engine (frame loop, quit, reset, asset making, scene settings).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public static class Host
	{
		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<Object> s_Assets = new List<Object>();
		internal static readonly List<Object> s_PendingDestroy = new List<Object>();

		// Number of Host.Frame calls since the last Reset.
		public static int FrameCount { get; private set; }

		// Reset actions of stand-ins compiled elsewhere (I2.Loc, Photon); they add themselves from their static constructors.
		public static event Action OnReset;

		static List<Component> Snapshot()
		{
			var list = new List<Component>();
			for (int i = 0; i < s_Objects.Count; i++) {
				GameObject go = s_Objects[i];
				if (!go.m_Destroyed) list.AddRange(go.m_Components);
			}
			return list;
		}

		// One frame: Time, Start for new behaviours, Update, LateUpdate, audio time, then pending destroys.
		public static void Frame(float deltaTime)
		{
			FrameCount++;
			Time.Advance(deltaTime);
			foreach (Component c in Snapshot()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && !b.m_Started && b.isActiveAndEnabled) { b.m_Started = true; Messages.Invoke(b, "Start", null, false); }
			}
			foreach (Component c in Snapshot()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || !b.isActiveAndEnabled) continue;
				if (!b.m_Started) { b.m_Started = true; Messages.Invoke(b, "Start", null, false); if (!b.isActiveAndEnabled) continue; }
				Messages.Invoke(b, "Update", null, false);
			}
			foreach (Component c in Snapshot()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && b.m_Started && b.isActiveAndEnabled) Messages.Invoke(b, "LateUpdate", null, false);
				AudioSource a = c as AudioSource;
				if (a != null) a.Advance(Time.deltaTime);
			}
			while (s_PendingDestroy.Count > 0) {
				Object[] pending = s_PendingDestroy.ToArray();
				s_PendingDestroy.Clear();
				foreach (Object o in pending) Object.DestroyImmediate(o);
			}
			s_Objects.RemoveAll(go => go.m_Destroyed);
		}

		// Sends OnApplicationQuit to every behaviour.
		public static void Quit()
		{
			foreach (Component c in Snapshot())
				if (c is MonoBehaviour && !c.m_Destroyed) Messages.Invoke(c, "OnApplicationQuit", null, false);
		}

		// Destroys every object at once (messages that throw are ignored) and clears all stand-in state.
		public static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray()) {
				if (go.m_Destroyed || go.transform.m_Parent != null) continue;
				try { go.DestroyTree(); } catch (Exception) { }
			}
			foreach (GameObject go in s_Objects) {
				go.m_Destroyed = true;
				foreach (Component c in go.m_Components) c.m_Destroyed = true;
			}
			foreach (Object o in s_Assets) o.m_Destroyed = true;
			s_Objects.Clear(); s_Assets.Clear(); s_PendingDestroy.Clear();
			FrameCount = 0;
			Time.ResetState(); Input.ResetState(); Random.ResetState(); LayerMask.ResetLayers();
			Screen.ResetState(); Application.ResetState(); Cursor.visible = true;
			Resources.s_Assets.Clear(); Debug.Messages.Clear(); Debug.Errors.Clear();
			Gizmos.Drawn.Clear(); Gizmos.color = Color.white;
			Social.Reported.Clear(); Social.AchievementsUIShown = 0;
			Camera.s_Cameras.Clear(); RenderTexture.active = null;
			UI.Selectable.s_List.Clear(); EventSystems.EventSystem.s_Systems.Clear();
			if (OnReset != null) OnReset();
		}

		public static Sprite CreateSprite(string name) { return new Sprite { name = name }; }
		public static AudioClip CreateAudioClip(string name, float length) { return new AudioClip { name = name, m_Length = length }; }
		public static AnimationClip CreateAnimationClip(string name) { return new AnimationClip { name = name }; }
		public static RuntimeAnimatorController CreateAnimatorController(string name, params AnimationClip[] clips)
		{
			return new RuntimeAnimatorController { name = name, m_Clips = clips };
		}
		public static AnimatorOverrideController CreateOverrideController(string name, params AnimationClip[] clips)
		{
			return new AnimatorOverrideController { name = name, m_Clips = clips };
		}

		public static void RegisterResource(string path, Object asset) { Resources.s_Assets[path] = asset; }

		// Sets what the inspector would: the clip, loop, and the mixer group (by name; null for none).
		public static void SetAudio(AudioSource s, AudioClip clip, bool loop, string mixerGroupName)
		{
			s.m_Clip = clip;
			s.m_Loop = loop;
			s.m_Group = mixerGroupName == null ? null : new AudioMixerGroup { name = mixerGroupName };
		}

		public static void SetTag(GameObject go, string tag) { go.m_Tag = tag; }
		public static void DefineLayer(string name, int index) { LayerMask.s_Layers[name] = index; }
	}
}
