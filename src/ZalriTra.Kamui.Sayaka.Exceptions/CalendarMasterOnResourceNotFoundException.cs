using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when the calendar of a resource is not among the calendars.
    /// </summary>
    public class CalendarMasterOnResourceNotFoundException : KamuiException
    {
        public IResource Resource { get; }

        public CalendarMasterOnResourceNotFoundException(IResource resource) : base($"The calendar of the resource {resource} is not among the calendars.")
        {
            Resource = resource;
        }
    }
}
