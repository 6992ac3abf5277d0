// Stand-in of the Unity engine (not the engine): Time, driven by the stand-in's fixed frame step.
namespace UnityEngine
{
    /// <summary>
    /// Frame timing. Every frame lasts the stand-in's fixed step (StandIn.Engine.FrameStep) of unscaled time;
    /// timeScale scales deltaTime and time, not the unscaled values.
    /// </summary>
    public static class Time
    {
        private static float m_TimeScale = 1f;

        /// <summary>Scaled length of the current frame.</summary>
        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        /// <summary>Scaled time since the start (at the beginning of this frame).</summary>
        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        /// <summary>The stand-in's clock: unscaled simulated time, not the wall clock.</summary>
        public static float realtimeSinceStartup => unscaledTime;

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get => m_TimeScale;
            set => m_TimeScale = value < 0f ? 0f : value;
        }

        private static float levelLoadTime;

        /// <summary>Starts a frame lasting <paramref name="step"/> seconds of unscaled time.</summary>
        internal static void BeginFrame(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * m_TimeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
        }

        internal static void SceneLoaded()
        {
            levelLoadTime = time;
        }
    }
}
