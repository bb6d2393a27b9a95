// Stand-in for Unity's animator, renderers, particles, terrain data, cursor, key codes and sprites: only the members the scripts and the host call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private List<(string method, float due)> pending = new List<(string, float)>();
        private float clock;
        private (string boolName, float seconds, string methodName)[] events = Array.Empty<(string, float, string)>();

        public void AddEvent(string boolName, float seconds, string methodName)
        {
            var list = new List<(string, float, string)>(events);
            list.Add((boolName, seconds, methodName));
            events = list.ToArray();
        }

        public void SetBool(string name, bool value)
        {
            bool old = bools.TryGetValue(name, out bool previous) && previous;
            bools[name] = value;
            if (value && !old)
            {
                foreach (var e in events)
                {
                    if (e.boolName == name)
                    {
                        pending.Add((e.methodName, clock + e.seconds));
                    }
                }
            }
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        internal static void StepAll()
        {
            foreach (Animator animator in Engine.LiveComponents<Animator>())
            {
                if (animator && animator.enabled && animator.gameObject.activeInHierarchy)
                {
                    animator.Advance(Time.deltaTime);
                }
            }
        }

        private void Advance(float deltaTime)
        {
            clock += deltaTime;
            if (pending.Count == 0)
            {
                return;
            }
            var due = new List<string>();
            for (int i = 0; i < pending.Count; i++)
            {
                if (pending[i].due <= clock + 1e-4f)
                {
                    due.Add(pending[i].method);
                    pending.RemoveAt(i);
                    i--;
                }
            }
            foreach (string method in due)
            {
                if (!this)
                {
                    return;
                }
                Engine.SendToObject(gameObject, method, null);
            }
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material()
        {
        }

        /// <summary>
        /// Copies only the colour and name, unlike Unity, where a copied material takes every
        /// shader property of its source.
        /// </summary>
        public Material(Material source)
        {
            color = source.color;
            name = source.name;
        }
    }

    public class Renderer : Component
    {
        private Material ownMaterial;

        public Material material
        {
            // A first read gives a new plain white material, unlike Unity, which returns an
            // instance copied from the renderer's shared material.
            get => ownMaterial ??= new Material();
            set => ownMaterial = value;
        }

        internal override void AfterClone(Component original, Func<object, object> remap)
        {
            if (ownMaterial != null)
            {
                ownMaterial = new Material(ownMaterial);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        private float mainDuration = 5f;

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float duration
            {
                get => system.mainDuration;
                set => system.mainDuration = value;
            }
        }

        public MainModule main => new MainModule(this);
    }

    public struct TreeInstance
    {
        public Vector3 position;
        public int prototypeIndex;
    }

    public class TerrainData : Object
    {
        public TreeInstance[] treeInstances = Array.Empty<TreeInstance>();
        public Vector3 size = new Vector3(1000f, 600f, 1000f);
    }

    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        /// <summary>
        /// Only stores the value; unlike Unity, setting Locked neither hides nor centres a pointer.
        /// </summary>
        public static CursorLockMode lockState { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        KeypadEnter = 271,
        LeftShift = 304
    }
}
