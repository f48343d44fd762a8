using System;
using Xunit;
using ZalriTra.Kamui.Example.Models;
using ZalriTra.Kamui.Sayaka.Models;
using ZalriTra.Kamui.Simple.Sayaka;

namespace ZalriTra.Kamui.Tests
{
    /// <summary>
    /// The first Run of the process meets the licence check and is refused; the engine keeps the
    /// licence it loaded, so every later Run begins behind the check. This fixture makes that
    /// first Run once, before any test of the collection.
    /// </summary>
    public class SchedulerFixture
    {
        public Exception FirstRunException { get; }

        public SchedulerFixture()
        {
            var calendar = new Calendar();
            var scheduler = new SimpleSayakaFactory().CreateScheduler();
            scheduler.Calendars = new[] { calendar };
            scheduler.Activities = new[] { new Activity { Name = "A", Duration = TimeSpan.FromDays(1), Calendar = calendar } };
            FirstRunException = Record.Exception(() => scheduler.Run(ScheduleDirection.ForwardFull, LimitPattern.ResourceLimited,
                AlternativeMethod.None, Plan.Start, Plan.Finish, TimeSpan.FromDays(1), Plan.Start));
        }
    }

    [CollectionDefinition("Scheduler")]
    public class SchedulerCollection : ICollectionFixture<SchedulerFixture>
    {
    }
}
