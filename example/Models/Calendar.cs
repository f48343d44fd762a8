using System.Collections.Generic;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Example.Models
{
    internal class Calendar : ICalendar
    {
        public List<ICalendarItem> Items { get; } = new List<ICalendarItem>();

        /// <summary>
        /// This exposes the live list, so items added after setup are seen by the next Run.
        /// </summary>
        public IEnumerable<ICalendarItem> CalendarItems => Items;
    }
}
