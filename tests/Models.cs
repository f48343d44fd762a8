using System;
using System.Collections.Generic;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests
{
    // What a host hands in: the plainest classes for the model interfaces.

    internal class Calendar : ICalendar
    {
        public string Name { get; set; }
        public List<ICalendarItem> Items { get; } = new List<ICalendarItem>();
        public IEnumerable<ICalendarItem> CalendarItems => Items;
        public override string ToString() => Name;
    }

    internal class CalendarItem : ICalendarItem
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public TimeSpan TimeFrom { get; set; }
        public TimeSpan TimeTo { get; set; }
        public DayOfWeek? Week { get; set; }
    }

    internal class Availability : IAvailability
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public decimal Quantity { get; set; }
    }

    internal class Resource : IResource
    {
        public string Name { get; set; }
        public ResType ResType { get; set; }
        public decimal Cost { get; set; }
        public ICalendar Calendar { get; set; }
        public List<IAvailability> Availabilities { get; set; }
        IEnumerable<IAvailability> IResource.Availabilities => Availabilities;
        public override string ToString() => Name;
    }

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

    internal class Activity : PlainActivity, IWCSActivity
    {
        public IEnumerable<TimeSpan> FixedStarts { get; set; }
        public int MaximumSplits { get; set; } = 1;
        public TimeSpan? MaximumElapse { get; set; }
        public TimeSpan? ShortestSplits { get; set; }
        public TimeSpan? MaximumInterval { get; set; }
    }

    internal class Constraint : IConstraint
    {
        public IActivity PrecedingActivity { get; set; }
        public IActivity SucceedingActivity { get; set; }
        public TimeSpan Duration { get; set; }
        public TimeSpan? MaxDuration { get; set; }
        public ICalendar Calendar { get; set; }
        public ConstraintType ConstraintType { get; set; }
        public ConstraintResult ConstraintResult { get; set; }
        public override string ToString() => $"{PrecedingActivity}-{SucceedingActivity}";
    }

    internal class Requirement : IActivityRequirement
    {
        public IActivity Activity { get; set; }
        public IResource Resource { get; set; }
        public RequirementProfile ProType { get; set; }
        public decimal Quantity { get; set; } = 1;
        public TimeSpan Lead { get; set; }
        public TimeSpan? Duration { get; set; }
        public bool IsBreakable { get; set; }
        public object AlternateGroup { get; set; }
    }
}
