using System;
using System.Linq;
using Xunit;
using ZalriTra.Kamui.Example.Models;
using ZalriTra.Kamui.Sayaka.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;
using ZalriTra.Kamui.Tests.Models;

namespace ZalriTra.Kamui.Tests
{
    /// <summary>
    /// Run reads the host's input and refuses what it cannot use.
    /// </summary>
    [Collection("Scheduler")]
    public class InputTests
    {
        [Fact]
        public void RunReadsTheInputAndWritesAResultForEveryActivityAndConstraint()
        {
            // Two one-day activities are linked, so B's early start is day one, after A finishes.
            var plan = new Plan();
            var calendar = plan.AddWeekdays();
            var first = plan.AddActivity("A", 1, calendar);
            var second = plan.AddActivity("B", 1, calendar);
            var link = plan.Link(first, second);
            var resource = plan.AddResource();
            plan.Need(second, resource);

            Assert.Equal(ResultCode.Success, plan.Run());

            Assert.Equal(Plan.Day(1), second.ActivityResult.EarlyStart);
            Assert.Equal(ConstraintStatus.Normal, link.ConstraintResult.Status);
            // Exactly one requirement was placed, and it is on the resource that B asked for.
            Assert.Same(resource, Assert.Single(second.ActivityResult.ScheduledRequirements).Resource);
        }

        [Fact]
        public void ACalendarThatIsNotHandedInIsRefused()
        {
            // This calendar is never added to a plan, so each kind of owner of it must be refused.
            var ghost = new Calendar();

            var plan = new Plan();
            var activity = plan.AddActivity("A", 1, ghost);
            // Each refusal carries the object that holds the unknown calendar.
            Assert.Same(activity, Assert.Throws<CalendarMasterOnActivityNotFoundException>(() => plan.Run()).Activity);

            // A fresh plan is used each time, so each Run meets only one fault.
            plan = new Plan();
            var resource = plan.AddResource();
            resource.Calendar = ghost;
            Assert.Same(resource, Assert.Throws<CalendarMasterOnResourceNotFoundException>(() => plan.Run()).Resource);

            plan = new Plan();
            var link = plan.Link(plan.AddActivity("A", 1), plan.AddActivity("B", 1));
            link.Calendar = ghost;
            Assert.Same(link, Assert.Throws<CalendarMasterOnConstraintNotFoundException>(() => plan.Run()).Constraint);
        }

        [Fact]
        public void ARequirementOnAnActivityOrResourceNotHandedInIsRefused()
        {
            var plan = new Plan();
            // The resource is in the plan but the activity is not.
            var unknownActivity = plan.Need(new Activity { Name = "X" }, plan.AddResource());
            Assert.Same(unknownActivity, Assert.Throws<InvalidActivityRequirementException>(() => plan.Run()).Requirement);

            plan = new Plan();
            // Here the activity is known but the resource was never added.
            var unknownResource = plan.Need(plan.AddActivity("A", 1), new Resource());
            Assert.Same(unknownResource, Assert.Throws<InvalidActivityRequirementException>(() => plan.Run()).Requirement);
        }

        [Fact]
        public void ASubGroupWhoseParentHoldsNoRequirementIsRead()
        {
            var plan = new Plan();
            var activity = plan.AddActivity("A", 1);
            var crew = new AlternativeGroup();
            // The parent group holds no requirement of its own, yet Run accepts the subgroup.
            plan.Need(activity, plan.AddResource()).AlternateGroup = new AlternativeGroup { AlternativeGroupType = AlternativeGroupType.SubGroup, Parent = crew };

            Assert.Equal(ResultCode.Success, plan.Run());
            // Nothing else competes, so the activity starts on day zero.
            Assert.Equal(Plan.Day(0), activity.ActivityResult.ScheduledStart);
        }

        [Fact]
        public void CompulsoryDatesOnClosedDaysAreRefusedAndMarked()
        {
            var plan = new Plan();
            var calendar = plan.AddWeekdays();
            var startsOnSaturday = plan.AddActivity("A", 1, calendar);
            startsOnSaturday.CompulsoryStart = Plan.Day(5);
            var endsOnSunday = plan.AddActivity("B", 1, calendar);
            endsOnSunday.CompulsoryFinish = Plan.Day(7);
            var startsOnMonday = plan.AddActivity("C", 1, calendar);
            // The same instant is refused as a finish but accepted as a start, because a finish
            // there ends on the closed day before.
            startsOnMonday.CompulsoryStart = Plan.Day(7);

            var refusal = Assert.Throws<CompulsoryDateException>(() => plan.Run());

            // Only the two offending activities are named, in the order they were added.
            Assert.Equal(new IActivity[] { startsOnSaturday, endsOnSunday }, refusal.Activities);
            Assert.True(startsOnSaturday.ActivityResult.CompulsoryDateError);
            Assert.True(endsOnSunday.ActivityResult.CompulsoryDateError);
            // An activity that passed the check gets no result when Run refuses the others.
            Assert.Null(startsOnMonday.ActivityResult);
        }

        [Fact]
        public void AConstraintLongerThanItsMaximumIsRefused()
        {
            var plan = new Plan();
            // The lag is three days against a maximum of two.
            var link = plan.Link(plan.AddActivity("A", 1), plan.AddActivity("B", 1), lagDays: 3);
            link.MaxDuration = TimeSpan.FromDays(2);

            Assert.Same(link, Assert.Single(Assert.Throws<MaximumConstraintDurationException>(() => plan.Run()).Constraints));
        }

        [Fact]
        public void ACalendarItemThatEndsBeforeItStartsIsRefused()
        {
            var plan = new Plan();
            var calendar = plan.AddWeekdays();
            // DateTo before DateFrom makes the whole calendar invalid.
            calendar.Items.Add(new CalendarItem { DateFrom = Plan.Day(3), DateTo = Plan.Day(2) });
            plan.AddActivity("A", 1, calendar);

            Assert.Same(calendar, Assert.Throws<InvalidCalendarException>(() => plan.Run()).Calendar);

            // This removes the item just added, which sits after the two that AddWeekdays put in.
            calendar.Items.RemoveAt(2);
            // TimeTo before TimeFrom is refused too, and this run uses an hourly unit.
            calendar.Items.Add(new CalendarItem { DateFrom = Plan.Day(2), DateTo = Plan.Day(3), TimeFrom = TimeSpan.FromHours(22), TimeTo = TimeSpan.FromHours(6) });

            Assert.Same(calendar, Assert.Throws<InvalidCalendarException>(() => plan.Run(timeUnit: TimeSpan.FromHours(1))).Calendar);
        }

        [Fact]
        public void ResourcesAndActivitiesWithMissingPartsAreReportedInTheResultCode()
        {
            var plan = new Plan();
            // A resource with no calendar or availabilities and an empty start limit are reported
            // as combined flags, not thrown.
            plan.Resources.Add(new Resource());
            plan.AddActivity("A", 1).StartLimit = new Calendar();

            Assert.Equal(ResultCode.ResourcesHaveError | ResultCode.ActivitiesHaveError, plan.Run());
        }

        [Fact]
        public void AConstraintOnAnActivityNotHandedInIsIgnored()
        {
            var plan = new Plan();
            var first = plan.AddActivity("A", 1);
            // Activity X is never added, so this link is ignored rather than refused, and the
            // other link still applies.
            var dangling = plan.Link(first, new Activity { Name = "X" });
            var inner = plan.Link(first, plan.AddActivity("B", 1));

            Assert.Equal(ResultCode.Success, plan.Run());

            Assert.Equal(ConstraintStatus.Ignored, dangling.ConstraintResult.Status);
            Assert.Equal(ConstraintStatus.Normal, inner.ConstraintResult.Status);
        }

        [Fact]
        public void DailyItemsCloseWholeDaysAndShorterUnitsOnlyTheirWindow()
        {
            var plan = new Plan();
            var calendar = new Calendar();
            plan.Calendars.Add(calendar);
            // The evening of days zero and one is closed, and with a daily unit the whole day is
            // lost, so the activity starts on day two.
            calendar.Items.Add(new CalendarItem { DateFrom = Plan.Start, DateTo = Plan.Day(1), TimeFrom = TimeSpan.FromHours(17), TimeTo = TimeSpan.FromHours(24) });
            var daily = plan.AddActivity("A", 1, calendar);

            plan.Run();
            Assert.Equal(Plan.Day(2), daily.ActivityResult.ScheduledStart);

            calendar.Items.Add(new CalendarItem { DateFrom = Plan.Start, DateTo = Plan.Finish, TimeFrom = TimeSpan.Zero, TimeTo = TimeSpan.FromHours(8) });
            // Only the activities are cleared, so the calendar keeps both items.
            plan.Activities.Clear();
            var hourly = plan.Add(new Activity { Name = "B", Direction = Direction.Forward, Duration = TimeSpan.FromHours(12), Calendar = calendar });

            plan.Run(timeUnit: TimeSpan.FromHours(1));
            // With hourly units only the windows close, so work runs from 8 to 17 on day zero and
            // from 8 to 11 on day one, which makes twelve hours.
            Assert.Equal(Plan.Start.AddHours(8), hourly.ActivityResult.ScheduledStart);
            Assert.Equal(Plan.Day(1).AddHours(11), hourly.ActivityResult.ScheduledFinish);
        }
    }
}
