using System;
using System.Linq;

namespace WpfMediaEventOrganizer.Organizer
{
    // this class defines a date or date range
    [Serializable]
    public class DateRange
    {
        DateTime m_fromDate = DateTime.MinValue;
        DateTime m_toDate = DateTime.MinValue;

        // default. equal dates from and to.
        public DateRange(DateTime date)
        {
            // A single date is a range whose ends are equal.
            m_fromDate = m_toDate = date;
        }

        // copy constructor
        public DateRange(DateRange range)
        {
            // DateTime is a value type, so later Merge calls on either object leave the other
            // unchanged.
            m_fromDate = range.m_fromDate;
            m_toDate = range.m_toDate;
        }

        // range constructor.
        public DateRange(DateTime from, DateTime to)
        {
            m_fromDate = from;
            m_toDate = to;
        }

        // merges two dates with a bigger range
        public void Merge(DateRange range)
        {
            // Merge only widens: each end moves outward, never in. 3–5 merged with 1–4 gives 1–5.
            if (range.m_fromDate < m_fromDate)
                m_fromDate = range.m_fromDate;
            if (range.m_toDate > m_toDate)
                m_toDate = range.m_toDate;
        }

        // is the date an exact match?
        public bool Exact(DateTime date)
        {
            // Compares full timestamps, time of day included, whereas isRange compares dates only.
            if (m_fromDate == date && m_toDate == date) 
                return true;
            return false;    
        }

        // is the date within the range?
        public bool Within(DateTime date, TimeSpan gap)
        {
            // if gap is zero and dates are equal we do not 
            // want to include the date to prevent indefinite looping 
            if (date == m_fromDate && date == m_toDate && gap == TimeSpan.Zero)
                return false;

            // if the range is greater than a year, we want to test year only
            if ( gap >= TimeSpan.FromDays(365.0) )
            {
                // With a gap of a year or more, month, day and time are ignored, so any date in
                // 2009 matches a range starting on 31 December 2009.
                if (date.Date.Year >= m_fromDate.Date.Year && 
                    date.Date.Year <= m_toDate.Date.Year)
                    return true;
            }
            // if the range is greater than a month, we want to test month only
            else if (gap >= TimeSpan.FromDays(30.0))
            {
                if (months(date) >= months(m_fromDate) &&
                    months(date) <= months(m_toDate))
                    return true;
            }
            // if the range is greater than or equal to a one day, we want to test date only
            else if (gap >= TimeSpan.FromDays(1.0))
            {
                // A gap of a day or more compares calendar dates, so 23:00 on the last day is
                // inside even when m_toDate is 08:00 that day.
                if ((date.Date >= m_fromDate.Date && date.Date <= m_toDate.Date))
                    return true;
            }

            // Every gap falls through to this exact timestamp check when the coarser test above
            // fails.
            if (date >= m_fromDate && date <= m_toDate)
                return true;

            return false;
        }

        // is the date within a "gap" number of days before the range?
        public bool Before(DateTime date, TimeSpan gap)
        {
            // if gap is maximum timespan make sure the date is not our range
            // and return true if the date is before the range
            if (gap == TimeSpan.MaxValue )
            {
                // MaxValue is tested first because subtracting it from m_fromDate would throw;
                // with it any date before the start counts.
                if (date < m_fromDate)
                    return true;
                return false;
            }
            // if the range is greater than a year, we want to test year only
            if (gap >= TimeSpan.FromDays(365.0))
            {
                if (date.Date.Year > (m_fromDate.Date - gap).Year &&
                    date.Date.Year < m_fromDate.Date.Year)
                    return true;
            }
            // if the range is greater than a month, we want to test month only
            else if (gap >= TimeSpan.FromDays(30.0))
            {
                if (months(date) > months(m_fromDate.Date - gap) &&
                    months(date) < months(m_fromDate))
                    return true;
            }
            // if the range is greater than or equal to a one day, we want to test date only
            else if (gap >= TimeSpan.FromDays(1.0))
            {
                // Both ends are exclusive: with the start on 10 March and a 3-day gap, only 8 and
                // 9 March qualify.
                if (date.Date > m_fromDate.Date - gap &&
                    date.Date < m_fromDate.Date)
                    return true;
            }
            else if (date > m_fromDate - gap && date < m_fromDate )
                    return true;

            return false;
        }

        // is the date within a "gap" number of days after the range?
        public bool After(DateTime date, TimeSpan gap)
        {
            // if gap is maximum timespan make sure the date is verey far off after the range
            // if so return true otherwise return false.
            if (gap == TimeSpan.MaxValue )
            {
                // MaxValue is tested first because adding it to m_toDate would throw; with it any
                // date after the end counts.
                if ( date > m_toDate)
                    return true;
                return false;
            }
 
            // if the range is greater than a year, we want to test year only
            if (gap >= TimeSpan.FromDays(365.0))
            {
                if (date.Date.Year > m_toDate.Date.Year &&
                    date.Date.Year < (m_toDate.Date + gap).Year)
                    return true;
            }
            // if the range is greater than a month, we want to test month only
            else if (gap >= TimeSpan.FromDays(30.0))
            {
                if (months(date) > months(m_toDate) &&
                    months(date) < months(m_toDate.Date + gap))
                    return true;
            }
            // if the range is greater than or equal to a day, we want to test date only
            else if (gap >= TimeSpan.FromDays(1.0) ) 
            {
                // Both ends are exclusive: with the end on 10 March and a 3-day gap, only 11 and
                // 12 March qualify.
                if (date.Date > m_toDate.Date &&
                    date.Date < m_toDate.Date + gap) 
                    return true; 
            }
            else if (date > m_toDate && date < m_toDate + gap)
                return true;

            return false;
        }

        // counts months from year zero, so month tests tell the years apart
        private static int months(DateTime date)
        {
            return date.Year * 12 + date.Month;
        }

        // blindly gets the from date
        public DateTime getDate()
        {
            // For a range, only the start is returned and the end is dropped.
            return m_fromDate;
        }

        // converts the dates to a string
        public string toString(string format)
        {
            return m_fromDate.Date.ToString(format) + " - " + m_toDate.Date.ToString(format);
        }

        // tells if the range is actually a range or not
        public bool isRange()
        {
            // Two times on the same day are not a range: 09:00 to 17:00 on one day gives false.
            return m_fromDate.Date != m_toDate.Date;
        }
    }
}
