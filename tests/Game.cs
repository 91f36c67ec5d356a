using System;
using System.IO;
using System.Linq;
using UIGF;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Test helper: one game-server stand-in on a free loopback port, a fresh persistentDataPath per
    /// launch, the main scene loaded through the player's own scene code, and frames stepped until a
    /// condition holds.
    /// </summary>
    public static class Game
    {
        static GameServer.Server _server;
        public static GameServer.Server Server => _server ??= GameServer.Server.Start(0, 1);
        public static string DataPath { get; private set; }

        /// <summary>
        /// Starts the game as a new process would: statics back to their first values, the scene
        /// loaded. keepData relaunches on the same device (saved login and layout); server, when
        /// given, answers instead of the shared one (e.g. one started with an update answer).
        /// </summary>
        public static void Launch(bool keepData = false, GameServer.Server server = null)
        {
            if (!keepData || DataPath == null)
            {
                DataPath = Path.Combine(Path.GetTempPath(), "fishgame-test-" + Guid.NewGuid().ToString("N"));
                Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", Guid.NewGuid().ToString("N"));
            }
            Environment.SetEnvironmentVariable("UNITY_SERVER_BASE", (server ?? Server).BaseUrl);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            UserInfoModel.Instance = null;
            UserInfoModel.IsInCheck = true;
            StartUI.ConfigCount = 0;
            StartUI.FirstLogin = true;
            HonorUI.IsInHonor = false;
            Player.Scene.Load();
        }

        /// <summary>
        /// A new player at the login buttons.
        /// </summary>
        public static void LaunchToLogin(GameServer.Server server = null)
        {
            Launch(false, server);
            Assert.True(WaitUntil(() => Find("_objLogin") != null), "login buttons");
        }

        /// <summary>
        /// A new player signed in as a guest, on the main screen.
        /// </summary>
        public static MainUI SignInGuest(GameServer.Server server = null)
        {
            LaunchToLogin(server);
            Tap("_btnLoginGuest");
            AssertMainScreen();
            return Form<MainUI>();
        }

        /// <summary>
        /// Waits until the main screen shows and the start screen is gone.
        /// </summary>
        public static void AssertMainScreen()
        {
            Assert.True(WaitUntil(() => Form<MainUI>() != null && Find("StartUI(Clone)") == null), "main screen");
        }

        /// <summary>
        /// From here on the game's requests reach a new server that knows no user, so every answer
        /// about the signed-in user is refused; dispose it when done.
        /// </summary>
        public static GameServer.Server Elsewhere()
        {
            var other = GameServer.Server.Start(0, 1);
            Environment.SetEnvironmentVariable("UNITY_SERVER_BASE", other.BaseUrl);
            return other;
        }

        public static bool WaitUntil(Func<bool> condition, float seconds = 30) => Player.Scene.WaitUntil(condition, seconds);

        public static void Wait(float seconds) => Player.Scene.Wait(seconds);

        public static GameObject Find(string name) => Player.Scene.Find(name);

        public static string Text(string name) => Find(name).GetComponent<Text>().text;

        public static void Type(string name, string text) => Find(name).GetComponent<InputField>().text = text;

        public static int Count(string text, string part) => text.Split(part).Length - 1;

        public static T Form<T>() where T : BaseUIForm
        {
            var form = UIManager.Instance.GetExistsUiForm<T>();
            return form != null && form.gameObject.activeInHierarchy ? form : null;
        }

        public static void Tap(string name)
        {
            var go = Find(name);
            Assert.True(go != null, "no active " + name);
            PointerInput.Tap(go);
            Wait(0.2f);
        }

        /// <summary>
        /// The tip pop-up's text while it shows, else null.
        /// </summary>
        public static string Tip()
        {
            var tips = UnityEngine.Object.FindObjectOfType<Tips>();
            return tips != null && tips.gameObject.activeInHierarchy
                ? string.Join(" ", tips.GetComponentsInChildren<Text>().Select(t => t.text))
                : null;
        }

        /// <summary>
        /// The shared server's request log, kept from creation until disposed.
        /// </summary>
        public sealed class ServerLog : IDisposable
        {
            readonly StringWriter _log = new StringWriter();
            readonly TextWriter _writer;

            public ServerLog()
            {
                _writer = TextWriter.Synchronized(_log);
                Server.Log = _writer;
            }

            public override string ToString()
            {
                lock (_writer)
                {
                    return _log.ToString();
                }
            }

            /// <summary>The code of the last SMS the server sent.</summary>
            public string SmsCode() => ToString().Split("SMS to ").Last().Split(": ")[1].Substring(0, 6);

            public void Dispose() => Server.Log = null;
        }
    }
}
