namespace ZalriTra.Kamui.Simple
{
    using System.Collections.Generic;

    public class SimpleActivity
    {
        internal int Duration { get; set; }

        internal Direction Direction { get; set; }

        internal OverloadPlacement OverloadPlacement { get; set; }

        internal LimitType LimitType { get; set; }

        internal int Priority { get; set; }

        internal int? TargetStartEarly { get; set; }

        internal int? TargetFinishLate { get; set; }

        internal int? CompulsoryStart { get; set; }

        internal int? CompulsoryFinish { get; set; }

        /// <summary>
        /// An activity counts as fixed as soon as either a compulsory start or a compulsory finish
        /// is set; both need not be present.
        /// </summary>
        internal bool Fixed => (CompulsoryStart != null) || (CompulsoryFinish != null);

        internal ICollection<SimpleRequirement> Requirements { get; set; }

        internal int? MaximumElapse { get; set; }

        internal int? ShortestSplits { get; set; }

        internal int? MaximumInterval { get; set; }

        internal AlternativePattern AlternativePattern { get; set; } = AlternativePattern.ProrataOnNotExceeding;

        /// <summary>
        /// Defaults to int.MaxValue so the number of splits is unbounded unless set.
        /// </summary>
        internal int MaximumSplits { get; set; } = int.MaxValue;

        internal SimpleActivity(int duration)
        {
            Duration = duration;
        }
    }
}
