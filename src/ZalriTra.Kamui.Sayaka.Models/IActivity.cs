using System;

namespace ZalriTra.Kamui.Sayaka.Models
{
    public interface IActivity
    {
        TimeSpan Duration { get; }

        ICalendar Calendar { get; }

        Direction Direction { get; }

        DateTime? CompulsoryStart { get; }

        DateTime? CompulsoryFinish { get; }

        DateTime? TargetStartEarly { get; }

        DateTime? TargetFinishLate { get; }

        int Priority { get; }

        /// <summary>
        /// A calendar whose open time units are the only ones the activity may start in.
        /// </summary>
        ICalendar StartLimit { get; }

        bool IsBottleneck { get; }

        /// <summary>
        /// Written by Run.
        /// </summary>
        IActivityResult ActivityResult { get; set; }
    }
}
