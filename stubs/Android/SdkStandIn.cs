// Shared helper of the stand-ins for the native Android SDK plug-ins (stubs/Android); written for this project,
// not SDK code. Not a Java class: settings, the readable log and the way answers go back to the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace AndroidStandIns
{
    internal static class SdkStandIn
    {
        private static readonly object _lock = new object();
        private static int _sharedCount;

        /// <summary>Same folder as Application.persistentDataPath.</summary>
        public static string PersistentDir =>
            Setting("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "fishgame-data");

        public static string LogPath => Path.Combine(PersistentDir, "sdk-log.txt");

        /// <summary>Appends one line "time [source] text" to sdk-log.txt.</summary>
        public static void Log(string source, string text)
        {
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + source + "] " + text + Environment.NewLine;
            lock (_lock)
            {
                Directory.CreateDirectory(PersistentDir);
                File.AppendAllText(LogPath, line, new UTF8Encoding(false));
            }
        }

        /// <summary>Writes handed image bytes to shared/ and returns the file path.</summary>
        public static string SaveShared(string prefix, byte[] bytes, string extension = ".jpg")
        {
            var dir = Path.Combine(PersistentDir, "shared");
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, prefix + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-"
                + Interlocked.Increment(ref _sharedCount) + extension);
            File.WriteAllBytes(path, bytes ?? new byte[0]);
            return path;
        }

        /// <summary>Copies a handed image file to shared/; returns the copy's path or a note why not.</summary>
        public static string CopyShared(string prefix, string sourcePath)
        {
            if (string.IsNullOrEmpty(sourcePath) || !File.Exists(sourcePath))
            {
                return "(missing file " + sourcePath + ")";
            }
            return SaveShared(prefix, File.ReadAllBytes(sourcePath), Path.GetExtension(sourcePath));
        }

        /// <summary>An environment variable, null when unset or empty.</summary>
        public static string Setting(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>FISH_SDK_OPENID, else derived from the user and the data folder so two players differ.</summary>
        public static string OpenId
        {
            get
            {
                var id = Setting("FISH_SDK_OPENID");
                if (id != null)
                {
                    return id;
                }
                uint hash = 2166136261;
                foreach (var c in Path.GetFullPath(PersistentDir))
                {
                    hash = (hash ^ c) * 16777619;
                }
                return "openid-" + Environment.UserName + "-" + hash.ToString("x8");
            }
        }

        public static string NickName => Setting("FISH_SDK_NICKNAME") ?? "Player " + OpenId.Substring(OpenId.Length - 4);

        public static string AvatarUrl => Setting("FISH_SDK_AVATAR") ?? "https://game-server.example/avatar/" + OpenId + ".png";

        public static string ToJson(Dictionary<string, string> fields)
        {
            var options = new System.Text.Json.JsonSerializerOptions
            {
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            return System.Text.Json.JsonSerializer.Serialize(fields, options);
        }

        /// <summary>Answers the game the way the native side does: a SendMessage queued for the next frame.</summary>
        public static void Send(string source, string objectName, string method, string arg)
        {
            Log(source, "-> " + objectName + "." + method + "(" + arg + ")");
            com.unity3d.player.UnityPlayer.UnitySendMessage(objectName, method, arg);
        }
    }
}
