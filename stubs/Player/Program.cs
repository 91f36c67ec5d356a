// Stand-in for the Unity player: loads the main scene, runs frames and takes typed commands from
// standard input, one a line, printing the screen as text. Written for this project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        const string Help = "commands: tap <object> | drag <object> <x> <y> | type <object> <text> | wait <seconds> | "
            + "send <object> <method> [arg] | focus | offline on|off | show [all|<object>] | quit\n"
            + "(<object>: a name, a path end such as BindPhoneUI/_traPanel/_btnBind, or name#n for the n-th match)";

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
            string lastTip = null;
            Scene.Framed += () => lastTip = PrintTip(lastTip);
            Scene.Load(log);
            Scene.Wait(1);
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
                    // Frames run only inside Scene.Wait, in fixed simulated steps, so no time
                    // passes between commands. This differs from the Unity player, whose frames
                    // keep running on their own. Each command therefore waits a little afterwards
                    // to let its effects play out.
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
                    // In Unity, setting InputField.text from a script does not raise onEndEdit, so
                    // the end of the user's edit is raised here by hand with the new text.
                    input.onEndEdit.Invoke(input.text);
                    Scene.Wait(0.2f);
                    break;
                case "wait":
                    Scene.Wait(Number(parts, 1));
                    break;
                case "send":
                    if (parts.Length < 3)
                    {
                        throw new ArgumentException("send <object> <method> [arg]");
                    }
                    Engine.QueueSendMessage(parts[1], parts[2], parts.Length > 3 ? parts[3] : "");
                    Scene.Wait(0.5f);
                    break;
                case "focus":
                    Engine.Focus(false);
                    Engine.Focus(true);
                    Scene.Wait(0.5f);
                    break;
                // Unity's Application.internetReachability can only be read, but the stub lets it
                // be set. "offline off" gives ReachableViaLocalAreaNetwork, while "offline on",
                // any other word or no word gives NotReachable.
                case "offline":
                    // Takes the device off line and back (Application.internetReachability).
                    Application.internetReachability = parts.Length > 1 && parts[1] == "off"
                        ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
                    Scene.Wait(0.5f);
                    break;
                case "show":
                    Show(parts.Length > 1 ? parts[1] : null);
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
            if (parts.Length <= i || !float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            {
                throw new ArgumentException("a number expected: " + Help.Split('\n')[0]);
            }
            return value;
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
        /// Prints the visible objects, indented by depth, with their screen positions and texts: the
        /// canvas (the screen), every root with "all", or one object's subtree. A '*' marks objects
        /// that take taps or drags; runs of alike siblings print once with their count, and
        /// numbered blanks (_list[0], _list[1], ...) on one line with their positions.
        /// </summary>
        static void Show(string what)
        {
            var lines = new List<string>();
            if (what == "all")
            {
                foreach (var root in Engine.RootObjects)
                {
                    lines.AddRange(Lines(root.transform, 0));
                }
            }
            else
            {
                var go = what == null ? Scene.MainCanvas.gameObject : Scene.Find(what);
                if (go == null)
                {
                    throw new ArgumentException("no active object " + what);
                }
                lines.AddRange(Lines(go.transform, 0));
            }
            Console.WriteLine(string.Join("\n", lines));
        }

        static List<string> Lines(Transform tra, int depth)
        {
            var lines = new List<string>();
            if (!Scene.Visible(tra))
            {
                return lines;
            }
            lines.Add(Line(tra, depth));
            List<string> last = null;
            int count = 0;
            for (int i = 0; i < tra.childCount; i++)
            {
                var child = Lines(tra.GetChild(i), depth + 1);
                if (child.Count == 0)
                {
                    continue;
                }
                if (last != null && Series(last, child))
                {
                    continue;
                }
                if (last != null && Alike(last, child))
                {
                    count++;
                    continue;
                }
                Flush(lines, last, count);
                last = child;
                count = 1;
            }
            Flush(lines, last, count);
            return lines;
        }

        static bool Alike(List<string> a, List<string> b)
        {
            return a.Count == b.Count && a.SequenceEqual(b);
        }

        static readonly Regex Numbered = new Regex(@"^( *)(\S+)\[(\d+)(?:\.\.\d+)?\]\*? ((?:\(-?\d+,-?\d+\) ?)+)$");

        /// <summary>
        /// Joins a childless, textless numbered blank onto the previous one's line: name[0..n] (x,y) (x,y) ...
        /// </summary>
        static bool Series(List<string> last, List<string> next)
        {
            Match a, b;
            if (last.Count != 1 || next.Count != 1 || !(a = Numbered.Match(last[0])).Success || !(b = Numbered.Match(next[0])).Success
                || a.Groups[2].Value != b.Groups[2].Value)
            {
                return false;
            }
            last[0] = a.Groups[1].Value + a.Groups[2].Value + "[" + a.Groups[3].Value + ".." + b.Groups[3].Value + "] "
                + a.Groups[4].Value.TrimEnd() + " " + b.Groups[4].Value;
            return true;
        }

        static void Flush(List<string> lines, List<string> run, int count)
        {
            if (run == null)
            {
                return;
            }
            lines.Add(count > 1 ? run[0] + " x" + count : run[0]);
            lines.AddRange(run.Skip(1));
        }

        static string Line(Transform tra, int depth)
        {
            var pos = tra.position;
            var sb = new StringBuilder();
            sb.Append(' ', depth * 2).Append(tra.name);
            if (tra.GetComponent<IPointerClickHandler>() != null || tra.GetComponent<IPointerDownHandler>() != null
                || tra.GetComponent<IDragHandler>() != null)
            {
                sb.Append('*');
            }
            sb.Append(" (").Append(Mathf.RoundToInt(pos.x)).Append(',').Append(Mathf.RoundToInt(pos.y)).Append(')');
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
            var image = tra.GetComponent<Image>();
            if (image != null && image.fillAmount < 1)
            {
                sb.Append(" [fill ").Append(image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture)).Append(']');
            }
            return sb.ToString();
        }
    }
}
