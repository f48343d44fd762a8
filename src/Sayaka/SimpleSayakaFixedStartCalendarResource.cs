/*
 * FixedTimes holds a set of start times of day, cut to whole minutes, with duplicates removed and
 * in sorted order, so equal sets compare equal and can key a dictionary.
 * FixedStartCalendarResourceChain is a calendar resource that is workable only at those times. It
 * sets every unit to zero, then sets one at each fixed time on every date from the range's start
 * date through its finish date.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.Kamui.Simple.Sayaka
{
    internal class FixedTimes
    {
        internal IEnumerable<TimeSpan> Elements { get; private set; }

        internal FixedTimes(IEnumerable<TimeSpan> elements)
        {
            Elements = elements.Select(fst => new TimeSpan(fst.Hours, fst.Minutes, 0)).Distinct().OrderBy(fst => fst);
        }

        public override int GetHashCode()
        {
            // Sums the minutes past midnight, so equal sets give equal hashes; for example, 08:30
            // and 13:00 give 510 + 780 = 1290.
            return Elements.Sum(ele => ele.Hours * 60 + ele.Minutes);
        }

        public override bool Equals(object obj)
        {
            // Equal counts and no element outside this set mean the two sets are the same, because
            // neither side has duplicates.
            return obj is FixedTimes
                && ((FixedTimes)obj).Elements.Count() == Elements.Count()
                && !((FixedTimes)obj).Elements.Except(Elements).Any();
        }
    }

    internal class FixedStartCalendarResourceChain : SimpleSayakaCalendarResource
    {
        FixedTimes FixedTimes;

        internal FixedStartCalendarResourceChain(TimeRange timeRange, FixedTimes fixedTimes)
            : base(null, timeRange)
        {
            FixedTimes = fixedTimes;
            Workability.SetQty(0, Workability.Length, 0);
            for (var date = timeRange.Start.Date; date <= timeRange.Finish.Date; date = date.AddDays(1))
            {
                foreach (var ele in FixedTimes.Elements)
                {
                    Workability.SetQty(timeRange.ConvDate2Index(date.Add(ele)), 1);
                }
            }
        }
        public override int GetHashCode()
        {
            return FixedTimes.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is FixedStartCalendarResourceChain && ((FixedStartCalendarResourceChain)obj).FixedTimes.Equals(FixedTimes);
        }
    }
}
