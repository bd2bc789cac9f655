using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Data.Json;
using Data.User;
using Newtonsoft.Json.Linq;
using Systems.Analytics;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Facility;
using UserInterface.Facility.Timeline;
using UserInterface.Generic;
using UserInterface.Tab;
using Xunit;

namespace Teldelix.Tests
{
    public class FacilityViewTests
    {
        // Logs in as the pilot and chooses a facility in the Facilities tab, as the Player does
        private static void Open(TestWorld world, string facility = "Main Hangar")
        {
            world.LogIn();
            world.Run("call MainMenuController.OnClick_Tab FacilitiesTab", "click \"" + facility + "\"");
            // ...until its entities are shown and the tab has slid open
            Transform tab = TestWorld.Find<FacilitiesTabController>().transform;
            Vector3 last = Vector3.zero;
            world.WaitUntil(() => TestWorld.Find<EntityView>() != null && last == (last = tab.position));
        }

        private static EntityView View(string tail)
        {
            // Returns null when no view with that tail is shown, which tests use to check that an
            // entity has left the view.
            return GameObject.Find(tail)?.GetComponent<EntityView>();
        }

        private static Vector2 Place(string tail)
        {
            return View(tail).rectTransform.anchoredPosition;
        }

        private static Color Colour(string tail)
        {
            return View(tail).GetComponent<PolygonRenderer>().color;
        }

        private static T Control<T>(string name) where T : Component
        {
            return GameObject.Find(name).GetComponent<T>();
        }

        private static JObject Stored(TestWorld world, string kind, uint id)
        {
            return (JObject)world.server.GetOrganisation(1)[kind].First(entity => (uint)entity["id"] == id);
        }

        // Chooses a date on the timeline, from today's, by its year, month, day and hour buttons
        private static void Choose(TestWorld world, DateTime date)
        {
            // Years are picked by their offset from this year, so next year's button is "Year1". A
            // month is clicked only within the current year, and the minutes of the date are
            // ignored.
            if (date.Year != DateTime.Today.Year)
                world.Run("click Year" + (date.Year - DateTime.Today.Year));
            else if (date.Month != DateTime.Today.Month)
                world.Run("click Month" + date.Month);
            world.Run("click TimelineDay(Clone)[" + date.Day + "]", "click Hour" + date.Hour);
        }

        private static UserObstacle Obstacle(int x, int y, int width, int length)
        {
            // The id is x + 1, so obstacles at different x have different ids. The single snapshot
            // puts the obstacle in facility 101 at (x, y) from the start of the fixed day the
            // tests use, and its dimensions give its size.
            return JsonUtility.FromJson<UserObstacle>("{\"id\":" + (x + 1) + ",\"dimensions\":[" + width + "," + length + "],\"snapshots\":[{\"date\":\"2030-01-01 00:00\","
                + "\"attime\":\"00:00\",\"actionType\":1,\"facilityID\":101,\"position\":{\"x\":" + x + ",\"y\":" + y + ",\"z\":0}}]}");
        }

        [Fact]
        public void ChoosingAFacilityShowsItsEntitiesWhereTheirSnapshotsPutThem()
        {
            using (TestWorld world = new TestWorld())
            {
                Open(world);
                FacilitiesTabController tab = TestWorld.Find<FacilitiesTabController>();
                // These are the entities in the Main Hangar now. N350KA only arrives later.
                Assert.Equal(new[] { "BENCH-1", "N172SP", "N525CJ", "TUG-1" }, tab.GetComponentsInChildren<EntityView>().Select(view => view.name).OrderBy(name => name));
                Assert.Equal(new Vector2(90f, 45f), Place("N525CJ"));
                Assert.Equal(90f, View("N525CJ").rectTransform.localEulerAngles.z, 3);
                TMPro.TextMeshProUGUI label = tab.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Single(text => text.text == "N525CJ");
                Assert.Equal(0.9f, label.transform.parent.localScale.x, 3);

                // Its status colour, the locked colour, cyan once selected; the aircraft's texture came from the image cache
                Assert.Equal(new Color(0.9f, 0.6f, 0.1f, 1f), Colour("N525CJ"));
                Assert.Equal(AppConstants.lockedColor, Colour("BENCH-1"));
                Assert.NotNull(View("N525CJ").GetComponent<PolygonRenderer>().texture);
                // Loading the texture leaves it in the asset cache under its model path.
                Assert.NotNull(Systems.AssetCache.GetAsset("models/cj3.png"));
                world.Run("click N525CJ");
                Assert.Equal(new Color(0f, 1f, 1f, 1f), Colour("N525CJ"));
            }
        }

        [Fact]
        public void MovedEntitiesAreSavedWithTheirEventRecordsUnlessLockedOrNotInteractable()
        {
            using (TestWorld world = new TestWorld())
            {
                Open(world);
                EntityView cessna = View("N172SP");
                // A command typed in the debug console, closed again, leaves the keys to the view
                world.Run("key LeftControl+LeftShift+BackQuote", "set InputCommands help", "key LeftControl+LeftShift+BackQuote");
                // The drag moves it from (30, 30) to (40, 35). One step of the arrow key then
                // makes x 41.
                world.Run("click N172SP", "drag N172SP 10 5");
                Input.Hold(KeyCode.RightArrow, true); // the arrow keys move it a foot at a time
                world.WaitUntil(() => Place("N172SP").x == 41f);
                Input.Hold(KeyCode.RightArrow, false);
                // Shift with the up arrow turns rather than moves: y stays 35. With the mouse's
                // quarter turn below, the rotation ends at 90 + 1 = 91.
                world.Run("key LeftShift+UpArrow", "wait 0");

                // Shift and the mouse turn it too: a quarter turn around it
                Input.Hold(KeyCode.LeftShift, true);
                Input.SetMousePosition(cessna.transform.position + new Vector3(0f, 10f, 0f));
                Engine.Step();
                Input.SetMousePosition(cessna.transform.position + new Vector3(-10f, 0f, 0f));
                Engine.Step();
                Input.Hold(KeyCode.LeftShift, false);
                world.WaitUntil(() => RequestQueue.IsEmpty() && Stored(world, "aircraft", 201)["snapshots"].Any(snapshot => (float)snapshot["position"]["x"] == 41f
                    && (float)snapshot["position"]["y"] == 35f && Math.Abs((float)snapshot["rotation"] - 91f) < 0.01f));
                // Once sent, the event records are cleared from the entity. The server keeps the
                // UpdatedInFacility record.
                Assert.Empty(cessna.userEntity.EventRecords);
                Assert.Contains(world.server.GetOrganisation(1)["aircraftEventRecords"],
                    record => (string)record["aircraftTail"] == "N172SP" && (int)record["actionType"] == (int)EventRecordActionType.UpdatedInFacility);

                // A locked entity and a view that isn't interactable stay where they are
                View("TUG-1").interactable = false;
                world.Run("drag BENCH-1 10 10", "drag TUG-1 10 0");
                // The BENCH-1 view (locked) and the TUG-1 view (set non-interactable above) keep
                // their places despite the drags.
                Assert.Equal(new Vector2(225f, 160f), Place("BENCH-1"));
                Assert.Equal(new Vector2(200f, 20f), Place("TUG-1"));

                // Logging in again shows the new place
                Open(world);
                Assert.Equal(new Vector2(41f, 35f), Place("N172SP"));
                Assert.Equal(91f, View("N172SP").rectTransform.localEulerAngles.z, 2);
            }
        }

        [Fact]
        public void TheCollisionOptionShowsTheBufferedOutlineContactPointsAndClosestGap()
        {
            using (TestWorld world = new TestWorld())
            {
                Open(world);
                ContactPointController contacts = TestWorld.Find<ContactPointController>();
                // Only active clones count, so the template point under the controller is never
                // included.
                Func<int> contactPoints = () => contacts.transform.Cast<Transform>().Count(point => point.name.EndsWith("(Clone)") && point.gameObject.activeSelf);
                world.Run("set DetectCollisions on", "click BENCH-1");

                // The bench, grown by the 2 ft buffer, is 7 ft from the right wall
                Assert.Equal("7.00 ft", contacts.GetComponentInChildren<Text>().text);
                // The selected bench's view gets a line renderer with eight lines.
                Assert.Equal(8, View("BENCH-1").GetComponentInChildren<LineRendererUI>().lines.Length);
                UserProfile.currentUser.userPrefs.units = UserPreferences.Units.Meters;
                Engine.Step();
                // The label follows the unit preference on the next Step: 7 ft × 0.3048 = 2.1336
                // m, shown as "2.13 m".
                Assert.Equal("2.13 m", contacts.GetComponentInChildren<Text>().text);

                // Pushed over the left wall, the Cessna touches it at two points
                world.Run("click N172SP", "drag N172SP -25 0");
                Assert.Equal(2, contactPoints());
                world.Run("set DetectCollisions off");
                Assert.Equal(0, contactPoints());
                // Switching the option off removes the outline renderer and the gap label.
                Assert.Null(View("N172SP").GetComponentInChildren<LineRendererUI>());
                Assert.Null(contacts.GetComponentInChildren<Text>());
            }
        }

        [Fact]
        public void RightOrControlClickTogglesTheDetailsDialogAndClosingSaves()
        {
            using (TestWorld world = new TestWorld())
            {
                Open(world);
                world.Run("click N172SP right");
                Assert.NotNull(TestWorld.Find<AircraftDetailsDialog>());
                // A second right-click on the same entity closes its dialog, and the note typed in
                // it is saved.
                world.Run("set InputNotes Checked", "click N172SP right");
                Assert.Null(TestWorld.Find<AircraftDetailsDialog>());
                world.WaitUntil(() => RequestQueue.IsEmpty() && (string)Stored(world, "aircraft", 201)["notes"] == "Checked");

                // A click with Control held opens and closes the dialog as a right-click does.
                Input.Hold(KeyCode.LeftControl, true);
                world.Run("click TUG-1");
                Assert.NotNull(TestWorld.Find<ObstacleDetailsDialog>());
                world.Run("click TUG-1");
                Input.Hold(KeyCode.LeftControl, false);
                Assert.Null(TestWorld.Find<ObstacleDetailsDialog>());
            }
        }

        [Fact]
        public void ChoosingADateOnTheTimelineMovesTheEntitiesToWhereTheyAreThen()
        {
            using (TestWorld world = new TestWorld())
            {
                Open(world);
                DateTime arrival = DateTime.Today.AddDays(3).AddHours(9); // N350KA comes in then
                Choose(world, arrival);
                Assert.Equal(arrival, TestWorld.Find<TimelineController>().selectedDate);
                Assert.Equal(new Vector2(160f, 100f), Place("N350KA"));
                world.Run("click Hour8");
                // At 08:00 the King Air has not arrived, so it has no view.
                Assert.Null(View("N350KA"));

                // Closing a dialog refreshes the timeline, and the entities with it
                View("N172SP").userEntity.SetPosition(arrival.AddHours(-1), new Vector3(50f, 50f, 0f));
                world.Run("click N525CJ right", "click N525CJ right");
                Assert.Equal(new Vector2(50f, 50f), Place("N172SP"));
            }
        }

        [Fact]
        public void TheEfficiencyDialogOpensForTheViewedFacilityOrAnotherWhoseOpenShowsIt()
        {
            using (TestWorld world = new TestWorld())
            {
                Open(world);
                world.Run("click btnEfficiency");
                Assert.Equal("Main Hangar", Control<InputField>("InputName").text);
                // Open is disabled for the facility already shown.
                Assert.False(Control<Button>("btnOpen").interactable);

                world.Run("click \"East Ramp\" right");
                Assert.Equal("East Ramp", Control<InputField>("InputName").text);
                world.Run("click btnOpen");
                // Open closes the dialog and switches to the East Ramp, whose N650GA then appears.
                Assert.Null(TestWorld.Find<FacilityEfficiencyDialog>());
                world.WaitUntil(() => View("N650GA") != null);

                // The obstacle named after the main hangar opens it
                world.Run("click MainHangar right", "click btnOpen");
                world.WaitUntil(() => View("N172SP") != null);
            }
        }

        [Fact]
        public void SelectionTracksOneMovementPerSelectionAndTheServerAddsItUp()
        {
            using (TestWorld world = new TestWorld())
            {
                Open(world);
                // Two drags within one selection, which the second click ends, are one movement
                // for facility 101.
                world.Run("click N172SP", "drag N172SP 5 0", "drag N172SP 5 0", "click N172SP");
                // Flushes the queued analytics, so the server can add them to the organisation's
                // totals.
                TeldelixAnalytics.SendPendingRequests();
                JObject totals = (JObject)world.server.GetOrganisation(1)["analytics"];
                world.WaitUntil(() => RequestQueue.IsEmpty() && (int?)totals["movements"]["101"] == 1 && (int)totals["timelineCount"] == 1);
            }
        }

        [Fact]
        public void SnapshotsByDateWithAndWithoutHangar4caster()
        {
            using (TestWorld world = new TestWorld())
            {
                Open(world);
                UserObstacle tug = Obstacle(10, 20, 6, 10);
                DateTime day = new DateTime(2030, 1, 1);
                // Before its only snapshot the obstacle is in no facility, so the id is 0. After
                // it, the snapshot's position holds.
                Assert.Equal(0u, tug.GetFacilityID(day.AddDays(-1)));
                Assert.Equal(new Vector3(10f, 20f, 0f), tug.GetPosition(day.AddDays(9)));

                // Moved and turned at noon: from then on; both changes make one event record
                tug.SetPosition(day.AddHours(12), new Vector3(30f, 20f, 0f));
                tug.SetRotation(day.AddHours(12), 45f);
                Assert.Equal(new Vector3(10f, 20f, 0f), tug.GetPosition(day.AddHours(11)));
                Assert.Equal(new Vector3(30f, 20f, 0f), tug.GetPosition(day.AddHours(13)));
                Assert.Equal(45f, tug.GetRotation(day.AddHours(12)));
                Assert.Single(tug.EventRecords);
                // Clearing the records lets the next count start from zero.
                tug.ClearEventRecords();

                // Into another facility: removed from the first, added to the second
                tug.SetFacilityID(day.AddDays(1), 102, UserEntity.EnterFacilityActionType);
                // At 23:00 the obstacle is still in 101. It is in 102 from the next day, and
                // leaving one facility and entering the other make the two records.
                Assert.Equal(101u, tug.GetFacilityID(day.AddHours(23)));
                Assert.Equal(102u, tug.GetFacilityID(day.AddDays(2)));
                Assert.Equal(2, tug.EventRecords.Count);

                // Without Hangar4caster dates are kept by the day: entries at its start, moves at its end
                UserProfile user = UserProfile.currentUser;
                user.Initialize(user.userID, user.orgID, user.sessionToken, user.owner, 0, 511, 1);
                tug.SetPosition(day.AddDays(3).AddHours(10), new Vector3(5f, 5f, 0f));
                // At day precision, the 10:00 move is kept at the day's end, so at noon the
                // obstacle is still at its noon position from before.
                Assert.Equal(new Vector3(30f, 20f, 0f), tug.GetPosition(day.AddDays(3).AddHours(12)));
                Assert.Equal(new Vector3(5f, 5f, 0f), tug.GetPosition(day.AddDays(3).AddHours(23).AddMinutes(59)));
                tug.SetFacilityID(day.AddDays(5).AddHours(10), 101, UserEntity.EnterFacilityActionType);
                // An entry at 10:00 counts from the start of its day.
                Assert.Equal(101u, tug.GetFacilityID(day.AddDays(5)));

                // ...so the tab views a day at its end, where a move made today stays
                TimelineController timeline = TestWorld.Find<TimelineController>();
                timeline.RefreshDate();
                world.Run("drag N172SP 10 0");
                timeline.RefreshDate();
                Assert.Equal(new Vector2(40f, 30f), Place("N172SP"));
                // Today's drag is kept at 23:59. Since the tab views the day at its end, the
                // refreshed view shows it at (40, 30).
                Assert.Equal(DateTime.Today.AddHours(23).AddMinutes(59), View("N172SP").userEntity.Snapshots.Last().date);
            }
        }

        [Fact]
        public void CollisionContactAndClosestPointsAgainstWallsAndEntities()
        {
            // Closest gaps only consider entities within this distance, here 10 ft. The value is
            // set on the current profile before any world is built.
            UserProfile.currentUser.userPrefs.collisionMaxDistance = 10f;
            // The walls of a 240 × 180 ft facility with no offset.
            LineRendererUI.Line[] walls = JsonUtility.FromJson<UserFacility>("{\"dimensions\":[240,180]}").GetWalls(0f, 0f);
            DateTime date = new DateTime(2030, 1, 2);
            // The bench is 10 ft wide centred at x = 6, so its left edge is at x = 1.
            UserObstacle bench = Obstacle(6, 50, 10, 20); // 1 ft from the left wall

            Assert.Empty(bench.GetContactPoints(date, walls));
            List<Vector2> touching = bench.GetContactPoints(date, walls, -2f);
            Assert.Equal(2, touching.Count);
            // With −2 passed, the outline reaches past the wall. The two contact points lie on x =
            // 0, beyond the bench's ends at y = 40 and 60.
            Assert.All(touching, point => Assert.True(Mathf.Abs(point.x) < 0.001f && Mathf.Abs(point.y - 50f) > 10f));

            // The closest gap: the wall's, unless an entity within the maximum distance is nearer
            UserObstacle far = Obstacle(40, 50, 10, 10);
            Vector2[] closest = bench.GetClosestCollisionPoints(date, new UserEntity[] { far }, walls);
            Assert.Equal(1f, closest[0].x, 3);
            Assert.Equal(0f, closest[1].x, 3);
            // The near obstacle spans x 10–20 and y 45–55, overlapping the bench's right edge at
            // 11. The contacts are therefore at its top and bottom edges, and the closest gap is
            // zero.
            UserObstacle near = Obstacle(15, 50, 10, 10);
            Assert.Equal(new[] { 45f, 55f }, bench.GetContactPoints(date, near).Select(point => point.y).OrderBy(y => y));
            closest = bench.GetClosestCollisionPoints(date, new UserEntity[] { near }, walls);
            Assert.Equal(0f, Vector2.Distance(closest[0], closest[1]), 3);
        }

        [Fact]
        public void TimelineColoursArrivalsAndDeparturesAndDisablesThePast()
        {
            using (TestWorld world = new TestWorld())
            {
                DateTime day = DateTime.Today.AddDays(1);
                string date = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                // The King Air's stored snapshots are rewritten before Open, so logging in loads
                // the changed stay.
                JToken snapshots = Stored(world, "aircraft", 204)["snapshots"];
                snapshots[0]["date"] = snapshots[0]["timeIn"] = date + " 09:00";
                snapshots[1]["date"] = snapshots[1]["timeOut"] = date + " 17:00";
                // Then in at 20 and out at 22 on the East Ramp, which this facility's timeline doesn't show
                JToken arrival = snapshots[0].DeepClone(), departure = snapshots[1].DeepClone();
                arrival["date"] = arrival["timeIn"] = date + " 20:00";
                arrival["attime"] = "20:00";
                arrival["facilityID"] = 102;
                departure["date"] = departure["timeOut"] = date + " 22:00";
                departure["attime"] = "22:00";
                ((JArray)snapshots).Add(arrival);
                ((JArray)snapshots).Add(departure);
                Open(world);

                DateTime now = DateTime.Now;
                for (int hour = 0; hour < 24; hour++)
                    Assert.Equal(hour >= now.Hour, Control<Toggle>("Hour" + hour).interactable);
                for (int month = 1; month <= 12; month++)
                    Assert.Equal(month >= now.Month, Control<Toggle>("Month" + month).interactable);
                Transform days = Control<Transform>("DayContainer");
                for (int i = 0; i < days.childCount; i++)
                    Assert.Equal(i + 1 >= now.Day, days.GetChild(i).GetComponent<Toggle>().interactable);

                // In at 9 and out at 17 the next day: that day and its month have both
                Choose(world, day);
                // Arrivals are green and departures magenta. The East Ramp hours 20 and 22 keep
                // the plain colour of hour 8.
                Assert.Equal(Color.green, Control<TimelineButton>("Hour9").backgroundColor);
                Assert.Equal(new Color(1f, 0f, 1f, 1f), Control<TimelineButton>("Hour17").backgroundColor);
                Assert.Equal(Control<TimelineButton>("Hour8").backgroundColor, Control<TimelineButton>("Hour20").backgroundColor);
                Assert.Equal(Control<TimelineButton>("Hour8").backgroundColor, Control<TimelineButton>("Hour22").backgroundColor);
                Color both = new Color(1f, 1f, 0f, 1f);
                // The chosen day, and its month, have both an arrival and a departure, so they are
                // yellow.
                Assert.Equal(both, Control<TimelineButton>("Month" + day.Month).backgroundColor);
                Assert.Equal(both, days.GetChild(day.Day - 1).GetComponent<TimelineButton>().backgroundColor);
            }
        }
    }
}
