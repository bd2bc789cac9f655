/*
 * Drives a year, month, day and hour picker for one facility and colours its buttons by aircraft
 * arrivals and departures there. Choices cascade: a year or month selection rebuilds the day
 * buttons in SetMonth, which picks a day in SetDay, which picks an hour in SetHour, which builds
 * the selected date and passes it to SetDate; SetDate refreshes the colours and raises
 * onDateChangedCB. The m_Viewed year, month, day and hour fields hold the cursor that all of these
 * share. Awake collects the month buttons and builds the years before deactivating the object, and
 * OnEnable resets everything to the current date and hour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Data.Json;
using System.Linq;

namespace UserInterface.Facility.Timeline
{
    public sealed class TimelineController : MonoBehaviour
    {
        [SerializeField] private Color m_ButtonDefaultColor = new Color(224.0f/255.0f, 224.0f/255.0f, 224.0f/255.0f, 1.0f);
        [SerializeField] private Color m_ButtonTodayColor = new Color(0.0f / 255.0f, 192.0f / 255.0f, 0.0f/255.0f, 1.0f);
        [SerializeField] private Color m_ButtonChangedColor = new Color(192 / 255.0f, 0 / 255.0f, 0 / 255.0f, 1.0f);
        /// <summary>
        /// These three colours paint hour, day and month backgrounds in RefreshColors when a slot
        /// holds an arrival, a departure or both.
        /// </summary>
        [SerializeField] private Color m_ArrivalColor = Color.green;
        [SerializeField] private Color m_DepartureColor = new Color(1.0f, 0.0f, 1.0f, 1.0f);
        [SerializeField] private Color m_ArrivalDepartureColor = new Color(1.0f, 1.0f, 0.0f);

        /// <summary>
        /// ResetTimeline makes this group interactable only when the current user has the
        /// Hangar4caster permission.
        /// </summary>
        [SerializeField] private CanvasGroup m_TimelineCanvasGroup;

        [SerializeField] private Button m_ResetButton;

        [SerializeField] private Transform m_MonthContainer;
        [SerializeField] private Transform m_YearContainer;

        [SerializeField] private ToggleGroup m_YearToggleGroup;
        [SerializeField] private ToggleGroup m_DayToggleGroup;

        [SerializeField] private Transform m_DayContainer;
        [SerializeField] private GameObject m_DayPrefab;

        /// <summary>
        /// Index i stands for year DateTime.Now.Year + i, so index 0 is the current year; the same
        /// offset indexes m_YearButtonColors and m_YearTexts.
        /// </summary>
        [SerializeField] private List<TimelineButton> m_YearButtons = new List<TimelineButton>();
        /// <summary>
        /// Index equals the hour of day, and RefreshColors paints indices 0 to 23, so this list
        /// needs at least 24 entries.
        /// </summary>
        [SerializeField] private List<TimelineButton> m_HourButtons = new List<TimelineButton>();

        /// <summary>
        /// Filled in Awake from the children of m_MonthContainer in their order; index month - 1 is
        /// that month.
        /// </summary>
        private List<TimelineButton> m_MonthButtons = new List<TimelineButton>();
        /// <summary>
        /// Rebuilt by SetMonth for every month shown; index day - 1 is that day.
        /// </summary>
        private List<TimelineButton> m_DayButtons = new List<TimelineButton>();

        /// <summary>
        /// Indexed by the viewed year's offset from the current year, and used for year, month and
        /// day text alike.
        /// </summary>
        [SerializeField] private Color[] m_YearButtonColors;
        [SerializeField] private Text[] m_MonthTexts;
        [SerializeField] private Text[] m_HourTexts;
        [SerializeField] private Text[] m_YearTexts;

        public delegate void OnDateCallback(DateTime currentDate);
        /// <summary>
        /// Raised by SetDate on every call, including calls where the date did not change.
        /// </summary>
        public event OnDateCallback onDateChangedCB;
        public event OnDateCallback onResetClickedCB;

        private uint m_FacilityID;

        /// <summary>
        /// The viewed fields are only combined into a real DateTime in SetHour and RefreshColors,
        /// so they must always form a valid date.
        /// </summary>
        private int m_ViewedMonth;
        private int m_ViewedYear;
        private int m_ViewedDay;
        private int m_ViewedHour;

        private DateTime m_SelectedDate;
        /// <summary>
        /// The setter goes through SetDate, which refreshes and notifies but leaves the viewed
        /// year, month, day and hour unchanged.
        /// </summary>
        public DateTime selectedDate
        {
            get
            {
                return m_SelectedDate;
            }
            set
            {
                SetDate(value);
            }
        }

        /// <summary>
        /// Per-slot state for one hour, day or month; arrival and departure merge into
        /// ARRIVALDEPARTURE through explicit if-chains, not bit operations.
        /// </summary>
        private enum ColorCoding
        {
            NONE = 0,
            ARRIVAL = 1,
            DEPARTURE = 2,
            ARRIVALDEPARTURE = 3
        }

        private void OnEnable()
        {
            ResetTimeline();
            ColorMonthsAndDays();
            Refresh();
        }

        /// <summary>
        /// Turns toggles off without firing their listeners, so the next enable starts with nothing
        /// selected; ResetTimeline also clears the day buttons.
        /// </summary>
        private void OnDisable()
        {
            foreach (TimelineButton button in m_YearButtons)
            {
                button.SetIsOnWithoutNotify(false);
            }
            foreach (TimelineButton button in m_HourButtons)
            {
                button.SetIsOnWithoutNotify(false);
            }
            foreach (TimelineButton button in m_MonthButtons)
            {
                button.SetIsOnWithoutNotify(false);
            }
        }

        /// <summary>
        /// Month buttons must be collected before Inititialize_Years, because it calls SetMonth,
        /// which indexes m_MonthButtons. The object then hides itself, and OnEnable runs later when
        /// it is shown.
        /// </summary>
        private void Awake()
        {

            foreach (Transform monthButton in m_MonthContainer)
            {
                m_MonthButtons.Add(monthButton.GetComponent<TimelineButton>());
            }

            m_ViewedMonth = DateTime.Now.Month;
            m_ViewedDay = DateTime.Today.Day;
            m_ViewedHour = DateTime.Now.Hour;

            Inititialize_Years();

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Changes only which facility's aircraft are counted in the colours; the selected date and
        /// the events are left alone.
        /// </summary>
        public void SetFacility(uint facilityID)
        {
            m_FacilityID = facilityID;

            Refresh();
        }

        public void ResetTimeline()
        {
            DateTime now = DateTime.Now;
            m_ViewedMonth = now.Month;
            m_ViewedYear = now.Year;
            m_ViewedDay = now.Day;
            m_ViewedHour = now.Hour;

            foreach (TimelineButton button in m_YearButtons)
            {
                button.SetIsOnWithoutNotify(false);
            }
            foreach (TimelineButton button in m_MonthButtons)
            {
                button.SetIsOnWithoutNotify(false);
            }
            foreach (TimelineButton button in m_DayButtons)
            {
                button.SetIsOnWithoutNotify(false);
            }

            // Inititialize_Years ends in SetMonth, which selects today and the current hour and so
            // raises onDateChangedCB through SetDate.
            Inititialize_Years();

            bool activeCanvas = Data.User.UserProfile.currentUser.HasPermission(Data.User.UserPermission.Hangar4caster);
            m_TimelineCanvasGroup.interactable = activeCanvas;
        }

        /// <summary>
        /// Re-applies the same date, so listeners receive onDateChangedCB again and the colours are
        /// recomputed.
        /// </summary>
        public void RefreshDate()
        {
            SetDate(m_SelectedDate);
        }

        private void RefreshToday()
        {
            DateTime currentTime = DateTime.Now;
        }

        private void Inititialize_Years()
        {
            int currentYear = DateTime.Today.Year;
            m_ViewedYear = currentYear;
            // The loop runs over m_YearContainer.childCount but indexes m_YearButtons, so the list
            // must be at least as long as the container has children; with three children the
            // labels read current year, +1 and +2.
            for (int i = m_YearContainer.childCount - 1; i >= 0; i--)
            {
                m_YearButtons[i].GetComponent<TimelineButton>().Initialize(m_YearToggleGroup, (currentYear + i).ToString());
                // Only true for i == 0, so the current year is the one toggled on.
                if (DateTime.Now.Year == currentYear + i)
                {
                    m_YearButtons[i].SetIsOnWithoutNotify(true);
                }
            }

            ColorYears();
            ColorMonthsAndDays();

            SetMonth(DateTime.Now.Month);
        }

        public void onSelect_Year(int yearIndex)
        {
            // Returns when this button's toggle is off, so a call from the year being deselected
            // does nothing.
            if (m_YearButtons[yearIndex].isOn == false) { return; }

            int year;
            int currentYear = DateTime.Now.Year;
            year = DateTime.Now.Year + yearIndex;
            m_ViewedYear = year;

            // The current year jumps to the current month; later years start at January.
            if (yearIndex == 0)
            {
                m_ViewedMonth = DateTime.Now.Month;
                SetMonth(m_ViewedMonth);
            }
            else
            {
                m_ViewedMonth = 1;
                SetMonth(m_ViewedMonth);
            }

            if (currentYear == year)
            {
                // For the current year this turns off indices below the current month number, so
                // in May it covers January through May. The Refresh at the end runs
                // DisablePastMonths, which sets every month button's state again.
                for (int i = 0; i < m_MonthButtons.Count; i++)
                {
                    if (i < DateTime.Now.Month)
                    {
                        m_MonthButtons[i].interactable = false;
                    }
                }
            }

            ColorMonthsAndDays();
            Refresh();
        }

        public void OnSelect_Month(int month)
        {
            // Days are rebuilt only when the month changes; the day text colours are refreshed in
            // both cases.
            if (month != m_ViewedMonth)
            {
                m_ViewedMonth = month;
                SetMonth(month);
            }
            ColorDays();
        }

        /// <summary>
        /// Attached to every day toggle by SetMonth; it scans for whichever toggle is on and takes
        /// index + 1 as the day, then hands it to SetDay.
        /// </summary>
        private void OnSelect_Day(bool isOn)
        {
            if (isOn)
            {
                for (int i = 0; i < m_DayButtons.Count; i++)
                {
                    if (m_DayButtons[i].isOn)
                    {
                        m_ViewedDay = i+1;
                        DateTime newDate = new DateTime(GetYear(m_ViewedMonth, (i + 1)), m_ViewedMonth, m_ViewedDay, m_ViewedHour, 0, 0);

                        SetDay(m_ViewedDay);
                    }
                }
            }
        }

        public void onSelect_Hour(int hourIndex)
        {
            // Returns for the toggle being turned off; for the one turned on the index is the hour
            // itself.
            if (m_HourButtons[hourIndex].isOn == false) { return; }
            m_ViewedHour = hourIndex;
            SetHour(m_ViewedHour);
        }
        private void ColorYears()
        {
            for(int i = 0; i < m_YearButtons.Count; i++)
            {
                m_YearButtons[i].GetComponentInChildren<Text>().color = m_YearButtonColors[i];
            }
        }

        private void ColorDays()
        {
            Text[] days = m_DayContainer.GetComponentsInChildren<Text>();
            // The offset from the current year picks the colour, so viewing next year uses
            // m_YearButtonColors[1].
            int i = m_ViewedYear - DateTime.Now.Year;
            for(int j = 0; j < days.Length; j++)
            {
                days[j].color = m_YearButtonColors[i];
            }
        }
        public void ColorMonthsAndDays()
        {
            Text[] months = m_MonthContainer.GetComponentsInChildren<Text>();
            // Month texts take the same per-year colour as the days, which follows through
            // ColorDays.
            int i = m_ViewedYear - DateTime.Now.Year;

            foreach (Text ti in months)
            {

                ti.color = m_YearButtonColors[i];
            }

            ColorDays();
        }

        public void DisablePastMonths()
        {
            DateTime now = DateTime.Today;
            int month = now.Month;

            for (int i = 0; i < m_MonthButtons.Count; i++)
            {
                // Disables only months before the current one and only while the current year is
                // viewed; in May this covers indices 0 to 3, January to April, and every month of
                // a later year stays enabled.
                if (((i + 1) < month) && (m_ViewedYear == now.Year))
                {
                    m_MonthButtons[i].interactable = false;
                    m_MonthButtons[i].backgroundColor = m_ButtonDefaultColor;
                }
                else
                {
                    m_MonthButtons[i].interactable = true;
                }
            }
        }
        public void DisablePastHours()
        {
            DateTime now = DateTime.Now;
            int hour = now.Hour;

            for (int i = 0; i < m_HourButtons.Count; i++)
            {
                // Only applies while today is viewed; at 14:30 hours 0 to 13 are disabled.
                if (i < hour && (m_ViewedDay == now.Day) && (m_ViewedMonth == now.Month) && (m_ViewedYear == now.Year))
                {
                    m_HourButtons[i].interactable = false;
                    m_HourButtons[i].backgroundColor = m_ButtonDefaultColor;
                }
                else
                {
                    m_HourButtons[i].interactable = true;
                }
            }
        }

        private void SetDate(DateTime date)
        {
            // Listeners are notified after Refresh, so they see the buttons already recoloured for
            // the new date.
            ColorDays();
            m_SelectedDate = date;
            Refresh();

            if (onDateChangedCB != null)
            {
                onDateChangedCB(m_SelectedDate);
            }
        }

        private int GetYear(int month, int day)
        {
            // Always returns the viewed year; the month and day arguments do not change the
            // result.
            return m_ViewedYear;
        }

        private void SetMonth(int month)
        {
            int year = GetYear(month, DateTime.Today.Day);
            // Sets the day count, e.g. February in a leap year gives 29 buttons.
            int daysInMonth = DateTime.DaysInMonth(year, month);

            // Destroy takes effect at the end of the frame, so the old children are still in the
            // container for now; m_DayButtons is cleared and holds only the new buttons, and the
            // rest of the code indexes it.
            foreach (Transform child in m_DayContainer)
            {
                Destroy(child.gameObject);
            }
            m_DayButtons.Clear();


            for (int i = 0; i < daysInMonth; i++)
            {
                GameObject day = Instantiate(m_DayPrefab, m_DayContainer);
                day.GetComponent<Toggle>().onValueChanged.AddListener(OnSelect_Day);
                TimelineButton timeLineButton = day.GetComponent<TimelineButton>();
                timeLineButton.Initialize(m_DayToggleGroup, (i + 1).ToString());
                m_DayButtons.Add(timeLineButton);
                // Days before today are disabled only in the current year; every other year shown
                // is later, so it has no past days.
                if (new DateTime(year, month, i + 1) < DateTime.Today)
                {
                    if (year == DateTime.Now.Year)
                    {
                        timeLineButton.interactable = false;
                    }
                }
            }

            // Marks this month's toggle as selected without calling its listeners.
            m_MonthButtons[month - 1].SetIsOnWithoutNotify(true);

            // Today's month starts on today's date; any other month starts on day 1.
            if ((month == DateTime.Today.Month) && (m_ViewedYear == DateTime.Today.Year))
            {
                SetDay(DateTime.Today.Day);
            }
            else
            {
                SetDay(1);
            }

            Refresh();
        }

        private void SetDay(int day)
        {
            m_ViewedDay = day;
            // Expects day to be between 1 and m_DayButtons.Count, the days of the viewed month.
            if (!m_DayButtons[day - 1].isOn)
            {
                m_DayButtons[day - 1].SetIsOnWithoutNotify(true);
            }

            DateTime today = DateTime.Now;
            DateTime newViewedDate = new DateTime(m_ViewedYear, m_ViewedMonth, m_ViewedDay);

            // Today starts at the current hour and any other day at midnight, so every day change
            // ends at a concrete hour and then reaches SetDate.
            if(CompareWithToday(newViewedDate))
            {
                SetHour(today.Hour);
            }
            else
            {
                SetHour(0);
            }
        }

        //Method to compare a date with today and see if it's the same day.
        //Returns TRUE if it is and FALSE if it's not
        private bool CompareWithToday(DateTime date)
        {
            DateTime today = DateTime.Today;
            int month = date.Month;
            int day = date.Day;
            int year = date.Year;
            if (year == today.Year && month == today.Month && day == today.Day)
            {
                return true;
            }
            else
                return false;
        }

        private void UpdateHour()
        {
            if (CompareWithToday(m_SelectedDate))
            {
                SetHour(DateTime.Now.Hour);
            }
            else
            {
                SetHour(0);
            }
        }

        private void SetHour(int hour)
        {
            // Expects hour to be 0 to 23, both as the button index and for the DateTime below.
            m_HourButtons[hour].SetIsOnWithoutNotify(true);
            m_ViewedHour = hour;

            // Always a whole hour; viewing the 15th at hour 9 gives 09:00:00 on the 15th of the
            // viewed month and year.
            var newSelectedDate = new DateTime(m_ViewedYear, m_ViewedMonth, m_ViewedDay, m_ViewedHour, 0, 0);
            SetDate(newSelectedDate);
        }

        public void Refresh()
        {
            // Only recolours; it does not change the selection or raise any event.
            RefreshColors();
        }

        private void RefreshColors()
        {
            // Clears the previous emphasis and backgrounds so that only the viewed slots are
            // marked afterwards.
            foreach (TimelineButton button in m_YearButtons)
            {
                button.fontStyle = FontStyle.Normal;
            }
            foreach (TimelineButton button in m_MonthButtons)
            {
                button.fontStyle = FontStyle.Normal;
                button.backgroundColor = m_ButtonDefaultColor;
            }
            foreach (TimelineButton button in m_DayButtons)
            {
                button.fontStyle = FontStyle.Normal;
                button.backgroundColor = m_ButtonDefaultColor;
            }
            foreach (TimelineButton button in m_HourButtons)
            {
                button.fontStyle = FontStyle.Normal;
                button.backgroundColor = m_ButtonDefaultColor;
            }

            foreach (Text year in m_YearTexts)
            {
                year.fontSize = 45;
            }

            foreach (Text month in m_MonthTexts)
            {
                month.fontSize = 45;
            }

            foreach (Text hour in m_HourTexts)
            {
                hour.fontSize = 45;
            }

            // Sized for the largest ranges; hours are indexed by hour, days by day - 1, months by
            // month - 1.
            ColorCoding[] hourArray = new ColorCoding[24];
            ColorCoding[] dayArray = new ColorCoding[31];
            ColorCoding[] monthArray = new ColorCoding[12];
            DateTime today = DateTime.Today;
            // The slot currently viewed; the hour tally matches only its date, and the day tally
            // only its month and year.
            DateTime currentTime = (new DateTime(m_ViewedYear, m_ViewedMonth, m_ViewedDay, m_ViewedHour, 0, 0));
            Color defaultColor = m_ButtonDefaultColor;
            Color defaultTodayColor = m_ButtonTodayColor;
            Color defaultDateChangedColor = m_ButtonChangedColor;

            

            Color resetColor = m_ButtonDefaultColor;
            // The painting loops below sit inside this loop, so buttons are painted after each
            // aircraft using the tallies so far; if there are no aircraft, the backgrounds keep
            // the defaults set above.
            foreach (UserAircraft craft in Data.User.UserProfile.currentUser.GetAircraftInFacilityOnAnyDate(m_FacilityID))
            {
                var times = craft.Snapshots.Where(x => x.TimeIn != null);
                
                foreach(UserEntitySnapshot snapshot in times)
                {
                    var timeIn = snapshot.TimeIn;
                    // Today at the start of the current hour, e.g. at 14:37 it is today at 14:00.
                    var dateTimeNow = DateTime.Today + (new TimeSpan(DateTime.Now.Hour, 0, 0));
                    // Skips arrivals earlier today than the current hour. Arrivals on earlier days
                    // pass this check, but the day and month tallies below also require timeIn >=
                    // dateTimeNow, which the hour tally does not.
                    if (timeIn.Value.Date == DateTime.Today && timeIn.Value.Hour < dateTimeNow.Hour) { continue; }
                    // An arrival counts only when the snapshot itself places the aircraft in this
                    // facility.
                    if(snapshot.FacilityID == m_FacilityID)
                    {
                        if (timeIn?.Date == currentTime.Date)
                        {
                            int hourOfDay = timeIn.Value.Hour;

                            // An arrival turns NONE into ARRIVAL and DEPARTURE into
                            // ARRIVALDEPARTURE; any other state already holds an arrival.
                            if (hourArray[hourOfDay] == ColorCoding.NONE)
                            {
                                hourArray[hourOfDay] = ColorCoding.ARRIVAL;
                            }
                            else if (hourArray[hourOfDay] == ColorCoding.DEPARTURE)
                            {
                                hourArray[hourOfDay] = ColorCoding.ARRIVALDEPARTURE;
                            }
                            else if (hourArray[hourOfDay] == ColorCoding.ARRIVALDEPARTURE)
                            {
                                hourArray[hourOfDay] = ColorCoding.ARRIVALDEPARTURE;
                            }
                            else
                            {
                                hourArray[hourOfDay] = ColorCoding.ARRIVAL;
                            }
                        }
                        // Day slots count only arrivals in the viewed month and year that are not
                        // in the past.
                        if (timeIn.Value.Year == currentTime.Year)
                        {
                            if (timeIn.Value.Month == currentTime.Month)
                            {
                                int day = timeIn.Value.Day;

                                if (timeIn >= dateTimeNow)
                                {
                                    if (dayArray[day - 1] == ColorCoding.NONE)
                                    {
                                        dayArray[day - 1] = ColorCoding.ARRIVAL;
                                        
                                    }
                                    else if (dayArray[day - 1] == ColorCoding.DEPARTURE)
                                    {
                                        dayArray[day - 1] = ColorCoding.ARRIVALDEPARTURE;
                                        
                                    }
                                    else if (dayArray[day - 1] == ColorCoding.ARRIVALDEPARTURE)
                                    {
                                        dayArray[day - 1] = ColorCoding.ARRIVALDEPARTURE;
                                        
                                    }
                                    else
                                    {
                                        dayArray[day - 1] = ColorCoding.ARRIVAL;
                                        
                                    }
                                }
                            }
                        }
                        // Month slots count arrivals anywhere in the viewed year that are not in
                        // the past.
                        if (timeIn.Value.Year == currentTime.Year)
                        {
                            int month = timeIn.Value.Month;

                            if (timeIn >= dateTimeNow)
                            {
                                if (monthArray[month - 1] == ColorCoding.NONE)
                                {
                                    monthArray[month - 1] = ColorCoding.ARRIVAL;
                                }
                                else if (monthArray[month - 1] == ColorCoding.DEPARTURE)
                                {
                                    monthArray[month - 1] = ColorCoding.ARRIVALDEPARTURE;
                                }
                                else if (monthArray[month - 1] == ColorCoding.ARRIVALDEPARTURE)
                                {
                                    monthArray[month - 1] = ColorCoding.ARRIVALDEPARTURE;
                                }
                                else
                                {
                                    monthArray[month - 1] = ColorCoding.ARRIVAL;
                                    
                                }
                            }
                        }
                    }
                }

                // Departures are tallied into the same arrays, so a slot holding both kinds ends
                // as ARRIVALDEPARTURE whichever comes first.
                var timesOut = craft.Snapshots.Where(x => x.TimeOut != null);
                
                foreach (UserEntitySnapshot snapshot in timesOut)
                {
                    var timeOut = snapshot.TimeOut;
                    var dateTimeNow = DateTime.Today + (new TimeSpan(DateTime.Now.Hour, 0, 0));
                    if (timeOut.Value.Date == DateTime.Today && timeOut.Value.Hour < dateTimeNow.Hour) { continue; }
                    // a departure leaves the facility of the snapshot before it
                    if (timeOut.HasValue && craft.GetSnapshot(snapshot.date.AddMinutes(-1)).FacilityID == m_FacilityID)
                    {
                        if (timeOut?.Date == currentTime.Date)
                        {
                            int hourOfDay = timeOut.Value.Hour;

                            // Mirror of the arrival merge: NONE becomes DEPARTURE, ARRIVAL becomes
                            // ARRIVALDEPARTURE, and an existing departure stays.
                            if (hourArray[hourOfDay] == ColorCoding.NONE)
                            {
                                hourArray[hourOfDay] = ColorCoding.DEPARTURE;
                            }
                            else if (hourArray[hourOfDay] == ColorCoding.ARRIVAL)
                            {
                                hourArray[hourOfDay] = ColorCoding.ARRIVALDEPARTURE;
                            }
                            else if (hourArray[hourOfDay] == ColorCoding.ARRIVALDEPARTURE)
                            {
                                hourArray[hourOfDay] = ColorCoding.ARRIVALDEPARTURE;
                            }
                            else
                            {
                                hourArray[hourOfDay] = ColorCoding.DEPARTURE;
                            }
                        }
                        if (timeOut.Value.Year == currentTime.Year)
                        {
                            if (timeOut.Value.Month == currentTime.Month)
                            {
                                int day = timeOut.Value.Day;

                                if (timeOut >= dateTimeNow)
                                {
                                    if (dayArray[day - 1] == ColorCoding.NONE)
                                    {
                                        dayArray[day - 1] = ColorCoding.DEPARTURE;
                                    }
                                    else if (dayArray[day - 1] == ColorCoding.ARRIVAL)
                                    {
                                        dayArray[day - 1] = ColorCoding.ARRIVALDEPARTURE;
                                    }
                                    else if (dayArray[day - 1] == ColorCoding.ARRIVALDEPARTURE)
                                    {
                                        dayArray[day - 1] = ColorCoding.ARRIVALDEPARTURE;
                                    }
                                    else
                                    {
                                        dayArray[day - 1] = ColorCoding.DEPARTURE;
                                    }
                                }
                            }
                        }

                        if (timeOut.Value.Year == currentTime.Year)
                        {
                            int months = timeOut.Value.Month;

                            if (timeOut >= dateTimeNow)
                            {
                                if (monthArray[months - 1] == ColorCoding.NONE)
                                {
                                    monthArray[months - 1] = ColorCoding.DEPARTURE;
                                }
                                else if (monthArray[months - 1] == ColorCoding.ARRIVAL)
                                {
                                    monthArray[months - 1] = ColorCoding.ARRIVALDEPARTURE;
                                }
                                else if (monthArray[months - 1] == ColorCoding.ARRIVALDEPARTURE)
                                {
                                    monthArray[months - 1] = ColorCoding.ARRIVALDEPARTURE;
                                }
                                else
                                {
                                    monthArray[months - 1] = ColorCoding.DEPARTURE;
                                }
                            }
                        }
                    }
                }
                for (int hourCounter = 0; hourCounter < 24; hourCounter++){

                        switch(hourArray[hourCounter])
                            {
                                // resetColor is the default colour, so empty hours go back to
                                // plain.
                                case ColorCoding.NONE: m_HourButtons[hourCounter].backgroundColor = resetColor; break;
                                case ColorCoding.DEPARTURE : m_HourButtons[hourCounter].backgroundColor = m_DepartureColor; break;
                                case ColorCoding.ARRIVAL : m_HourButtons[hourCounter].backgroundColor = m_ArrivalColor; break;
                                case ColorCoding.ARRIVALDEPARTURE : m_HourButtons[hourCounter].backgroundColor = m_ArrivalDepartureColor; break;
                            }
                }
                for(int monthCounter = 0; monthCounter < 12; monthCounter++)
                {
                    switch (monthArray[monthCounter])
                    {
                        case ColorCoding.NONE: m_MonthButtons[monthCounter].backgroundColor = m_ButtonDefaultColor; break;
                        case ColorCoding.DEPARTURE: m_MonthButtons[monthCounter].backgroundColor = m_DepartureColor; break;
                        case ColorCoding.ARRIVAL: m_MonthButtons[monthCounter].backgroundColor = m_ArrivalColor; break;
                        case ColorCoding.ARRIVALDEPARTURE: m_MonthButtons[monthCounter].backgroundColor = m_ArrivalDepartureColor; break;
                    }
                }
                // Bounded by the viewed month's length, which matches m_DayButtons.Count after
                // SetMonth, so short months never read a missing button.
                for(int dayCounter = 0; dayCounter < DateTime.DaysInMonth(m_ViewedYear, m_ViewedMonth); dayCounter++)
                {
                    switch (dayArray[dayCounter])
                    {
                        case ColorCoding.NONE: m_DayButtons[dayCounter].backgroundColor = m_ButtonDefaultColor; break;
                        case ColorCoding.DEPARTURE: m_DayButtons[dayCounter].backgroundColor = m_DepartureColor; break;
                        case ColorCoding.ARRIVAL: m_DayButtons[dayCounter].backgroundColor = m_ArrivalColor; break;
                        case ColorCoding.ARRIVALDEPARTURE: m_DayButtons[dayCounter].backgroundColor = m_ArrivalDepartureColor; break;
                    }
                    // Disabled past days lose any arrival or departure colour.
                    if(m_DayButtons[dayCounter].interactable == false)
                    {
                        m_DayButtons[dayCounter].backgroundColor = m_ButtonDefaultColor;
                    }
                }
            }

            // The viewed year's offset indexes the year buttons, so the viewed year must lie
            // within the year buttons' range.
            m_YearButtons[m_ViewedYear-DateTime.Now.Year].fontStyle = FontStyle.BoldAndItalic;

            m_YearTexts[m_ViewedYear-DateTime.Now.Year].fontSize = 60;

            m_MonthButtons[m_ViewedMonth - 1].fontStyle = FontStyle.BoldAndItalic;

            m_MonthTexts[m_ViewedMonth - 1].fontSize = 60;

            m_DayButtons[m_ViewedDay-1].fontStyle = FontStyle.BoldAndItalic;

            

            m_HourButtons[m_ViewedHour].fontStyle = FontStyle.BoldAndItalic;

            m_HourTexts[m_ViewedHour].fontSize = 60;

            // Runs last, so past months and hours are disabled and reset to the default colour
            // after the painting above.
            DisablePastMonths();
            DisablePastHours();
        }
    }
}
