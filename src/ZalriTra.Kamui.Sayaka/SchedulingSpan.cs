using System;

namespace ZalriTra.Kamui.Sayaka
{
    /// <summary>
    /// The span of one Run, cut into time units, and the current time within it.
    /// </summary>
    public class SchedulingSpan
    {
        public TimeRange TimeRange { get; }

        public DateTime TimeNow { get; }

        public SchedulingSpan(DateTime start, DateTime finish, TimeSpan timeUnit, DateTime timeNow)
        {
            TimeRange = new TimeRange(start, finish, timeUnit);
            TimeNow = timeNow;
        }
    }
}
