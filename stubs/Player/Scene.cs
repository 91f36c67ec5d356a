// Stand-in for the Unity player's main scene: builds the objects the scene holds (Main Camera, the
// canvas, the ApplicationController and GameManager objects) and runs frames. Written for this
// project; the tests load the same scene through this class.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Player
{
    public static class Scene
    {
        public const float FrameTime = 1f / 30f;

        public static Canvas MainCanvas { get; private set; }

        /// <summary>
        /// Clears the engine and creates the main scene's objects, as the player does at launch.
        /// </summary>
        public static void Load(bool debugLog = false)
        {
            Engine.Reset();
            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            var canvasObj = new GameObject("Canvas");
            var canvasTra = (RectTransform)canvasObj.transform;
            canvasTra.sizeDelta = new Vector2(Screen.width, Screen.height);
            canvasTra.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            MainCanvas = canvasObj.AddComponent<Canvas>();
            canvasObj.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);

            // The scene's serialized references, set as the editor would have saved them.
            var appObj = new GameObject("ApplicationController");
            appObj.SetActive(false);
            var app = appObj.AddComponent<ApplicationController>();
            app.MainCanvas = MainCanvas;
            app.isDebugLog = debugLog;
            SetField(app, "_mainCanvasTra", canvasTra);
            appObj.SetActive(true);

            var gmObj = new GameObject("GameManager");
            gmObj.SetActive(false);
            var gm = gmObj.AddComponent<GameManager>();
            foreach (var name in new[] { "_coinEffect", "_composeEffect", "_coinRainEffect" })
            {
                var effect = new GameObject(name);
                effect.transform.SetParent(gmObj.transform, false);
                SetField(gm, name, effect.AddComponent<ParticleSystem>());
            }
            gmObj.SetActive(true);
        }

        static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .SetValue(target, value);
        }

        /// <summary>
        /// Runs one frame; while a web request is on its way the frame waits for it (up to a few
        /// seconds of real time), so simulated time never runs ahead of the server's answers.
        /// </summary>
        public static void Frame()
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            while (UnityWebRequest.InFlight > 0 && DateTime.UtcNow < until)
            {
                Thread.Sleep(2);
            }
            Engine.Step(FrameTime);
            Framed?.Invoke();
        }

        /// <summary>Raised after each frame (the player prints new tips from it).</summary>
        public static event Action Framed;

        public static void Wait(float seconds)
        {
            for (float t = 0; t < seconds; t += FrameTime)
            {
                Frame();
            }
        }

        /// <summary>
        /// Steps frames until the condition holds or the simulated time runs out.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, float seconds = 30)
        {
            for (float t = 0; t < seconds; t += FrameTime)
            {
                if (condition())
                {
                    return true;
                }
                Frame();
            }
            return condition();
        }

        /// <summary>
        /// The active object with that name (or path a/b/c), searched depth first from the
        /// topmost (last drawn) objects down.
        /// </summary>
        public static GameObject Find(string name)
        {
            // "name#n": the n-th active match (from 1) in the order `show` prints them, for list items.
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int nth))
            {
                var all = new List<Transform>();
                foreach (var root in Engine.RootObjects)
                {
                    FindAll(root.transform, name.Substring(0, hash), all);
                }
                return nth >= 1 && nth <= all.Count ? all[nth - 1].gameObject : null;
            }
            var roots = new List<GameObject>(Engine.RootObjects);
            for (int i = roots.Count - 1; i >= 0; i--)
            {
                var found = Find(roots[i].transform, name);
                if (found != null)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        static Transform Find(Transform tra, string name)
        {
            if (!Visible(tra))
            {
                return null;
            }
            for (int i = tra.childCount - 1; i >= 0; i--)
            {
                var found = Find(tra.GetChild(i), name);
                if (found != null)
                {
                    return found;
                }
            }
            return tra.name == name || PathOf(tra).EndsWith("/" + name) ? tra : null;
        }

        static void FindAll(Transform tra, string name, List<Transform> found)
        {
            if (!Visible(tra))
            {
                return;
            }
            if (tra.name == name || PathOf(tra).EndsWith("/" + name))
            {
                found.Add(tra);
            }
            for (int i = 0; i < tra.childCount; i++)
            {
                FindAll(tra.GetChild(i), name, found);
            }
        }

        /// <summary>
        /// Active and not scaled to nothing (a panel shrunk to scale 0 is hidden and takes no taps).
        /// </summary>
        public static bool Visible(Transform tra)
        {
            var scale = tra.localScale;
            return tra.gameObject.activeInHierarchy && scale.x != 0 && scale.y != 0;
        }

        public static string PathOf(Transform tra)
        {
            return tra.parent == null ? tra.name : PathOf(tra.parent) + "/" + tra.name;
        }
    }
}
