// Stand-in for Unity coroutines and yield instructions (Unity engine, not available here): Coroutine, WaitForSeconds(Realtime), WaitUntil, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly double m_EndTime;

        public WaitForSecondsRealtime(float seconds) => m_EndTime = Engine.realtime + seconds;

        public override bool keepWaiting => Engine.realtime < m_EndTime;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) => m_Predicate = predicate;

        public override bool keepWaiting => !m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always true here, so a yielded AsyncOperation resumes at the scheduler's next step;
        /// Unity sets isDone only once the operation finishes.
        /// </summary>
        public virtual bool isDone => true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Routines = new Stack<IEnumerator>();
        internal object m_Wait;
        internal float m_WaitEnd;
        internal int m_YieldFrame;
        internal bool m_IsDone;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routines.Push(routine);
        }
    }

    internal static class CoroutineScheduler
    {
        private static readonly List<Coroutine> m_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException(nameof(routine));
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine);
            m_Running.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void Clear() => m_Running.Clear();

        internal static void Step()
        {
            foreach (Coroutine coroutine in m_Running.ToArray())
            {
                if (!coroutine.m_IsDone && (coroutine.m_Owner == null || !coroutine.m_Owner.gameObject.activeInHierarchy))
                {
                    coroutine.m_IsDone = true;
                }
                if (!coroutine.m_IsDone && TryCall(() => IsReady(coroutine), coroutine))
                {
                    Advance(coroutine);
                }
            }
            m_Running.RemoveAll(coroutine => coroutine.m_IsDone);
        }

        private static bool IsReady(Coroutine coroutine)
        {
            switch (coroutine.m_Wait)
            {
                case WaitForSeconds _:
                    return Engine.time >= coroutine.m_WaitEnd;
                case CustomYieldInstruction instruction:
                    return !instruction.keepWaiting;
                case AsyncOperation operation:
                    return operation.isDone;
                case Coroutine other:
                    return other.m_IsDone;
                default:
                    return Time.frameCount > coroutine.m_YieldFrame;
            }
        }

        private static bool TryCall(Func<bool> call, Coroutine coroutine)
        {
            try
            {
                return call();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                coroutine.m_IsDone = true;
                return false;
            }
        }

        private static void Advance(Coroutine coroutine)
        {
            while (!coroutine.m_IsDone)
            {
                IEnumerator routine = coroutine.m_Routines.Peek();
                if (!TryCall(routine.MoveNext, coroutine))
                {
                    coroutine.m_Routines.Pop();
                    coroutine.m_IsDone |= coroutine.m_Routines.Count == 0;
                }
                else if (routine.Current is IEnumerator nested && !(nested is CustomYieldInstruction))
                {
                    coroutine.m_Routines.Push(nested);
                }
                else
                {
                    coroutine.m_Wait = routine.Current;
                    coroutine.m_YieldFrame = Time.frameCount;
                    coroutine.m_WaitEnd = Engine.time + (routine.Current is WaitForSeconds wait ? wait.m_Seconds : 0);
                    return;
                }
            }
        }
    }
}
