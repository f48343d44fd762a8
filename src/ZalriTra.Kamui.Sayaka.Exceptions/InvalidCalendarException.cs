using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when a calendar has an item that ends before it starts.
    /// </summary>
    public class InvalidCalendarException : KamuiException
    {
        public ICalendar Calendar { get; }

        public InvalidCalendarException(ICalendar calendar)
            : base($"The calendar {calendar} has an item that ends before it starts.")
        {
            Calendar = calendar;
        }
    }
}
