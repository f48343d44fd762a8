/*
 * Builds a calendar resource over the time range by setting workability to zero for each unit
 * covered by the calendar's items, once the calendar passes CalendarChecker. With a unit of one
 * day or more, it zeroes whole days from DateFrom to DateTo. With a shorter unit, it walks from
 * DateFrom plus TimeFrom to DateTo plus TimeTo and zeroes only the units whose time of day falls
 * in the item's daily window. An item with Week set applies only to that weekday.
 */
using System;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Simple.Sayaka
{
    internal class SimpleSayakaCalendarResource : SimpleSayakaResource
    {
        internal SimpleSayakaCalendarResource(ICalendar calendar, TimeRange timeRange)
            : base(timeRange.Length)
        {
            Calendar = calendar;
            if ((calendar != null) && (calendar.CalendarItems != null))
            {
                CalendarChecker.CheckCalendar(calendar);
                foreach (var cal in calendar.CalendarItems)
                {
                    if (timeRange.TimeUnit.Days >= 1)
                    {
                        for (DateTime df = cal.DateFrom.Date; df <= cal.DateTo.Date; df = df.Add(timeRange.TimeUnit))
                        {
                            if ((cal.Week != null) && (cal.Week != df.DayOfWeek))
                                continue;
                            Workability.SetQty(timeRange.ConvDate2Index(df), 0);
                        }
                        continue;
                    }
                    var end = cal.DateTo.Date.Add(cal.TimeTo);
                    for (DateTime df = cal.DateFrom.Date.Add(cal.TimeFrom); df < end; df = df.Add(timeRange.TimeUnit))
                    {
                        if ((cal.Week != null) && (cal.Week != df.DayOfWeek))
                            continue;
                        // Example with hourly units: an item over two days from 12:00 to 13:00
                        // steps from 12:00 on day one to 12:00 on day two, but only the two 12:00
                        // slots pass this test.
                        if ((df.TimeOfDay >= cal.TimeFrom) && (df.TimeOfDay < cal.TimeTo))
                        {
                            Workability.SetQty(timeRange.ConvDate2Index(df), 0);
                        }
                    }
                }
            }
        }
    }
}
