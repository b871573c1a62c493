// Stand-in for the Unity engine: scenes (SceneManager, Scene), Time and Application. The scenes
// are the ones the host registers with EngineHost.RegisterScene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        static int s_NextHandle;
        public readonly string Name;
        public readonly int BuildIndex;
        public readonly int Handle = ++s_NextHandle;
        public bool IsLoaded;
        public SceneData(string name, int buildIndex) { Name = name; BuildIndex = buildIndex; }
    }

    public struct Scene
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }
        public string name => m_Data?.Name;
        public bool isLoaded => m_Data != null && m_Data.IsLoaded;
        public bool IsValid() => m_Data != null;
        public static bool operator ==(Scene a, Scene b) => a.m_Data == b.m_Data;
        public static bool operator !=(Scene a, Scene b) => a.m_Data != b.m_Data;
        public override bool Equals(object obj) => obj is Scene s && s == this;
        public override int GetHashCode() => m_Data?.Handle ?? 0;
    }

    public static class SceneManager
    {
        internal static readonly SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad", -1) { IsLoaded = true };
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static SceneData s_Active;
        static SceneData s_Building;
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_Pending = new List<(string, LoadSceneMode, AsyncOperation)>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static SceneData CurrentSceneForNewObjects
        {
            get
            {
                if (s_Building != null) return s_Building;
                if (s_Active == null) { s_Active = new SceneData("Untitled", -1) { IsLoaded = true }; s_Loaded.Add(s_Active); }
                return s_Active;
            }
        }

        public static Scene GetActiveScene() => new Scene(CurrentSceneForNewObjects);

        static bool CheckCanLoad(string name)
        {
            if (Application.CanStreamedLevelBeLoaded(name)) return true;
            Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        /// <summary>Loads the scene at the start of the next frame, as the engine does.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (CheckCanLoad(sceneName)) s_Pending.Add((sceneName, mode, null));
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!CheckCanLoad(sceneName)) return null;
            var op = new AsyncOperation();
            s_Pending.Add((sceneName, mode, op));
            return op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || !scene.IsValid() || go.transform.parent != null) return;
            go.m_Scene = scene.m_Data;
        }

        internal static void ProcessPending()
        {
            List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = s_Pending.ToList();
            s_Pending.Clear();
            foreach (var (name, mode, op) in pending) LoadNow(name, mode, op);
        }

        internal static void LoadNow(string name, LoadSceneMode mode, AsyncOperation op)
        {
            int index = EngineHost.s_Scenes.FindIndex(s => s.name == name);
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in GameObject.s_All.Where(g => g.transform.parent == null && g.m_Scene != DontDestroyScene && !g.IsAsset).ToList())
                {
                    EngineLoop.DestroyNow(go);
                }
                foreach (SceneData old in s_Loaded.ToList())
                {
                    old.IsLoaded = false;
                    s_Loaded.Remove(old);
                }
            }
            // The build index here is the scene's position in the host's registered list, where
            // Unity takes it from the build settings.
            var data = new SceneData(name, index);
            s_Loaded.Add(data);
            if (mode == LoadSceneMode.Single) s_Active = data;
            s_Building = data;
            EngineLoop.BeginDefer();
            // The scene's content comes from the callback the host registered, where Unity reads a
            // scene asset.
            try { EngineHost.s_Scenes[index].build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                s_Building = null;
                data.IsLoaded = true;
                EngineLoop.EndDefer();
            }
            sceneLoaded?.Invoke(new Scene(data), mode);
            if (op != null) op.isDone = true;
        }

        internal static void Reset()
        {
            s_Loaded.Clear();
            s_Pending.Clear();
            s_Active = null;
            s_Building = null;
            sceneLoaded = null;
        }
    }
}

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Any value is accepted here. Unity rejects a time scale outside 0 to 100 with an error.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            // Unity caps deltaTime at Time.maximumDeltaTime. This stub does not, so one long host
            // frame passes through at full length.
            deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Application
    {
        /// <summary>
        /// This is fixed at true. Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool CanStreamedLevelBeLoaded(string levelName) => EngineHost.s_Scenes.Any(s => s.name == levelName);

        /// <summary>Ends the run: the host loop stops after this frame.</summary>
        public static void Quit()
        {
            if (EngineHost.QuitRequested) return;
            EngineHost.QuitRequested = true;
            foreach (GameObject go in Object.LiveObjects(false))
            {
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) EngineLoop.SendMessage(mb, "OnApplicationQuit");
            }
            PlayerPrefs.Save();
        }
    }
}
