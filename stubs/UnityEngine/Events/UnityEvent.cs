// Engine stand-in: UnityEngine.Events (UnityAction delegates and UnityEvent with runtime listeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal abstract int Count { get; }
        public abstract void RemoveAllListeners();
    }

    [Serializable]
    public class UnityEventBase<TAction> : UnityEventBase where TAction : Delegate
    {
        /// <summary>
        /// Only runtime listeners are kept in this stub; unlike Unity's UnityEvent, it has no
        /// persistent (Inspector-set) calls and no RemoveListener, so a single listener cannot be
        /// taken off on its own.
        /// </summary>
        protected readonly List<TAction> listeners = new List<TAction>();
        internal override int Count { get { return listeners.Count; } }
        public void AddListener(TAction call) { listeners.Add(call); }
        public override void RemoveAllListeners() { listeners.Clear(); }
        protected List<TAction> Snapshot() { return new List<TAction>(listeners); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke() { foreach (var l in Snapshot()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (var l in Snapshot()) l(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>>
    {
        public void Invoke(T0 arg0, T1 arg1) { foreach (var l in Snapshot()) l(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase<UnityAction<T0, T1, T2>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var l in Snapshot()) l(arg0, arg1, arg2); }
    }
}
