/*
 * Builds each report by id with ReportDefinitions.GetReport from the logged-in user's profile and
 * compares it as flattened text lines. Fixture dates are written relative to today through Day, so
 * the expected strings follow the run date. Some tests change the server's JSON or an aircraft's
 * snapshot, then call GetProfile and wait for it before building the report again.
 * ReportTypesAndUnknownID uses only static definitions and needs no login.
 */
using System;
using System.Linq;
using Data.Json;
using Data.Reports;
using Data.User;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Teldelix.Tests
{
    /// <summary>
    /// The reports on pilot's profile from the web API stand-in (Northwind Aviation in data.json)
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// The date is formatted the way report cells show it; for example, Day(-5) is the date
        /// five days ago.
        /// </summary>
        private static string Day(int days)
        {
            return DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");
        }

        // Each table as "[title]" then its rows, cells joined by '|'
        private static string[] Lines(int id, ReportDetail detail = ReportDetail.Full, string filter = "", DateTime? date = null)
        {
            // date defaults to now, detail to Full and filter to empty, which gives a report with
            // no filter.
            Report report = ReportDefinitions.GetReport(id, date ?? DateTime.Now, detail, filter);
            // An untitled table produces the line "[]", so a report with one untitled table starts
            // with that line.
            return report.tables.SelectMany(table => new[] { "[" + table.title + "]" }.Concat(table.rows.Select(row => string.Join("|", row.cells)))).ToArray();
        }

        /// <summary>
        /// The world is returned undisposed, and each caller's using block disposes it.
        /// </summary>
        private static TestWorld LogIn()
        {
            TestWorld world = new TestWorld();
            world.LogIn();
            return world;
        }

        [Fact]
        public void InventoryByFacility()
        {
            using (TestWorld world = LogIn())
            {
                // There is one table per facility; N350KA is absent today because it has not
                // arrived yet.
                Assert.Equal(new[] { "[East Ramp]", "N650GA|East Ramp|Gulfstream G650|Apex Holdings|0.55",
                    "[Main Hangar]", "N172SP|Main Hangar|Cessna 172 Skyhawk|J. Miller|0.50", "N525CJ|Main Hangar|Cessna Citation CJ3|Skyline Charter|0.65" }, Lines(0));
                // N350KA comes in three days from now
                Assert.Contains("N350KA|Main Hangar|Beechcraft King Air 350|Coastal Air|0.60",
                    ReportDefinitions.GetReport(0, DateTime.Today.AddDays(4)).tables[1].rows.Select(row => string.Join("|", row.cells)));
            }
        }

        [Fact]
        public void InventoryByTailNumber()
        {
            using (TestWorld world = LogIn())
            {
                // There is a single untitled table ordered by tail number.
                Assert.Equal(new[] { "[]", "N172SP|Main Hangar|Cessna 172 Skyhawk|J. Miller|0.50", "N525CJ|Main Hangar|Cessna Citation CJ3|Skyline Charter|0.65",
                    "N650GA|East Ramp|Gulfstream G650|Apex Holdings|0.55" }, Lines(1));
                // In the facility where it is on the report's date
                Assert.Contains("N350KA|Main Hangar|Beechcraft King Air 350|Coastal Air|0.60", Lines(1, date: DateTime.Today.AddDays(4)));
            }
        }

        [Fact]
        public void InventoryByStatus()
        {
            using (TestWorld world = LogIn())
            {
                // Grouped by status, N350KA shows UNASSIGNED today and Main Hangar once the report
                // date is after its arrival.
                Assert.Equal(new[] { "[Available]", "N172SP|Main Hangar|Cessna 172 Skyhawk|982|0.50", "N350KA|UNASSIGNED|Beechcraft King Air 350|2,704|0.60",
                    "[Maintenance]", "N525CJ|Main Hangar|Cessna Citation CJ3|2,729|0.65", "[Departing]", "N650GA|East Ramp|Gulfstream G650|9,940|0.55" }, Lines(4));
                Assert.Contains("N350KA|Main Hangar|Beechcraft King Air 350|2,704|0.60", Lines(4, date: DateTime.Today.AddDays(4)));
            }
        }

        [Fact]
        public void FacilitiesByAreaEfficiency()
        {
            using (TestWorld world = LogIn())
            {
                // Main Hangar: 36.1 x 27.2 + 53.3 x 51.2 + the tug and bench (the fuel truck counts on East Ramp for revenue only)
                Assert.Equal(new[] { "[]", "Main Hangar|43,200|3,819|0.45|8.8%", "East Ramp|120,000|9,940|0.20|8.3%" }, Lines(2));
            }
        }

        [Fact]
        public void FacilitiesByRevenueEfficiency()
        {
            using (TestWorld world = LogIn())
            {
                // N525CJ charges for its 2 ft buffer: 57.3 x 55.2 x 0.65
                Assert.Equal(new[] { "[]", "East Ramp|24,000|5,491|0.20|22.9%", "Main Hangar|19,440|2,547|0.45|13.1%" }, Lines(3));
            }
        }

        [Fact]
        public void TowLogByLeadFullAndMinimal()
        {
            using (TestWorld world = LogIn())
            {
                // Each per-lead row gives the last tow, the total time, the average and the count;
                // for example, R. Diaz has 2 tows totalling 40 min, averaging 20. The grand total
                // is 70 min over 3 tows, averaging 23:20.
                string[] totals = { "[]", "K. Olsen|" + Day(-30) + " 08:00|00:30:00|00:30:00|1", "R. Diaz|" + Day(-5) + " 09:55|00:40:00|00:20:00|2",
                    "[]", "|" + Day(-5) + " 09:55|01:10:00|00:23:20|3" };
                string[] full = Lines(5);
                // The full report has 9 lines: a title, 3 tow rows, then the 5 total lines.
                Assert.Equal(9, full.Length);
                Assert.Equal("K. Olsen|" + Day(-30) + " 07:30|" + Day(-30) + " 08:00|00:30:00|N172SP|Cessna|172 Skyhawk|Tow bar|East Ramp|Main Hangar|D. Park/E. Ruiz/F. Long/|Y/N/Y/Y/Y/N", full[1]);
                Assert.Equal(totals, full.Skip(4));

                string[] minimal = Lines(5, ReportDetail.Minimal);
                Assert.Equal(12, minimal.Length);
                Assert.Equal(new[] { "K. Olsen|" + Day(-30) + " 07:30|00:30:00|N172SP|Cessna|Tow bar|East Ramp", "|" + Day(-30) + " 08:00|||172 Skyhawk||Main Hangar" }, minimal.Skip(1).Take(2));
                Assert.Equal(totals, minimal.Skip(7));

                // Totals over a day keep their whole hours
                foreach (JToken tow in world.server.GetOrganisation(1)["towRecords"])
                    tow["elapsed"] = "20:00:00";
                bool fetched = false;
                // The report reads the cached profile, so the edited server data needs a new
                // GetProfile before it shows.
                UserProfile.currentUser.GetProfile(Utility.CoroutineBehaviour.instance, () => fetched = true, UserProfile.DataType.Essential);
                world.WaitUntil(() => fetched);
                totals = new[] { "[]", "K. Olsen|" + Day(-30) + " 08:00|20:00:00|20:00:00|1", "R. Diaz|" + Day(-5) + " 09:55|40:00:00|20:00:00|2",
                    "[]", "|" + Day(-5) + " 09:55|60:00:00|20:00:00|3" };
                Assert.Equal(totals, Lines(5).Skip(4));
                Assert.Equal(totals, Lines(5, ReportDetail.Minimal).Skip(7));
            }
        }

        [Fact]
        public void EventLogByTailWithFilterAndSavedMoves()
        {
            using (TestWorld world = LogIn())
            {
                Assert.Equal(new[] { "[N172SP]", Day(-30) + " 08:00|Added|Main Hangar|Pat", "[N525CJ]", Day(-10) + " 14:30|Added|Main Hangar|Sam",
                    Day(-9) + " 11:00|Updated|Main Hangar|Sam", "[N650GA]", Day(-5) + " 10:00|Added|East Ramp|Pat" }, Lines(6));
                // The filter matches part of a tail number, so "525" selects N525CJ.
                Assert.Equal(new[] { "[N525CJ]", Day(-10) + " 14:30|Added|Main Hangar|Sam", Day(-9) + " 11:00|Updated|Main Hangar|Sam" }, Lines(6, ReportDetail.Full, "525"));

                // Moving N172SP to East Ramp and saving it: the server keeps the event records and the next profile has them
                UserAircraft aircraft = UserProfile.currentUser.userAircraft.Find(a => a.tail == "N172SP");
                aircraft.SetSnapshot(DateTime.Now, 102, Vector3.zero, 0, UserEntity.EnterFacilityActionType);
                // The update goes through RequestQueue, and the wait for an empty queue ensures
                // the server has it before the refetch.
                RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateAircraft.php", new ModifyUserAircraftRequest(new[] { aircraft })));
                world.WaitUntil(() => RequestQueue.IsEmpty());
                bool fetched = false;
                UserProfile.currentUser.GetProfile(Utility.CoroutineBehaviour.instance, () => fetched = true, UserProfile.DataType.Essential);
                world.WaitUntil(() => fetched);
                string[] lines = Lines(6, ReportDetail.Full, "N172SP");
                // Substring(17) drops the "yyyy-MM-dd HH:mm|" prefix (10 + 1 + 5 + 1 characters),
                // and Skip(2) drops the title and the original Added line.
                Assert.Equal(new[] { "Removed|Main Hangar|Pat", "Added|East Ramp|Pat" }, lines.Skip(2).Select(line => line.Substring(17)));
            }
        }

        [Fact]
        public void MovementScheduleByTailOrFromDate()
        {
            using (TestWorld world = LogIn())
            {
                string comingIn = Day(3) + "|09:00|N350KA|In|Main Hangar";
                string goingOut = Day(6) + "|17:00|N350KA|Out|Main Hangar";
                // Without a filter the schedule lists only coming movements, grouped by day.
                Assert.Equal(new[] { "[" + Day(3) + "]", comingIn, "[" + Day(6) + "]", goingOut }, Lines(7));
                Assert.Equal(new[] { "[" + Day(-30) + "]", Day(-30) + "|08:00|N172SP|In|Main Hangar" }, Lines(7, ReportDetail.Full, "N172SP"));
                // A date filter lists movements from that date onward, so the day -30 arrival
                // falls out while those on -10, -5, 3 and 6 remain.
                Assert.Equal(new[] { Day(-10) + "|14:30|N525CJ|In|Main Hangar", Day(-5) + "|10:00|N650GA|In|East Ramp", comingIn, goingOut },
                    Lines(7, ReportDetail.Full, Day(-20)).Where(line => !line.StartsWith("[")));

                // Today's movements stay on the schedule all day
                UserProfile.currentUser.userAircraft.Find(a => a.tail == "N172SP").SetSnapshot(DateTime.Now, 102, Vector3.zero, 0, UserEntity.EnterFacilityActionType);
                // A movement made today is listed first even though its time has already passed.
                Assert.Equal(new[] { "[" + Day(0) + "]", Day(0) + "|08:00|N172SP|In|East Ramp" }, Lines(7).Take(2));
            }
        }

        [Fact]
        public void ReportTypesAndUnknownID()
        {
            // The list order differs from id order, with id 4 placed between 1 and 2.
            Assert.Equal(new[] { 0, 1, 4, 2, 3, 5, 6, 7 }, ReportDefinitions.GetReportTypes().Cast<ReportDefinitions.ListBoxItem>().Select(item => item.id));
            ReportDefinitions.ListBoxItem revenue = ReportDefinitions.GetReportTypeByID(3);
            Assert.Equal("Facility Rank by Revenue Eff", revenue.label + " " + revenue.subLabel);
            Assert.Null(ReportDefinitions.GetReportTypeByID(8));
            // Id 8 has no type to look up, which gives null, and GetReport throws for it as well
            // as for -1.
            Assert.Throws<ArgumentOutOfRangeException>(() => ReportDefinitions.GetReport(8, DateTime.Now));
            Assert.Throws<ArgumentOutOfRangeException>(() => ReportDefinitions.GetReport(-1, DateTime.Now, ReportDetail.Minimal));
        }
    }
}
