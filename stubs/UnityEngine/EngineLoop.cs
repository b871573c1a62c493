// Stand-in for the Unity engine: the player loop (life cycle messages in Unity's order, Invoke,
// coroutines, end-of-frame destruction) and the host API that plays the engine's part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class EngineLoop
    {
        static int s_DeferDepth;
        static readonly List<Component> s_Deferred = new List<Component>();
        static readonly List<(Object obj, float due)> s_Destroys = new List<(Object, float)>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

        class InvokeEntry { public MonoBehaviour Target; public string Method; public float Due; public float Repeat; }

        internal static object SendMessage(object target, string name, object arg = null)
        {
            MethodInfo m = Messages.Find(target.GetType(), name);
            if (m == null) return null;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                {
                    mb.StartCoroutine(routine);
                }
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException, target as Object);
                return null;
            }
        }

        // ---- activation ----
        internal static void BeginDefer() => s_DeferDepth++;
        internal static void EndDefer()
        {
            if (--s_DeferDepth > 0) return;
            List<Component> pending = s_Deferred.ToList();
            s_Deferred.Clear();
            foreach (Component c in pending) Activate(c);
        }

        internal static void ComponentAdded(Component c)
        {
            if (!c.gameObject.activeInHierarchy) return;
            if (s_DeferDepth > 0) s_Deferred.Add(c);
            else Activate(c);
        }

        static void Activate(Component c)
        {
            if (c.m_Destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                SendMessage(c, "Awake");
                if (c.m_Destroyed || !c.gameObject.activeInHierarchy) return;
            }
            if (c.IsEnabledForMessages && !c.m_EnableCalled)
            {
                c.m_EnableCalled = true;
                SendMessage(c, "OnEnable");
            }
        }

        static void Deactivate(Component c, bool stopCoroutines)
        {
            if (c.m_EnableCalled)
            {
                c.m_EnableCalled = false;
                SendMessage(c, "OnDisable");
            }
            if (stopCoroutines && c is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        static IEnumerable<GameObject> Subtree(GameObject go, bool activeOnly)
        {
            yield return go;
            foreach (Transform child in go.transform.m_Children.ToList())
            {
                if (activeOnly && !child.gameObject.activeSelf) continue;
                foreach (GameObject g in Subtree(child.gameObject, activeOnly)) yield return g;
            }
        }

        internal static void ActivateHierarchy(GameObject root)
        {
            if (!root.activeInHierarchy) return;
            foreach (GameObject g in Subtree(root, true).ToList())
            {
                foreach (Component c in g.m_Components.ToList()) ComponentAdded(c);
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) { ActivateHierarchy(go); return; }
            foreach (GameObject g in Subtree(go, true).ToList())
            {
                foreach (Component c in g.m_Components.ToList()) Deactivate(c, true);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (b.m_Enabled) Activate(b);
            else Deactivate(b, false);
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t) => s_Destroys.Add((obj, Time.time + Mathf.Max(0f, t)));

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go:
                    List<GameObject> all = Subtree(go, false).ToList();
                    // Every component is disabled before the first OnDestroy, as the engine does.
                    foreach (GameObject g in all) foreach (Component c in g.m_Components.ToList()) Deactivate(c, true);
                    foreach (GameObject g in all) foreach (Component c in g.m_Components.ToList()) DestroyComponent(c);
                    go.transform.m_Parent?.m_Children.Remove(go.transform);
                    foreach (GameObject g in all) { g.m_Destroyed = true; g.OnDestroyedByEngine(); }
                    break;
                case Component comp:
                    Deactivate(comp, true);
                    DestroyComponent(comp);
                    comp.gameObject?.m_Components.Remove(comp);
                    break;
                default:
                    obj.m_Destroyed = true;
                    obj.OnDestroyedByEngine();
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Awoken) SendMessage(c, "OnDestroy");
            if (c is MonoBehaviour mb) CancelInvoke(mb, null);
            c.m_Destroyed = true;
        }

        static void ProcessDestroys()
        {
            foreach (var entry in s_Destroys.Where(d => d.due <= Time.time).ToList())
            {
                s_Destroys.Remove(entry);
                DestroyNow(entry.obj);
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
            => s_Invokes.Add(new InvokeEntry { Target = target, Method = method, Due = Time.time + time, Repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour target, string method)
            => s_Invokes.RemoveAll(i => i.Target == (object)target && (method == null || i.Method == method));

        static void RunInvokes()
        {
            foreach (InvokeEntry entry in s_Invokes.Where(i => i.Due <= Time.time).ToList())
            {
                if (entry.Repeat > 0f) entry.Due += entry.Repeat;
                else s_Invokes.Remove(entry);
                if (entry.Target == null) { s_Invokes.Remove(entry); continue; }
                MethodInfo m = Messages.Find(entry.Target.GetType(), entry.Method);
                if (m == null) Debug.LogError($"Trying to Invoke method: {entry.Target.GetType().Name}.{entry.Method} couldn't be called.");
                else SendMessage(entry.Target, entry.Method);
            }
        }

        // ---- the frame ----
        static List<MonoBehaviour> LiveBehaviours()
            => GameObject.s_All.Where(g => g.activeInHierarchy).SelectMany(g => g.m_Components.OfType<MonoBehaviour>()).ToList();

        static bool Runs(MonoBehaviour b) => !b.m_Destroyed && b.m_EnableCalled && b.gameObject.activeInHierarchy;

        static void RunStarts()
        {
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                if (b.m_Started || !Runs(b)) continue;
                b.m_Started = true;
                SendMessage(b, "Start");
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in LiveBehaviours()) if (b.m_Started && Runs(b)) SendMessage(b, message);
        }

        static void StepCoroutines(Coroutine.Phase phase)
        {
            foreach (MonoBehaviour b in GameObject.s_All.SelectMany(g => g.m_Components.OfType<MonoBehaviour>()).ToList())
            {
                foreach (Coroutine co in b.m_Coroutines.ToList()) if (!b.m_Destroyed) co.MoveNext(phase);
            }
        }

        internal static void Frame(float dt)
        {
            Time.Advance(dt);
            SceneManager.ProcessPending();
            RunStarts();
            Physics.Step();
            Broadcast("Update");
            StepCoroutines(Coroutine.Phase.Update);
            RunInvokes();
            Broadcast("LateUpdate");
            Playables.PlayableGraphState.AdvancePlayingGraphs();
            AudioSource.AdvancePlayingSources();
            UI.Graphic.RebuildDirtyGraphics();
            GUI.BeginFrame();
            Broadcast("OnGUI");
            StepCoroutines(Coroutine.Phase.EndOfFrame);
            ProcessDestroys();
            InputState.EndFrame();
        }

        /// <summary>Ends the run as leaving play does: every object is disabled and destroyed.</summary>
        internal static void Reset()
        {
            foreach (GameObject go in GameObject.s_All.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            s_Deferred.Clear();
            s_Destroys.Clear();
            s_Invokes.Clear();
            s_DeferDepth = 0;
        }
    }

    /// <summary>
    /// The host's part: it registers the scenes that the code loads by name, starts the run, steps
    /// frames and sets the input state.
    /// </summary>
    public static partial class EngineHost
    {
        internal static readonly List<(string name, Action build)> s_Scenes = new List<(string, Action)>();
        public static readonly List<string> Log = new List<string>();
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static bool QuitRequested { get; internal set; }
        public static bool EchoLog { get; set; } = true;
        public static string PlayerPrefsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");

        /// <summary>Adds the scene; registering a name again replaces its builder in place, so the
        /// first registered scene stays the one Start loads.</summary>
        public static void RegisterScene(string name, Action build)
        {
            int index = s_Scenes.FindIndex(s => s.name == name);
            if (index >= 0) s_Scenes[index] = (name, build);
            else s_Scenes.Add((name, build));
        }

        /// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods and loads the scene named, or
        /// the first registered scene, as the engine plays the scene that is open.</summary>
        public static void Start(string sceneName = null)
        {
            QuitRequested = false;
            List<(MethodInfo m, RuntimeInitializeLoadType type)> inits = InitializeMethods();
            foreach (RuntimeInitializeLoadType t in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                         RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
            {
                RunInits(inits, t);
            }
            if (s_Scenes.Count > 0) SceneManager.LoadNow(sceneName ?? s_Scenes[0].name, LoadSceneMode.Single, null);
            RunInits(inits, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void RunInits(List<(MethodInfo m, RuntimeInitializeLoadType type)> inits, RuntimeInitializeLoadType type)
        {
            foreach (var (m, t) in inits)
            {
                if (t != type) continue;
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        static List<(MethodInfo, RuntimeInitializeLoadType)> InitializeMethods()
        {
            string engine = typeof(Object).Assembly.GetName().Name;
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            var result = new List<(MethodInfo, RuntimeInitializeLoadType)>();
            while (queue.Count > 0)
            {
                Assembly a = queue.Dequeue();
                if (a.IsDynamic || !seen.Add(a.FullName)) continue;
                AssemblyName[] refs = a.GetReferencedAssemblies();
                foreach (AssemblyName r in refs)
                {
                    if (seen.Contains(r.FullName) || r.Name.StartsWith("System") || r.Name.StartsWith("Microsoft") || r.Name.StartsWith("xunit") || r.Name == "netstandard") continue;
                    try { queue.Enqueue(Assembly.Load(r)); } catch (Exception) { }
                }
                if (!refs.Any(r => r.Name == engine)) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr != null) result.Add((m, attr.loadType));
                    }
                }
            }
            return result;
        }

        /// <summary>Plays one frame of the given length in seconds.</summary>
        public static void Step(float deltaTime = 1f / 60f) => EngineLoop.Frame(deltaTime);

        /// <summary>Plays frames for the given seconds, or until Application.Quit ends the run.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = (int)MathF.Round(seconds / deltaTime);
            for (int i = 0; i < frames && !QuitRequested; i++) Step(deltaTime);
        }

        /// <summary>Makes a prefab: an object outside every scene that only Instantiate copies.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            go.m_IsAssetRoot = true;
            go.m_Scene = null;
            return go;
        }

        public static void SetKey(KeyCode key, bool down) => InputState.SetKey(key, down);
        public static void SetMouseButton(int button, bool down) => InputState.SetMouseButton(button, down);
        public static void SetMousePosition(Vector2 position) => InputState.MousePosition = position;

        /// <summary>Ends the run and forgets every object, registered scene, scene state, time and input, for a new run.</summary>
        public static void Reset()
        {
            EngineLoop.Reset();
            SceneManager.Reset();
            s_Scenes.Clear();
            Time.Reset();
            InputState.Reset();
            PlayerPrefs.Reload();
            Log.Clear();
            Exceptions.Clear();
            QuitRequested = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Physics.Reset();
            AudioSource.ClipsPlayedAtPoint.Clear();
            Playables.PlayableGraphState.Reset();
        }
    }
}
