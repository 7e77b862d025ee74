// Stand-in of the Unity engine (UnityEngine): time, input, cameras, 2D physics, sprites, sound, settings and scenes,
// as the scripts call them. The sound device's stand-in prints a line for each sound or track played.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        None, A, D, E, Q, S, W, Minus, Plus, UpArrow, DownArrow, RightArrow, LeftArrow,
        Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, LeftControl, RightControl
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
        internal static readonly bool[] buttonDown = new bool[3], buttonUp = new bool[3];
        internal static float scroll;

        public static Vector3 mousePosition { get; internal set; } = new Vector3(Screen.width / 2, Screen.height / 2);

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetMouseButtonDown(int button) => buttonDown[button];
        public static bool GetMouseButtonUp(int button) => buttonUp[button];
        /// <summary>
        /// Every axis other than the scroll wheel reads 0 here. Unity returns that axis's input,
        /// and throws for a name not set up in its Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scroll : 0;

        internal static void EndFrame()
        {
            pressed.Clear();
            Array.Clear(buttonDown);
            Array.Clear(buttonUp);
            scroll = 0;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1600 by 900, where Unity reports the actual screen or window size,
        /// so every camera's aspect here is 16:9.
        /// </summary>
        public static int width => 1600;
        public static int height => 900;
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    /// An orthographic camera looking along +z.
    public class Camera : Component
    {
        public float orthographicSize = 5;
        public int cullingMask = -1;

        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(camera => camera.tag == "MainCamera");

        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position + new Vector3(
            (position.x / Screen.width * 2 - 1) * orthographicSize * aspect,
            (position.y / Screen.height * 2 - 1) * orthographicSize), new Vector3(0, 0, 1));

        public Vector3 WorldToScreenPoint(Vector3 position) => new Vector3(
            ((position.x - transform.position.x) / (orthographicSize * aspect) + 1) / 2 * Screen.width,
            ((position.y - transform.position.y) / orthographicSize + 1) / 2 * Screen.height);
    }

    public class BoxCollider2D : Component
    {
        public Vector2 size = Vector2.one;
    }

    public struct RaycastHit2D
    {
        public Transform transform { get; internal set; }
    }

    public static class Physics2D
    {
        /// The scripts cast along the camera's axis, which has no length in 2D: the cast meets the colliders over its origin.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            // Direction, distance, collider offset and rotation are ignored, and only box
            // colliders are found. The hits come unsorted, while Unity's RaycastAll sorts them by
            // distance.
            return Object.FindObjectsOfType<BoxCollider2D>().Where(box =>
            {
                Vector3 center = box.transform.position, scale = box.transform.lossyScale;
                return Math.Abs(origin.x - center.x) <= box.size.x * Math.Abs(scale.x) / 2 &&
                       Math.Abs(origin.y - center.y) <= box.size.y * Math.Abs(scale.y) / 2;
            }).Select(box => new RaycastHit2D { transform = box.transform }).ToArray();
        }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder, sortingLayerID;
        public string sortingLayerName = "Default";
        public bool flipX, flipY;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;

        public void Play() => Console.WriteLine("music: " + clip?.name);

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => Console.WriteLine("sound: " + clip?.name + " at " + position);
    }

    /// Kept in the key=value file named by the environment variable PLAYERPREFS, else in memory only.
    public static class PlayerPrefs
    {
        static readonly string file = Environment.GetEnvironmentVariable("PLAYERPREFS");
        static readonly Dictionary<string, string> values = file != null && File.Exists(file)
            ? File.ReadAllLines(file).Select(line => line.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1])
            : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out string value) ? value : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void SetString(string key, string value)
        {
            values[key] = value;
            // Every set rewrites the whole file, whereas Unity writes PlayerPrefs to disk on Save
            // or when the application quits.
            if (file != null) File.WriteAllLines(file, values.Select(pair => pair.Key + "=" + pair.Value));
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out Object asset) ? asset as T : null;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// Destroys the scene's objects but those kept on load; this program has only the scene it started with.
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject go in Player.scene.Where(go => !go.keptOnLoad && go.transform.parent == null)) Object.Destroy(go);
            Console.WriteLine("Scene \"" + sceneName + "\" is not part of this program: the player stops.");
            Player.Stopped = true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
    }
}
