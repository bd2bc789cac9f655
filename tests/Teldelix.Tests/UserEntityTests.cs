/*
 * Tests the user entities built from JSON. An obstacle with rate 2 and dimensions 10 by 20 is
 * checked for its area, its revenue with and without the collision buffer, and its collision
 * outline shrunk or grown by one unit. An aircraft built from compact snapshot strings is checked
 * for same-day moves, snapshot removal and a moved date out. Both tests change the shared
 * `UserProfile.currentUser`, setting its collision buffer or logging it out.
 */
using System;
using System.Linq;
using Data.Json;
using Data.User;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Teldelix.Tests
{
    public class UserEntityTests
    {
        [Fact]
        public void AreaRevenueAndCollisionOutlines()
        {
            UserObstacle obstacle = JsonUtility.FromJson<UserObstacle>("{\"rate\":2,\"includeInRevenue\":true,\"dimensions\":[10,20]}");
            UserProfile.currentUser.userPrefs.collisionBuffer = 1f;

            Assert.Equal(200f, obstacle.GetArea(), 3);
            // Revenue is the rate times the area: 2 × 200 = 400.
            Assert.Equal(400m, obstacle.GetRevenue());
            obstacle.chargeForBuffer = true;
            // With the buffer charged, the 1-unit buffer is added on every side, so 12 × 22 × 2 =
            // 528.
            Assert.Equal(2m * 12 * 22, obstacle.GetRevenue());

            // An inset moves each corner inwards along its bisector
            Vector2 insetCorner = obstacle.GetLocalCollisionVertices(1f)[0];
            // Corner 0 starts at (-5, -10), and a 1-unit move along the 45° bisector shifts each
            // axis by 1/√2.
            Assert.Equal(-5f + 1f / Mathf.Sqrt(2f), insetCorner.x, 3);
            Assert.Equal(-10f + 1f / Mathf.Sqrt(2f), insetCorner.y, 3);

            // A negative inset offsets the outline outwards (ClipperLib, squared corners)
            Vector2[] grown = obstacle.GetLocalCollisionVertices(-1f);
            // Squared corners turn each of the four corners into two points, which gives 8
            // vertices, and the half extents grow from 5 and 10 to 6 and 11.
            Assert.Equal(8, grown.Length);
            Assert.All(grown, v => Assert.True(Mathf.Abs(v.x) <= 6.001f && Mathf.Abs(v.y) <= 11.001f));
            Assert.Contains(grown, v => Mathf.Approximately(v.x, -6f));
            Assert.Contains(grown, v => Mathf.Approximately(v.y, 11f));
        }

        /// <summary>
        /// Each argument is "date|facilityID|actionType". The last two parts are inserted unquoted,
        /// so they must be numbers, and any part after the third is ignored.
        /// </summary>
        private static UserAircraft Aircraft(params string[] snapshots)
        {
            return JsonUtility.FromJson<UserAircraft>("{\"snapshots\":[" + string.Join(",", snapshots.Select(snapshot => snapshot.Split('|')).Select(parts =>
                "{\"date\":\"" + parts[0] + "\",\"facilityID\":" + parts[1] + ",\"actionType\":" + parts[2] + "}")) + "]}");
        }

        [Fact]
        public void SnapshotsByTheDayAreReplacedAndRemovedWithoutTouchingOtherVisits()
        {
            // Without Hangar4caster: a move is kept at the day's end, and a removed one is not found by its day any more
            UserProfile.currentUser.LogOut();
            UserAircraft aircraft = Aircraft("2026-01-01 08:00|101|1");
            DateTime dayEnd = new DateTime(2026, 1, 3, 23, 59, 0);
            aircraft.SetPosition(dayEnd, new Vector3(5, 5, 0));
            aircraft.SetPosition(dayEnd, new Vector3(6, 6, 0));
            // The loaded snapshot plus one for the day makes two entries, so the second same-day
            // move replaced the first rather than adding one. Yet the serialized snapshots array
            // holds only one entry.
            Assert.Equal(2, aircraft.Snapshots.Count);
            Assert.Single(JObject.Parse(JsonUtility.ToJson(aircraft))["snapshots"]);
            aircraft.RemoveSnapshot(aircraft.GetSnapshot(dayEnd));
            // After the removal, a lookup by the day's start yields a snapshot at the zero
            // position, not at (6, 6, 0).
            Assert.Equal(Vector3.zero, aircraft.GetSnapshot(dayEnd.Date).Position);

            // A date out moved earlier keeps the visit to another facility that follows
            aircraft = Aircraft("2026-01-01 08:00|101|1", "2026-01-10|0|2", "2026-01-20 09:00|102|1");
            aircraft.SetDateOut(new DateTime(2026, 1, 2), new DateTime(2026, 1, 5));
            // Day 4 still reads 101, days 5 and 19 read 0, and day 21 still reads 102. So the stay
            // now ends on the 5th, and the visit to 102 is untouched.
            Assert.Equal(new uint[] { 101, 0, 0, 102 }, new[] { 4, 5, 19, 21 }.Select(day => aircraft.GetFacilityID(new DateTime(2026, 1, day))));
        }
    }
}
