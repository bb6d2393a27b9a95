// Stand-in for Unity's GameObject, Component, Behaviour and MonoBehaviour: only the members the scripts and the host call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A GameObject keeps its components in a list whose first entry is the Transform it creates,
    /// and passes registration, activation and enable changes to Engine. activeInHierarchy walks
    /// parent transforms up to the root, and the Find methods scan Engine's roots or its object
    /// list.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        internal bool keepOnLoad;
        private bool selfActive = true;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Engine.Register(this);
            Engine.Attach(this, new Transform());
        }

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public bool activeSelf => selfActive;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentTransform)
                {
                    if (!t.gameObject.selfActive)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            selfActive = value;
            Engine.ActiveChanged(this, was);
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    result.Add(t);
                }
            }
            return result.ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            Engine.Attach(this, c);
            if (Engine.Messaging && !isAsset && activeInHierarchy)
            {
                Engine.Activate(new Component[] { c });
            }
            return c;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in Engine.Roots())
                {
                    if (root.name != first)
                    {
                        continue;
                    }
                    Transform t = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
                return null;
            }
            foreach (GameObject go in Engine.objects)
            {
                if (go.name == name && !go.destroyed && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty result here, unlike Unity, which throws a
            // UnityException.
            var result = new List<GameObject>();
            foreach (GameObject go in Engine.objects)
            {
                if (go.tag == tag && !go.destroyed && go.activeInHierarchy)
                {
                    result.Add(go);
                }
            }
            return result.ToArray();
        }
    }

    public class Component : Object
    {
        private GameObject owner;
        internal bool awoken;
        internal bool enabledSent;
        internal bool started;

        public GameObject gameObject => owner;

        public Transform transform => owner.transform;

        public override string name
        {
            get => owner.name;
            set => owner.name = value;
        }

        internal void SetOwner(GameObject go)
        {
            owner = go;
        }

        internal virtual bool ShouldRun => true;

        internal virtual void AfterClone(Component original, Func<object, object> remap)
        {
        }

        public bool CompareTag(string tag)
        {
            return owner.tag == tag;
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return owner.GetComponents<T>();
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;

        internal override bool ShouldRun => isEnabled;

        internal void SetEnabledSilently(bool value)
        {
            isEnabled = value;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal float resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
