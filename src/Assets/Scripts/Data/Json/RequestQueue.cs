/*
 * Sends queued requests one at a time, in order, from a coroutine on the shared coroutine
 * behaviour. A request that fails in transport stays at the head and halts the run until
 * AddRequest, Flush or a Retry restarts it. Its error dialog appears once until the user retries.
 * Queued requests never show a waiting indicator and always retry through the queue. A reply that
 * logs the user out drops everything still waiting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Data.Json
{
    public static class RequestQueue
    {
        /// <summary>
        /// The head is removed only after delivery. m_IsRunning is true while the coroutine runs,
        /// which keeps a second one from starting.
        /// </summary>
        private static readonly Queue<TeldelixWebRequest<JsonResponse>> m_Requests = new Queue<TeldelixWebRequest<JsonResponse>>();
        private static MonoBehaviour m_Owner;
        private static bool m_IsRunning;
        /// <summary>
        /// The failed request whose dialog is showing. Restarting after the same head fails again
        /// adds no new dialog until OnRetry clears this.
        /// </summary>
        private static TeldelixWebRequest<JsonResponse> m_ShownFailure;

        public static void AddRequest(TeldelixWebRequest<JsonResponse> request)
        {
            request.showWaitingIndicator = false;
            // Retry is routed through the queue, so a resend cannot jump ahead of requests behind
            // it.
            request.onRetryCB = OnRetry;
            DropIfOwnerDestroyed();
            m_Requests.Enqueue(request);
            Flush();
        }

        public static void Flush()
        {
            DropIfOwnerDestroyed();
            if (!m_IsRunning && m_Requests.Count > 0)
            {
                m_IsRunning = true;
                m_Owner = Utility.CoroutineBehaviour.instance;
                m_Owner.StartCoroutine(SendQueuedRequests());
            }
        }

        public static bool IsEmpty()
        {
            DropIfOwnerDestroyed();
            // This stays false while the last request is in flight, because it is dequeued only
            // after sending.
            return m_Requests.Count == 0 && !m_IsRunning;
        }

        private static IEnumerator SendQueuedRequests()
        {
            while (m_Requests.Count > 0)
            {
                TeldelixWebRequest<JsonResponse> request = m_Requests.Peek();
                yield return request.SendWebRequest();

                // Not delivered: it stays first, and waits for the next AddRequest, Flush or Retry.
                if (request.isError)
                {
                    m_IsRunning = false;
                    if (m_ShownFailure != request)
                    {
                        m_ShownFailure = request;
                        request.ShowError();
                    }
                    yield break;
                }

                m_Requests.Dequeue();
                // A logout empties the queue, so the requests behind it are never sent.
                if (request.didLogOut)
                {
                    m_Requests.Clear();
                }
                else if (request.shouldShowError)
                {
                    // Server-reported errors are shown, but the request is already dequeued and is
                    // not sent again.
                    request.ShowError();
                }
            }
            m_IsRunning = false;
        }

        private static void OnRetry()
        {
            m_ShownFailure = null;
            Flush();
        }

        private static void DropIfOwnerDestroyed()
        {
            // The object running the queue was destroyed with the whole app (never in a normal run): what waited goes with it.
            if (!ReferenceEquals(m_Owner, null) && m_Owner == null)
            {
                m_Owner = null;
                m_IsRunning = false;
                m_ShownFailure = null;
                m_Requests.Clear();
            }
        }
    }
}
