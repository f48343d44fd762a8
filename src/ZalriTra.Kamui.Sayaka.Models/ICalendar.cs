using System.Collections.Generic;

namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// A calendar whose items list the non-working time.
    /// </summary>
    public interface ICalendar
    {
        IEnumerable<ICalendarItem> CalendarItems { get; }
    }
}
