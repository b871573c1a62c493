// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour), component life cycle, messages, coroutines and Invoke. Runs the scripts on .NET.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public partial class Object
    {
        static int s_NextId;
        readonly int m_InstanceId = ++s_NextId;
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_InstanceId;
        public override string ToString() => $"{name} ({GetType().Name})";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_InstanceId;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            EngineLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_Scene = SceneManager.DontDestroyScene;
        }

        internal virtual void OnDestroyedByEngine() { }

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => (T)InstantiateCore(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)InstantiateCore(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)InstantiateCore(original, null, true, position, rotation);

        static Object InstantiateCore(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // Copies the object field by field, so reference fields such as lists stay shared
                // with the original and the copy keeps the original's instance ID and hash code;
                // Unity gives the copy a new instance ID and its own copies of serialised data.
                Object copy = (Object)original.MemberwiseCloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject clone = Cloner.CloneHierarchy(source, out Dictionary<Object, Object> map);
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) t.SetParentSilently(parent, worldSpace && pos == null);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            EngineLoop.ActivateHierarchy(clone);
            return original is GameObject ? clone : map[original];
        }

        internal object MemberwiseCloneObject() => MemberwiseClone();

        // ---- Find ----
        internal static IEnumerable<GameObject> LiveObjects(bool includeInactive)
            => GameObject.s_All.Where(g => !g.m_Destroyed && !g.IsAsset && (includeInactive || g.activeInHierarchy)).ToList();

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (GameObject go in LiveObjects(includeInactive))
            {
                if (go is T g) list.Add(g);
                foreach (Component c in go.m_Components) if (c is T tc) list.Add(tc);
            }
            return list.ToArray();
        }
    }

    public partial class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal SceneData m_Scene;
        internal bool m_IsAssetRoot;
        bool m_ActiveSelf = true;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Array.Empty<Type>()) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            m_Scene = SceneManager.CurrentSceneForNewObjects;
            s_All.Add(this);
            foreach (Type t in components) AddComponent(t);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && !m_IsAssetRoot
            && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);
        internal bool IsAsset => transform.root.gameObject.m_IsAssetRoot;
        /// <summary>
        /// Any string is stored or compared as a tag here, while Unity reports an error for a tag
        /// that is not defined in the project.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value; }
        public int layer { get; set; }
        public Scene scene => new Scene(transform.root.gameObject.m_Scene);
        public bool CompareTag(string tag) => m_Tag == tag;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            EngineLoop.HierarchyActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_Transform;
            if (type == typeof(RectTransform))
            {
                return m_Transform as RectTransform ?? ConvertToRectTransform();
            }
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(req.m_Type) != null) continue;
                // A required base type such as Collider can't be added: the scene must hold one.
                if (req.m_Type.IsAbstract) Debug.LogError($"{type.Name} requires a {req.m_Type.Name}, which must be added by hand.");
                else AddComponent(req.m_Type);
            }
            // DisallowMultipleComponent is not checked, so a second copy is added where Unity
            // refuses it and logs an error.
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            SerializedFields.FillSerializedFields(c);
            m_Components.Add(c);
            c.OnAddedByEngine();
            EngineLoop.ComponentAdded(c);
            return c;
        }

        RectTransform ConvertToRectTransform()
        {
            var rt = new RectTransform();
            rt.CopyFrom(m_Transform);
            m_Components[0] = rt;
            m_Transform = rt;
            return rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }
        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.m_Children.ToList()) CollectInChildren(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            }
            return list.ToArray();
        }

        /// <summary>
        /// Only the whole name is matched, whereas Unity also accepts a path of names separated by
        /// '/'.
        /// </summary>
        public static GameObject Find(string name) => LiveObjects(false).FirstOrDefault(g => g.name == name);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that is not defined in the project gives an empty array in this stub, unlike
        /// Unity, which throws a UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => LiveObjects(false).Where(g => g.m_Tag == tag).ToArray();

        internal override void OnDestroyedByEngine() => s_All.Remove(this);
    }

    public partial class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; } }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        internal bool m_Awoken;
        internal bool m_EnableCalled;
        internal bool m_Started;
        internal virtual bool IsEnabledForMessages => true;
        internal virtual void OnAddedByEngine() { }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
    }

    public partial class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                EngineLoop.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
        internal override bool IsEnabledForMessages => m_Enabled;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            m_Coroutines.Add(co);
            co.MoveNext(Coroutine.Phase.Start);
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.Stop(); m_Coroutines.Remove(routine); } }
        public void StopAllCoroutines()
        {
            foreach (Coroutine co in m_Coroutines.ToList()) co.Stop();
            m_Coroutines.Clear();
        }

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);
    }

    public partial class ScriptableObject : Object { }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Start, Update, EndOfFrame }
        internal readonly MonoBehaviour m_Owner;
        readonly IEnumerator m_Routine;
        object m_Waiting;
        float m_WaitUntil;
        int m_YieldFrame;
        bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }

        internal void Stop() => m_Done = true;

        // null and WaitForSeconds resume in the Update phase of a later frame than the yield;
        // WaitForEndOfFrame at the end of the frame it was yielded in.
        bool Ready(Phase phase)
        {
            if (m_Waiting is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            // Any yielded value other than WaitForSeconds or WaitForEndOfFrame counts as null
            // here, so yielding a Coroutine or an AsyncOperation resumes on the next frame rather
            // than waiting for it to finish as Unity does.
            return phase == Phase.Update && Time.frameCount > m_YieldFrame && (!(m_Waiting is WaitForSeconds) || Time.time >= m_WaitUntil);
        }

        /// <summary>Runs the routine until its next yield, if what it waits for is over.</summary>
        internal void MoveNext(Phase phase)
        {
            if (m_Done || (phase != Phase.Start && !Ready(phase))) return;
            bool more;
            try { more = m_Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e, m_Owner); more = false; }
            if (!more)
            {
                m_Done = true;
                m_Owner.m_Coroutines.Remove(this);
                return;
            }
            m_Waiting = m_Routine.Current;
            m_YieldFrame = Time.frameCount;
            if (m_Waiting is WaitForSeconds w) m_WaitUntil = Time.time + w.m_Seconds;
        }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    /// <summary>Finds and sends the script messages by name, as the engine does.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (s_Cache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            s_Cache[(type, name)] = m;
            return m;
        }
    }

    /// <summary>Deep copies a hierarchy for Instantiate and fills serialised fields on new components.</summary>
    internal static class SerializedFields
    {
        internal static bool IsSerialized(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized
               && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return f;
                }
            }
        }

        static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        // Arrays, lists, UnityEvents and [Serializable] classes; not dictionaries or other generic types.
        static bool IsFillable(Type t)
            => t.IsArray || IsList(t)
               || (t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
                   && (typeof(Events.UnityEventBase).IsAssignableFrom(t) || (t.IsSerializable && !t.IsGenericType))
                   && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);

        internal static void FillSerializedFields(object target, int depth = 0)
        {
            // Nesting stops after six levels here, where Unity's serialiser goes ten levels deep.
            if (depth > 6 || IsEngineType(target.GetType()) && !(target is Events.UnityEventBase) && target is Object) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (!IsSerialized(f) || f.GetValue(target) != null || !IsFillable(f.FieldType)) continue;
                f.SetValue(target, NewFilled(f.FieldType, depth + 1));
            }
        }

        /// <summary>A new empty value of a serialisable field type, as the engine fills it; null for others.</summary>
        internal static object NewFilled(Type t, int depth = 0)
        {
            if (!IsFillable(t)) return null;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            object value = Activator.CreateInstance(t);
            if (!(value is IList)) FillSerializedFields(value, depth);
            return value;
        }

        // ---- cloning ----
        internal static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string: return value;
                // A UnityEvent is replaced by a new, empty one, so listeners set in the Inspector
                // are not carried to the clone, whereas Unity copies them.
                case Events.UnityEventBase ev: return Activator.CreateInstance(ev.GetType());
                case Array arr:
                {
                    var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                    for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                    return copy;
                }
                case IList list when value.GetType().IsGenericType:
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1));
                    return copy;
                }
            }
            Type t = value.GetType();
            // A non-serialisable class object is handed back as the same reference, so the clone
            // shares it with the original; Unity does not copy such a field, leaving the clone
            // with the value its constructor gives.
            if (t.IsValueType || !t.IsSerializable || depth > 6 || typeof(Delegate).IsAssignableFrom(t)) return value;
            object clone = Activator.CreateInstance(t, true);
            foreach (FieldInfo f in Fields(t))
            {
                if (IsSerialized(f)) f.SetValue(clone, CopyValue(f.GetValue(value), map, depth + 1));
            }
            return clone;
        }
    }

    internal static class Cloner
    {
        internal static GameObject CloneHierarchy(GameObject source, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject clone = CloneObject(source, null, map, pairs);
            foreach (var (from, to) in pairs)
            {
                bool engine = from.GetType().Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in SerializedFields.Fields(from.GetType()))
                {
                    if (f.DeclaringType == typeof(Object) || f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(MonoBehaviour)
                        || f.DeclaringType == typeof(Transform) || f.IsInitOnly) continue;
                    if (engine || SerializedFields.IsSerialized(f) || f.DeclaringType == typeof(Behaviour))
                    {
                        f.SetValue(to, SerializedFields.CopyValue(f.GetValue(from), map, 0));
                    }
                }
            }
            return clone;
        }

        static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, hideFlags = source.hideFlags };
            go.SetActiveSilently(source.activeSelf);
            map[source] = go;
            if (source.transform is RectTransform) go.AddComponent<RectTransform>();
            go.transform.CopyFrom(source.transform, false);
            map[source.transform] = go.transform;
            if (parent != null) go.transform.SetParentSilently(parent, false);
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform.m_Children) CloneObject(child.gameObject, go.transform, map, pairs);
            return go;
        }
    }

    public partial class GameObject
    {
        internal void SetActiveSilently(bool value) => m_ActiveSelf = value;
    }
}
