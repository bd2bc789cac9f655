/*
 * Runs an action on its own game object at set wall-clock times: once, or each minute, hour, day,
 * week or month. Create sets the fields and computes the first due time. Update checks the local
 * clock every frame and runs the action once the due time has passed. It then computes the next
 * due time from the current time and the reference parts of the offset.
 */
using System;
using UnityEngine;

namespace Utility
{
    public class CronJob: MonoBehaviour
    {
        public enum Interval
        {
            Once, Minute, Hour, Day, Week, Month,
        }

        private Interval m_Frequency;

        /// <summary>
        /// Only some components of this value are used, and which ones depends on the interval: for
        /// example only the seconds for Minute, or the day, hour, minute and second for Month.
        /// </summary>
        private DateTime m_Offset;

        private DateTime m_NextCallTime;

        private System.Action m_Action;

        public static CronJob Create(Interval interval, DateTime offset, System.Action action, bool persistent = false)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            GameObject go = new GameObject("CronJob");
            CronJob cronjob = go.AddComponent<CronJob>();
            cronjob.m_Frequency = interval;
            cronjob.m_Offset = offset;
            cronjob.m_Action = action;
            // The first due time must be set before any Update, otherwise the default DateTime
            // would fire the action at once.
            cronjob.SetNextCallTime();

            // Without this, the job is destroyed with the scene that was active when it was
            // created.
            if (persistent)
                GameObject.DontDestroyOnLoad(cronjob.gameObject);

            return cronjob;
        }

        private void SetNextCallTime()
        {
            DateTime refTime = m_Offset;
            DateTime nextCallTime = DateTime.Now;

            switch (m_Frequency)
            {
                // For Once, the offset is the exact due time. A past offset disables the job, so
                // the action never runs.
                case Interval.Once:
                    nextCallTime = m_Offset;

                    if (nextCallTime < DateTime.Now)
                    {
                        Debug.LogWarning("Interval.Once call time already expired.");
                        this.enabled = false;
                        return;
                    }
                    break;

                case Interval.Minute:
                    // Example: at 10:15:40 with an offset second of 30, the time 10:15:30 has
                    // passed, so the next call is 10:16:30.
                    nextCallTime = new DateTime(nextCallTime.Year, nextCallTime.Month, nextCallTime.Day, nextCallTime.Hour, nextCallTime.Minute, refTime.Second);

                    if (nextCallTime <= DateTime.Now)
                    {
                        nextCallTime = nextCallTime.AddMinutes(1.0d);
                    }
                    break;

                case Interval.Hour:
                    nextCallTime = new DateTime(nextCallTime.Year, nextCallTime.Month, nextCallTime.Day, nextCallTime.Hour, refTime.Minute, refTime.Second);

                    if (nextCallTime <= DateTime.Now)
                    {
                        nextCallTime = nextCallTime.AddHours(1.0d);
                    }
                    break;

                case Interval.Day:
                    nextCallTime = new DateTime(nextCallTime.Year, nextCallTime.Month, nextCallTime.Day, refTime.Hour, refTime.Minute, refTime.Second);

                    if (nextCallTime <= DateTime.Now)
                    {
                        nextCallTime = nextCallTime.AddDays(1.0d);
                    }
                    break;

                case Interval.Week:
                    nextCallTime = new DateTime(nextCallTime.Year, nextCallTime.Month, nextCallTime.Day, refTime.Hour, refTime.Minute, refTime.Second);

                    // Example: with the offset on a Wednesday (3) and today a Friday (5), the
                    // difference is -2 + 7 = 5, so the call moves to next Wednesday. On the same
                    // weekday, a time that has passed adds 7 days.
                    int curDayOfWeek = (int)nextCallTime.DayOfWeek;
                    int refDayOfWeek = (int)refTime.DayOfWeek;
                    int daysDiff = refDayOfWeek - curDayOfWeek;

                    if (daysDiff < 0)
                        daysDiff += 7;

                    nextCallTime = nextCallTime.AddDays(daysDiff);

                    if (nextCallTime <= DateTime.Now)
                    {
                        nextCallTime = nextCallTime.AddDays(7.0d);
                    }
                    break;

                case Interval.Month:
                    // Clamps the day to the current month's length. For example, an offset on day
                    // 31 in a 28-day February gives the 28th.
                    int day = Math.Min(refTime.Day, DateTime.DaysInMonth(nextCallTime.Year, nextCallTime.Month));
                    nextCallTime = new DateTime(nextCallTime.Year, nextCallTime.Month, day, refTime.Hour, refTime.Minute, refTime.Second);

                    if (nextCallTime <= DateTime.Now)
                    {
                        nextCallTime = nextCallTime.AddMonths(1);
                        // the configured day again, clamped to the next month's length
                        nextCallTime = nextCallTime.AddDays(Math.Min(refTime.Day, DateTime.DaysInMonth(nextCallTime.Year, nextCallTime.Month)) - nextCallTime.Day);
                    }
                    break;
            }

            m_NextCallTime = nextCallTime;
        }

        private void Update()
        {
            // The job waits while the due time is in the future; a late frame still fires only
            // once.
            if (m_NextCallTime > DateTime.Now)
                return;

            m_Action();

            // The next time is taken from the current time, so missed periods are skipped rather
            // than run one after another.
            if (m_Frequency != Interval.Once)
            {
                SetNextCallTime();
            }
            else
            {
                this.enabled = false;
            }
        }

        /// <summary>
        /// Destroys the whole game object that Create made, which ends the schedule.
        /// </summary>
        public void Release()
        {
            GameObject.Destroy(this.gameObject);
        }
    }
}
