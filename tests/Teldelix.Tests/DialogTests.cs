using System;
using System.Globalization;
using System.Linq;
using Data.Json;
using Data.User;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Facility;
using Xunit;

namespace Teldelix.Tests
{
    /// <summary>
    /// The aircraft, obstacle and efficiency dialogs opened from the facility view, and the rules they rest on
    /// </summary>
    public class DialogTests
    {
        // Logs the pilot in (stored account changed first) and shows the facility in the Facilities tab
        private static TestWorld ShowFacility(string facility = "Main Hangar", Action<JObject> changeUser = null)
        {
            TestWorld world = new TestWorld();
            changeUser?.Invoke(world.server.GetUser("pilot"));
            world.LogIn();
            world.Run("call MainMenuController.OnClick_Tab FacilitiesTab", "click \"" + facility + "\"");
            // Waits for at least one EntityView, so the facility's entities exist before a test
            // clicks them by name.
            world.WaitUntil(() => TestWorld.Find<EntityView>() != null);
            return world;
        }

        private static string Day(int days)
        {
            // Fixture dates are relative to today, so expected dates are built the same way. They
            // are formatted with the invariant culture as month-day-two-digit-year, the form the
            // dialogs' date fields show.
            return DateTime.Today.AddDays(days).ToString("MM-dd-yy", CultureInfo.InvariantCulture);
        }

        private static InputField Field(string name)
        {
            // Controls are found by GameObject name, so the strings in the tests must match the
            // names in the dialogs.
            return GameObject.Find(name).GetComponent<InputField>();
        }

        private static string Text(string name)
        {
            return Field(name).text;
        }

        private static bool Interactable(string name)
        {
            // Reads interactable from the Selectable base, so the same helper serves input fields,
            // toggles and buttons.
            return GameObject.Find(name).GetComponent<Selectable>().interactable;
        }

        // What the server keeps once the queued saves went through
        private static JToken Stored(TestWorld world, string kind, uint id)
        {
            // Saves go through a queue, so reads wait for it to empty. Preferences sit on the
            // pilot's user record and need no id. Every other kind is searched by id in
            // organisation 1's array.
            world.WaitUntil(RequestQueue.IsEmpty);
            return kind == "preferences" ? world.server.GetUser("pilot")[kind] : world.server.GetOrganisation(1)[kind].First(item => (uint)item["id"] == id);
        }

        private static void ClickWith(KeyCode key, Component target)
        {
            // The key is held only around the click, so just that click sees the modifier. The
            // Step afterwards lets its effects, such as the dialog closing, show before the next
            // assertion.
            Input.Hold(key, true);
            EventSystem.Click(target.gameObject);
            Input.Hold(key, false);
            Engine.Step();
        }

        [Fact]
        public void AircraftDetailsShowTheAircraftAndKeepItsEdits()
        {
            using (TestWorld world = ShowFacility())
            {
                world.Run("click N172SP right");
                Assert.Equal("Cessna 172 Skyhawk", Text("InputName"));
                Assert.Equal("36.10 ft", Text("InputWingspan"));
                Assert.Equal("8.90 ft", Text("InputTailHeight"));
                Assert.Equal("981.92 sq ft", Text("InputArea"));
                Assert.Equal(Day(-30), Text("InputInDate"));
                Assert.Equal("0800", Text("InputInTime"));
                Assert.Equal("", Text("InputOutDate"));
                // The rate is per square foot: 0.50 × 981.92 = 490.96, shown rounded as "491".
                Assert.Equal("0.50", Text("InputAircraftRate"));
                Assert.Equal("491", Text("InputAircraftRevenue"));
                Assert.Equal("442", Text("InputFacilityRevenue"));

                // Tail and owner are emptied, yet they are expected back unchanged in storage.
                // Notes and the fleet toggle are expected to change.
                world.Run("set InputTail \"\"", "set InputOwner \"\"", "set InputNotes \"Oil change\"", "set ToggleFleet off");
                // A Ctrl-click on the dialog itself closes it, and closing saves.
                ClickWith(KeyCode.LeftControl, TestWorld.Find<AircraftDetailsDialog>());
                Assert.Null(TestWorld.Find<AircraftDetailsDialog>());
                JToken stored = Stored(world, "aircraft", 201);
                Assert.Equal("N172SP", (string)stored["tail"]);
                Assert.Equal("J. Miller", (string)stored["owner"]);
                Assert.Equal("Oil change", (string)stored["notes"]);
                Assert.False((bool)stored["inFleet"]);
            }
        }

        [Fact]
        public void AircraftDetailsAreReadOnlyWithoutWriteAccessAndInThePreferredUnit()
        {
            using (TestWorld world = ShowFacility(changeUser: user =>
            {
                user["writeAccess"] = 0;
                // Preference units 1 switches the dialog to metres, which the next asserts show.
                user["preferences"]["units"] = 1;
            }))
            {
                world.Run("click N172SP right");
                // 36.10 ft × 0.3048 = 11.003 m, shown as "11.00 m"; 981.92 sq ft × 0.092903 ≈
                // 91.22 sq m.
                Assert.Equal("11.00 m", Text("InputWingspan"));
                Assert.Equal("91.22 sq m", Text("InputArea"));
                AircraftDetailsDialog dialog = TestWorld.Find<AircraftDetailsDialog>();
                Assert.All(dialog.GetComponentsInChildren<InputField>(), input => Assert.False(input.interactable));
                Assert.All(dialog.GetComponentsInChildren<Toggle>(), toggle => Assert.False(toggle.interactable));
                Assert.False(Interactable("BtnLock"));
            }
        }

        [Fact]
        public void AircraftDetailsSetTheDatesInAndOut()
        {
            using (TestWorld world = ShowFacility())
            {
                DateTime today = DateTime.Today;
                // Each pick button opens the picker, and Pick sets both the date and the time of
                // that field.
                world.Run("click N172SP right", "click btnPickIn", "call DateTimePicker.Pick " + today.AddDays(-40).ToString("yyyy-MM-dd") + "T09:30",
                    "click btnPickOut", "call DateTimePicker.Pick " + today.AddDays(20).ToString("yyyy-MM-dd") + "T17:00");
                Assert.Equal(Day(-40), Text("InputInDate"));
                Assert.Equal("0930", Text("InputInTime"));
                Assert.Equal(Day(20), Text("InputOutDate"));
                Assert.Equal("1700", Text("InputOutTime"));
                // A right-click on the dialog's own object closes it and saves.
                world.Run("click AircraftDetailsDialog(Clone) right");
                string[] expected = { today.AddDays(-40).ToString("yyyy-MM-dd") + " 09:30", today.AddDays(20).ToString("yyyy-MM-dd") + " 17:00" };
                // Sorting the yyyy-MM-dd HH:mm strings puts them in date order, so the stored
                // snapshots must be exactly the new in and out.
                Assert.Equal(expected, Stored(world, "aircraft", 201)["snapshots"].Select(snapshot => (string)snapshot["date"]).OrderBy(date => date));

                // An out date before the in date is refused
                world.Run("click N172SP right");
                Assert.Equal(Day(20), Text("InputOutDate"));
                world.Run("set InputOutDate " + Day(-50));
                Assert.Contains("Out date must be later than In date", TestWorld.Find<InfoDialog>().GetComponentInChildren<Text>().text);
                // After the refusal, the model's last snapshot keeps the out time picked earlier,
                // today + 20 days at 17:00.
                Assert.Equal(today.AddDays(20).AddHours(17), UserProfile.currentUser.userAircraft[0].Snapshots.Last().date);
            }
        }

        [Fact]
        public void AircraftDetailsTradeRateForRevenueAndLockTheInventory()
        {
            using (TestWorld world = ShowFacility())
            {
                world.Run("click N172SP right", "set InputAircraftRate 1");
                // A rate of 1 gives 1 × 981.92, shown as "982".
                Assert.Equal("982", Text("InputAircraftRevenue"));
                world.Run("set ToggleChargeForBuffer on");
                Assert.Equal("1,251", Text("InputAircraftRevenue")); // 2 ft buffer around: 40.1 × 31.2
                Assert.Equal("563", Text("InputFacilityRevenue"));
                world.Run("set InputAircraftRevenue 2000");
                // Entering a revenue derives the rate: 2000 / 1251.12 = 1.5986, kept as 1.60. The
                // check to three decimals only passes if the stored rate itself was rounded.
                Assert.Equal("1.60", Text("InputAircraftRate"));
                Assert.Equal(1.6, UserProfile.currentUser.userAircraft[0].rate, 3);

                UserPreferences prefs = UserProfile.currentUser.userPrefs;
                // Locking blanks and disables the revenue field and is saved as a preference.
                world.Run("click BtnLock");
                Assert.Equal("", Text("InputAircraftRevenue"));
                Assert.False(Interactable("InputAircraftRevenue"));
                Assert.True((bool)Stored(world, "preferences", 0)["inventoryLocked"]);
                // The loop checks the lock before each try. A wrong code ("9999") and the quoted
                // empty entry leave it locked, and only "1234" opens it.
                foreach (string password in new[] { "9999", "\"\"", "1234" })
                {
                    Assert.True(prefs.inventoryLocked);
                    world.Run("click BtnLock", "set InputText " + password, "click btnSubmit");
                }
                Assert.False(prefs.inventoryLocked);
                // The revenue comes back from the rounded rate: 1.60 × 1251.12 = 2001.79, shown as
                // "2,002".
                Assert.Equal("2,002", Text("InputAircraftRevenue"));
                Assert.False((bool)Stored(world, "preferences", 0)["inventoryLocked"]);
            }
        }

        [Fact]
        public void ObstacleDetailsCountInRevenueSaveOnCloseAndOpenTheirFacility()
        {
            using (TestWorld world = ShowFacility())
            {
                world.Run("click TUG-1 right");
                Assert.Equal("6.00 ft", Text("InputDimension0"));
                Assert.Equal("10.00 ft", Text("InputDimension1"));
                // The tug's area is 6 × 10 = 60 sq ft. Its rate stays empty and disabled until it
                // is counted in revenue.
                Assert.Equal("60.00 sq ft", Text("InputArea"));
                Assert.Equal("Electric tug", Text("InputDescription"));
                Assert.Equal("", Text("InputObstacleRate"));
                Assert.False(Interactable("InputObstacleRate"));
                // Open is disabled for this obstacle, unlike the MainHangar obstacle on the East
                // Ramp further down.
                Assert.False(Interactable("btnOpen"));

                world.Run("set ToggleIncludeInRevenue on", "set ToggleIncludeInEfficiency off", "set InputObstacleRate 2",
                    "set InputOwner \"\"", "set InputNotes Weekly");
                // 2 × 60 sq ft = 120.
                Assert.Equal("120", Text("InputObstacleRevenue"));
                Assert.Equal("27", Text("InputFacilityRevenue"));
                world.Run("set InputObstacleRevenue 90");
                // A revenue of 90 over 60 sq ft gives a rate of 1.50.
                Assert.Equal("1.50", Text("InputObstacleRate"));
                ClickWith(KeyCode.LeftAlt, TestWorld.Find<ObstacleDetailsDialog>());
                JToken stored = Stored(world, "obstacles", 301);
                Assert.True((bool)stored["includeInRevenue"]);
                Assert.False((bool)stored["includeInEfficiency"]);
                Assert.Equal(1.5, (double)stored["rate"]);
                // The emptied owner field keeps the stored owner.
                Assert.Equal("Northwind Aviation", (string)stored["owner"]);
                Assert.Equal("Weekly", (string)stored["notes"]);

                // Without an area, a revenue leaves the rate as it is, and later edits still count
                UserObstacle tug = UserProfile.currentUser.userObstacles.Find(obstacle => obstacle.tail == "TUG-1");
                tug.dimensions = new float[] { 0, 0 };
                world.Run("click TUG-1 right", "set InputObstacleRevenue 50", "set InputNotes Daily");
                Assert.Equal("1.50", Text("InputObstacleRate"));
                // Edits reach the model while the dialog is still open, even after the revenue was
                // ignored.
                Assert.Equal("Daily", tug.notes);
                ClickWith(KeyCode.LeftAlt, TestWorld.Find<ObstacleDetailsDialog>());

                // The fuel truck on the East Ramp stands for the Main Hangar
                world.Run("click \"East Ramp\"");
                world.WaitUntil(() => GameObject.Find("MainHangar") != null);
                world.Run("click MainHangar right", "click btnOpen");
                world.WaitUntil(() => GameObject.Find("N172SP") != null);
                // Open switches the shown facility and also closes the dialog.
                Assert.Null(TestWorld.Find<ObstacleDetailsDialog>());
            }
        }

        [Fact]
        public void FacilityEfficiencyShowsTheFacilityAtTheDateAndSavesOnClose()
        {
            using (TestWorld world = ShowFacility())
            {
                world.Run("click btnEfficiency");
                Assert.Equal("Main Hangar", Text("InputName"));
                Assert.Equal("Northwind Aviation", Text("InputOwner"));
                Assert.Equal("28.00", Text("InputDoorHeight"));
                Assert.Equal("180.00 ft", Text("InputDimension1"));
                // The total area is 240 × 180 = 43,200 sq ft.
                Assert.Equal("43,200.00 sq ft", Text("InputTotalArea"));
                // Used area counts only entities included in efficiency: 981.92 + 2728.96 + 48 +
                // 60 (tug) = 3,818.88, shown as "3,819". Available is 43,200 − 3,819 = 39,381.
                Assert.Equal("3,819 sq ft", Text("InputUsedArea"));
                Assert.Equal("39,381 sq ft", Text("InputAvailableArea"));
                // Revenue stays blank until the lock is opened with the code.
                Assert.Equal("", Text("InputAircraftRevenue"));
                Assert.False(Interactable("btnOpen"));

                world.Run("click btnLock", "set InputText 1234", "click btnSubmit");
                // Aircraft revenue is 490.96 + 2055.924 = 2,546.88. The actual rate is 2,546.88 /
                // 43,200 ≈ 0.059, shown as "0.06".
                Assert.Equal("2,547", Text("InputAircraftRevenue"));
                Assert.Equal("0", Text("InputObstacleRevenue"));
                Assert.Equal("0.06", Text("InputActualRate"));
                world.Run("call FacilityEfficiencyDialog.SetSnapshotDate " + DateTime.Today.AddDays(4).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                // 3,818.88 + 2,703.93 = 6,522.81, shown as "6,523".
                Assert.Equal("6,523 sq ft", Text("InputUsedArea")); // the King Air has come in

                world.Run("set InputNotes \"Door motor due\"", "set ToggleLocked on", "set InputProjectedRate 0.5", "click EfficiencyDialog(Clone) right");
                JToken stored = Stored(world, "facilities", 101);
                Assert.Equal("Door motor due", (string)stored["notes"]);
                Assert.True((bool)stored["isLocked"]);
                Assert.Equal(0.5, (double)stored["rate"]);
                // The unlock above stored the preference as false. ToggleLocked set only the
                // facility's own isLocked.
                Assert.False((bool)Stored(world, "preferences", 0)["facilitiesLocked"]);

                // The East Ramp's list entry while the Main Hangar is shown: no door; Open shows it, an unparsable rate is not saved
                world.Run("click \"East Ramp\"");
                world.WaitUntil(() => GameObject.Find("MainHangar") != null);
                world.Run("click MainHangar right", "click btnOpen");
                world.WaitUntil(() => GameObject.Find("N172SP") != null);
                world.Run("click \"East Ramp\" right");
                Assert.Equal("N/A", Text("InputDoorHeight"));
                Assert.Equal("24", Text("InputObstacleRevenue"));
                world.Run("set InputProjectedRate abc", "click btnOpen");
                world.WaitUntil(() => GameObject.Find("N650GA") != null);
                // The stored East Ramp rate keeps its earlier 0.2, since "abc" does not parse.
                Assert.Equal(0.2, (double)Stored(world, "facilities", 102)["rate"]);
            }
        }

        [Fact]
        public void RevenueAndUsedAreaFollowTheBufferTheInclusionsAndTheDate()
        {
            using (TestWorld world = new TestWorld())
            {
                world.LogIn();
                UserProfile user = UserProfile.currentUser;
                Assert.Equal(0.5m * 981.92m, user.userAircraft[0].GetRevenue(), 2);                  // N172SP
                // With the buffer, each side grows by 2 ft, and this footprint is charged at 0.65.
                Assert.Equal(0.65m * (57.3m * 55.2m), user.userAircraft[1].GetRevenue(), 2);         // N525CJ, 2 ft buffer charged

                UserObstacle tug = user.userObstacles[0];
                // An obstacle earns nothing until it is included in revenue.
                Assert.Equal(0m, tug.GetRevenue());
                tug.includeInRevenue = true;
                tug.rate = 1;
                Assert.Equal(60m, tug.GetRevenue(), 2);
                Assert.Equal(60f, tug.GetEfficiencyArea(), 2);
                tug.includeInEfficiency = false;
                Assert.Equal(0f, tug.GetEfficiencyArea());

                UserFacility hangar = user.userFacilities[0];
                DateTime now = DateTime.Now;
                // Used area takes the unbuffered footprints, 2728.96 for N525CJ rather than 57.3 ×
                // 55.2. The tug drops out once it is excluded from efficiency.
                Assert.Equal(981.92f + 2728.96f + 48f, hangar.GetUsedArea(now), 1);
                // 0.5 × 981.92 = 490.96 and 0.65 × 3162.96 = 2055.924.
                Assert.Equal(490.96m + 2055.924m, hangar.GetAircraftRevenue(now), 2);
                Assert.Equal(60m, hangar.GetObstacleRevenue(now), 2);
                Assert.Equal(981.92f + 2728.96f + 48f + 2703.93f, hangar.GetUsedArea(DateTime.Today.AddDays(4)), 1);  // the King Air's stay
                Assert.Equal(981.92f + 2728.96f + 48f, hangar.GetUsedArea(DateTime.Today.AddDays(7)), 1);
                // Ninety days back, none of the entities is in the hangar yet.
                Assert.Equal(0f, hangar.GetUsedArea(DateTime.Today.AddDays(-90)));
            }
        }

        [Fact]
        public void DatesInAndOutMoveTheStay()
        {
            using (TestWorld world = new TestWorld())
            {
                world.LogIn();
                UserProfile user = UserProfile.currentUser;
                DateTime day = DateTime.Today, reference = day.AddDays(4), dateIn = day.AddDays(3).AddHours(9), dateOut = day.AddDays(6).AddHours(17);
                // Each case copies the King Air, so every change starts from the same stay. That
                // stay is in on day 3 at 09:00 and out on day 6 at 17:00, with the reference on
                // day 4 inside it.
                DateTime[] Dates(Action<UserAircraft> change)
                {
                    UserAircraft kingAir = new UserAircraft(user.userAircraft[3]);
                    change(kingAir);
                    return kingAir.Snapshots.Select(snapshot => snapshot.date).ToArray();
                }

                // Hangar4caster: to the minute
                Assert.Equal(new[] { day.AddDays(1).AddHours(8), dateOut }, Dates(a => a.SetDateIn(reference, day.AddDays(1).AddHours(8))));
                Assert.Equal(new[] { day.AddDays(4).AddHours(12), dateOut }, Dates(a => a.SetDateIn(reference, day.AddDays(4).AddHours(12))));
                // Clearing the in date leaves a single snapshot, at the original in time.
                Assert.Equal(new[] { dateIn }, Dates(a => a.SetDateIn(reference, null)));
                Assert.Equal(new[] { dateIn, day.AddDays(5).AddHours(10) }, Dates(a => a.SetDateOut(reference, day.AddDays(5).AddHours(10))));
                Assert.Equal(new[] { dateIn, day.AddDays(8).AddHours(10) }, Dates(a => a.SetDateOut(reference, day.AddDays(8).AddHours(10))));
                Assert.Equal(new[] { dateIn, dateOut }, Dates(a => a.SetDateOut(reference, dateOut)));
                // Clearing the out date drops the out snapshot.
                Assert.Equal(new[] { dateIn }, Dates(a => a.SetDateOut(reference, null)));

                // Otherwise to the day
                user.Initialize(user.userID, user.orgID, user.sessionToken, user.owner, 0, 511, 1);
                // The 08:00 in time is kept as midnight of that day, and the 10:00 out time
                // likewise.
                Assert.Equal(new[] { day.AddDays(1), dateOut }, Dates(a => a.SetDateIn(reference, day.AddDays(1).AddHours(8))));
                Assert.Equal(new[] { dateIn, day.AddDays(8) }, Dates(a => a.SetDateOut(reference, day.AddDays(8).AddHours(10))));
            }
        }
    }
}
