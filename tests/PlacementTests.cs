using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalriTra.Kamui.Example.Models;
using ZalriTra.Kamui.Sayaka.Models;
using ZalriTra.Kamui.Simple.Sayaka;

namespace ZalriTra.Kamui.Tests
{
    /// <summary>
    /// Schedule places every activity on its resources and calendars, and Run writes where.
    /// </summary>
    [Collection("Scheduler")]
    public class PlacementTests
    {
        [Fact]
        public void ActivitiesArePlacedOnTheirResourceAndCalendar()
        {
            // The example's plan: three activities of two days on one machine, on weekdays.
            var plan = new Plan();
            var calendar = plan.AddWeekdays();
            var machine = plan.AddResource();
            machine.Calendar = calendar;
            var a = plan.AddActivity("A", 2, calendar);
            var b = plan.AddActivity("B", 2, calendar);
            var c = plan.AddActivity("C", 2, calendar);
            // B and C each wait only on A; sharing the one-unit machine is what keeps them apart.
            plan.Link(a, b);
            plan.Link(a, c);
            foreach (var activity in plan.Activities)
            {
                plan.Need(activity, machine);
            }

            plan.Run();

            AssertPlaced(a, Plan.Day(0), Plan.Day(2));
            AssertPlaced(b, Plan.Day(2), Plan.Day(4));
            // C waits for the machine and skips the weekend.
            AssertPlaced(c, Plan.Day(4), Plan.Day(8));
            Assert.All(plan.Activities, act =>
            {
                // C spans four days yet counts two, so the duration covers only open calendar
                // time.
                Assert.Equal(TimeSpan.FromDays(2), act.ActivityResult.ScheduledDuration);
                Assert.Equal(ScheduleStatus.NormalExecuteSchedule, act.ActivityResult.Status);
                var got = Assert.Single(act.ActivityResult.ScheduledRequirements);
                Assert.Same(machine, got.Resource);
                Assert.Equal(1m, got.Quantity);
            });
        }

        [Fact]
        public void AShortResourceQueuesUnderResourceLimitsAndOverloadsUnderTimeLimits()
        {
            var plan = new Plan();
            var machine = plan.AddResource();
            var a = plan.AddActivity("A", 3);
            var b = plan.AddActivity("B", 3);
            foreach (var activity in new[] { a, b })
            {
                activity.TargetFinishLate = Plan.Day(5);
                plan.Need(activity, machine);
            }

            // With one unit, B can start only when A ends on day 3, so it finishes on day 6, a day
            // past its target.
            plan.Run(limit: LimitPattern.ResourceLimited);
            AssertPlaced(a, Plan.Day(0), Plan.Day(3));
            AssertPlaced(b, Plan.Day(3), Plan.Day(6));

            // Each Run builds a new scheduler on the same inputs, so only the limit pattern
            // changes the outcome.
            plan.Run(limit: LimitPattern.TimeLimited);
            // B keeps the start it would have alone and shares the machine with A on all three
            // days.
            AssertPlaced(b, Plan.Day(0), Plan.Day(3));
            Assert.Equal(ScheduleStatus.SchedulePossibledWorkabilityImperfect, b.ActivityResult.Status);

            // The cheapest overload shares one day with A.
            plan.Run(limit: LimitPattern.TimeLimitedLowestCost);
            // Ending on day 5 meets B's target exactly; A keeps its own status, so only B is
            // marked.
            AssertPlaced(b, Plan.Day(2), Plan.Day(5));
            Assert.Equal(ScheduleStatus.SchedulePossibledWorkabilityImperfect, b.ActivityResult.Status);
            Assert.Equal(ScheduleStatus.NormalExecuteSchedule, a.ActivityResult.Status);
        }

        [Fact]
        public void ABackwardActivityChecksARequirementThatOutlastsItOnTheUnitsItCovers()
        {
            // The machine is free until day 10 only; the crane stays a day beyond A's two days.
            var plan = new Plan();
            var machine = plan.AddResource();
            machine.Availabilities = new List<IAvailability> { new Availability { From = Plan.Start, To = Plan.Day(10), Quantity = 1 } };
            var crane = plan.AddResource();
            var a = plan.AddActivity("A", 2);
            a.Direction = Direction.Backward;
            a.TargetFinishLate = Plan.Day(10);
            plan.Need(a, machine);
            plan.Need(a, crane).Duration = TimeSpan.FromDays(3);

            plan.Run();

            // Ending on day 10 works because only the crane runs past A's finish; the machine is
            // checked over A's two days alone.
            AssertPlaced(a, Plan.Day(8), Plan.Day(10));
        }

        [Fact]
        public void ThePriorityComparisonDecidesWhichActivityGoesFirst()
        {
            var plan = new Plan();
            var machine = plan.AddResource();
            var a = plan.AddActivity("A", 3);
            var b = plan.AddActivity("B", 3);
            b.Priority = 1;
            plan.Need(a, machine);
            plan.Need(b, machine);

            // Comparing y to x sorts priority from high to low, so B with 1 goes before A with 0.
            plan.Run(comparison: (x, y) => y.Priority.CompareTo(x.Priority));

            AssertPlaced(b, Plan.Day(0), Plan.Day(3));
            AssertPlaced(a, Plan.Day(3), Plan.Day(6));
            // ScheduleOrder counts from 1 for the activity placed first.
            Assert.Equal(1, b.ActivityResult.ScheduleOrder);
        }

        [Theory]
        [InlineData(ConstraintType.FinishToStart, 5)]
        [InlineData(ConstraintType.StartToStart, 2)]
        [InlineData(ConstraintType.FinishToFinish, 3)]
        [InlineData(ConstraintType.StartToFinish, 0)]
        public void EachConstraintTypeBindsItsEndsWithItsLag(ConstraintType type, int successorStart)
        {
            // A runs from day 0 to day 3; the lag is two days; B lasts two days.
            var plan = new Plan();
            var a = plan.AddActivity("A", 3);
            var b = plan.AddActivity("B", 2);
            // From A's 0 to 3 with a lag of 2: finish-to-start starts B at 3+2=5, start-to-start
            // at 0+2=2, finish-to-finish ends it at 5 so starts it at 3, start-to-finish ends it
            // at 0+2=2 so starts it at 0.
            plan.Link(a, b, type, 2);

            plan.Run();

            AssertPlaced(b, Plan.Day(successorStart), Plan.Day(successorStart + 2));
        }

        [Fact]
        public void AConstraintOnACalendarCountsItsLagInWorkingDays()
        {
            // A ends on Friday morning; the two days of lag are Friday and Monday.
            var plan = new Plan();
            var a = plan.AddActivity("A", 4);
            var b = plan.AddActivity("B", 1);
            // Only the link has a calendar; A and B have none, so they run straight through the
            // days.
            plan.Link(a, b, lagDays: 2).Calendar = plan.AddWeekdays();

            plan.Run();

            // Counted in plain days the lag would end on day 6, a Sunday; on weekdays it ends on
            // Tuesday, day 8.
            AssertPlaced(b, Plan.Day(8), Plan.Day(9));
        }

        [Fact]
        public void CompulsoryAndTargetDatesBoundThePlacement()
        {
            var plan = new Plan();
            var calendar = plan.AddWeekdays();
            var pinned = plan.AddActivity("A", 2, calendar);
            pinned.CompulsoryStart = Plan.Day(2);
            var notBefore = plan.AddActivity("B", 2, calendar);
            notBefore.TargetStartEarly = Plan.Day(7);
            var notAfter = plan.AddActivity("C", 2, calendar);
            notAfter.TargetFinishLate = Plan.Day(4);
            // Backward, C is placed to end on its target finish rather than start on day 0.
            notAfter.Direction = Direction.Backward;

            plan.Run();

            AssertPlaced(pinned, Plan.Day(2), Plan.Day(4));
            // A compulsory start pins A, so its earliest and latest start are the same.
            Assert.Equal(pinned.ActivityResult.EarlyStart, pinned.ActivityResult.LateStart);
            AssertPlaced(notBefore, Plan.Day(7), Plan.Day(9));
            AssertPlaced(notAfter, Plan.Day(2), Plan.Day(4));
        }

        [Fact]
        public void FixedStartsAllowOnlyTheirTimesOfDay()
        {
            var plan = new Plan();
            var machine = plan.AddResource();
            foreach (var name in new[] { "A", "B", "C" })
            {
                var activity = plan.Add(new Activity { Name = name, Direction = Direction.Forward, Duration = TimeSpan.FromHours(3), FixedStarts = new[] { TimeSpan.FromHours(9), TimeSpan.FromHours(14) } });
                plan.Need(activity, machine);
            }

            // Hourly units are needed to hit 9:00 and 14:00; the default unit is a day.
            plan.Run(timeUnit: TimeSpan.FromHours(1));

            // C cannot start at 17:00 when B ends, so it waits for the next day's 9:00.
            Assert.Equal(new[] { Plan.Start.AddHours(9), Plan.Start.AddHours(14), Plan.Day(1).AddHours(9) },
                plan.Activities.Select(act => act.ActivityResult.ScheduledStart.Value));
        }

        [Fact]
        public void ActivitiesWithEqualFixedTimesShareOneChainHandedToTheResources()
        {
            var timeRange = new TimeRange(Plan.Start, Plan.Finish, TimeSpan.FromHours(1));
            var nineAndTwo = new[] { TimeSpan.FromHours(9), TimeSpan.FromHours(14) };
            var activities = new IActivity[]
            {
                new Activity { Name = "A", Duration = TimeSpan.FromHours(3), FixedStarts = nineAndTwo },
                new Activity { Name = "B", Duration = TimeSpan.FromHours(3), FixedStarts = nineAndTwo.Reverse() },
                new Activity { Name = "C", Duration = TimeSpan.FromHours(3), FixedStarts = new[] { TimeSpan.FromHours(9) } },
            };
            // GetActivityChains adds the resources it builds to this list, which starts empty.
            var resources = new List<SimpleSayakaResource>();

            var chains = SimpleSayakaActivity.GetActivityChains(activities, new Dictionary<ICalendar, SimpleSayakaResource>(), resources, timeRange,
                LimitPattern.ResourceLimited, AlternativeMethod.None, ScheduleDirection.ForwardFull, new SimpleSayakaContinuousCalendarResource(timeRange));

            // One resource per distinct set of fixed times, so the order within FixedStarts does
            // not matter.
            Assert.Equal(2, resources.Count);
            Assert.All(chains, chain => Assert.Contains(chain.Requirements, req => resources.Contains(req.Resource)));
            // Chains with equal times end on one shared resource rather than one each.
            Assert.Same(chains[0].Requirements.Last().Resource, chains[1].Requirements.Last().Resource);
        }

        [Fact]
        public void AStartLimitAllowsStartsOnlyOnItsOpenDays()
        {
            var plan = new Plan();
            var calendar = plan.AddWeekdays();
            var wednesdays = new Calendar();
            plan.Calendars.Add(wednesdays);
            // Closing every other day of the week leaves Wednesday as the only open day.
            foreach (var day in Enum.GetValues<DayOfWeek>().Where(day => day != DayOfWeek.Wednesday))
            {
                wednesdays.Items.Add(new CalendarItem { DateFrom = Plan.Start, DateTo = Plan.Finish, Week = day });
            }
            var a = plan.AddActivity("A", 2, calendar);
            var b = plan.AddActivity("B", 2, calendar);
            // StartLimit bounds only the day a start falls on; the activities still run on the
            // weekday calendar.
            a.StartLimit = b.StartLimit = wednesdays;
            plan.Link(a, b);

            plan.Run();

            AssertPlaced(a, Plan.Day(2), Plan.Day(4));
            // B could start when A ends on Friday, day 4; the next Wednesday is day 9.
            AssertPlaced(b, Plan.Day(9), Plan.Day(11));
        }

        [Fact]
        public void AConsumableAddsUpFromNowOnAndWhatIsTakenStaysTaken()
        {
            // Now is day 1. Four arrived on day 0, two arrive on day 2 and three on day 4; each
            // activity takes two.
            var plan = new Plan();
            var stock = new Resource
            {
                ResType = ResType.Consumable,
                Availabilities = new List<IAvailability>
                {
                    new Availability { From = Plan.Day(0), To = Plan.Day(1), Quantity = 4 },
                    new Availability { From = Plan.Day(2), To = Plan.Day(3), Quantity = 2 },
                    new Availability { From = Plan.Day(4), To = Plan.Day(5), Quantity = 3 },
                }
            };
            plan.Resources.Add(stock);
            foreach (var name in new[] { "A", "B", "C" })
            {
                plan.Need(plan.AddActivity(name, 1), stock, 2);
            }

            // Only stock arriving from now on counts, so the four that came on day 0 are never
            // used.
            plan.Run(timeNow: Plan.Day(1));

            AssertPlaced(plan.Activities[0], Plan.Day(2), Plan.Day(3));
            AssertPlaced(plan.Activities[1], Plan.Day(4), Plan.Day(5));
            // A takes the two from day 2 and B two of the three from day 4; the one left never
            // makes two, and nothing more arrives.
            Assert.Equal(ScheduleStatus.Unplaceable, plan.Activities[2].ActivityResult.Status);
        }

        [Fact]
        public void ForwardFullKeepsEachDirectionAndDropsALinkIntoABackwardActivity()
        {
            var plan = new Plan();
            var a = plan.AddActivity("A", 1);
            var b = plan.AddActivity("B", 1);
            b.Direction = Direction.Backward;
            var intoBackward = plan.Link(a, b);

            plan.Run(ScheduleDirection.ForwardFull);

            // The link into a backward successor is marked invalid and ignored; each activity
            // keeps its own direction.
            Assert.Equal(ConstraintStatus.SuccessorInvalid, intoBackward.ConstraintResult.Status);
            AssertPlaced(a, Plan.Day(0), Plan.Day(1));
            // Free of the link, B is placed backward on day 26, nowhere near A.
            AssertPlaced(b, Plan.Day(26), Plan.Day(27));
        }

        [Theory]
        [InlineData(ScheduleDirection.ForwardPartial, Direction.Forward)]
        [InlineData(ScheduleDirection.BackwardPartial, Direction.Backward)]
        public void PartialDirectionsRunBackwardIntoABottleneckAndForwardOutOfIt(ScheduleDirection scheduleDirection, Direction elsewhere)
        {
            var plan = new Plan();
            var before = plan.AddActivity("A", 1);
            var bottleneck = plan.AddActivity("B", 1);
            var after = plan.AddActivity("C", 1);
            var apart = plan.AddActivity("D", 1);
            bottleneck.IsBottleneck = true;
            plan.Link(before, bottleneck);
            plan.Link(bottleneck, after);

            plan.Run(scheduleDirection);

            // A leads into the bottleneck and runs backward with it, C follows it and runs
            // forward; D is linked to neither and takes the direction the schedule mode gives.
            Assert.Equal(new[] { Direction.Backward, Direction.Backward, Direction.Forward, elsewhere },
                plan.Activities.Select(act => act.ActivityResult.AnalyzedDirection));
            AssertPlaced(before, Plan.Day(24), Plan.Day(25));
            // A ends on day 25 and C starts on day 26, leaving one day between them, the
            // bottleneck's length.
            AssertPlaced(after, Plan.Day(26), Plan.Day(27));
        }

        /// <summary>
        /// Compares start and finish as one tuple so a failure shows both; Value throws if either
        /// is unset.
        /// </summary>
        private static void AssertPlaced(IActivity activity, DateTime start, DateTime finish)
        {
            Assert.Equal((start, finish), (activity.ActivityResult.ScheduledStart.Value, activity.ActivityResult.ScheduledFinish.Value));
        }
    }
}
