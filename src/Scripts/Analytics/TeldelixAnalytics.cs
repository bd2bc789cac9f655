/*
 * Collects analytics in one scene-wide instance and sends them in batches. Static calls add
 * movement or feature counts to a pending request, and a coroutine started in Awake hands that
 * request to the request queue every 15 real seconds and then starts a fresh one. A movement
 * record is held outside the pending batch between a begin and an end call, counted at most once
 * per begin, and re-added only if its count is above zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Systems.Analytics.Json;
using Data.Json;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using Utility;

namespace Systems.Analytics
{
    public class TeldelixAnalytics : MonoBehaviour
    {
        private static TeldelixAnalytics m_Instance;
        private AnalyticsRequest m_PendingRequests = new AnalyticsRequest(); 

        // to track single writes
        private MovementData m_FacilityMovementRequest;
        /// <summary>
        /// Set by the first TrackFacilityMovement after a begin and cleared on the next begin, so
        /// repeated movement calls in one session count once.
        /// </summary>
        private bool m_DidMove;

        public enum Feature
        {
            TruTow,
            CAD,
            Help,
            Timeline
        }

        private void Awake()
        {
            if (m_Instance != null)
            {
                throw new Exception("There is more than one TeldelixAnalytics on the scene!");
            }
            m_Instance = this;

            // The heartbeat lives as long as this component; Unity stops it if this object is
            // destroyed or deactivated.
            StartCoroutine(SendRequestHeartbeat());
        }

        private static bool CheckInit()
        {
            if (m_Instance == null)
            {
                Debug.LogWarning("TeldelixAnalytics game object not found!");
                return false;
            }
            return true;
        }

        private IEnumerator SendRequestHeartbeat()
        {
            // Realtime waits ignore Time.timeScale, so sending continues while the game is paused
            // or slowed.
            while (true)
            {
                // send requests every few seconds
                yield return new WaitForSecondsRealtime(15.0f);
                SendPendingRequests();
            }
        }

        public static void SendPendingRequests()
        {
            if (m_Instance.m_PendingRequests != null && m_Instance.m_PendingRequests.data.Count > 0)
            {
                m_Instance.SendRequest(m_Instance.m_PendingRequests);
                // Replacing the request after queuing it sends later tracking into a new batch
                // instead of the one already handed off.
                m_Instance.m_PendingRequests = new AnalyticsRequest();
            }
        }

        private void SendRequest(AnalyticsRequest requestData)
        {
            var analyticsRequest = new TeldelixWebRequest<JsonResponse>(
                WebConfig.webHostAPI + "updateAnalytics.php",
                requestData);
            RequestQueue.AddRequest(analyticsRequest);
        }

        #region Public Methods

        public static void BeginTrackFacilityMovement(uint facilityID)
        {
            if (!CheckInit())
            {
                return;
            }

            EndTrackFacilityMovement();

            // An existing pending record for this facility is taken out of the batch, so counting
            // continues on it and it is not sent while tracking is open. For example, a record
            // with count 2 that is pulled here and moved once goes back with count 3 at the end.
            var index = m_Instance.m_PendingRequests.movements.FindIndex(data => data != null && data.GetFacilityID() == facilityID);
            if (index >= 0)
            {
                m_Instance.m_FacilityMovementRequest = m_Instance.m_PendingRequests.movements[index];
                m_Instance.m_PendingRequests.movements.RemoveAt(index);
            }
            else
            {
                m_Instance.m_FacilityMovementRequest = new MovementData(facilityID);
            }
            m_Instance.m_DidMove = false;
        }

        public static void TrackFacilityMovement()
        {
            if (!CheckInit())
            {
                return;
            }
            // don't proceed if no facility movement was begun, or the movement was already tracked
            if (m_Instance.m_FacilityMovementRequest == null || m_Instance.m_DidMove)
            {
                return;
            }

            m_Instance.m_FacilityMovementRequest.movementCount++;
            m_Instance.m_DidMove = true;
        }

        public static void EndTrackFacilityMovement()
        {
            if (!CheckInit())
            {
                return;
            }
            // Records with no counted move are dropped rather than sent.
            if (m_Instance.m_FacilityMovementRequest != null && m_Instance.m_FacilityMovementRequest.movementCount > 0)
            {
                m_Instance.m_PendingRequests.movements.Add(m_Instance.m_FacilityMovementRequest);
            }
            m_Instance.m_FacilityMovementRequest = null;
        }

        public static void TrackUsedFeature(Feature feature, int useCount = 1)
        {
            if (!CheckInit())
            {
                return;
            }

            FeatureUsageData data;
            // This method keeps a single feature record per batch and adds every call to it,
            // creating the record on first use after each flush.
            if (m_Instance.m_PendingRequests.featureUsages.Count > 0)
            {
                data = m_Instance.m_PendingRequests.featureUsages[0];
            }
            else
            {
                data = new FeatureUsageData();
                m_Instance.m_PendingRequests.featureUsages.Add(data);
            }
            // add to feature usages data 
            switch (feature)
            {
                // Values outside these four cases fall through the switch and change nothing.
                case Feature.TruTow:
                    data.truTowCount += useCount;
                    break;
                case Feature.CAD:
                    data.cadCount += useCount;
                    break;
                case Feature.Help:
                    data.helpCount += useCount;
                    break;
                case Feature.Timeline:
                    data.timelineCount += useCount;
                    break;
            }
        }

        #endregion

        private void OnDestroy()
        {
            // Clears the static reference only when this is the registered instance, so destroying
            // a rejected duplicate leaves the original in place.
            if (m_Instance == this)
            {
                m_Instance = null;
            }
        }
    }
}
