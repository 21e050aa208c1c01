// Stand-in for the phone that Unity runs the game on: one player loop with its own objects,
// PlayerPrefs, keys, time, log and network state. Several devices run in one process; Unity's
// statics answer for Device.Current, the device whose frame or call is running.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Device
    {
        private static readonly Dictionary<Type, object> _shared = new Dictionary<Type, object>();

        public static Device Current { get; private set; }

        public readonly string Name;
        public readonly List<string> Log = new List<string>();
        public readonly Dictionary<string, object> Prefs = new Dictionary<string, object>();
        public readonly List<GameObject> Objects = new List<GameObject>();
        public bool HasQuit;
        public int Scene;

        internal readonly HashSet<KeyCode> Keys = new HashSet<KeyCode>();
        internal int FrameCount;

        private readonly Queue<Action> _posts = new Queue<Action>();
        private readonly List<Tuple<float, MonoBehaviour, string>> _invokes = new List<Tuple<float, MonoBehaviour, string>>();
        private readonly Dictionary<Type, object> _state = new Dictionary<Type, object>();

        public Device(string name)
        {
            Name = name;
        }

        /// <summary>Forgets the process-wide services (matchmaker, relay, cloud) of earlier devices.</summary>
        public static void NewWorld()
        {
            _shared.Clear();
        }

        internal static T Shared<T>() where T : new()
        {
            return Lookup<T>(_shared);
        }

        internal T Get<T>() where T : new()
        {
            return Lookup<T>(_state);
        }

        private static T Lookup<T>(Dictionary<Type, object> store) where T : new()
        {
            object value;
            if (!store.TryGetValue(typeof(T), out value))
            {
                store[typeof(T)] = value = new T();
            }
            return (T)value;
        }

        public void Run(Action action)
        {
            Device previous = Current;
            Current = this;
            try
            {
                action();
            }
            finally
            {
                Current = previous;
            }
        }

        /// <summary>Queues work for this device's next frame, as a network packet arrives.</summary>
        internal void Post(Action action)
        {
            _posts.Enqueue(action);
        }

        public void PressKey(KeyCode key)
        {
            Keys.Add(key);
        }

        public GameObject Find(string name)
        {
            return Objects.FirstOrDefault(o => o.name == name);
        }

        public void Frame()
        {
            Run(() =>
            {
                for (int n = _posts.Count; n > 0; n--)
                {
                    Guard(_posts.Dequeue());
                }
                // Each step runs once per Frame here; in Unity, FixedUpdate follows the fixed
                // timestep and may run zero or several times in one frame.
                foreach (string step in new[] { "FixedUpdate", "Update", "LateUpdate" })
                {
                    foreach (MonoBehaviour behaviour in Live())
                    {
                        if (!behaviour.Started)
                        {
                            behaviour.Started = true;
                            Call(behaviour, "Start");
                        }
                        Call(behaviour, step);
                    }
                }
                FrameCount++;
                foreach (Tuple<float, MonoBehaviour, string> due in _invokes.Where(i => i.Item1 <= Time.time).ToList())
                {
                    _invokes.Remove(due);
                    Call(due.Item2, due.Item3);
                }
                Keys.Clear();
            });
        }

        /// <summary>Calls a method by name on every live behaviour, as Unity's SendMessage does.</summary>
        internal void Broadcast(string method, params object[] args)
        {
            // Unlike GameObject.SendMessage, which reaches only one object's components and by
            // default logs an error when none has the method, this reaches every enabled behaviour
            // on every active object and says nothing when none answers.
            foreach (MonoBehaviour behaviour in Live())
            {
                Call(behaviour, method, args);
            }
        }

        internal void Schedule(float delay, MonoBehaviour target, string method)
        {
            _invokes.Add(Tuple.Create(Time.time + delay, target, method));
        }

        internal void Unschedule(MonoBehaviour target, string method)
        {
            _invokes.RemoveAll(i => i.Item2 == target && i.Item3 == method);
        }

        internal IEnumerable<T> Active<T>()
        {
            return Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToList();
        }

        private IEnumerable<MonoBehaviour> Live()
        {
            return Active<MonoBehaviour>().Where(b => b.enabled).ToList();
        }

        internal static void Call(object target, string method, params object[] args)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo info = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
                if (info != null)
                {
                    Guard(() => info.Invoke(target, args));
                    return;
                }
            }
        }

        /// <summary>An exception in a script is logged and the loop goes on, as in Unity.</summary>
        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Debug.LogError(cause.GetType().Name + ": " + cause.Message + "\n" + cause.StackTrace);
            }
        }
    }
}
