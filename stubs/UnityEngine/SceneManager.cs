// Stand-in for UnityEngine.SceneManagement and AsyncOperation (Unity is absent): named scenes whose content the host builds, async loads over frames.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_completed;
        internal float m_progress;
        internal bool m_done;

        public bool allowSceneActivation = true;
        /// <summary>
        /// Ignored in this stub, where pending operations step in the order they were started;
        /// Unity uses priority to order queued async work.
        /// </summary>
        public int priority;

        public bool isDone
        {
            get { return m_done; }
        }

        public float progress
        {
            get { return m_progress; }
        }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_done)
                {
                    value(this);
                }
                else
                {
                    m_completed += value;
                }
            }
            remove { m_completed -= value; }
        }

        internal void Complete()
        {
            m_progress = 1.0f;
            m_done = true;
            if (m_completed != null)
            {
                m_completed(this);
            }
        }

        internal static AsyncOperation Done()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene
    {
        internal int m_handle;

        public int handle
        {
            get { return m_handle; }
        }

        public string name
        {
            get { return SceneManager.Info(this) != null ? SceneManager.Info(this).name : null; }
        }

        public bool isLoaded
        {
            get { return SceneManager.Info(this) != null && SceneManager.Info(this).loaded; }
        }

        public int buildIndex
        {
            // Counts scenes in the order this stub created them, so the Boot scene is 0 and a
            // reloaded scene gets a new, higher index; Unity takes the index from the build
            // settings.
            get { return m_handle - 1; }
        }

        public bool IsValid()
        {
            return SceneManager.Info(this) != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            Scene self = this;
            return EngineLoop.AllObjects().OfType<GameObject>().Where(g => g.transform.parent == null && g.m_scene == self).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.m_handle == b.m_handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_handle != b.m_handle; }
        public override bool Equals(object other) { return other is Scene && ((Scene)other).m_handle == m_handle; }
        public override int GetHashCode() { return m_handle; }
    }

    public static class SceneManager
    {
        internal class SceneInfo
        {
            public string name;
            public bool loaded;
        }

        private const string BOOT_SCENE = "Boot";
        private const string DONT_DESTROY_SCENE = "DontDestroyOnLoad";
        /// <summary>Frames a load takes to reach 0.9 progress.</summary>
        public static int framesToLoad = 3;

        private static readonly List<SceneInfo> s_scenes = new List<SceneInfo>();
        private static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        private static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();
        private static readonly Dictionary<AsyncOperation, Action> s_steps = new Dictionary<AsyncOperation, Action>();
        private static Scene s_active;
        private static Scene? s_building;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;

        static SceneManager()
        {
            s_active = Create(BOOT_SCENE);
        }

        /// <summary>The host says what a scene holds: build runs when the scene loads, its new objects going into it.</summary>
        public static void SetSceneContent(string sceneName, Action build)
        {
            s_builders[sceneName] = build;
        }

        private static Scene Create(string name)
        {
            s_scenes.Add(new SceneInfo { name = name, loaded = true });
            return new Scene { m_handle = s_scenes.Count };
        }

        internal static SceneInfo Info(Scene scene)
        {
            return scene.m_handle >= 1 && scene.m_handle <= s_scenes.Count ? s_scenes[scene.m_handle - 1] : null;
        }

        internal static Scene SceneForNewObjects()
        {
            return s_building ?? s_active;
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            Scene ddol = GetSceneByName(DONT_DESTROY_SCENE);
            if (!ddol.IsValid())
            {
                ddol = Create(DONT_DESTROY_SCENE);
            }
            root.m_scene = ddol;
        }

        public static int sceneCount
        {
            get { return s_scenes.Count(s => s.loaded && s.name != DONT_DESTROY_SCENE); }
        }

        public static Scene GetActiveScene()
        {
            return s_active;
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            s_active = scene;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            for (int i = s_scenes.Count - 1; i >= 0; i--)
            {
                if (s_scenes[i].name == name && s_scenes[i].loaded)
                {
                    return new Scene { m_handle = i + 1 };
                }
            }
            return new Scene();
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene { m_handle = s_scenes.FindIndex(s => s == s_scenes.Where(x => x.loaded && x.name != DONT_DESTROY_SCENE).ElementAt(index)) + 1 };
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Loads at once, within this call, where Unity completes a LoadScene in the next
            // frame. Any name is accepted, and a name with no registered content gives an empty
            // scene; Unity logs an error for a scene not in the build settings.
            Scene scene = BuildScene(sceneName, mode);
            if (mode == LoadSceneMode.Single)
            {
                s_active = scene;
            }
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            AsyncOperation op = new AsyncOperation();
            int frames = 0;
            s_steps[op] = () =>
            {
                frames++;
                op.m_progress = Mathf.Min(0.9f, 0.9f * frames / Mathf.Max(1, framesToLoad));
                if (op.m_progress >= 0.9f && op.allowSceneActivation && frames > framesToLoad)
                {
                    Scene scene = BuildScene(sceneName, mode);
                    if (mode == LoadSceneMode.Single)
                    {
                        s_active = scene;
                    }
                    op.Complete();
                }
            };
            s_operations.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            AsyncOperation op = new AsyncOperation();
            s_steps[op] = () =>
            {
                // Unloads even the only loaded scene and leaves no active scene, whereas Unity
                // refuses to unload the last loaded scene.
                Unload(scene);
                op.Complete();
            };
            s_operations.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        private static Scene BuildScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneInfo info in s_scenes.Where(s => s.loaded && s.name != DONT_DESTROY_SCENE).ToArray())
                {
                    Unload(new Scene { m_handle = s_scenes.IndexOf(info) + 1 });
                }
            }
            Scene scene = Create(sceneName);
            Action build;
            if (s_builders.TryGetValue(sceneName, out build))
            {
                Scene? previous = s_building;
                s_building = scene;
                try
                {
                    build();
                }
                finally
                {
                    s_building = previous;
                }
            }
            if (sceneLoaded != null)
            {
                sceneLoaded(scene, mode);
            }
            return scene;
        }

        private static void Unload(Scene scene)
        {
            SceneInfo info = Info(scene);
            if (info == null || !info.loaded)
            {
                return;
            }
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                EngineLoop.DestroyNow(root);
            }
            info.loaded = false;
            if (s_active == scene)
            {
                SceneInfo next = s_scenes.LastOrDefault(s => s.loaded && s.name != DONT_DESTROY_SCENE);
                s_active = next == null ? new Scene() : new Scene { m_handle = s_scenes.IndexOf(next) + 1 };
            }
            if (sceneUnloaded != null)
            {
                sceneUnloaded(scene);
            }
        }

        /// <summary>Moves each pending operation one frame on.</summary>
        internal static void StepOperations()
        {
            foreach (AsyncOperation op in s_operations.ToArray())
            {
                s_steps[op]();
                if (op.isDone)
                {
                    s_operations.Remove(op);
                    s_steps.Remove(op);
                }
            }
        }
    }
}
