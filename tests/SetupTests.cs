using System;
using Xunit;
using ZalriTra.Kamui.Example.Models;
using ZalriTra.Kamui.Sayaka.Models;
using ZalriTra.Kamui.Tests.Models;

namespace ZalriTra.Kamui.Tests
{
    /// <summary>
    /// Sharing a collection keeps these test classes from running in parallel with one another.
    /// </summary>
    [Collection("Scheduler")]
    public class SetupTests
    {
        [Fact]
        public void AChangeoverIsPlacedBetweenTwoActivitiesOnADemandResource()
        {
            // A changeover of a day on the press is needed from A to B, none from B to C.
            var plan = new Plan();
            var calendar = plan.AddWeekdays();
            var press = plan.AddResource(resType: ResType.Demand);
            var a = plan.AddActivity("A", 2, calendar);
            var b = plan.AddActivity("B", 2, calendar);
            var c = plan.AddActivity("C", 2, calendar);
            foreach (var activity in plan.Activities)
            {
                plan.Need(activity, press);
            }
            plan.SetupManager = new SetupManager
            {
                Changeover = (preceding, succeeding, resource) => preceding == a && succeeding == b && resource == press
                    ? new SetupActivity { Duration = TimeSpan.FromDays(1), Requirements = new IRequirement[] { new ActivityRequirement { Resource = press, Quantity = 1 } }, Calendar = calendar }
                    : null
            };

            plan.Run();

            var changeover = Assert.Single(plan.Scheduler.GetSetupActivities());
            // A changeover prints as its preceding and succeeding activity names, joined by a
            // colon.
            Assert.Equal("A:B", changeover.ToString());
            // It takes the press on day 2 to 3, straight after A, and B waits for it.
            Assert.Equal((Plan.Day(2), Plan.Day(3)), (changeover.ActivityResult.ScheduledStart.Value, changeover.ActivityResult.ScheduledFinish.Value));
            Assert.Same(press, Assert.Single(changeover.ActivityResult.ScheduledRequirements).Resource);
            Assert.Equal(Plan.Day(0), a.ActivityResult.ScheduledStart);
            Assert.Equal(Plan.Day(3), b.ActivityResult.ScheduledStart);
            // C follows B at once, after the weekend.
            Assert.Equal(Plan.Day(7), c.ActivityResult.ScheduledStart);
        }

        [Fact]
        public void AChangeoverSpreadsATotalRequirementOverItsDuration()
        {
            // The changeover needs two of the fitter in total over its two days: one a day.
            var plan = new Plan();
            var press = plan.AddResource(resType: ResType.Demand);
            var fitter = plan.AddResource();
            var a = plan.AddActivity("A", 2);
            var b = plan.AddActivity("B", 2);
            plan.Need(a, press);
            plan.Need(b, press);
            // Two in total over two days is one a day; read per day, two would exceed the fitter's
            // single unit.
            var total = new ActivityRequirement { Resource = fitter, Quantity = 2, ProType = RequirementProfile.Total };
            plan.SetupManager = new SetupManager
            {
                Changeover = (preceding, succeeding, resource) => preceding == a && succeeding == b
                    ? new SetupActivity { Duration = TimeSpan.FromDays(2), Requirements = new IRequirement[] { new ActivityRequirement { Resource = press, Quantity = 1 }, total } }
                    : null
            };

            plan.Run();

            var changeover = Assert.Single(plan.Scheduler.GetSetupActivities());
            Assert.Equal((Plan.Day(2), Plan.Day(4)), (changeover.ActivityResult.ScheduledStart.Value, changeover.ActivityResult.ScheduledFinish.Value));
            // B waits the full two days of the changeover after A ends on day 2.
            Assert.Equal(Plan.Day(4), b.ActivityResult.ScheduledStart);
        }

        [Fact]
        public void AChangeoverIsDroppedWhenAnActivityThatNeedsNoneComesBetween()
        {
            // B is placed after A with a changeover; C then lands in that gap, right before B, and
            // needs no changeover on either side.
            var plan = new Plan();
            var calendar = plan.AddWeekdays();
            var press = plan.AddResource(resType: ResType.Demand);
            var a = plan.AddActivity("A", 2, calendar);
            var b = plan.AddActivity("B", 2, calendar);
            var c = plan.AddActivity("C", 2, calendar);
            // These targets leave a gap after A and before B that C can fill.
            b.TargetStartEarly = Plan.Day(10);
            c.TargetStartEarly = Plan.Day(8);
            foreach (var activity in plan.Activities)
            {
                plan.Need(activity, press);
            }
            plan.SetupManager = new SetupManager
            {
                Changeover = (preceding, succeeding, resource) => preceding == a && succeeding == b
                    ? new SetupActivity { Duration = TimeSpan.FromDays(1), Requirements = new IRequirement[] { new ActivityRequirement { Resource = press, Quantity = 1 } }, Calendar = calendar }
                    : null
            };

            plan.Run();

            // With C between them, A and B are no longer adjacent on the press, so their
            // changeover is removed.
            Assert.Equal((Plan.Day(8), Plan.Day(10)), (c.ActivityResult.ScheduledStart.Value, c.ActivityResult.ScheduledFinish.Value));
            Assert.Equal(Plan.Day(10), b.ActivityResult.ScheduledStart);
            Assert.Empty(plan.Scheduler.GetSetupActivities());
        }

        [Theory]
        [InlineData(2)]
        [InlineData(1)]
        public void ABackwardActivityGetsTheChangeoverFromTheActivityBeforeIt(double days)
        {
            // A must finish by day 3 and B goes last; C is placed backward right before B and needs
            // a changeover of a day after A.
            var plan = new Plan();
            var calendar = plan.AddWeekdays();
            var press = plan.AddResource(resType: ResType.Demand);
            var a = plan.AddActivity("A", days, calendar);
            var b = plan.AddActivity("B", days, calendar);
            var c = plan.AddActivity("C", days, calendar);
            a.TargetFinishLate = Plan.Day(3);
            foreach (var activity in new[] { a, b, c })
            {
                activity.Direction = Direction.Backward;
                plan.Need(activity, press);
            }
            plan.SetupManager = new SetupManager
            {
                Changeover = (preceding, succeeding, resource) => preceding == a && succeeding == c
                    ? new SetupActivity { Duration = TimeSpan.FromDays(1), Requirements = new IRequirement[] { new ActivityRequirement { Resource = press, Quantity = 1 } }, Calendar = calendar }
                    : null
            };

            plan.Run();

            // With two days, C takes 22 to 24 and its changeover 21 to 22; with one day, C takes
            // 24 to 25 and the changeover 23 to 24.
            Assert.Equal((Plan.Day(26 - 2 * days), Plan.Day(26 - days)), (c.ActivityResult.ScheduledStart.Value, c.ActivityResult.ScheduledFinish.Value));
            var changeover = Assert.Single(plan.Scheduler.GetSetupActivities());
            Assert.Equal("A:C", changeover.ToString());
            // The changeover sits right before C, not right after A, which finishes by day 3.
            Assert.Equal((Plan.Day(25 - 2 * days), Plan.Day(26 - 2 * days)), (changeover.ActivityResult.ScheduledStart.Value, changeover.ActivityResult.ScheduledFinish.Value));
        }
    }
}
