using System;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests.Models
{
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
}
