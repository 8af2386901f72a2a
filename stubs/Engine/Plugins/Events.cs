// Stand-in for UnityEngine.Events (UnityAction, UnityEvent): runtime listeners kept in a list and invoked in order.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Runtime listeners only; Unity's UnityEvent also offers RemoveListener, RemoveAllListeners
    /// and serialized persistent calls.
    /// </summary>
    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
        internal void CopyFrom(UnityEvent other) { listeners = new List<UnityAction>(other.listeners); }
    }

    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
        internal void CopyFrom(UnityEvent<T0> other) { listeners = new List<UnityAction<T0>>(other.listeners); }
    }
}
