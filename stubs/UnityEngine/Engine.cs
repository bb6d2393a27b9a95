// Stand-in for Unity's player loop: object registry, messages, frames, cloning, scenes and prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<(int index, string name, Action build)> scenes = new List<(int, string, Action)>();
        internal static readonly List<(string path, GameObject root)> prefabs = new List<(string, GameObject)>();
        internal static Scene activeScene;
        internal static int building;
        internal static bool buildingPrefab;
        internal static int pendingScene = -1;
        internal static bool quitRequested;
        private static readonly List<(Object obj, float due)> destroys = new List<(Object, float)>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static bool Messaging => building == 0;

        internal static void Register(GameObject go)
        {
            if (buildingPrefab)
            {
                go.isAsset = true;
            }
            else
            {
                objects.Add(go);
            }
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.SetOwner(go);
            go.components.Add(c);
            if (!go.isAsset)
            {
                components.Add(c);
            }
        }

        internal static List<T> LiveComponents<T>()
        {
            var result = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    result.Add(t);
                }
            }
            return result;
        }

        internal static IEnumerable<GameObject> Roots()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentTransform == null)
                {
                    yield return go;
                }
            }
        }

        internal static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parentTransform; t != null; t = t.parentTransform)
            {
                path = t.name + "/" + path;
            }
            return path;
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            var result = new List<GameObject>();
            var stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                result.Add(t.gameObject);
                for (int i = t.children.Count - 1; i >= 0; i--)
                {
                    stack.Push(t.children[i]);
                }
            }
            return result;
        }

        private static List<Component> SubtreeComponents(GameObject root)
        {
            var result = new List<Component>();
            foreach (GameObject go in Subtree(root))
            {
                result.AddRange(go.components);
            }
            return result;
        }

        private static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract)
                    {
                        found = m;
                        break;
                    }
                }
            }
            methods[(type, name)] = found;
            return found;
        }

        internal static void Send(Component target, string message, object arg = null)
        {
            if (target is null || target.destroyed)
            {
                return;
            }
            MethodInfo m = Method(target.GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
            catch (ArgumentException e)
            {
                Debug.LogError(e);
            }
        }

        internal static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (Component c in go.components.ToArray())
            {
                Send(c, message, arg);
            }
        }

        internal static void Activate(IEnumerable<Component> list)
        {
            foreach (Component c in list)
            {
                if (c.destroyed || c.gameObject.isAsset || !c.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (!c.awoken)
                {
                    c.awoken = true;
                    Send(c, "Awake");
                }
                if (!c.destroyed && !c.enabledSent && c.ShouldRun && c.gameObject.activeInHierarchy)
                {
                    c.enabledSent = true;
                    Send(c, "OnEnable");
                }
            }
        }

        private static void Deactivate(IEnumerable<Component> list)
        {
            foreach (Component c in list)
            {
                if (c.enabledSent)
                {
                    c.enabledSent = false;
                    Send(c, "OnDisable");
                }
            }
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            if (!Messaging || go.isAsset || go.destroyed)
            {
                return;
            }
            bool now = go.activeInHierarchy;
            if (now && !was)
            {
                Activate(SubtreeComponents(go));
            }
            else if (was && !now)
            {
                Deactivate(SubtreeComponents(go));
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!Messaging || b.gameObject == null || b.gameObject.isAsset || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.enabled)
            {
                Activate(new Component[] { b });
            }
            else
            {
                Deactivate(new Component[] { b });
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            try
            {
                co.done = !co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                co.done = true;
                return;
            }
            // Only WaitForSeconds delays a coroutine here; any other yielded value, a nested
            // coroutine included, resumes it on the next frame, whereas Unity waits for a yielded
            // coroutine or IEnumerator to finish.
            co.resumeAt = Time.time + (co.routine.Current is WaitForSeconds w ? w.seconds : 0f);
        }

        private static void StepCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                if (Time.time + 1e-4f >= co.resumeAt)
                {
                    Advance(co);
                }
            }
            coroutines.RemoveAll(co => co.done);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (!(obj is null) && !obj.destroyed)
            {
                destroys.Add((obj, Time.time + delay));
            }
        }

        private static void RunDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = destroys.FindAll(d => d.due <= Time.time + 1e-4f);
                if (due.Count == 0)
                {
                    return;
                }
                destroys.RemoveAll(d => d.due <= Time.time + 1e-4f);
                foreach (var d in due)
                {
                    DestroyNow(d.obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            // A Transform matches neither branch below, so destroying one does nothing here; Unity
            // logs an error instead.
            if (obj is GameObject go)
            {
                // Prefab assets are kept without any message here; Unity refuses to destroy assets
                // and logs an error.
                if (go.isAsset)
                {
                    return;
                }
                List<Component> all = SubtreeComponents(go);
                Deactivate(all);
                foreach (Component c in all)
                {
                    if (c.awoken)
                    {
                        Send(c, "OnDestroy");
                    }
                }
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
                foreach (GameObject g in Subtree(go))
                {
                    g.destroyed = true;
                    objects.Remove(g);
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                        components.Remove(c);
                    }
                }
            }
            else if (obj is Component c && !(c is Transform))
            {
                Deactivate(new[] { c });
                if (c.awoken)
                {
                    Send(c, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                components.Remove(c);
            }
        }

        internal static void Step()
        {
            Component[] all = components.ToArray();
            foreach (Component c in all)
            {
                if (c is MonoBehaviour && !c.started && c.awoken && Runs(c))
                {
                    c.started = true;
                    Send(c, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, and each frame adds a fixed 0.02 s to
            // Time.time, so a 1 s WaitForSeconds resumes 50 frames later; Unity runs FixedUpdate
            // zero or more times per frame, depending on the time that has passed.
            Phase(all, "FixedUpdate");
            Guard(Physics.Step);
            Guard(NavMeshAgent.StepAll);
            // Animators advance before Update here; Unity's default Animator update comes after
            // Update and coroutines, just before LateUpdate.
            Guard(Animator.StepAll);
            Phase(all, "Update");
            StepCoroutines();
            Phase(all, "LateUpdate");
            RunDestroys();
            Time.frameCount++;
            Time.time = (float)(Time.frameCount * 0.02);
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                LoadNow(index);
            }
            Input.EndFrame();
        }

        private static void Guard(Action step)
        {
            try
            {
                step();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        private static bool Runs(Component c)
        {
            return !c.destroyed && c.ShouldRun && c.gameObject.activeInHierarchy;
        }

        private static void Phase(Component[] all, string message)
        {
            foreach (Component c in all)
            {
                if (c.started && Runs(c))
                {
                    Send(c, message);
                }
            }
        }

        internal static void LoadNow(int index)
        {
            var scene = scenes.Find(s => s.index == index);
            if (scene.build == null)
            {
                Debug.LogError("Scene " + index + " is not registered");
                return;
            }
            for (int pass = 0; pass < 10; pass++)
            {
                List<GameObject> doomed = new List<GameObject>(Roots()).FindAll(root => !root.keepOnLoad);
                if (doomed.Count == 0)
                {
                    break;
                }
                doomed.ForEach(DestroyNow);
            }
            activeScene = new Scene(scene.name, scene.index);
            int from = components.Count;
            building++;
            try
            {
                scene.build();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                building--;
            }
            Activate(components.GetRange(from, components.Count - from));
            SceneManager.RaiseLoaded(activeScene);
        }

        internal static GameObject BuildPrefab(string path, Func<GameObject> build)
        {
            bool was = buildingPrefab;
            buildingPrefab = true;
            building++;
            GameObject root;
            try
            {
                root = build();
            }
            finally
            {
                building--;
                buildingPrefab = was;
            }
            path = NormalizePath(path);
            prefabs.Add((path, root));
            return root;
        }

        internal static string NormalizePath(string path)
        {
            path = path.Replace('\\', '/');
            while (path.Contains("//"))
            {
                path = path.Replace("//", "/");
            }
            return path.Trim('/');
        }

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original is null || original.destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                throw new ArgumentException("Cannot instantiate " + original.GetType().Name);
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            int from = components.Count;
            building++;
            GameObject clone;
            try
            {
                clone = CopyObject(source, map, pairs);
                clone.name = source.name + "(Clone)";
                Func<object, object> remap = value => Remap(value, map);
                foreach (var (a, b) in pairs)
                {
                    CopyFields(a, b, remap);
                }
                foreach (var (a, b) in pairs)
                {
                    b.AfterClone(a, remap);
                }
                Transform t = clone.transform;
                if (position.HasValue)
                {
                    t.localPosition = position.Value;
                    t.localRotation = rotation.Value;
                    if (parent != null)
                    {
                        t.SetParent(parent, true);
                    }
                }
                else if (parent != null)
                {
                    t.SetParent(parent, false);
                }
                else
                {
                    t.localPosition = source.transform.position;
                    t.localRotation = source.transform.rotation;
                }
            }
            finally
            {
                building--;
            }
            if (Messaging && !clone.isAsset)
            {
                Activate(components.GetRange(from, components.Count - from));
            }
            return original is GameObject ? clone : (Object)map[original];
        }

        private static GameObject CopyObject(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            if (!source.activeSelf)
            {
                go.SetActive(false);
            }
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(go, copy);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).SetEnabledSilently(b.enabled);
                }
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyObject(child.gameObject, map, pairs);
                childCopy.transform.parentTransform = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        private static bool IsCore(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        private static void CopyFields(object from, object to, Func<object, object> remap)
        {
            Assembly stubs = typeof(Engine).Assembly;
            for (Type t = from.GetType(); t != null && t != typeof(object) && !IsCore(t); t = t.BaseType)
            {
                bool all = t.Assembly == stubs;
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (all || f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(SerializeField)))
                    {
                        if (!f.IsInitOnly || all)
                        {
                            f.SetValue(to, remap(f.GetValue(from)));
                        }
                    }
                }
            }
        }

        private static object Remap(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                // Delegates become null in the clone here, whereas Unity leaves a field it does
                // not serialize at the value the new instance was constructed with.
                case Delegate _:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object copy) ? copy : o;
                case UnityEventBase e:
                    return e.CloneWith(v => Remap(v, map));
                case Array array:
                    var newArray = (Array)array.Clone();
                    if (!array.GetType().GetElementType().IsPrimitive)
                    {
                        for (int i = 0; i < array.Length; i++)
                        {
                            newArray.SetValue(Remap(array.GetValue(i), map), i);
                        }
                    }
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(Remap(item, map));
                    }
                    return newList;
                // Unity does not serialize dictionaries, so a Unity clone keeps its own
                // constructed value; here the original's entries are copied, with their values
                // remapped.
                case IDictionary dict when value.GetType().IsGenericType:
                    var newDict = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry entry in dict)
                    {
                        newDict[entry.Key] = Remap(entry.Value, map);
                    }
                    return newDict;
                default:
                    // Instances of plain classes are returned as they are, so the original and the
                    // clone share one object; Unity gives the clone its own copy of a serializable
                    // class.
                    return value;
            }
        }
    }
}
