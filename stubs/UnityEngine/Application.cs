// Stand-in for Unity's Application (UnityEngine); written for this project, not Unity's code.
// persistentDataPath comes from UNITY_PERSISTENT_DATA_PATH; UNITY_OFFLINE=1 starts with no network.
using System;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public static int targetFrameRate = -1;

        /// <summary>Set by Quit; the host ends its loop when it sees it.</summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>Settable by the host (Unity's is read-only) to take the device off line and back.</summary>
        public static NetworkReachability internetReachability { get; set; } = ReachabilityFromEnvironment();

        public static string productName => "FishGame";
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets");

        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                path = string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "fishgame-data") : path;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit()
        {
            QuitRequested = true;
        }

        static NetworkReachability ReachabilityFromEnvironment()
        {
            return Environment.GetEnvironmentVariable("UNITY_OFFLINE") == "1"
                ? NetworkReachability.NotReachable
                : NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        internal static void Reset()
        {
            QuitRequested = false;
            targetFrameRate = -1;
            internetReachability = ReachabilityFromEnvironment();
        }
    }
}
