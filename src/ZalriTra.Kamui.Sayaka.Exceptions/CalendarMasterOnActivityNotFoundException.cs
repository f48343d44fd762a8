using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when the calendar of an activity is not among the calendars.
    /// </summary>
    public class CalendarMasterOnActivityNotFoundException : KamuiException
    {
        public IActivity Activity { get; }

        public CalendarMasterOnActivityNotFoundException(IActivity activity) : base($"The calendar of the activity {activity} is not among the calendars.")
        {
            Activity = activity;
        }
    }
}
