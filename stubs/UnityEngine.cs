// Stand-in for the Unity engine (UnityEngine and UnityEngine.SceneManagement): the members the
// game's scripts call, run by the player loop in Device.cs. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum KeyCode { Escape }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type Required;

        public RequireComponent(Type requiredComponent)
        {
            Required = requiredComponent;
        }
    }

    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Unity's operator also gives false for a destroyed object. This one only tests for a null
        /// reference.
        /// </summary>
        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null);
        }

        public static T FindObjectOfType<T>()
        {
            return Device.Current.Active<T>().FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new RectTransform();
            Attach(transform);
            Device.Current.Objects.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get; private set; }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            _active = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.Required) == null)
                {
                    AddComponent(required.Required);
                }
            }
            Component component = (Component)Activator.CreateInstance(type);
            Attach(component);
            Device.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return GetComponents<T>().FirstOrDefault();
        }

        public Component GetComponent(Type type)
        {
            return _components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T[] GetComponents<T>()
        {
            return _components.OfType<T>().ToArray();
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition { get; set; }
        public Transform parent { get; set; }
    }

    /// <summary>Every object here is laid out on the canvas, so each transform is a RectTransform.</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;

        public void Invoke(string methodName, float time)
        {
            Device.Current.Schedule(time, this, methodName);
        }

        public void CancelInvoke(string methodName)
        {
            Device.Current.Unschedule(this, methodName);
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            _bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            return _bools.TryGetValue(name, out value) && value;
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            Debug.Log("(sound) " + clip.name);
        }
    }

    public class AsyncOperation { }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 left { get { return new Vector3(-1, 0, 0); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:0.###}, {1:0.###}, {2:0.###}, {3:0.###})", r, g, b, a);
        }
    }

    public static class ColorUtility
    {
        /// <summary>Reads #RGB, #RGBA, #RRGGBB or #RRGGBBAA; anything else fails and gives (0,0,0,0).</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color();
            // Unity also accepts color names such as red. Here any string without a leading #
            // fails.
            string hex = htmlString == null || !htmlString.StartsWith("#") ? "" : htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }
            uint value;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }
            if (hex.Length == 6)
            {
                value = value << 8 | 0xFF;
            }
            color = new Color((value >> 24) / 255f, (value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("error: ", message);
        }

        private static void Write(string kind, object message)
        {
            if (Device.Current != null)
            {
                Device.Current.Log.Add(kind + message);
            }
            else
            {
                Console.WriteLine(kind + message);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 seconds, unlike Unity's measured frame time. So time is the frame count
        /// times 0.02, and motion scaled by deltaTime moves the same amount every frame.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
        public static float time { get { return Device.Current.FrameCount * 0.02f; } }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Device.Current.Keys.Contains(key);
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            Device.Current.HasQuit = true;
        }
    }

    public static class PlayerPrefs
    {
        public static bool HasKey(string key)
        {
            return Device.Current.Prefs.ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            object value;
            return Device.Current.Prefs.TryGetValue(key, out value) && value is int ? (int)value : 0;
        }

        public static string GetString(string key)
        {
            object value;
            return Device.Current.Prefs.TryGetValue(key, out value) && value is string ? (string)value : "";
        }

        public static void SetInt(string key, int value)
        {
            Device.Current.Prefs[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Device.Current.Prefs[key] = value;
        }

        public static void DeleteKey(string key)
        {
            Device.Current.Prefs.Remove(key);
        }
    }

    /// <summary>Public fields are what Unity serializes, so System.Text.Json is asked to include fields.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json with these options also reads and writes public properties, which
        /// Unity's JsonUtility skips.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj)
        {
            return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), Options);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, Options);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { buildIndex = Device.Current.Scene };
        }

        /// <summary>Scenes are not built here: the device only notes the level it is on.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            Device.Current.Scene = sceneBuildIndex;
            Debug.Log("Scene " + sceneBuildIndex + " loaded");
            return new AsyncOperation();
        }
    }
}
