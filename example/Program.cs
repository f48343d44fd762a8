using System;
using System.Linq;
using ZalriTra.Kamui.Example.Models;
using ZalriTra.Kamui.Sayaka.Models;
using ZalriTra.Kamui.Simple.Sayaka;

namespace ZalriTra.Kamui.Example
{
    /// <summary>
    /// Does a host program's part: hands a small plan to a scheduler, runs it once and prints the
    /// results, or why the run was refused.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var start = new DateTime(2027, 1, 4);
            // The twenty-eight days bound the calendar items, the availability and the run alike.
            var finish = start.AddDays(28);

            // Saturdays and Sundays are closed.
            var calendar = new Calendar();
            calendar.Items.AddRange(new[] { DayOfWeek.Saturday, DayOfWeek.Sunday }
                .Select(day => new CalendarItem { DateFrom = start, DateTo = finish, Week = day }));
            var machine = new Resource
            {
                ResType = ResType.Normal,
                Cost = 100m,
                Calendar = calendar,
                Availabilities = new[] { new Availability { From = start, To = finish, Quantity = 1m } }
            };
            // Each activity lasts two days and runs forward on the calendar without weekends.
            var activities = new[] { "Design", "Build", "Document" }
                .Select(name => new Activity { Name = name, Duration = TimeSpan.FromDays(2), Calendar = calendar, Direction = Direction.Forward })
                .ToList();

            var scheduler = new SimpleSayakaFactory().CreateScheduler();
            // Every calendar that an activity, resource or constraint uses must be listed here, or
            // Run throws.
            scheduler.Calendars = new[] { calendar };
            scheduler.Resources = new[] { machine };
            scheduler.Activities = activities;
            // Design precedes both others, so Build and Document then compete for the one machine
            // with quantity one.
            scheduler.Constraints = activities.Skip(1)
                .Select(next => new Constraint { PrecedingActivity = activities[0], SucceedingActivity = next, ConstraintType = ConstraintType.FinishToStart })
                .ToList();
            scheduler.ActivityRequirements = activities
                .Select(activity => new ActivityRequirement { Activity = activity, Resource = machine, ProType = RequirementProfile.Line, Quantity = 1m })
                .ToList();

            try
            {
                // The time unit is one day, and the time now is the start of the horizon.
                scheduler.Run(ScheduleDirection.ForwardFull, LimitPattern.ResourceLimited, AlternativeMethod.None,
                    start, finish, TimeSpan.FromDays(1), start);
            }
            catch (Exception e)
            {
                // Run throws when it refuses the input or finds no licence, and the message names
                // what was refused.
                Console.WriteLine($"{e.GetType().Name}: {e.Message}");
                return;
            }

            foreach (var activity in activities)
            {
                // The results are written by Run, so they are read only after it returns.
                var result = activity.ActivityResult;
                Console.WriteLine($"{activity}: early {Show(result.EarlyStart)} - {Show(result.EarlyFinish)}, late {Show(result.LateStart)} - {Show(result.LateFinish)}, "
                    + $"scheduled {Show(result.ScheduledStart)} - {Show(result.ScheduledFinish)}, {result.Status}");
            }
            Console.WriteLine($"Remaining cost {scheduler.GetTotalRemainingCost()}, load cost {scheduler.GetTotalLoadCost()}, "
                + $"overload cost {scheduler.GetTotalOverloadCost()}, largest overload cost {scheduler.GetMaxOverloadCost()}");
        }

        /// <summary>
        /// A date that is not set prints as a dash.
        /// </summary>
        private static string Show(DateTime? date) => date?.ToString("yyyy-MM-dd") ?? "-";
    }
}
