using System;
using System.Collections.Generic;

namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// What Run writes back for an activity: the critical-path analysis and the placement.
    /// </summary>
    public interface IActivityResult
    {
        DateTime? EarlyStart { get; }

        DateTime? EarlyFinish { get; }

        DateTime? LateStart { get; }

        DateTime? LateFinish { get; }

        DateTime? ScheduledStart { get; }

        DateTime? ScheduledFinish { get; }

        DateTime? ScheduledEarlyStart { get; }

        DateTime? ScheduledLateFinish { get; }

        TimeSpan? ScheduledDuration { get; }

        Direction AnalyzedDirection { get; }

        TimeSpan? TotalFloat { get; }

        TimeSpan? FreeFloat { get; }

        bool Loop { get; }

        /// <summary>
        /// This is true for each activity named in a CompulsoryDateException, while activities that
        /// passed the check may be left without a result.
        /// </summary>
        bool CompulsoryDateError { get; }

        int ScheduleOrder { get; }

        ScheduleStatus Status { get; }

        /// <summary>
        /// These are the requirements as placed, each with its resource.
        /// </summary>
        IEnumerable<IRequirement> ScheduledRequirements { get; }
    }
}
