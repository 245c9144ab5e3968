// Stand-in for Unity 5's UnityEngine.Component, Behaviour and MonoBehaviour, and the reflection-based message dispatch.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;

		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public GameObject gameObject { get { return m_GameObject; } }
		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

		internal void DestroyComponent()
		{
			if (m_Destroyed) return;
			SendDestroy();
			m_Destroyed = true;
		}

		// OnDisable and OnDestroy; a whole object's components all get theirs before any is gone.
		internal void SendDestroy()
		{
			Behaviour b = this as Behaviour;
			if (b != null) {
				if (b.m_EnabledSent) { b.m_EnabledSent = false; b.SendEnabled(false); }
				if (b.m_Awoken && this is MonoBehaviour) Messages.Invoke(this, "OnDestroy", null, false);
			}
		}
	}

	public class Behaviour : Component
	{
		[NonSerialized] internal bool m_Enabled = true;
		[NonSerialized] internal bool m_Awoken, m_EnabledSent, m_Started;

		public bool enabled {
			get { return m_Enabled; }
			set { if (m_Enabled == value) return; m_Enabled = value; Refresh(); }
		}
		/// <summary>
		/// A destroyed behaviour reads false here, whereas Unity throws a MissingReferenceException
		/// when this is read on a destroyed component.
		/// </summary>
		public bool isActiveAndEnabled { get { return !m_Destroyed && m_Enabled && m_GameObject.activeInHierarchy; } }

		// Awake on first activation, then OnEnable/OnDisable when the effective state changes.
		internal void Refresh()
		{
			if (m_Destroyed) return;
			if (!m_Awoken && m_GameObject.activeInHierarchy) {
				m_Awoken = true;
				if (this is MonoBehaviour) Messages.Invoke(this, "Awake", null, false);
				if (m_Destroyed) return;
			}
			bool on = m_Enabled && m_GameObject.activeInHierarchy;
			if (on == m_EnabledSent) return;
			m_EnabledSent = on;
			SendEnabled(on);
		}

		internal void SendEnabled(bool on)
		{
			if (this is MonoBehaviour) Messages.Invoke(this, on ? "OnEnable" : "OnDisable", null, false);
			EnabledChanged(on);
		}

		internal virtual void EnabledChanged(bool on) { }
	}

	public class MonoBehaviour : Behaviour
	{
	}

	// Finds a message on the most derived declaration (any access) and calls it.
	internal static class Messages
	{
		static readonly Dictionary<(Type, string, Type, bool), MethodInfo> s_Cache = new Dictionary<(Type, string, Type, bool), MethodInfo>();

		internal static bool Invoke(Component target, string name, object arg, bool withArg)
		{
			Type type = target.GetType();
			Type argType = arg == null ? null : arg.GetType();
			var key = (type, name, argType, withArg);
			MethodInfo m;
			if (!s_Cache.TryGetValue(key, out m)) {
				m = Find(type, name, withArg, arg, argType);
				s_Cache[key] = m;
			}
			if (m == null) return false;
			try {
				m.Invoke(target, withArg && m.GetParameters().Length == 1 ? new object[] { arg } : null);
			} catch (TargetInvocationException e) {
				// Unity logs an exception thrown inside a message and carries on; this stub
				// rethrows it, with its original stack, to whoever sent the message.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
			return true;
		}

		static MethodInfo Find(Type type, string name, bool withArg, object arg, Type argType)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				MethodInfo none = null;
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0) none = m;
					else if (withArg && ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsAssignableFrom(argType))) return m;
				}
				if (none != null) return none;
			}
			return null;
		}
	}
}
