using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when the calendar of a constraint is not among the calendars.
    /// </summary>
    public class CalendarMasterOnConstraintNotFoundException : KamuiException
    {
        public IConstraint Constraint { get; }

        public CalendarMasterOnConstraintNotFoundException(IConstraint constraint) : base($"The calendar of the constraint {constraint} is not among the calendars.")
        {
            Constraint = constraint;
        }
    }
}
