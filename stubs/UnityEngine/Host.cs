// Stand-in for Unity's time, input, logging, application, resources and the host's handle on the engine.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Time, Input, Debug, Application and Resources imitate Unity's static APIs over state held in
    /// Input and Engine. EngineHost lets the host register scenes and prefabs, step frames, feed
    /// keys and axes, and click, type into or hover UI objects found by name or path.
    /// </summary>
    public static class Time
    {
        /// <summary>
        /// This is always the fixed 0.02-second step, unlike Unity, where deltaTime is the measured
        /// length of the last frame.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;

        public static float fixedDeltaTime => 0.02f;

        public static float time { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        private static readonly HashSet<string> held = new HashSet<string>();
        private static HashSet<string> previous = new HashSet<string>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        internal static string Normalize(string key)
        {
            return key.Replace(" ", "").ToLowerInvariant();
        }

        internal static void SetKey(string key, bool down)
        {
            if (down)
            {
                held.Add(Normalize(key));
            }
            else
            {
                held.Remove(Normalize(key));
            }
        }

        internal static void SetAxis(string axis, float value)
        {
            axes[axis] = value;
        }

        internal static void EndFrame()
        {
            previous = new HashSet<string>(held);
            axes.Clear();
        }

        public static bool GetKey(string name)
        {
            // Any name is accepted after spaces are removed and it is lowercased, unlike Unity,
            // which throws an ArgumentException for an unknown key name.
            return held.Contains(Normalize(name));
        }

        public static bool GetKey(KeyCode key)
        {
            return GetKey(key.ToString());
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Down(key.ToString());
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey("mouse" + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return Down("mouse" + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            string k = "mouse" + button;
            return !held.Contains(k) && previous.Contains(k);
        }

        private static bool Down(string name)
        {
            string k = Normalize(name);
            return held.Contains(k) && !previous.Contains(k);
        }

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal":
                    // These values come straight from the keys without smoothing, unlike Unity's
                    // default axes, which also read the arrow keys and ramp gradually.
                    return (GetKey("d") ? 1f : 0f) - (GetKey("a") ? 1f : 0f);
                case "Vertical":
                    return (GetKey("w") ? 1f : 0f) - (GetKey("s") ? 1f : 0f);
                default:
                    // An axis that was not set gives 0 here, unlike Unity, which throws an
                    // ArgumentException for an axis not set up in the Input Manager.
                    return axes.TryGetValue(axisName, out float value) ? value : 0f;
            }
        }

        public static float GetAxisRaw(string axisName)
        {
            return GetAxis(axisName);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            EngineHost.Log?.Invoke(message?.ToString() ?? "Null");
        }

        public static void LogWarning(object message)
        {
            EngineHost.Log?.Invoke("Warning: " + message);
        }

        public static void LogError(object message)
        {
            EngineHost.Log?.Invoke("Error: " + message);
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            // Only a flag is set, which the host reads through EngineHost.QuitRequested, unlike
            // Unity, where Quit shuts the player down.
            Engine.quitRequested = true;
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            path = Engine.NormalizePath(path);
            foreach (var (p, root) in Engine.prefabs)
            {
                if (p == path && Pick<T>(root) is T found)
                {
                    return found;
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = Engine.NormalizePath(path);
            var result = new List<T>();
            foreach (var (p, root) in Engine.prefabs)
            {
                int slash = p.LastIndexOf('/');
                if ((slash < 0 ? "" : p.Substring(0, slash)) == path && Pick<T>(root) is T found)
                {
                    result.Add(found);
                }
            }
            return result.ToArray();
        }

        private static T Pick<T>(GameObject root) where T : Object
        {
            return root is T go ? go : root.GetComponent<T>();
        }
    }

    public static class EngineHost
    {
        public static Action<string> Log;

        public static bool QuitRequested => Engine.quitRequested;

        public static bool LoadPending => Engine.pendingScene >= 0;

        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            Engine.scenes.Add((buildIndex, name, build));
        }

        public static GameObject RegisterPrefab(string path, Func<GameObject> build)
        {
            return Engine.BuildPrefab(path, build);
        }

        public static void LoadFirstScene(int buildIndex)
        {
            Engine.LoadNow(buildIndex);
        }

        public static void Step()
        {
            Engine.Step();
        }

        public static void SetKey(string key, bool down)
        {
            Input.SetKey(key, down);
        }

        public static void SetAxis(string axis, float value)
        {
            Input.SetAxis(axis, value);
        }

        public static GameObject FindUI(string nameOrPath)
        {
            string path = nameOrPath.Trim('/');
            foreach (GameObject root in Engine.Roots())
            {
                foreach (GameObject go in Engine.Subtree(root))
                {
                    if (go.activeInHierarchy && (go.name == path || path.Contains('/') && ("/" + Engine.PathOf(go)).EndsWith("/" + path)))
                    {
                        return go;
                    }
                }
            }
            return null;
        }

        public static string Click(string name)
        {
            GameObject go = FindUI(name);
            Button button = go ? go.GetComponent<Button>() : null;
            if (!button)
            {
                return go ? name + " is not a button" : name + " not found";
            }
            if (!button.isActiveAndEnabled || !button.IsInteractable())
            {
                return name + " is not interactable";
            }
            return Guard(() => button.onClick.Invoke());
        }

        public static string Type(string name, string text)
        {
            GameObject go = FindUI(name);
            InputField field = go ? go.GetComponent<InputField>() : null;
            if (!field)
            {
                return go ? name + " is not an input field" : name + " not found";
            }
            if (!field.isActiveAndEnabled || !field.IsInteractable())
            {
                return name + " is not interactable";
            }
            return Guard(() => field.text = text);
        }

        public static string Hover(string name, bool enter)
        {
            GameObject go = FindUI(name);
            if (!go)
            {
                return name + " not found";
            }
            var data = new PointerEventData(EventSystem.current);
            foreach (Component c in go.components.ToArray())
            {
                if (enter && c is IPointerEnterHandler h)
                {
                    Guard(() => h.OnPointerEnter(data));
                }
                else if (!enter && c is IPointerExitHandler x)
                {
                    Guard(() => x.OnPointerExit(data));
                }
            }
            return null;
        }

        private static string Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return null;
        }
    }
}
