// Stand-in for Unity's Time (UnityEngine); written for this project, not Unity's code.
// The clock only moves when the host steps a frame (Engine.Step), so runs repeat.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>The stepped time added up (no real clock is read).</summary>
        public static float realtimeSinceStartup => time;

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = time = 0;
            frameCount = 0;
        }
    }
}
