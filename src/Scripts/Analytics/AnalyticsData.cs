/*
 * Defines the serializable analytics records. Each record carries a type tag that its subclass
 * constructor sets, and a request groups movement and feature-usage records into separate lists
 * that can be read together as one combined view.
 */
using System;
using System.Collections.Generic;
using Data.Json;
using UnityEngine;

namespace Systems.Analytics.Json
{
    [Serializable]
    public class AnalyticsData
    {
        /// <summary>
        /// Private, but marked for serialization, so the tag is written out with the record even
        /// though nothing here exposes it.
        /// </summary>
        [SerializeField]
        private string analyticsType;

        public AnalyticsData(string analyticsType)
        {
            this.analyticsType = analyticsType;
        }
    }
    
    [Serializable]
    public class AnalyticsRequest : JsonRequest
    {
        // makes it easier to add more analytic types and not have to worry about "sending" them later
        public List<MovementData> movements = new List<MovementData>();
        public List<FeatureUsageData> featureUsages = new List<FeatureUsageData>();
        /// <summary>
        /// Builds a new list on every access, with movements first and feature usages after, so
        /// editing the lists later does not change a view already taken.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<AnalyticsData> data
        {
            get
            {
                List<AnalyticsData> result = new List<AnalyticsData>(movements);
                result.AddRange(featureUsages);
                return result.AsReadOnly();
            }
        }
    }
    
    [Serializable]
    public class FeatureUsageData : AnalyticsData
    {
        [SerializeField]
        public int truTowCount;
        [SerializeField]
        public int cadCount;
        [SerializeField]
        public int helpCount;
        [SerializeField]
        public int timelineCount;

        public FeatureUsageData() : base("features")
        {
        }
    }
    
    [Serializable]
    public class MovementData : AnalyticsData
    {
        [SerializeField]
        private uint facilityID;
        public int movementCount;

        public uint GetFacilityID()
        {
            return facilityID;
        }

        public MovementData(uint facilityID) : base("movements")
        {
            this.facilityID = facilityID;
        }
    }
}
