using System.Linq;
using Xunit;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests
{
    [Collection("Scheduler")]
    public class WrappedSchedulerTests
    {
        [Fact]
        public void TheWrappedSchedulerGivesThePlainSchedulersResults()
        {
            var plan = new Plan();
            var calendar = plan.AddWeekdays();
            var machine = plan.AddResource(cost: 2);
            var a = plan.AddActivity("A", 2, calendar);
            var b = plan.AddActivity("B", 3, calendar);
            plan.Need(a, machine);
            plan.Need(b, machine);
            plan.Link(a, b, ConstraintType.StartToStart, 1);

            // Runs the same plan twice; the second run uses the factory's wrapped scheduler.
            var plain = plan.Run();
            var plainResults = plan.Activities.Select(act => act.ActivityResult).ToList();
            var plainCosts = Costs(plan);
            var wrapped = plan.Run(wrapped: true);

            Assert.Equal(plain, wrapped);
            // The wrapped scheduler hands back the same list it was given.
            Assert.Same(plan.Activities, plan.Scheduler.Activities);
            Assert.All(plan.Activities.Zip(plainResults), pair =>
            {
                // Each run gives every activity a new result object, so the saved plain results
                // stay intact for comparison.
                Assert.NotSame(pair.Second, pair.First.ActivityResult);
                Assert.Equal((pair.Second.ScheduledStart, pair.Second.ScheduledFinish, pair.Second.LateStart, pair.Second.Status),
                    (pair.First.ActivityResult.ScheduledStart, pair.First.ActivityResult.ScheduledFinish, pair.First.ActivityResult.LateStart, pair.First.ActivityResult.Status));
            });
            Assert.Equal(plainCosts, Costs(plan));
            Assert.Empty(plan.Scheduler.GetSetupActivities());
        }

        /// <summary>
        /// The four totals of the latest run, compared as one array.
        /// </summary>
        private static decimal[] Costs(Plan plan) => new[]
        {
            plan.Scheduler.GetTotalRemainingCost(), plan.Scheduler.GetTotalLoadCost(), plan.Scheduler.GetTotalOverloadCost(), plan.Scheduler.GetMaxOverloadCost()
        };
    }
}
