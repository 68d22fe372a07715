using System;
using WpfMediaEventOrganizer.Organizer;
using Xunit;

namespace WpfMediaEventOrganizer.Tests
{
    /// <summary>
    /// The rules placeSubEvent uses to put a photo into, before or after an event.
    /// </summary>
    public class DateRangeTests
    {
        private static readonly TimeSpan YEAR = TimeSpan.FromDays(365);
        private static readonly TimeSpan MONTH = TimeSpan.FromDays(30);
        private static readonly TimeSpan DAYS = TimeSpan.FromDays(3);
        // The slider's largest gap, tested by month.
        private static readonly TimeSpan SLIDER_MAX = TimeSpan.FromDays(60);

        // 10 March 2009, 08:00 to 12 March 2009, 08:00
        private DateRange m_range = new DateRange(new DateTime(2009, 3, 10, 8, 0, 0), new DateTime(2009, 3, 12, 8, 0, 0));

        [Fact]
        public void WithinComparesDatesMonthsOrYearsByGap()
        {
            Assert.True(m_range.Within(new DateTime(2009, 3, 12, 23, 0, 0), DAYS));
            Assert.False(m_range.Within(new DateTime(2009, 3, 13), DAYS));
            Assert.True(m_range.Within(new DateTime(2009, 3, 31), MONTH));
            Assert.False(m_range.Within(new DateTime(2009, 4, 1), MONTH));
            // Months count their year: a range may run into the next year, and the same month of
            // another year is outside.
            Assert.True(new DateRange(new DateTime(2009, 12, 20), new DateTime(2010, 1, 10)).Within(new DateTime(2009, 12, 5), MONTH));
            Assert.False(m_range.Within(new DateTime(2010, 3, 11), MONTH));
            Assert.True(m_range.Within(new DateTime(2009, 12, 31), YEAR));
            Assert.False(m_range.Within(new DateTime(2010, 1, 1), YEAR));

            // At a zero gap only a time inside the range counts, and never the range's own date.
            Assert.True(m_range.Within(new DateTime(2009, 3, 11), TimeSpan.Zero));
            Assert.False(m_range.Within(new DateTime(2009, 3, 12, 9, 0, 0), TimeSpan.Zero));
            DateTime single = new DateTime(2009, 3, 10, 8, 0, 0);
            Assert.False(new DateRange(single).Within(single, TimeSpan.Zero));
        }

        [Fact]
        public void BeforeIsWithinTheGapAheadOfTheStart()
        {
            Assert.True(m_range.Before(new DateTime(2009, 3, 8), DAYS));
            Assert.False(m_range.Before(new DateTime(2009, 3, 7), DAYS));
            Assert.False(m_range.Before(new DateTime(2009, 3, 10, 1, 0, 0), DAYS));
            // A previous month or year is a group of its own.
            Assert.False(m_range.Before(new DateTime(2009, 2, 27), MONTH));
            Assert.True(new DateRange(new DateTime(2010, 1, 15)).Before(new DateTime(2009, 12, 20), SLIDER_MAX));
            Assert.False(m_range.Before(new DateTime(2008, 12, 31), YEAR));
            Assert.False(m_range.Before(new DateTime(2009, 3, 10, 7, 0, 0), TimeSpan.Zero));
            Assert.True(m_range.Before(DateTime.MinValue, TimeSpan.MaxValue));
        }

        [Fact]
        public void AfterIsWithinTheGapBehindTheEnd()
        {
            Assert.True(m_range.After(new DateTime(2009, 3, 14), DAYS));
            Assert.False(m_range.After(new DateTime(2009, 3, 15), DAYS));
            Assert.False(m_range.After(new DateTime(2009, 3, 12, 23, 0, 0), DAYS));
            Assert.False(m_range.After(new DateTime(2009, 4, 2), MONTH));
            Assert.True(new DateRange(new DateTime(2009, 11, 15)).After(new DateTime(2009, 12, 20), SLIDER_MAX));
            Assert.False(m_range.After(new DateTime(2010, 1, 1), YEAR));
            Assert.False(m_range.After(new DateTime(2009, 3, 12, 9, 0, 0), TimeSpan.Zero));
            Assert.True(m_range.After(DateTime.MaxValue, TimeSpan.MaxValue));
        }
    }
}
