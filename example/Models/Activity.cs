using System;
using System.Collections.Generic;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Example.Models
{
    /// <summary>
    /// An activity that is never split.
    /// </summary>
    internal class Activity : IWCSActivity
    {
        public string Name { get; set; }

        public TimeSpan Duration { get; set; }

        public ICalendar Calendar { get; set; }

        public Direction Direction { get; set; }

        public DateTime? CompulsoryStart { get; set; }

        public DateTime? CompulsoryFinish { get; set; }

        public DateTime? TargetStartEarly { get; set; }

        public DateTime? TargetFinishLate { get; set; }

        public int Priority { get; set; }

        public ICalendar StartLimit { get; set; }

        public bool IsBottleneck { get; set; }

        public IActivityResult ActivityResult { get; set; }

        public IEnumerable<TimeSpan> FixedStarts { get; set; }

        /// <summary>
        /// Fixed at one, so this activity is never split and a host cannot set another value
        /// through it.
        /// </summary>
        public int MaximumSplits => 1;

        public TimeSpan? MaximumElapse { get; set; }

        public TimeSpan? ShortestSplits { get; set; }

        public TimeSpan? MaximumInterval { get; set; }

        /// <summary>
        /// Exception messages and the example output show an activity through this, so Name is what
        /// the user sees.
        /// </summary>
        public override string ToString() => Name;
    }
}
