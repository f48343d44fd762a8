using System.Collections.Generic;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests.Models
{
    internal class Calendar : ICalendar
    {
        public string Name { get; set; }
        public List<ICalendarItem> Items { get; } = new List<ICalendarItem>();
        public IEnumerable<ICalendarItem> CalendarItems => Items;
        public override string ToString() => Name;
    }
}
