// Stand-in for UnityEngine.Events (Unity engine, not available here): UnityEvent with runtime listeners and persistent (scene-wired) calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    internal sealed class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal object m_Argument;
        [SerializeField] internal bool m_HasArgument;
    }

    /// <summary>
    /// Listeners can only be added in this stub; Unity's UnityEventBase also offers RemoveListener,
    /// RemoveAllListeners and persistent-call queries such as GetPersistentEventCount.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        private readonly List<Delegate> m_Listeners = new List<Delegate>();

        internal void AddPersistentCall(Object target, string methodName, object argument, bool hasArgument)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_Argument = argument, m_HasArgument = hasArgument });
        }

        private protected void AddDelegate(Delegate listener) => m_Listeners.Add(listener);

        private protected void InvokeCalls(object[] arguments)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.m_Target != null)
                {
                    InvokePersistent(call, call.m_HasArgument ? new[] { call.m_Argument } : arguments);
                }
            }
            foreach (Delegate listener in m_Listeners.ToArray())
            {
                Call(() => listener.DynamicInvoke(arguments));
            }
        }

        private static void InvokePersistent(PersistentCall call, object[] arguments)
        {
            MethodInfo[] methods = Array.FindAll(call.m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public), method => method.Name == call.m_MethodName);
            MethodInfo chosen = Array.Find(methods, method => method.GetParameters().Length == 1 && arguments.Length == 1)
                ?? Array.Find(methods, method => method.GetParameters().Length == 0);
            if (chosen == null)
            {
                Debug.LogError("Missing method " + call.m_MethodName + " on " + call.m_Target);
                return;
            }
            ParameterInfo[] parameters = chosen.GetParameters();
            object[] values = parameters.Length == 0 ? new object[0] : new[] { SerializedData.ConvertValue(arguments[0], parameters[0].ParameterType) };
            Call(() => chosen.Invoke(call.m_Target, values));
        }

        private static void Call(Action call)
        {
            try
            {
                call();
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            }
        }
    }

    /// <summary>
    /// Only the zero- and one-argument event forms exist in this stub, while Unity's UnityAction
    /// and UnityEvent go up to four arguments.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);

        public void Invoke() => InvokeCalls(new object[0]);
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);

        public void Invoke(T0 arg0) => InvokeCalls(new object[] { arg0 });
    }
}
