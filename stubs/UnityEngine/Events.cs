// Stand-in for the Unity engine: UnityEvent / UnityAction (UnityEngine.Events).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Listener list shared by the UnityEvent classes. Invoke works on a snapshot, so listeners
    /// added or removed during an Invoke take effect from the next Invoke.</summary>
    [Serializable]
    public abstract partial class UnityEventBase
    {
        private readonly List<Delegate> calls = new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call != null)
            {
                calls.Add(call);
            }
        }

        protected void RemoveCall(Delegate call)
        {
            if (call != null)
            {
                calls.RemoveAll(c => c.Equals(call));
            }
        }

        protected Delegate[] Snapshot()
        {
            return calls.ToArray();
        }

    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        public void Invoke()
        {
            foreach (Delegate call in Snapshot())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Snapshot())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
