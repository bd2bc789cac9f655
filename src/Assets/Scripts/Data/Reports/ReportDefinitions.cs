/*
 * Builds the tabular reports the app shows from the current user's profile: facilities, aircraft,
 * status categories, tow records, aircraft event records and daily aircraft snapshots. A fixed
 * list pairs each numeric report id with a two-part label. Callers pass one of those ids to
 * GetReport, which picks the full or minimal layout. GetFullReport switches on the id, copies and
 * sorts the relevant profile collection, and turns each entity into a Report.Table.Row of
 * preformatted strings before adding tables to a new Report. Every report reads
 * UserProfile.currentUser, so it must be set before any report is built.
 */
using Data.Json;
using Data.User;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Data.Reports
{
	public class ReportDefinitions
	{
		/// <summary>
		/// Immutable report-type entry: id is the value GetFullReport switches on, and label and
		/// subLabel are the two text parts of the entry.
		/// </summary>
		public class ListBoxItem
		{
			public int id { get; private set; }
			public string label { get; private set; }
			public string subLabel { get; private set; }

			public ListBoxItem(int id, string label, string subLabel)
			{
				this.id = id;
				this.label = label;
				this.subLabel = subLabel;
			}
		}

		/// <summary>
		/// Array order is not id order: id 4 (Inventory by Status) sits with the other inventory
		/// entries. Code should look types up by id, not by position. Ids 0 to 7 here are exactly
		/// the ones GetFullReport accepts.
		/// </summary>
		private static ListBoxItem[] m_ReportTypes = new ListBoxItem[]
		{
			new ListBoxItem(0, "Inventory", "by Facility"),
			new ListBoxItem(1, "Inventory", "by Tail Number"),
			new ListBoxItem(4, "Inventory", "by Status"),
			new ListBoxItem(2, "Facility Rank", "by Area Eff"),
			new ListBoxItem(3, "Facility Rank", "by Revenue Eff"),
			new ListBoxItem(5, "Tow Log", "by Lead"),
			new ListBoxItem(6, "Event Log", "Aircraft"),
			new ListBoxItem(7, "Movement", "Schedule"),
		};

		/// <summary>
		/// Returns the array itself as a non-generic IEnumerable, so callers enumerate ListBoxItem
		/// objects in array order and must cast each element.
		/// </summary>
		public static IEnumerable GetReportTypes()
		{
			return m_ReportTypes;
		}

		/// <summary>
		/// Linear scan over the entries; returns the first whose id matches, or null for an id not
		/// in the list, such as 8.
		/// </summary>
		public static ListBoxItem GetReportTypeByID(int reportTypeID)
		{
			foreach (ListBoxItem item in m_ReportTypes)
			{
				if (item.id == reportTypeID)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Only ReportDetail.Minimal takes the partial path; every other detail value, including
		/// the default Full, builds the full report. Of all the reports, only the event log and the
		/// movement schedule read filter.
		/// </summary>
		public static Report GetReport(int reportTypeID, DateTime snapshotDate, ReportDetail detail = ReportDetail.Full, string filter = "")
		{
			switch (detail)
			{
				case ReportDetail.Minimal:
				return GetPartialReport(reportTypeID, snapshotDate, filter);

				default:
				return GetFullReport(reportTypeID, snapshotDate, filter);
			}
		}

		/// <summary>
		/// Each case creates the Report with its title and adds tables only when there is data, so
		/// an empty profile gives a titled report with no tables rather than null. An id outside 0
		/// to 7 throws. Profile lists are copied before sorting, so the user's own collections keep
		/// their order.
		/// </summary>
		private static Report GetFullReport(int reportTypeID, DateTime snapshotDate, string filter)
		{
			Report report = null;

			switch (reportTypeID)
			{
				// One table per facility, titled with its two name parts joined by a space. A
				// facility that holds no aircraft on snapshotDate gets no table at all.
				case 0: //FACILITY REPORT
				{
					report = new Report("Inventory by Facility");

					// Sort facilities by name
					List<UserFacility> facilities = new List<UserFacility>(UserProfile.currentUser.userFacilities);
					// The sort key joins nameA and nameB without a separator, so "Hangar" + "B1"
					// and "HangarB" + "1" compare as the same string.
					facilities.Sort(delegate (UserFacility facility1, UserFacility facility2)
					{
						return (facility1.nameA + facility1.nameB).CompareTo(facility2.nameA + facility2.nameB);
					});

					// Iterate over facilities
					if (facilities.Count > 0)
					{
						foreach (var facility in facilities)
						{
							// The five column widths sum to 1.0: four of 0.21 plus 0.16.
							Report.Table facilityTable = new Report.Table(facility.nameA + " " + facility.nameB,
							new Report.Table.Column[] {
								new Report.Table.Column("Tail", 0.21f, TextAnchor.MiddleLeft),
								new Report.Table.Column("Facility", 0.21f, TextAnchor.MiddleLeft),
								new Report.Table.Column("Type", 0.21f, TextAnchor.MiddleLeft),
								new Report.Table.Column("Owner", 0.21f, TextAnchor.MiddleLeft),
								new Report.Table.Column("Rate", 0.16f, TextAnchor.MiddleRight)
							});

							// Get aircraft in facility
							UserAircraft[] userAircraft = UserProfile.currentUser.GetAircraftInFacility(snapshotDate, facility.id);

							if (userAircraft.Length > 0)
							{
								foreach (var aircraft in userAircraft)
								{
									string[] data = new string[] {
										aircraft.tail, 
										facility.nameA + " " + facility.nameB,
										aircraft.aircraftModel.make.makeName + " " + aircraft.aircraftModel.modelName, 
										aircraft.owner, 
										aircraft.rate.ToString("N2")
									};
									facilityTable.AddRow(new Report.Table.Row(data));
								}

								// Add facilityTable to report
								report.AddTable(facilityTable);
							}
						}
					}
					break;
				}
				// Builds a single untitled table sorted by tail number. An aircraft appears only
				// if it is placed in a known facility on snapshotDate.
				case 1: //AIRCRAFT INVENTORY REPORT
				{
					report = new Report("Inventory by Tail Number");

					Report.Table inventoryTable = new Report.Table(new Report.Table.Column[] {
						new Report.Table.Column("Tail", 0.21f, TextAnchor.MiddleLeft),
								new Report.Table.Column("Facility", 0.21f, TextAnchor.MiddleLeft),
								new Report.Table.Column("Type", 0.21f, TextAnchor.MiddleLeft),
								new Report.Table.Column("Owner", 0.21f, TextAnchor.MiddleLeft),
								new Report.Table.Column("Rate", 0.16f, TextAnchor.MiddleRight)
					});

					// Copy aircraft list
					List<UserAircraft> aircraft = new List<UserAircraft>(UserProfile.currentUser.userAircraft);

					// Sort aircraft by tail number ascending
					aircraft.Sort((a1, a2) => a1.tail.CompareTo(a2.tail));

					if (aircraft.Count > 0)
					{
						foreach (UserAircraft a in aircraft)
						{
							uint facilityID = a.GetFacilityID(snapshotDate);

							// A facility id of 0 means the aircraft has no facility on that date.
							// Those aircraft, and any whose id matches no user facility, are left
							// out. The table is still added whenever at least one aircraft exists,
							// even if every row was skipped.
							if (facilityID != 0)
							{
								UserFacility facility = UserProfile.currentUser.GetUserFacilityByID(facilityID);

								if (facility != null)
								{
									string[] data = new string[] {
										a.tail,
										facility.nameA + " " + facility.nameB,
										a.aircraftModel.make.makeName + " " + a.aircraftModel.modelName,
										a.owner,
										a.rate.ToString("N2")
									};
									inventoryTable.AddRow(new Report.Table.Row(data));
								}
							}
						}

						// Add table to report
						report.AddTable(inventoryTable);
					}
					break;
				}
				case 2: //FACILITY AREA EFFICIENCY REPORT
				{
					report = new Report("Facility Rank by Area Efficiency");

					Report.Table areaTable = new Report.Table(new Report.Table.Column[] {
								new Report.Table.Column("Name", 0.21f, TextAnchor.MiddleLeft),
								new Report.Table.Column("Total Area", 0.21f, TextAnchor.MiddleRight),
								new Report.Table.Column("Used Area", 0.21f, TextAnchor.MiddleRight),
								new Report.Table.Column("Rate", 0.21f, TextAnchor.MiddleRight),
								new Report.Table.Column("Area Efficiency", 0.16f, TextAnchor.MiddleRight)
					});

					List<UserFacility> facilities = new List<UserFacility>(UserProfile.currentUser.userFacilities);

					// Sort by area efficiency descending
					facilities.Sort(delegate (UserFacility facility1, UserFacility facility2)
					{
						// Comparing facility2 against facility1 reverses the usual order, so the
						// most efficient facility comes first: efficiencies 45.5 and 80.0 sort as
						// 80.0, 45.5. Efficiency is recomputed for every comparison and again for
						// the row text.
						return facility2.GetAreaEfficiency(snapshotDate).CompareTo(facility1.GetAreaEfficiency(snapshotDate));
					});

					if (facilities.Count > 0)
					{
						// GenerateData
						List<string[]> lstFacilities = new List<string[]>();
						foreach (var facility in facilities)
						{
							// Areas come in square feet and are converted to the user's preferred
							// unit, then printed with no decimals. Efficiency is printed with one
							// decimal and a percent sign, so 72.36 becomes "72.4%".
							var facilityRow = new string[] {
								facility.nameA + " " + facility.nameB,
								UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(facility.GetArea()).ToString("N0"),
								UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(facility.GetUsedArea(snapshotDate)).ToString("N0"),
								facility.rate.ToString("N2"),
								facility.GetAreaEfficiency(snapshotDate).ToString("N1") + "%"
							};

							lstFacilities.Add(facilityRow);
						}

						// Fill columns with data
						for (int i = 0; i < lstFacilities.Count; i++)
						{
							areaTable.AddRow(new Report.Table.Row(lstFacilities[i]));

							// Add table to report
							if(i == lstFacilities.Count - 1)
							{
								// The list is non-empty in this block, so adding the table at the
								// last index adds it exactly once, after all rows are in.
								report.AddTable(areaTable);
							}
						}

					}
					break;
				}
				case 3: //FACILITY REVENUE EFFICIENCY REPORT
				{
					report = new Report("Facility Rank by Revenue Efficiency");

					Report.Table revenueTable = new Report.Table(new Report.Table.Column[] {
								new Report.Table.Column("Name", 0.21f, TextAnchor.MiddleLeft),
								new Report.Table.Column("Projected Revenue", 0.21f, TextAnchor.MiddleRight),
								new Report.Table.Column("Actual Revenue", 0.21f, TextAnchor.MiddleRight),
								new Report.Table.Column("Rate", 0.21f, TextAnchor.MiddleRight),
								new Report.Table.Column("Revenue Efficiency", 0.16f, TextAnchor.MiddleRight)
					});

					// Copy list.
					List<UserFacility> facilities = new List<UserFacility>(UserProfile.currentUser.userFacilities);

					// Sort descending
					facilities.Sort(delegate (UserFacility facility1, UserFacility facility2)
					{
						// Uses the same reversed comparison as the area report, keyed on revenue
						// efficiency, so the highest efficiency is listed first.
						return facility2.GetRevenueEfficiency(snapshotDate).CompareTo(facility1.GetRevenueEfficiency(snapshotDate));
					});

					if (facilities.Count > 0)
					{
						//GenerateData
						List<string[]> lstFacilities = new List<string[]>();
						foreach (var facility in facilities)
						{
							// Projected revenue takes no snapshot date, while actual revenue and
							// efficiency are computed for snapshotDate. Both revenues print as
							// whole numbers.
							var facilityRow = new string[] {
								facility.nameA + " " + facility.nameB,
								facility.GetProjectedRevenue().ToString("N0"),
								facility.GetTotalRevenue(snapshotDate).ToString("N0"),
								facility.rate.ToString("N2"),
								facility.GetRevenueEfficiency(snapshotDate).ToString("N1") + "%"
							};
							lstFacilities.Add(facilityRow);
						}

						// Fill columns with data
						for (int i = 0; i < lstFacilities.Count; i++)
						{
							revenueTable.AddRow(new Report.Table.Row(lstFacilities[i]));

							// Add table to report
							if (i == lstFacilities.Count - 1)
							{
								report.AddTable(revenueTable);
							}
						}
					}
					break;
				}
				// Builds one titled table per status category, in the order of the user's status
				// categories. The position i of each name in that list is the number handed to
				// GetAircraftForStatus.
				case 4: //STATUS REPORT
				{
					report = new Report("Inventory by Status");

					List<string> statuses = new List<string>(UserProfile.currentUser.userPrefs.statusCategories.Select(sc => sc.statusName));

					// Nothing is built when there are no status categories or no aircraft at all.
					// A status that has no aircraft gets no table.
					if (statuses.Count > 0 && UserProfile.currentUser.userAircraft.Count > 0)
					{
						for(int i = 0; i < statuses.Count; i++)
						{
							Report.Table t = new Report.Table(statuses[i], new Report.Table.Column[]
							{
								new Report.Table.Column("Tail", 0.15f, TextAnchor.MiddleLeft),
								new Report.Table.Column("Facility", 0.3f, TextAnchor.MiddleLeft),
								new Report.Table.Column("Type", 0.25f, TextAnchor.MiddleLeft),
								new Report.Table.Column("Size (sqft)", 0.12f, TextAnchor.MiddleRight),
								new Report.Table.Column("Rate", 0.16f, TextAnchor.MiddleRight)
							});

							UserAircraft[] aircraft = UserProfile.currentUser.GetAircraftForStatus(i);

							if(aircraft.Length > 0)
							{
								foreach(var a in aircraft)
								{
									// Size is wingspan times body length, formatted with thousands
									// separators and no decimals, so 100 by 120 gives "12,000".
									var size = a.aircraftModel.wingspan * a.aircraftModel.bodyLength;
									var facilityID = a.GetFacilityID(snapshotDate);
									var facility = UserProfile.currentUser.GetUserFacilityByID(facilityID);
									string facilityName;

									// Unlike the inventory reports, aircraft with no known
									// facility on snapshotDate are kept and labeled "UNASSIGNED".
									if(facility != null)
									{
										facilityName = facility.nameA + " " + facility.nameB;
									}
									else
									{
										facilityName = "UNASSIGNED";
									}

									string[] data = new string[]
									{
										a.tail,
										facilityName,
										a.aircraftModel.make.makeName + " " + a.aircraftModel.modelName,
										size.ToString("#,##0"), 
										a.rate.ToString("N2")
									};

									t.AddRow(new Report.Table.Row(data));
								}

								report.AddTable(t);
							}
						}
					}
					break;
				}
				// Builds three tables from one sorted tow list: every tow, one summary row per
				// lead, and a single grand-total row.
				case 5: //TOW LOG REPORT
				{
					report = new Report("Tow Log by Lead");

					Report.Table t = new Report.Table(new Report.Table.Column[]
					{
						new Report.Table.Column("Lead", 0.15f, TextAnchor.MiddleLeft),
						new Report.Table.Column("Start", 0.15f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Stop", 0.15f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Duration", 0.15f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Tail", 0.1f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Make", 0.15f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Model", 0.15f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Equip", 0.15f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Origin", 0.15f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Destination", 0.15f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Walkers", 0.065f, TextAnchor.MiddleRight),
						new Report.Table.Column("Pins/Links/Damage/Pictures/Walk/Agree", 0.09f, TextAnchor.MiddleRight) });

					List<TowLogRecord> tows = new List<TowLogRecord>(UserProfile.currentUser.towRecords);

					// Sorting by lead puts each lead's tows next to each other, which the summary
					// loop needs to emit one row per lead. List.Sort is not stable, so tows of the
					// same lead may appear in any order among themselves.
					tows.Sort((a, b) => a.lead.CompareTo(b.lead));
					if(tows.Count > 0)
					{
						foreach(var tow in tows)
						{
							// The walker names are joined with slashes. The six flags print as Y
							// or N in the order named by the last column header.
							string[] data = new string[]
							{
								tow.lead,
								tow.startTime.ToString("yyyy-MM-dd HH:mm"),
								tow.endTime.ToString("yyyy-MM-dd HH:mm"),
								tow.duration.ToString("hh\\:mm\\:ss"),
								tow.tail,
								tow.make,
								tow.model,
								tow.equipment,
								tow.origin,
								tow.destination,
								tow.walker1 + "/" + tow.walker2 + "/" + tow.walker3 + "/" + tow.walker4,
								(tow.check1 ? "Y" : "N") + "/" + (tow.check2 ? "Y":"N") + "/" + (tow.damage ? "Y":"N") + "/" + (tow.pictures ? "Y":"N") + "/" + (tow.check3 ? "Y":"N") + "/" + (tow.statement ? "Y":"N")
							};
							t.AddRow(new Report.Table.Row(data));
						}
						report.AddTable(t);

						Report.Table table2 = new Report.Table(new Report.Table.Column[] {
						new Report.Table.Column("Lead", 0.15f, TextAnchor.MiddleLeft),
						new Report.Table.Column("Stop", 0.2f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Total Time", 0.25f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Avg Time", 0.25f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Tow Count", 0.15f, TextAnchor.MiddleCenter)});
						table2.showColumns = true;

						string lastLead = null;
						foreach(var record in tows)
						{
							// A new lead is detected by a change from the previous record's lead,
							// and the inner query then scans the whole list for that lead. For
							// example, tows of 1:30:00 and 0:45:00 give a count of 2, a total of
							// 2:15:00, an average of 01:07:30, and a stop equal to the later
							// endTime.
							if(record.lead != lastLead)
							{
								lastLead = record.lead;

								int count = 0;
								DateTime lastStop = record.endTime;
								TimeSpan totalTime = new TimeSpan();
								foreach(var item in tows.Where(r => r.lead == record.lead))
								{
									count++;
									totalTime += item.duration;
									if (item.endTime > lastStop)
									{
										lastStop = item.endTime;
									}
								}

								// count is at least 1 because the current record itself matches
								// the Where clause, so this division never divides by zero.
								TimeSpan avgTime = TimeSpan.FromSeconds(totalTime.TotalSeconds / count);

								// Total time prints whole hours from TotalHours, then minutes and
								// seconds, so 1 day 2:05:03 shows as "26:05:03". The hh format
								// used for the average shows only the hours within a day and would
								// print "02" for that span.
								string[] data = new string[]
								{
									record.lead,
									lastStop.ToString("yyyy-MM-dd HH:mm"),
									$"{(int)totalTime.TotalHours:00}:{totalTime:mm\\:ss}",
									avgTime.ToString("hh\\:mm\\:ss"),
									count.ToString()
								};
								table2.AddRow(new Report.Table.Row(data));
							}
						}

						report.AddTable(table2);

						Report.Table table3 = new Report.Table(new Report.Table.Column[] {
						new Report.Table.Column("", 0.15f, TextAnchor.MiddleLeft),
						new Report.Table.Column("Stop", 0.2f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Total Time", 0.25f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Avg Time", 0.25f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Tow Count", 0.15f, TextAnchor.MiddleCenter)});
						table3.showColumns = true;

						// Starting at DateTime.MinValue lets the first tow's end time replace it,
						// so the grand total ends with the latest stop across all leads.
						DateTime lastStop2 = DateTime.MinValue;
						TimeSpan runningTotal = new TimeSpan();
						foreach (var record in tows)
						{
							runningTotal += record.duration;
							if(record.endTime > lastStop2)
							{
								lastStop2 = record.endTime;
							}
						}

						// tows.Count is non-zero inside this block, so the average over all tows
						// is defined.
						TimeSpan avg = TimeSpan.FromSeconds(runningTotal.TotalSeconds / tows.Count);

						table3.AddRow(new Report.Table.Row(new string[]
						{
									"",
									lastStop2.ToString("yyyy-MM-dd HH:mm"),
									$"{(int)runningTotal.TotalHours:00}:{runningTotal:mm\\:ss}",
									avg.ToString("hh\\:mm\\:ss"),
									tows.Count.ToString()
						}));

						report.AddTable(table3);

					}		
					break;
				}
				case 6: // Event Log (Aircraft)
				{
					report = new Report("Event Log");

					List<AircraftEventRecord> records = new List<AircraftEventRecord>(UserProfile.currentUser.aircraftEventRecords);

					// A non-empty filter keeps only events whose tail contains it as an ordinal,
					// case-sensitive substring; "12" keeps both "N123" and "N512".
					if (!string.IsNullOrEmpty(filter))
					{
						records.RemoveAll(r => !r.AircraftTail.Contains(filter));
					}

					// Events are ordered by tail, then time, then Id, so events sharing a
					// timestamp keep a fixed order. Grouping below relies on equal tails being
					// adjacent.
					records = records.OrderBy(r => r.AircraftTail).ThenBy(r => r.ActionDateTime).ThenBy(r=>r.Id).ToList();

					if(records.Count > 0)
					{

						Report.Table t = null;
						string lastTail = null;
						bool showGroup = true;
						if (!showGroup)
						{
							t = new Report.Table(new Report.Table.Column[]
							{
								new Report.Table.Column("Time", 0.20f, TextAnchor.MiddleCenter),
								new Report.Table.Column("Event Type", 0.2f, TextAnchor.MiddleCenter),
								new Report.Table.Column("Facility", 0.35f, TextAnchor.MiddleCenter),
								new Report.Table.Column("User", 0.25f, TextAnchor.MiddleCenter)
							});
						}

						foreach(var record in records)
						{
							
							// When the tail changes, the previous tail's finished table is added
							// and a new one titled with this tail begins. The last open table is
							// added after the loop.
							if (record.AircraftTail != lastTail)
							{
								lastTail = record.AircraftTail;

								if (showGroup)
								{
									if (t != null)
									{
										report.AddTable(t);
									}

									t = new Report.Table(record.AircraftTail, new Report.Table.Column[]
									{
										new Report.Table.Column("Time", 0.20f, TextAnchor.MiddleCenter),
										new Report.Table.Column("Event Type", 0.2f, TextAnchor.MiddleCenter),
										new Report.Table.Column("Facility", 0.35f, TextAnchor.MiddleCenter),
										new Report.Table.Column("User", 0.25f, TextAnchor.MiddleCenter)
									});

									
								}
								else
								{
									t.AddRow(new Report.Table.Row(new string[] { record.AircraftTail, "", "", "" }));
								}
							}
							string[] data = new string[]
							{
								record.ActionDateTime.ToString("yyyy-MM-dd HH:mm"),
								record.GetActionTypeString(),
								record.FacilityName,
								record.UserName
							};
							t.AddRow(new Report.Table.Row(data));


						} 

						if(t != null)
						{
							report.AddTable(t);
						}

						
					}
					break;
				}
				// Turns each aircraft's daily snapshots into In and Out movement rows, filters
				// them by tail or date, and groups them into one table per date.
				case 7: // Aircraft Movement Schedule
					{
						report = new Report("Movement Schedule");

						List<MovementScheduleRow> rows = new List<MovementScheduleRow>();
						{
							foreach (var a in UserProfile.currentUser.userAircraft)
							{
								foreach (var s in a.Snapshots)
								{
									// A snapshot with both times set is read as leaving the
									// previous day's facility and arriving at this one. It yields
									// an Out row for the previous day's facility and an In row for
									// this one, and either row is skipped when its facility id is
									// 0.
									if (s.TimeIn != null && s.TimeOut != null)
									{
										var prev = a.GetSnapshot(s.date.AddDays(-1));
										if (prev.FacilityID > 0)
										{
											rows.Add(new MovementScheduleRow(a, s.date, prev.FacilityID, null, s.TimeOut));
										}

										if (s.FacilityID > 0)
										{
											rows.Add(new MovementScheduleRow(a, s.date, s.FacilityID, s.TimeIn, null));
										}
									}
									else
									{
										// With only a TimeOut, the departure is from the previous
										// day's facility. With only a TimeIn, the arrival is at
										// this snapshot's facility. A snapshot with neither time
										// yields no row. In every row built here, exactly one of
										// TimeIn and TimeOut is set.
										if (s.TimeIn == null && s.TimeOut != null)
										{
											var prev = a.GetSnapshot(s.date.AddDays(-1));
											if (prev.FacilityID > 0)
											{
												rows.Add(new MovementScheduleRow(a, s.date, prev.FacilityID, s.TimeIn, s.TimeOut));
											}
										}
										else if (s.TimeIn != null && s.TimeOut == null)
										{											
											rows.Add(new MovementScheduleRow(a, s.date, s.FacilityID, s.TimeIn, s.TimeOut));
										}
									}
								}
							}

							// filter is first tried as an exact tail number; if any row matches,
							// only that aircraft's rows remain and no date limit applies.
							// Otherwise it is parsed as yyyy-MM-dd and rows before that date are
							// dropped. Any other text falls back to dropping rows dated before
							// today.
							if (rows.Any(r => r.Aircraft.tail == filter))
							{
								rows.RemoveAll(r => r.Aircraft.tail != filter);
							}
							else
							{
								DateTime filterDate;
								if (DateTime.TryParseExact(filter, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out filterDate))
								{
									rows.RemoveAll(r => r.Date < filterDate);
								}
								else
								{
									rows.RemoveAll(r => r.Date < DateTime.Today);
								}
							}

							// Within a date, rows sort by their one set time: TimeOut when
							// present, TimeIn otherwise.
							rows = rows.OrderBy(s => s.Date).ThenBy(s => s.TimeOut != null ? s.TimeOut : s.TimeIn).ToList();

							if (rows.Count > 0)
							{

								Report.Table t = null;

								DateTime lastDate = DateTime.MinValue;

								foreach (var row in rows)
								{

									// Rows arrive in date order, so a change of Date closes the
									// current table and starts a new one titled with that date.
									if (row.Date != lastDate)
									{
										lastDate = row.Date;
										if (t != null)
										{
											report.AddTable(t);
										}

										t = new Report.Table(lastDate.ToString("yyyy-MM-dd"), new Report.Table.Column[]
										{
									new Report.Table.Column("Date", 0.21f, TextAnchor.MiddleCenter),
									new Report.Table.Column("Time", 0.21f, TextAnchor.MiddleCenter),
									new Report.Table.Column("Tail", 0.21f, TextAnchor.MiddleCenter),
									new Report.Table.Column("Movement", 0.21f, TextAnchor.MiddleCenter),
									new Report.Table.Column("Facility", 0.16f, TextAnchor.MiddleCenter)
										});
									}

									// A facility id that matches no user facility, including 0, is
									// shown as "N/A".
									var facility = UserProfile.currentUser.GetUserFacilityByID(row.FacilityID);

									// Because exactly one time is set, a null TimeIn marks an Out
									// row that shows TimeOut; otherwise it is an In row that shows
									// TimeIn.
									string[] data = new string[]
									{
										row.Date.ToString("yyyy-MM-dd"),
										row.TimeIn == null ? row.TimeOut.Value.ToString("HH:mm") : row.TimeIn.Value.ToString("HH:mm"),
										row.Aircraft.tail,
										row.TimeIn == null ? "Out" : "In",
										facility != null ? facility.nameA + " " + facility.nameB : "N/A"
									};

									t.AddRow(new Report.Table.Row(data));
								}

								if (t != null)
								{
									report.AddTable(t);
								}
							}
						}
						break;
					}
				// Any id missing from the report type array ends here and throws.
				default:
					throw new ArgumentOutOfRangeException("reportIndex");
			}

			return report;
		}

		/// <summary>
		/// Holds one schedule event: the aircraft, the snapshot date, the facility left or entered,
		/// and the time. The time sits in TimeIn for an arrival or TimeOut for a departure.
		/// </summary>
		private sealed class MovementScheduleRow
		{
			public UserAircraft Aircraft { get; private set; }
			public DateTime Date { get; private set; }
			public uint FacilityID { get; private set; }
			public DateTime? TimeIn { get; private set; }
			public DateTime? TimeOut { get; private set; }

			public MovementScheduleRow(UserAircraft aircraft, DateTime date, uint facilityID, DateTime? timeIn, DateTime? timeOut)
			{
				this.Aircraft = aircraft;
				this.Date = date;
				this.FacilityID = facilityID;
				this.TimeIn = timeIn;
				this.TimeOut = timeOut;
			}
		}

		/// <summary>
		/// Only the tow log (id 5) has a compact layout; every other id is passed to GetFullReport
		/// unchanged.
		/// </summary>
		private static Report GetPartialReport(int reportTypeID, DateTime snapshotDate, string filter)
		{
			Report report = null;
			if (reportTypeID == 5)
			{
				report = new Report("Tow Log by Lead");

				Report.Table t = new Report.Table(new Report.Table.Column[] {
						new Report.Table.Column("Lead", 0.15f, TextAnchor.MiddleLeft),
						new Report.Table.Column("Start/Stop", 0.15f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Duration", 0.15f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Tail", 0.1f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Type", 0.15f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Equip", 0.15f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Orig/Dest", 0.15f, TextAnchor.MiddleCenter)});

				List<TowLogRecord> tows = new List<TowLogRecord>(UserProfile.currentUser.towRecords);

				tows.Sort((a, b) => a.lead.CompareTo(b.lead));
				if (tows.Count > 0)
				{
					foreach (var tow in tows)
					{
						// Each tow spans two rows. This first row carries lead, start, duration,
						// tail, make, equipment and origin.
						string[] data = new string[]
						{
							tow.lead,
							tow.startTime.ToString("yyyy-MM-dd HH:mm"),
							tow.duration.ToString("hh\\:mm\\:ss"),
							tow.tail,
							tow.make,
							tow.equipment,
							tow.origin
						};
						t.AddRow(new Report.Table.Row(data));

						// The second row blanks the columns it doesn't repeat, so Start/Stop, Type
						// and Orig/Dest each show a pair of values, one above the other.
						data = new string[]
						{
							"",
							tow.endTime.ToString("yyyy-MM-dd HH:mm"),
							"",
							"",
							tow.model,
							"",
							tow.destination
						};
						t.AddRow(new Report.Table.Row(data));
					}
					report.AddTable(t);

					// The per-lead summary and the grand total below are computed exactly as in
					// the full tow log.
					Report.Table table2 = new Report.Table(new Report.Table.Column[] {
						new Report.Table.Column("Lead", 0.15f, TextAnchor.MiddleLeft),
						new Report.Table.Column("Stop", 0.2f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Total Time", 0.25f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Avg Time", 0.25f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Tow Count", 0.15f, TextAnchor.MiddleCenter)});
					table2.showColumns = true;

					string lastLead = null;
					foreach (var record in tows)
					{
						if (record.lead != lastLead)
						{
							lastLead = record.lead;

							int count = 0;
							DateTime lastStop = record.endTime;
							TimeSpan totalTime = new TimeSpan();
							foreach (var item in tows.Where(r => r.lead == record.lead))
							{
								count++;
								totalTime += item.duration;
								if (item.endTime > lastStop)
								{
									lastStop = item.endTime;
								}
							}

							TimeSpan avgTime = TimeSpan.FromSeconds(totalTime.TotalSeconds / count);

							string[] data = new string[]
							{
									record.lead,
									lastStop.ToString("yyyy-MM-dd HH:mm"),
									$"{(int)totalTime.TotalHours:00}:{totalTime:mm\\:ss}",
									avgTime.ToString("hh\\:mm\\:ss"),
									count.ToString()
							};
							table2.AddRow(new Report.Table.Row(data));
						}
					}

					report.AddTable(table2);

					Report.Table table3 = new Report.Table(new Report.Table.Column[] {
						new Report.Table.Column("", 0.15f, TextAnchor.MiddleLeft),
						new Report.Table.Column("Stop", 0.2f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Total Time", 0.25f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Avg Time", 0.25f, TextAnchor.MiddleCenter),
						new Report.Table.Column("Tow Count", 0.15f, TextAnchor.MiddleCenter)});
					table3.showColumns = true;

					DateTime lastStop2 = DateTime.MinValue;
					TimeSpan runningTotal = new TimeSpan();
					foreach (var record in tows)
					{
						runningTotal += record.duration;
						if (record.endTime > lastStop2)
						{
							lastStop2 = record.endTime;
						}
					}

					TimeSpan avg = TimeSpan.FromSeconds(runningTotal.TotalSeconds / tows.Count);

					table3.AddRow(new Report.Table.Row(new string[]
					{
							"",
							lastStop2.ToString("yyyy-MM-dd HH:mm"),
							$"{(int)runningTotal.TotalHours:00}:{runningTotal:mm\\:ss}",
							avg.ToString("hh\\:mm\\:ss"),
							tows.Count.ToString()
					}));

					report.AddTable(table3);
				}
			}
			else
			{
				report = GetFullReport(reportTypeID, snapshotDate, filter);
			}

			return report;
		}
	}
}
