// Stand-in for Unity 5's Screen, Application, Cursor, Resources, Debug, Gizmos, Social, JsonUtility and the inspector attributes: plain state, records for the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public static class Screen
	{
		public static int width { get; private set; }
		public static int height { get; private set; }
		static Screen() { ResetState(); }
		// Host-facing (default 1280x720).
		public static void SetSize(int w, int h) { width = w; height = h; }
		internal static void ResetState() { SetSize(1280, 720); }
	}

	public static class Application
	{
		static RuntimePlatform s_Platform;
		static string s_DataPath;
		static Application() { ResetState(); }
		public static RuntimePlatform platform { get { return s_Platform; } }
		public static bool isMobilePlatform { get { return s_Platform == RuntimePlatform.Android || s_Platform == RuntimePlatform.IPhonePlayer; } }
		/// <summary>
		/// Always false here, whereas Unity reports true while a level is loading.
		/// </summary>
		[Obsolete("Use SceneManager to determine which scenes are loaded")]
		public static bool isLoadingLevel { get { return false; } }
		public static string persistentDataPath { get { return s_DataPath; } }
		// Host-facing (defaults: LinuxPlayer, a folder under the temp path).
		public static void SetPlatform(RuntimePlatform platform) { s_Platform = platform; }
		public static void SetPersistentDataPath(string path) { s_DataPath = path; }
		internal static void ResetState()
		{
			s_Platform = RuntimePlatform.LinuxPlayer;
			s_DataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-standin-data");
		}
	}

	public static class Cursor
	{
		static bool s_Visible = true;
		public static bool visible { get { return s_Visible; } set { s_Visible = value; } }
		// Host-facing, same as the setter.
		public static void SetVisible(bool value) { s_Visible = value; }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
		/// <summary>
		/// Returns only what the host has put in s_Assets under exactly this path, never an asset
		/// from the project's Resources folders as Unity does.
		/// </summary>
		public static Object Load(string path) { Object o; return s_Assets.TryGetValue(path, out o) && o ? o : null; }
	}

	public static class Debug
	{
		// Host-readable: every logged message in order, and the errors alone.
		public static readonly List<string> Messages = new List<string>();
		public static readonly List<string> Errors = new List<string>();
		public static void Log(object message) { Messages.Add(message == null ? "Null" : message.ToString()); }
		public static void LogError(object message)
		{
			string s = message == null ? "Null" : message.ToString();
			Messages.Add(s);
			Errors.Add(s);
		}
	}

	public static class Gizmos
	{
		// Host-readable record of one Draw call (Size for cubes, Radius for spheres).
		public struct Record
		{
			public string Kind;
			public Vector3 Center, Size;
			public float Radius;
			public Color Color;
		}

		public static readonly List<Record> Drawn = new List<Record>();
		static Color s_Color = Color.white;
		public static Color color { get { return s_Color; } set { s_Color = value; } }
		static void Add(string kind, Vector3 center, Vector3 size, float radius) { Drawn.Add(new Record { Kind = kind, Center = center, Size = size, Radius = radius, Color = s_Color }); }
		public static void DrawCube(Vector3 center, Vector3 size) { Add("Cube", center, size, 0f); }
		public static void DrawSphere(Vector3 center, float radius) { Add("Sphere", center, Vector3.zero, radius); }
		public static void DrawWireCube(Vector3 center, Vector3 size) { Add("WireCube", center, size, 0f); }
		public static void DrawWireSphere(Vector3 center, float radius) { Add("WireSphere", center, Vector3.zero, radius); }
	}

	public static class Social
	{
		// Host-readable: progress reports in order, and how often the achievements UI was shown.
		public static readonly List<(string Id, double Progress)> Reported = new List<(string Id, double Progress)>();
		public static int AchievementsUIShown;
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Reported.Add((achievementID, progress));
			if (callback != null) callback(true);
		}
		public static void ShowAchievementsUI() { AchievementsUIShown++; }
	}

	// Unity's JsonUtility: public fields, handed on to System.Text.Json.
	public static class JsonUtility
	{
		static readonly System.Text.Json.JsonSerializerOptions s_Options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };
		static readonly System.Text.Json.JsonSerializerOptions s_Pretty = new System.Text.Json.JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
		/// <summary>
		/// Unity's JsonUtility writes only serialized fields, but System.Text.Json here also writes
		/// public properties.
		/// </summary>
		public static string ToJson(object obj, bool prettyPrint) { return System.Text.Json.JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_Pretty : s_Options); }
		public static T FromJson<T>(string json) { return System.Text.Json.JsonSerializer.Deserialize<T>(json, s_Options); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type type) { m_Type0 = type; }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		List<UnityAction> m_Listeners = new List<UnityAction>();
		// Host-facing: wires a listener as a scene would.
		public void AddListener(UnityAction call) { m_Listeners.Add(call); }
		public void Invoke() { foreach (UnityAction a in m_Listeners.ToArray()) a(); }
	}
}
