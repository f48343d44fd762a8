using System;

namespace ZalriTra.Kamui
{
    /// <summary>
    /// The scheduling span cut into time units, with the conversions between dates and unit
    /// indexes.
    /// </summary>
    public class TimeRange
    {
        public DateTime Start { get; }

        public DateTime Finish { get; }

        public TimeSpan TimeUnit { get; }

        /// <summary>
        /// The number of whole time units from Start to Finish.
        /// </summary>
        public int Length { get; }

        public TimeRange(DateTime start, DateTime finish, TimeSpan timeUnit)
        {
            Start = start;
            Finish = finish;
            TimeUnit = timeUnit;
            Length = ConvDate2Index(finish);
        }

        /// <summary>
        /// The index of the time unit that holds the date. A date before Start gives a negative
        /// index and one after Finish an index past Length; callers clamp.
        /// </summary>
        public int ConvDate2Index(DateTime date)
        {
            return (int)Math.Floor((date - Start) / TimeUnit);
        }

        /// <summary>
        /// The start of the time unit at the index, or its end for StartEnd.End.
        /// </summary>
        public DateTime ConvIndex2Date(int index, StartEnd startEnd)
        {
            return Start + TimeUnits2TimeSpan(startEnd == StartEnd.End ? index + 1 : index);
        }

        /// <summary>
        /// A part of a time unit counts as a whole one.
        /// </summary>
        public int TimeSpan2TimeUnits(TimeSpan timeSpan)
        {
            return (int)Math.Ceiling(timeSpan / TimeUnit);
        }

        /// <summary>
        /// int.MaxValue, with which the engine marks an unbounded float, becomes TimeSpan.MaxValue.
        /// </summary>
        public TimeSpan TimeUnits2TimeSpan(int timeUnits)
        {
            return timeUnits == int.MaxValue ? TimeSpan.MaxValue : TimeUnit * timeUnits;
        }
    }
}
