// Stand-in for Unity's scene management: scenes are registered by the host and loaded at frame end.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        /// <summary>
        /// Single is the only mode here, unlike Unity, which also offers Additive.
        /// </summary>
        Single = 0
    }

    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }

        public int buildIndex { get; }

        public GameObject[] GetRootGameObjects()
        {
            return new List<GameObject>(Engine.Roots()).ToArray();
        }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return Engine.activeScene;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (Engine.scenes.Exists(s => s.index == sceneBuildIndex))
            {
                Engine.pendingScene = sceneBuildIndex;
            }
            else
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded");
            }
        }

        public static void LoadScene(string sceneName)
        {
            var scene = Engine.scenes.Find(s => s.name == sceneName);
            if (scene.name == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded");
                return;
            }
            Engine.pendingScene = scene.index;
        }

        internal static void RaiseLoaded(Scene scene)
        {
            if (sceneLoaded == null)
            {
                return;
            }
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
            {
                try
                {
                    handler(scene, LoadSceneMode.Single);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }
}
