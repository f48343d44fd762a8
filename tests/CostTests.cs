using System;
using Xunit;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests
{
    [Collection("Scheduler")]
    public class CostTests
    {
        [Fact]
        public void CostsPriceRemainingLoadAndOverloadInTheHostsQuantities()
        {
            // R: two a day at 3. A takes one on days 0-1. B takes two on days 1-2 after a day's
            // lead, so day 1 is one over. S, a space: one a day at 5; C and D both take it on
            // day 0, one over. Both resources are available on days 0 to 26.
            var plan = new Plan();
            var r = plan.AddResource(2, cost: 3);
            var s = plan.AddResource(1, ResType.Space, cost: 5);
            var a = plan.AddActivity("A", 2);
            var b = plan.AddActivity("B", 3);
            var c = plan.AddActivity("C", 1);
            var d = plan.AddActivity("D", 1);
            a.TargetFinishLate = b.TargetFinishLate = Plan.Day(3);
            c.TargetFinishLate = d.TargetFinishLate = Plan.Day(1);
            plan.Need(a, r);
            plan.Need(b, r, 2).Lead = TimeSpan.FromDays(1);
            plan.Need(c, s);
            plan.Need(d, s);

            plan.Run(limit: LimitPattern.TimeLimited);

            // Remaining: R (54 - 2 - 4) × 3 + S (27 - 2) × 5.
            Assert.Equal(48m * 3 + 25m * 5, plan.Scheduler.GetTotalRemainingCost());
            // Load: A 1 × 2 × 3, B 2 × (3 - 1) × 3, C and D 1 × 1 × 5.
            Assert.Equal(6m + 12m + 5m + 5m, plan.Scheduler.GetTotalLoadCost());
            Assert.Equal(1m * 3 + 1m * 5, plan.Scheduler.GetTotalOverloadCost());
            // Only Normal resources count for the largest overload.
            Assert.Equal(3m, plan.Scheduler.GetMaxOverloadCost());
        }
    }
}
