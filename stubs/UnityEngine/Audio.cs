// Stand-in for Unity 5's AudioSource, AudioClip and UnityEngine.Audio.AudioMixerGroup: playback state and time, no sound.
using System;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		internal AudioMixerGroup() { }
	}
}

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal float m_Length;
		internal AudioClip() { }
		public float length { get { return m_Length; } }
	}

	public sealed class AudioSource : Behaviour
	{
		internal AudioClip m_Clip;
		internal bool m_Loop;
		internal AudioMixerGroup m_Group;
		float m_Volume = 1f, m_Pitch = 1f, m_MinDistance = 1f;
		bool m_PlayOnAwake = true;
		[NonSerialized] bool m_Playing, m_Paused;
		[NonSerialized] float m_Time;

		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp(value, 0f, 1f); } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
		public float minDistance { get { return m_MinDistance; } set { m_MinDistance = value; } }
		public float time { get { return m_Time; } set { m_Time = value; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
		/// <summary>
		/// Unlike Unity's AudioSource, loop has no setter in this stub; only Host.SetAudio can
		/// change it.
		/// </summary>
		public bool loop { get { return m_Loop; } }
		public bool isPlaying { get { return m_Playing && !m_Paused; } }
		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		/// <summary>
		/// This is read-only here, whereas Unity lets scripts assign the mixer group.
		/// </summary>
		public AudioMixerGroup outputAudioMixerGroup { get { return m_Group; } }

		public void Play()
		{
			if (!isActiveAndEnabled || m_Clip == null) return;
			m_Playing = true; m_Paused = false; m_Time = 0f;
		}
		public void Pause() { if (m_Playing) m_Paused = true; }
		public void UnPause() { m_Paused = false; }

		// Like Unity, an enabled source with playOnAwake starts its clip; a disabled one stops.
		internal override void EnabledChanged(bool on)
		{
			if (on) { if (m_PlayOnAwake) Play(); }
			else { m_Playing = m_Paused = false; m_Time = 0f; }
		}

		internal void Advance(float dt)
		{
			if (m_Destroyed || !isPlaying) return;
			m_Time += dt;
			if (m_Time < m_Clip.m_Length) return;
			if (m_Loop && m_Clip.m_Length > 0f) m_Time %= m_Clip.m_Length;
			else { m_Playing = false; m_Time = 0f; }
		}
	}
}
