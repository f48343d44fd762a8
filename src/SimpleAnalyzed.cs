using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.Kamui.Simple
{
    public abstract class SimpleAnalyzed
    {
        internal int? EarlyStart { get; set; }

        internal int? EarlyFinish { get; set; }

        internal int? LateStart { get; set; }

        internal int? LateFinish { get; set; }

        internal abstract int Duration { get; }

        internal abstract IEnumerable<SimpleRequirement> CalendarRequirements { get; }

        internal abstract int? GetEarliestStart(SimpleScheduler scheduler, int? start, int? finish);

        /// <summary>
        /// Leaves the early dates unchanged when no earliest start is found, and when several
        /// calendars never fit before scheduler.Length.
        /// </summary>
        internal void SetEarlyDates(SimpleScheduler scheduler, int? start = null, int? finish = null)
        {
            int? minimum = GetEarliestStart(scheduler, start, finish);
            if (minimum == null)
            {
                return;
            }
            else if (Duration == 0)
            {
                EarlyStart = EarlyFinish = minimum;
            }
            else
            {
                var reqs = CalendarRequirements;
                if (!reqs.Any())
                {
                    EarlyStart = minimum;
                    EarlyFinish = minimum.Value + Duration;
                }
                else if (reqs.Count() == 1)
                {
                    SimpleRequirement req = reqs.First();

                    EarlyStart = req.SearchCalendar(minimum.Value, Duration, Direction.Forward);
                    // EarlyFinish stays null when the calendar search finds no start.
                    EarlyFinish = EarlyStart is null ? null : req.AddDate(EarlyStart.Value, Duration, Duration);
                }
                else
                {
                    // With several calendars, each index is tried in turn and the first one where
                    // all requirements fit wins.
                    for (int i = minimum.Value; i < scheduler.Length; i++)
                    {
                        int finishOfTry = TryPlaceForward(scheduler.Length, reqs, i);
                        if (finishOfTry >= 0)
                        {
                            EarlyStart = i;
                            EarlyFinish = finishOfTry;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the finish index, or -1 when placement at index fails. Breakable requirements
        /// may skip unworkable slots by growing breakOffset; any unworkable unbreakable slot
        /// fails at once.
        /// </summary>
        private int TryPlaceForward(int length, IEnumerable<SimpleRequirement> calendarReqs, int index)
        {
            int minLeadr = calendarReqs.Min(req => req.Leadr);
            int maxOffset = calendarReqs.Max(req => req.Leadr + (req.Dur ?? Duration));
            var splittables = calendarReqs.Where(req => req.Breakability == Breakability.Both);
            var nonsplittables = calendarReqs.Where(req => req.Breakability == Breakability.None);
            int? finishSkipOffset = null;
            var breakOffset = 0;

            // Starts at -1 and checks backwards down to the most negative Leadr, so lead time
            // before index must be workable too; with minLeadr 0 this loop does not run.
            var offset = -1;
            while (offset >= minLeadr)
            {
                if (splittables.Any(req => !req.IsWorkable(index, offset, breakOffset, Duration)))
                {
                    breakOffset--;
                }
                else if (nonsplittables.Any(req => !req.IsWorkable(index, offset, breakOffset, Duration)))
                {
                    return -1;
                }
                else
                {
                    offset--;
                }
            }

            breakOffset = 0;
            offset = 0;
            while (offset < maxOffset)
            {
                if (splittables.Any(req => !req.IsWorkable(index, offset, breakOffset, Duration)))
                {
                    // A break at the very first slot is not allowed; the start itself must be
                    // workable.
                    if (offset == 0)
                    {
                        return -1;
                    }
                    else
                    {
                        breakOffset++;
                        // Stops once the break pushes past the calendar length, so the loop always
                        // ends.
                        if (index + offset + breakOffset >= length)
                        {
                            return -1;
                        }
                    }
                }
                else if (nonsplittables.Any(req => !req.IsWorkable(index, offset, breakOffset, Duration)))
                {
                    return -1;
                }
                else
                {
                    offset++;

                    // Records the breaks accrued by the end of the activity's own duration, so a
                    // requirement running longer (Dur or Leadr) does not lengthen the finish.
                    // Example: Duration 3, one break before offset 3, finish = index + 3 + 1.
                    if (offset == Duration)
                    {
                        finishSkipOffset = breakOffset;
                    }
                }
            }

            return index + Duration + (finishSkipOffset ?? breakOffset);
        }

        internal int? AddDate(int from, int duration)
        {
            if (duration == 0)
            {
                return from;
            }

            var calendarReqs = CalendarRequirements;
            if (!calendarReqs.Any())
            {
                return from + duration;
            }

            var req = calendarReqs.First();
            if (calendarReqs.Count() == 1)
            {
                return req.Resource.AddDate(from, duration);
            }
            else
            {
                var calendar = req.Resource.Workability;
                if (duration > 0)
                {
                    for (int i = from; i < calendar.Length; i++)
                    {
                        var finish = TryPlaceForward(calendar.Length, calendarReqs, i);
                        if (finish >= 0)
                        {
                            return finish;
                        }
                    }
                }
                else
                {
                    // For a negative duration the search steps backwards and returns the first
                    // start whose finish is not after from.
                    for (int i = from; i >= 0; i--)
                    {
                        var finish = TryPlaceForward(calendar.Length, calendarReqs, i);
                        if (finish >= 0 && finish <= from)
                        {
                            return i;
                        }
                    }
                }
            }

            // Also reached when the forward or backward search runs off the calendar.
            return null; // No workable time found until maximum search span
        }

        /// <summary>
        /// Counts workable slots in [from, until); reversed arguments give the negated count.
        /// </summary>
        internal int Subtract(int from, int until)
        {
            if (from > until)
            {
                return -Subtract(until, from);
            }

            // Only requirements with no lead and no own duration take part; without any, plain
            // elapsed time is returned.
            var calendarReqs = CalendarRequirements.Where(cal => (cal.Leadr == 0) && (cal.Dur is null));
            if (calendarReqs is null || !calendarReqs.Any())
            {
                return until - from;
            }

            var calendar = calendarReqs.First().Resource.Workability;
            int result = 0;

            for (int i = from; i < until; i++)
            {
                // A slot counts only when every remaining requirement's resource has quantity
                // above zero there.
                if (calendarReqs.All(cal => cal.Resource.Workability.GetQty(i) > 0))
                {
                    result++;
                }
            }

            return result;
        }
    }
}
