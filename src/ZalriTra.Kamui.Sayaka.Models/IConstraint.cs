using System;

namespace ZalriTra.Kamui.Sayaka.Models
{
    public interface IConstraint
    {
        IActivity PrecedingActivity { get; }

        IActivity SucceedingActivity { get; }

        TimeSpan Duration { get; }

        /// <summary>
        /// Run throws when Duration exceeds this, and using it needs the soft-logic option.
        /// </summary>
        TimeSpan? MaxDuration { get; }

        ICalendar Calendar { get; }

        ConstraintType ConstraintType { get; }

        /// <summary>
        /// Written by Run.
        /// </summary>
        ConstraintResult ConstraintResult { get; set; }
    }
}
