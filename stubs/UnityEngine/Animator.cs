// Stand-in for Unity 5's Animator and animator controllers: parameters and triggers are kept, no animation is evaluated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		internal AnimationClip() { }
	}

	public class RuntimeAnimatorController : Object
	{
		internal AnimationClip[] m_Clips = new AnimationClip[0];
		internal RuntimeAnimatorController() { }
		public AnimationClip[] animationClips { get { return (AnimationClip[])m_Clips.Clone(); } }
	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		internal AnimatorOverrideController() { }
	}

	public sealed class Animator : Behaviour
	{
		float m_Speed = 1f;
		RuntimeAnimatorController m_Controller;
		[NonSerialized] Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
		[NonSerialized] Dictionary<string, int> m_Ints = new Dictionary<string, int>();
		[NonSerialized] HashSet<string> m_Triggers = new HashSet<string>();
		[NonSerialized] Dictionary<string, int> m_TriggerCalls = new Dictionary<string, int>();

		public float speed { get { return m_Speed; } set { m_Speed = value; } }
		public bool isInitialized { get { return isActiveAndEnabled && m_Controller != null; } }
		public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
		public void SetBool(string name, bool value) { m_Bools[name] = value; }
		public void SetInteger(string name, int value) { m_Ints[name] = value; }
		/// <summary>
		/// A trigger stays set here until ResetTrigger is called, whereas in Unity a transition
		/// that uses it consumes it.
		/// </summary>
		public void SetTrigger(string name) { int n; m_TriggerCalls.TryGetValue(name, out n); m_TriggerCalls[name] = n + 1; m_Triggers.Add(name); }
		public void ResetTrigger(string name) { m_Triggers.Remove(name); }
		/// <summary>
		/// Unity's Animator.Update evaluates the state machine over deltaTime; this stub only adds
		/// to UpdatedTime, and no transition or trigger consumption happens.
		/// </summary>
		public void Update(float deltaTime) { UpdatedTime += deltaTime; }

		// Host-readable state: parameter values, whether a trigger is set, how often it was set, and the time given to Update.
		[NonSerialized] public float UpdatedTime;
		public bool GetBool(string name) { bool v; return m_Bools.TryGetValue(name, out v) && v; }
		public int GetInteger(string name) { int v; return m_Ints.TryGetValue(name, out v) ? v : 0; }
		public bool IsTriggerSet(string name) { return m_Triggers.Contains(name); }
		public int GetTriggerCount(string name) { int v; return m_TriggerCalls.TryGetValue(name, out v) ? v : 0; }
	}
}
