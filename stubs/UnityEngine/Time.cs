// Stand-in for Unity 5's UnityEngine.Time: advanced by Host.Frame.
namespace UnityEngine
{
	public static class Time
	{
		static float s_TimeScale = 1f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = value; } }

		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			// Uncapped here; Unity clamps deltaTime to maximumDeltaTime.
			deltaTime = dt * s_TimeScale;
			time += deltaTime;
			realtimeSinceStartup += dt;
		}

		internal static void ResetState() { time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0f; s_TimeScale = 1f; }
	}
}
