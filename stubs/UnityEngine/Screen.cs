// Stand-in for Unity's Screen and SystemInfo (UnityEngine); written for this project, not Unity's code.
using System;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>Screen size in pixels; the host may change it.</summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    public static class SystemInfo
    {
        /// <summary>UNITY_DEVICE_ID when set, else an id made from the machine's name.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var id = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
                if (!string.IsNullOrEmpty(id))
                {
                    return id;
                }
                uint hash = 2166136261;
                foreach (char c in Environment.MachineName)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return "standin-" + hash.ToString("x8");
            }
        }
    }
}
