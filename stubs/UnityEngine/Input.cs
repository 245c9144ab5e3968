// Stand-in for Unity 5's UnityEngine.Input and KeyCode: axes, buttons, keys and mouse as the host sets them.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27,
		Menu = 319
	}

	public static class Input
	{
		// A pressed state and the frame number at which the host last changed it.
		struct State { public bool down; public int frame; }

		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static readonly Dictionary<string, State> s_Buttons = new Dictionary<string, State>();
		static readonly Dictionary<KeyCode, State> s_Keys = new Dictionary<KeyCode, State>();
		static bool s_MousePresent;
		static Vector3 s_MousePosition;

		public static float GetAxis(string axisName) { float v; return s_Axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static bool GetButton(string buttonName) { State s; return s_Buttons.TryGetValue(buttonName, out s) && s.down; }
		public static bool GetButtonDown(string buttonName) { State s; return s_Buttons.TryGetValue(buttonName, out s) && s.down && Fresh(s); }
		public static bool GetButtonUp(string buttonName) { State s; return s_Buttons.TryGetValue(buttonName, out s) && !s.down && Fresh(s); }
		public static bool GetKeyDown(KeyCode key) { State s; return s_Keys.TryGetValue(key, out s) && s.down && Fresh(s); }
		public static bool mousePresent { get { return s_MousePresent; } }
		public static Vector3 mousePosition { get { return s_MousePosition; } }

		static bool Fresh(State s) { return Host.FrameCount == s.frame + 1; }

		// Host-facing device setters. A press or release set now counts as Down/Up during the next Host.Frame only.
		public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }
		public static void SetButton(string buttonName, bool pressed)
		{
			State s;
			if (!s_Buttons.TryGetValue(buttonName, out s) || s.down != pressed) s_Buttons[buttonName] = new State { down = pressed, frame = Host.FrameCount };
		}
		public static void SetKey(KeyCode key, bool pressed)
		{
			State s;
			if (!s_Keys.TryGetValue(key, out s) || s.down != pressed) s_Keys[key] = new State { down = pressed, frame = Host.FrameCount };
		}
		public static void SetMouse(bool present, Vector3 position) { s_MousePresent = present; s_MousePosition = position; }

		internal static void ResetState()
		{
			s_Axes.Clear(); s_Buttons.Clear(); s_Keys.Clear();
			s_MousePresent = false; s_MousePosition = Vector3.zero;
		}
	}
}
