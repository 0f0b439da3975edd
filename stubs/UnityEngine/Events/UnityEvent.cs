// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction) (the real engine is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> m_Calls = new List<Delegate>();
        protected void AddCall(Delegate d) { if (d != null) m_Calls.Add(d); }
        protected void InvokeAll(params object[] args)
        {
            foreach (var d in m_Calls.ToArray())
            {
                if (d is UnityAction a) { a(); continue; }
                try { d.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Listeners can only be added in this stub, while Unity's UnityEvent also offers
        /// RemoveListener and RemoveAllListeners.
        /// </summary>
        public void AddListener(UnityAction call) => AddCall(call);
        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }
}
