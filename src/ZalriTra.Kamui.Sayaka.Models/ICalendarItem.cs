using System;

namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// Closes the TimeFrom to TimeTo window of each day from DateFrom to DateTo, or the whole
    /// days when the time unit is a day or longer; with Week set, only that weekday.
    /// </summary>
    public interface ICalendarItem
    {
        DateTime DateFrom { get; }

        DateTime DateTo { get; }

        TimeSpan TimeFrom { get; }

        TimeSpan TimeTo { get; }

        DayOfWeek? Week { get; }
    }
}
