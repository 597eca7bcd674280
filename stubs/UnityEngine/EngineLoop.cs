// Stand-in for the Unity player loop, which the host and the tests run: a frame advances time,
// makes the pending input this frame's, calls Update on every enabled behaviour in creation order,
// then OnGUI once per GUI event (Layout, each queued mouse or wheel event, Repaint), and ends by
// destroying what Object.Destroy asked for. Also quitting, loading a scene and a reset for tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<Event> QueuedEvents = new List<Event>();
        private static Vector2 _mouse;

        /// <summary>What the last Repaint showed, in drawing order.</summary>
        public static IReadOnlyList<ShownLabel> Labels { get; private set; } = new List<ShownLabel>();
        /// <summary>Exceptions that escaped an Update or OnGUI; Unity logs them and goes on.</summary>
        public static List<Exception> Errors { get; } = new List<Exception>();

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;
            Keyboard.current.Step();
            Mouse.current.Step();
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.enabled && b.gameObject != null)
                {
                    Invoke(b, "Update");
                }
            }
            var events = new List<Event> { new Event(EventType.Layout, _mouse, Vector2.zero) };
            events.AddRange(QueuedEvents);
            QueuedEvents.Clear();
            events.Add(new Event(EventType.Repaint, _mouse, Vector2.zero));
            foreach (Event e in events)
            {
                Event.current = e;
                if (e.type == EventType.Repaint)
                {
                    GUI.Recording.Clear();
                }
                foreach (MonoBehaviour b in Behaviours())
                {
                    if (b.enabled)
                    {
                        GUI.ResetFrame();
                        Invoke(b, "OnGUI");
                    }
                }
            }
            Labels = GUI.Recording.ToList();
            Object.FlushDestroyed();
        }

        /// <summary>A left click at a GUI point (pixels from the top left): the GUI sees the press
        /// and the release, and the mouse device's button is down for the frame, as in the game.</summary>
        public static void Click(float x, float y)
        {
            Drag(x, y, x, y);
        }

        public static void Drag(float x1, float y1, float x2, float y2)
        {
            _mouse = new Vector2(x2, y2);
            QueuedEvents.Add(new Event(EventType.MouseDown, new Vector2(x1, y1), Vector2.zero));
            if (x1 != x2 || y1 != y2)
            {
                QueuedEvents.Add(new Event(EventType.MouseDrag, _mouse, _mouse - new Vector2(x1, y1)));
            }
            QueuedEvents.Add(new Event(EventType.MouseUp, _mouse, Vector2.zero));
            Mouse.current.Click(true);
        }

        public static void Wheel(float x, float y, float dy)
        {
            _mouse = new Vector2(x, y);
            QueuedEvents.Add(new Event(EventType.ScrollWheel, _mouse, new Vector2(0f, dy)));
            Mouse.current.Scroll(dy);
        }

        /// <summary>Raises Application.quitting, then OnApplicationQuit on every behaviour.</summary>
        public static void Quit()
        {
            Application.RaiseQuitting();
            foreach (MonoBehaviour b in Behaviours())
            {
                Invoke(b, "OnApplicationQuit");
            }
        }

        /// <summary>Destroys every root object not kept with DontDestroyOnLoad, then raises sceneLoaded.</summary>
        public static void LoadScene(string name)
        {
            foreach (Transform t in Object.Live.OfType<Transform>().Where(t => t.parent == null && !t.gameObject.KeepOnLoad).ToArray())
            {
                Object.Destroy(t.gameObject);
            }
            Object.FlushDestroyed();
            SceneManager.RaiseLoaded(name);
        }

        /// <summary>A fresh engine for the next test: no objects, time 0, no input, no handlers.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Object.Live.OfType<GameObject>().ToArray())
            {
                Object.Destroy(go);
            }
            Object.FlushDestroyed();
            Object.Live.Clear();
            Time.unscaledTime = 0f;
            Time.unscaledDeltaTime = 0f;
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            QueuedEvents.Clear();
            Labels = new List<ShownLabel>();
            Errors.Clear();
            Application.ClearHandlers();
            SceneManager.ClearHandlers();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        private static MonoBehaviour[] Behaviours() => Object.Live.OfType<MonoBehaviour>().ToArray();

        /// <summary>Calls a Unity message by name, private or public, declared on the type or a base.</summary>
        internal static void Invoke(Component target, string message)
        {
            Type type = target.GetType();
            if (!Methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Methods[(type, message)] = method;
            }
            if (method == null || target.IsDestroyed)
            {
                return;
            }
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Errors.Add(e.InnerException);
                Console.Error.WriteLine("[Error  : Unity] " + message + " of " + type.Name + ": " + e.InnerException);
            }
        }
    }
}
