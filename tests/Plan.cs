using System;
using System.Collections.Generic;
using ZalriTra.Kamui.Example.Models;
using ZalriTra.Kamui.Sayaka;
using ZalriTra.Kamui.Sayaka.Models;
using ZalriTra.Kamui.Simple.Sayaka;

namespace ZalriTra.Kamui.Tests
{
    /// <summary>
    /// A host's plan: the inputs it hands to a scheduler from SimpleSayakaFactory, and one Run.
    /// </summary>
    internal class Plan
    {
        /// <summary>
        /// A Monday.
        /// </summary>
        internal static readonly DateTime Start = new DateTime(2027, 1, 4);
        /// <summary>
        /// The horizon is four weeks from Start; Run passes it as the schedule's end.
        /// </summary>
        internal static readonly DateTime Finish = Start.AddDays(28);

        internal List<ICalendar> Calendars { get; } = new List<ICalendar>();
        internal List<IResource> Resources { get; } = new List<IResource>();
        internal List<ISkill> Skills { get; } = new List<ISkill>();
        internal List<IActivity> Activities { get; } = new List<IActivity>();
        internal List<IConstraint> Constraints { get; } = new List<IConstraint>();
        internal List<IActivityRequirement> Requirements { get; } = new List<IActivityRequirement>();
        internal ISetupManager SetupManager { get; set; }
        internal IScheduler Scheduler { get; private set; }

        /// <summary>
        /// Counts calendar days from Start regardless of any calendar, so Day(5) is a Saturday;
        /// fractions give times of day.
        /// </summary>
        internal static DateTime Day(double days) => Start.AddDays(days);

        /// <summary>
        /// A calendar that closes Saturdays and Sundays.
        /// </summary>
        internal Calendar AddWeekdays()
        {
            var calendar = new Calendar();
            foreach (var week in new[] { DayOfWeek.Saturday, DayOfWeek.Sunday })
            {
                calendar.Items.Add(new CalendarItem { DateFrom = Start, DateTo = Finish, Week = week });
            }
            Calendars.Add(calendar);
            return calendar;
        }

        /// <summary>
        /// The quantity is open over the whole horizon; tests that need a gap or a stock replace
        /// Availabilities.
        /// </summary>
        internal Resource AddResource(decimal quantity = 1, ResType resType = ResType.Normal, decimal cost = 1)
        {
            var resource = new Resource
            {
                ResType = resType,
                Cost = cost,
                Availabilities = new List<IAvailability> { new Availability { From = Start, To = Finish, Quantity = quantity } }
            };
            Resources.Add(resource);
            return resource;
        }

        internal T Add<T>(T activity) where T : IActivity
        {
            Activities.Add(activity);
            return activity;
        }

        /// <summary>
        /// With no calendar, activities are placed on weekends too, such as day 26, a Saturday.
        /// </summary>
        internal Activity AddActivity(string name, double days, ICalendar calendar = null)
        {
            return Add(new Activity { Name = name, Duration = TimeSpan.FromDays(days), Calendar = calendar, Direction = Direction.Forward });
        }

        /// <summary>
        /// lagDays is counted in plain days unless the caller sets the returned constraint's
        /// Calendar.
        /// </summary>
        internal Constraint Link(IActivity preceding, IActivity succeeding, ConstraintType type = ConstraintType.FinishToStart, double lagDays = 0)
        {
            var constraint = new Constraint { PrecedingActivity = preceding, SucceedingActivity = succeeding, ConstraintType = type, Duration = TimeSpan.FromDays(lagDays) };
            Constraints.Add(constraint);
            return constraint;
        }

        internal ActivityRequirement Need(IActivity activity, IResource resource, decimal quantity = 1)
        {
            var requirement = new ActivityRequirement { Activity = activity, Resource = resource, Quantity = quantity };
            Requirements.Add(requirement);
            return requirement;
        }

        /// <summary>
        /// Each call builds a new scheduler on the same lists, so one plan can be run again with
        /// other settings.
        /// </summary>
        internal ResultCode Run(ScheduleDirection direction = ScheduleDirection.ForwardFull, LimitPattern limit = LimitPattern.ResourceLimited,
            TimeSpan? timeUnit = null, Comparison<IActivityPrioritization> comparison = null, bool wrapped = false, DateTime? timeNow = null)
        {
            Scheduler = new SimpleSayakaFactory().CreateScheduler(wrapped);
            Scheduler.Calendars = Calendars;
            Scheduler.Resources = Resources;
            Scheduler.Skills = Skills;
            Scheduler.Activities = Activities;
            Scheduler.Constraints = Constraints;
            Scheduler.ActivityRequirements = Requirements;
            Scheduler.SetupManager = SetupManager;
            // timeNow defaults to Start and the time unit to one day; alternatives are always off.
            return Scheduler.Run(direction, limit, AlternativeMethod.None, Start, Finish, timeUnit ?? TimeSpan.FromDays(1), timeNow ?? Start, comparison);
        }
    }
}
