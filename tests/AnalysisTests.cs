using System;
using System.Linq;
using Xunit;
using ZalriTra.Kamui.Example.Models;
using ZalriTra.Kamui.Sayaka.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests
{
    /// <summary>
    /// The critical-path analysis written to each activity's result, and the loops it finds.
    /// </summary>
    [Collection("Scheduler")]
    public class AnalysisTests
    {
        [Fact]
        public void TheCriticalPathSkipsClosedDays()
        {
            // A (2 days) leads to B (3 days) and C (1 day), which both lead to D (1 day). The span
            // runs four weeks from a Monday; its last unit, Sunday the 31st, is the latest finish.
            var plan = new Plan();
            var calendar = plan.AddWeekdays();
            var a = plan.AddActivity("A", 2, calendar);
            var b = plan.AddActivity("B", 3, calendar);
            var c = plan.AddActivity("C", 1, calendar);
            var d = plan.AddActivity("D", 1, calendar);
            c.Priority = -1;
            plan.Link(a, b);
            plan.Link(a, c);
            plan.Link(b, d);
            plan.Link(c, d);

            plan.Run();

            // Finishes are the start of the unit after the last one worked.
            AssertDates(a, Plan.Day(0), Plan.Day(2), Plan.Day(18), Plan.Day(22));
            AssertDates(b, Plan.Day(2), Plan.Day(5), Plan.Day(22), Plan.Day(25));
            AssertDates(c, Plan.Day(2), Plan.Day(3), Plan.Day(24), Plan.Day(25));
            AssertDates(d, Plan.Day(7), Plan.Day(8), Plan.Day(25), Plan.Day(26));
            // Floats count working days only.
            AssertFloats(a, 14, 0);
            AssertFloats(b, 14, 0);
            AssertFloats(c, 16, 2);
            AssertFloats(d, 14, 14);
            Assert.All(plan.Activities, act => Assert.Equal(Direction.Forward, act.ActivityResult.AnalyzedDirection));
            // C comes before B by its priority, after A, which it depends on.
            Assert.Equal(new[] { 1, 3, 2, 4 }, plan.Activities.Select(act => act.ActivityResult.ScheduleOrder));
        }

        [Fact]
        public void AStartLimitKeepsTheLatestFinishOfAStartToStartPredecessor()
        {
            // A's start limit opens every day, so only the end of the span binds A: it may finish
            // by the last unit at the latest, as it would without the limit.
            var plan = new Plan();
            var everyDay = new Calendar();
            plan.Calendars.Add(everyDay);
            var a = plan.AddActivity("A", 2);
            a.StartLimit = everyDay;
            var b = plan.AddActivity("B", 1);
            plan.Link(a, b, ConstraintType.StartToStart);

            plan.Run();

            AssertDates(a, Plan.Day(0), Plan.Day(2), Plan.Day(25), Plan.Day(27));
            AssertDates(b, Plan.Day(0), Plan.Day(1), Plan.Day(26), Plan.Day(27));
        }

        [Fact]
        public void AStartToStartPredecessorOfAnActivityPinnedToTheFirstDayIsLatestAtTheFirstDay()
        {
            // A should start two days before B, which is pinned to the first day of the span.
            var plan = new Plan();
            var a = plan.AddActivity("A", 1);
            var b = plan.AddActivity("B", 1);
            b.CompulsoryStart = Plan.Start;
            plan.Link(a, b, ConstraintType.StartToStart, 2);

            plan.Run();

            AssertDates(a, Plan.Day(0), Plan.Day(1), Plan.Day(0), Plan.Day(1));
        }

        [Fact]
        public void AnActivityTooLongForTheSpanHasNoLateDatesAndAnUnboundedFloat()
        {
            var plan = new Plan();
            var activity = plan.AddActivity("A", 30, plan.AddWeekdays());

            plan.Run();

            Assert.Equal(Plan.Start, activity.ActivityResult.EarlyStart);
            Assert.Null(activity.ActivityResult.EarlyFinish);
            Assert.Null(activity.ActivityResult.LateStart);
            Assert.Equal(TimeSpan.MaxValue, activity.ActivityResult.TotalFloat);
            Assert.Equal(ScheduleStatus.Unplaceable, activity.ActivityResult.Status);
        }

        [Theory]
        [InlineData(ScheduleDirection.ForwardFull)]
        [InlineData(ScheduleDirection.ForwardPartial)]
        [InlineData(ScheduleDirection.BackwardPartial)]
        public void ALoopOfConstraintsIsReported(ScheduleDirection direction)
        {
            // Under the partial directions the bottleneck's direction is carried round the loop.
            var plan = new Plan();
            var a = plan.AddActivity("A", 1);
            var b = plan.AddActivity("B", 1);
            a.IsBottleneck = true;
            var forth = plan.Link(a, b);
            var back = plan.Link(b, a);
            var onwards = plan.Link(b, plan.AddActivity("C", 1));

            var loop = Assert.Throws<LoopException>(() => plan.Run(direction));

            Assert.Equal(new[] { forth, back }, loop.Constraints);
            Assert.All(loop.Constraints, con => Assert.Equal(ConstraintStatus.Loop, con.ConstraintResult.Status));
            Assert.Equal(ConstraintStatus.Normal, onwards.ConstraintResult.Status);
            Assert.True(a.ActivityResult.Loop);
        }

        private static void AssertDates(IActivity activity, DateTime earlyStart, DateTime earlyFinish, DateTime lateStart, DateTime lateFinish)
        {
            var result = activity.ActivityResult;
            Assert.Equal((earlyStart, earlyFinish, lateStart, lateFinish), (result.EarlyStart.Value, result.EarlyFinish.Value, result.LateStart.Value, result.LateFinish.Value));
        }

        private static void AssertFloats(IActivity activity, int totalDays, int freeDays)
        {
            Assert.Equal((TimeSpan.FromDays(totalDays), TimeSpan.FromDays(freeDays)), (activity.ActivityResult.TotalFloat.Value, activity.ActivityResult.FreeFloat.Value));
        }
    }
}
