using System;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests.Models
{
    /// <summary>
    /// An IActivity with no members beyond the interface's own; Direction starts as Forward, and
    /// ToString gives Name so a failing assertion shows which activity.
    /// </summary>
    internal class PlainActivity : IActivity
    {
        public string Name { get; set; }
        public TimeSpan Duration { get; set; }
        public ICalendar Calendar { get; set; }
        public Direction Direction { get; set; } = Direction.Forward;
        public DateTime? CompulsoryStart { get; set; }
        public DateTime? CompulsoryFinish { get; set; }
        public DateTime? TargetStartEarly { get; set; }
        public DateTime? TargetFinishLate { get; set; }
        public int Priority { get; set; }
        public ICalendar StartLimit { get; set; }
        public bool IsBottleneck { get; set; }
        public IActivityResult ActivityResult { get; set; }
        public override string ToString() => Name;
    }
}
