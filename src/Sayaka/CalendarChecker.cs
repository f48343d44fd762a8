using System.Linq;
using ZalriTra.Kamui.Sayaka.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Simple.Sayaka
{
    internal static class CalendarChecker
    {
        /// <summary>
        /// The calendar resource walks each item from its start to its end, so an item whose dates
        /// or times of day run backwards is refused.
        /// </summary>
        internal static void CheckCalendar(ICalendar calendar)
        {
            if (calendar.CalendarItems.Any(item => item.DateFrom > item.DateTo || item.TimeFrom > item.TimeTo))
            {
                throw new InvalidCalendarException(calendar);
            }
        }
    }
}
