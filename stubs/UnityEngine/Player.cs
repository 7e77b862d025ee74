// Stand-in of the Unity engine's player (not Unity API): the frame loop, typed input and a text view of the main camera.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<(Object target, float time)> dueDestroys = new List<(Object, float)>();

        /// Set when the loop is to end (quit, end of input, a scene this program doesn't have).
        public static bool Stopped;

        /// Takes the object and its children out of the scene: an asset, such as a prefab, kept at that Resources path if one is given.
        public static T Asset<T>(T asset, string path = null) where T : Object
        {
            if (asset is GameObject go) scene.RemoveAll(inScene => go.GetComponentsInChildren<Transform>().Any(t => t.gameObject == inScene));
            if (path != null) Resources.assets[path] = asset;
            return asset;
        }

        /// Runs one frame: Start once before the first Update of each behaviour on an active object, Update, then the destroys that are due.
        public static void Tick(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // an object destroyed this frame gets no more calls
            HashSet<Object> dying = new HashSet<Object>(dueDestroys.Where(due => due.time <= Time.time).Select(due => due.target));
            List<MonoBehaviour> behaviours = Object.FindObjectsOfType<MonoBehaviour>()
                .Where(b => !b.GetComponentsInParent<Transform>().Any(t => dying.Contains(t.gameObject))).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                if (Live(behaviour)) behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Live(behaviour)) behaviour.Call("Update");
            }
            foreach ((Object target, float time) due in dueDestroys.Where(due => due.time <= Time.time).ToList())
            {
                dueDestroys.Remove(due);
                DestroyNow(due.target);
            }
            Input.EndFrame();
        }

        static bool Live(MonoBehaviour behaviour) => behaviour != null && behaviour.gameObject.activeInHierarchy;

        static void DestroyNow(Object target)
        {
            if (target is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            else if (target is GameObject go && !go.destroyed)
            {
                go.transform.parent = null;
                foreach (GameObject part in go.GetComponentsInChildren<Transform>().Select(t => t.gameObject))
                {
                    scene.Remove(part);
                    part.destroyed = true;
                    part.components.ForEach(c => c.destroyed = true);
                }
            }
            target.destroyed = true;
        }

        /// The real-time loop, about 30 frames a second, reading typed lines between frames until quit or the end of input.
        public static void Run(TextReader input)
        {
            BlockingCollection<string> lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                for (string line; (line = input.ReadLine()) != null;) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            Action frame = () =>
            {
                Thread.Sleep(Math.Max(0, (int)((last + 1 / 30.0 - clock.Elapsed.TotalSeconds) * 1000)));
                double now = clock.Elapsed.TotalSeconds;
                Tick((float)(now - last));
                last = now;
            };
            while (!Stopped)
            {
                if (lines.TryTake(out string line)) Do(line, frame);
                else if (lines.IsCompleted) Stopped = true;
                else frame();
            }
        }

        /// Carries out one typed command, running frames through frame():
        /// click X Y | drag B X1 Y1 X2 Y2 | key K[+K...] [seconds] | scroll D | wait S | show | quit
        public static void Do(string line, Action frame)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float[] numbers = words.Skip(1).Select(word => float.TryParse(word, out float f) ? f : 0).ToArray();
            switch (words.FirstOrDefault())
            {
                case "click":
                    Press(0, new Vector3(numbers[0], numbers[1]), new Vector3(numbers[0], numbers[1]), frame);
                    break;
                case "drag":
                    Press((int)numbers[0], new Vector3(numbers[1], numbers[2]), new Vector3(numbers[3], numbers[4]), frame);
                    break;
                case "key":
                    KeyCode[] keys = words[1].Split('+').Select(Enum.Parse<KeyCode>).ToArray();
                    Input.held.UnionWith(keys);
                    Input.pressed.UnionWith(keys);
                    Wait(numbers.Length > 1 ? numbers[1] : 0, frame);
                    Input.held.ExceptWith(keys);
                    break;
                case "scroll":
                    Input.scroll = numbers[0];
                    frame();
                    break;
                case "wait":
                    Wait(numbers[0], frame);
                    break;
                case "show":
                    Console.Write(Show());
                    break;
                case "quit":
                    Stopped = true;
                    break;
                default:
                    Console.WriteLine("commands: click X Y | drag B X1 Y1 X2 Y2 | key K[+K...] [seconds] | scroll D | wait S | show | quit");
                    break;
            }
        }

        static void Wait(float seconds, Action frame)
        {
            float end = Time.time + seconds;
            do frame(); while (Time.time < end && !Stopped);
        }

        // the pointer goes to the screen point over 'from', the button is held to the point over 'to', and the pointer rests at the centre again
        static void Press(int button, Vector3 from, Vector3 to, Action frame)
        {
            Vector3 start = Camera.main.WorldToScreenPoint(from), end = Camera.main.WorldToScreenPoint(to);
            Input.mousePosition = start;
            Input.buttonDown[button] = true;
            frame();
            for (int step = 1; step <= 4 && (start - end).sqrMagnitude > 0; step++)
            {
                Input.mousePosition = Vector3.Lerp(start, end, step / 4f);
                frame();
            }
            Input.buttonUp[button] = true;
            frame();
            Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2);
        }

        /// The main camera's view as text, a cell a world unit: the first two letters of the top-most visible sprite's name,
        /// upper case for a light tint, lower case for a dark one.
        public static string Show()
        {
            Camera camera = Camera.main;
            Vector3 center = camera.transform.position;
            float halfWidth = camera.orthographicSize * camera.aspect, halfHeight = camera.orthographicSize;
            int left = Mathf.RoundToInt(center.x - halfWidth), right = Mathf.RoundToInt(center.x + halfWidth);
            int bottom = Mathf.RoundToInt(center.y - halfHeight), top = Mathf.RoundToInt(center.y + halfHeight);
            Dictionary<(int, int), SpriteRenderer> cells = new Dictionary<(int, int), SpriteRenderer>();
            foreach (SpriteRenderer renderer in Object.FindObjectsOfType<SpriteRenderer>())
            {
                if (renderer.sprite == null || renderer.color.a <= 0 || (camera.cullingMask & (1 << renderer.gameObject.layer)) == 0) continue;
                Vector3 at = renderer.transform.position;
                (int, int) cell = (Mathf.RoundToInt(at.x), Mathf.RoundToInt(at.y));
                if (!cells.TryGetValue(cell, out SpriteRenderer below) || below.sortingOrder <= renderer.sortingOrder) cells[cell] = renderer;
            }
            StringBuilder text = new StringBuilder();
            for (int y = top; y >= bottom; y--)
            {
                text.Append($"{y,4} ");
                for (int x = left; x <= right; x++)
                {
                    string letters = "  ";
                    if (cells.TryGetValue((x, y), out SpriteRenderer renderer))
                    {
                        Color tint = renderer.color;
                        letters = (renderer.sprite.name + "  ").Substring(0, 2);
                        letters = 0.3f * tint.r + 0.6f * tint.g + 0.1f * tint.b >= 0.5f ? letters.ToUpper() : letters.ToLower();
                    }
                    text.Append(letters).Append(' ');
                }
                text.AppendLine();
            }
            text.Append("     ");
            for (int x = left; x <= right; x++) text.Append($"{x,-3}");
            return text.AppendLine().ToString();
        }
    }
}
