// Stand-in for the Unity player: loads the main scene, runs frames and takes typed commands from
// standard input, one a line, printing the screen as text. Written for this project.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        const string Help = "commands: tap <object> | drag <object> <x> <y> | type <object> <text> | wait <seconds> | "
            + "send <object> <method> [arg] | focus | show | quit";

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            bool log = Array.IndexOf(args, "--log") >= 0;
            Debug.Logged += (type, text) =>
            {
                if (log)
                {
                    Console.WriteLine("[" + type + "] " + text);
                }
            };
            Scene.Load(log);
            Scene.Wait(1);
            string lastTip = null;
            Console.WriteLine(Help);
            string line;
            while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
            {
                try
                {
                    if (!Run(line.Trim()))
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                lastTip = PrintTip(lastTip);
            }
            if (Application.QuitRequested)
            {
                Console.WriteLine("application quit");
            }
            return 0;
        }

        static bool Run(string line)
        {
            var parts = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return true;
            }
            switch (parts[0])
            {
                case "tap":
                    PointerInput.Tap(Require(parts, 1));
                    Scene.Wait(0.5f);
                    break;
                case "drag":
                    var to = new Vector2(Number(parts, 2), Number(parts, 3));
                    PointerInput.DragTo(Require(parts, 1), to);
                    Scene.Wait(0.5f);
                    break;
                case "type":
                    var input = Require(parts, 1).GetComponent<InputField>();
                    input.text = parts.Length > 2 ? line.Substring(line.IndexOf(parts[2], line.IndexOf(parts[1]) + parts[1].Length)) : "";
                    input.onEndEdit.Invoke(input.text);
                    Scene.Wait(0.2f);
                    break;
                case "wait":
                    Scene.Wait(Number(parts, 1));
                    break;
                case "send":
                    Engine.QueueSendMessage(parts[1], parts[2], parts.Length > 3 ? parts[3] : "");
                    Scene.Wait(0.5f);
                    break;
                case "focus":
                    Engine.Focus(false);
                    Engine.Focus(true);
                    Scene.Wait(0.5f);
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine(Help);
                    break;
            }
            return true;
        }

        static GameObject Require(string[] parts, int i)
        {
            var go = parts.Length > i ? Scene.Find(parts[i]) : null;
            if (go == null)
            {
                throw new ArgumentException("no active object " + (parts.Length > i ? parts[i] : ""));
            }
            return go;
        }

        static float Number(string[] parts, int i)
        {
            return float.Parse(parts[i], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Prints a tip when a new one shows.
        /// </summary>
        static string PrintTip(string lastTip)
        {
            var tips = UnityEngine.Object.FindObjectOfType<Tips>();
            string text = tips != null && tips.gameObject.activeInHierarchy ? Texts(tips.transform) : null;
            if (text != null && text != lastTip)
            {
                Console.WriteLine("tip: " + text);
            }
            return text;
        }

        static string Texts(Transform tra)
        {
            var sb = new StringBuilder();
            foreach (var t in tra.GetComponentsInChildren<Text>())
            {
                sb.Append(t.text).Append(' ');
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Prints the active objects, indented by depth, with their screen positions and texts.
        /// </summary>
        static void Show()
        {
            foreach (var root in Engine.RootObjects)
            {
                Show(root.transform, 0);
            }
        }

        static void Show(Transform tra, int depth)
        {
            if (!tra.gameObject.activeSelf)
            {
                return;
            }
            var pos = tra.position;
            var sb = new StringBuilder();
            sb.Append(' ', depth * 2).Append(tra.name)
                .Append(" (").Append(Mathf.RoundToInt(pos.x)).Append(',').Append(Mathf.RoundToInt(pos.y)).Append(')');
            var text = tra.GetComponent<Text>();
            if (text != null && !string.IsNullOrEmpty(text.text))
            {
                sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
            }
            var input = tra.GetComponent<InputField>();
            if (input != null)
            {
                sb.Append(" [input \"").Append(input.text).Append("\"]");
            }
            var toggle = tra.GetComponent<Toggle>();
            if (toggle != null)
            {
                sb.Append(toggle.isOn ? " [on]" : " [off]");
            }
            var slider = tra.GetComponent<Slider>();
            if (slider != null)
            {
                sb.Append(" [").Append(slider.value.ToString("0.#", CultureInfo.InvariantCulture)).Append('/')
                    .Append(slider.maxValue.ToString("0.#", CultureInfo.InvariantCulture)).Append(']');
            }
            Console.WriteLine(sb.ToString());
            for (int i = 0; i < tra.childCount; i++)
            {
                Show(tra.GetChild(i), depth + 1);
            }
        }
    }
}
