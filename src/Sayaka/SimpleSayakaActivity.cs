/*
 * Wraps each input activity as a scheduling activity whose duration and dates are converted to
 * units and indices of the shared time range. It attaches requirements on calendar resources: the
 * activity's own working calendar, plus either a fixed-start-time calendar or a start-limit
 * calendar. GetActivityChains builds all wrappers in one pass, so activities with equal fixed
 * start times share one fixed-start chain, which it then appends to the caller's resource list.
 * Once constraints are known, the two walk methods push a backward or forward direction through
 * preceders or succeeders. CheckCompulsoryDateErrors flags compulsory dates that fall on
 * non-working units and raises one exception covering all of them.
 */
using System.Collections.Generic;
using System.Linq;
using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka;
using ZalriTra.Kamui.Sayaka.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Simple.Sayaka
{
    internal class SimpleSayakaActivity : SimpleActivity
    {
        /// <summary>
        /// The input activity this wraps; error reporting and ToString go back through it.
        /// </summary>
        internal IActivity BaseActivity;
        /// <summary>
        /// Result for this wrapper; each constructor starts it fresh, and SetCompulsoryDateError
        /// writes into it alongside the base activity's result.
        /// </summary>
        internal SimpleActivityResult ActivityResult;
        internal ICalendar Calendar { get; private set; }
        /// <summary>
        /// Calendar that bounds where the activity may start. It becomes an extra requirement only
        /// when the calendar dictionary contains it and no compulsory or fixed start applies.
        /// </summary>
        internal ICalendar StartLimit { get; private set; }
        internal bool IsBottleneck { get; private set; }

        /// <summary>
        /// The base class receives the activity's duration already converted to units of the time
        /// range.
        /// </summary>
        internal SimpleSayakaActivity(
            IActivity activity,
            IDictionary<ICalendar, SimpleSayakaResource> calendarDictionary,
            IDictionary<FixedTimes, FixedStartCalendarResourceChain> fixedStartCalendarDictionary,
            TimeRange timeRange,
            OverloadPlacement overloadPlacement,
            AlternativePattern alternativePattern,
            Direction direction,
            LimitPattern limitPattern,
            SimpleSayakaResource continuousCalendar)
            : base(timeRange.TimeSpan2TimeUnits(activity.Duration))
        {
            BaseActivity = activity;
            Calendar = activity.Calendar;
            // A schedule-wide direction overrides the activity's own unless it is None.
            Direction = direction == Direction.None ? activity.Direction : direction;
            // LimitType depends on the resolved direction, so it must come after the line above;
            // the walk methods recompute it whenever they change the direction.
            LimitType = ConvertUtilities.ConvertLimitType(limitPattern, Direction);
            // Compulsory and target dates become indices into the time range; a null date stays
            // null.
            CompulsoryStart = activity.CompulsoryStart == null ? (int?)null : timeRange.ConvDate2Index(activity.CompulsoryStart.Value);
            CompulsoryFinish = activity.CompulsoryFinish == null ? (int?)null : timeRange.ConvDate2Index(activity.CompulsoryFinish.Value);
            TargetStartEarly = activity.TargetStartEarly == null ? (int?)null : timeRange.ConvDate2Index(activity.TargetStartEarly.Value);
            TargetFinishLate = activity.TargetFinishLate == null ? (int?)null : timeRange.ConvDate2Index(activity.TargetFinishLate.Value);
            OverloadPlacement = overloadPlacement;
            AlternativePattern = alternativePattern;
            Priority = activity.Priority;
            StartLimit = activity.StartLimit;
            // Split, elapse and interval limits come only from an IWCSActivity; other activities
            // keep the base class values for them.
            if (activity is IWCSActivity)
            {
                var wActivity = activity as IWCSActivity;
                MaximumSplits = wActivity.MaximumSplits;
                MaximumElapse = wActivity.MaximumElapse == null ? (int?)null : timeRange.TimeSpan2TimeUnits(wActivity.MaximumElapse.Value);
                ShortestSplits = wActivity.ShortestSplits == null ? (int?)null : timeRange.TimeSpan2TimeUnits(wActivity.ShortestSplits.Value);
                MaximumInterval = wActivity.MaximumInterval == null ? (int?)null : timeRange.TimeSpan2TimeUnits(wActivity.MaximumInterval.Value);
            }
            IsBottleneck = activity.IsBottleneck;
            ActivityResult = new SimpleActivityResult();
            Requirements = new List<SimpleRequirement>();
            SimpleSayakaResource calendarChain;
            // With no calendar the activity uses the continuous calendar passed in. A calendar
            // missing from the dictionary stops construction with an exception rather than leaving
            // the activity without a working calendar.
            if (Calendar == null)
            {
                calendarChain = continuousCalendar;
            }
            else if (!calendarDictionary.TryGetValue(Calendar, out calendarChain))
            {
                throw new CalendarMasterOnActivityNotFoundException(activity);
            }
            // This constructor always adds the working-calendar requirement first, so Requirements
            // is non-empty whenever construction succeeds.
            AddRequirement(new SimpleSayakaRequirement(
                calendarChain,
                RequirementProfile.Line,
                true,
                1,
                0,
                null));
            // A fixed-start calendar applies only when there are no compulsory dates, the time
            // unit is under one day, and there is at least one fixed start time. FixedStarts is
            // checked for null before Any is called.
            if (activity.CompulsoryStart == null
                && activity.CompulsoryFinish == null
                && timeRange.TimeUnit.TotalDays < 1
                && activity is IFixedStartableActivity
                && ((IFixedStartableActivity)activity).FixedStarts != null
                && ((IFixedStartableActivity)activity).FixedStarts.Any())
            {
                var fixedTimes = new FixedTimes(((IFixedStartableActivity)activity).FixedStarts);
                // Activities with the same set of fixed start times share one chain; a new chain
                // goes into the dictionary shared by the caller.
                if (!fixedStartCalendarDictionary.TryGetValue(fixedTimes, out FixedStartCalendarResourceChain fixedStartChain))
                {
                    fixedStartChain = new FixedStartCalendarResourceChain(timeRange, fixedTimes);
                    fixedStartCalendarDictionary.Add(fixedTimes, fixedStartChain);
                }
                AddRequirement(new SimpleSayakaRequirement(
                    fixedStartChain,
                    RequirementProfile.Line,
                    false,
                    1,
                    0,
                    1));
            }
            else if (activity.CompulsoryStart == null && activity.CompulsoryFinish == null)
            {
                if (StartLimit != null)
                {
                    if (calendarDictionary.TryGetValue(StartLimit, out SimpleSayakaResource startLimitChain))
                    {
                        AddRequirement(new SimpleSayakaRequirement(
                            startLimitChain,
                            RequirementProfile.Line,
                            false,
                            1,
                            0,
                            1));
                    }
                }
            }
        }
        /// <summary>
        /// Copies the settings of another wrapper but gives this one a new result. The Requirements
        /// list is the same object, so a requirement added through either wrapper appears on both.
        /// </summary>
        internal SimpleSayakaActivity(SimpleSayakaActivity activity) : base(activity.Duration)
        {
            BaseActivity = activity.BaseActivity;
            Calendar = activity.Calendar;
            Direction = activity.Direction;
            CompulsoryStart = activity.CompulsoryStart;
            CompulsoryFinish = activity.CompulsoryFinish;
            TargetStartEarly = activity.TargetStartEarly;
            TargetFinishLate = activity.TargetFinishLate;
            OverloadPlacement = activity.OverloadPlacement;
            AlternativePattern = activity.AlternativePattern;
            Priority = activity.Priority;
            StartLimit = activity.StartLimit;
            IsBottleneck = activity.IsBottleneck;
            ActivityResult = new SimpleActivityResult();
            Requirements = activity.Requirements;
            MaximumSplits = activity.MaximumSplits;
        }
        /// <summary>
        /// Creates the list on first use, so requirements can be added even when none were set yet.
        /// </summary>
        internal void AddRequirement(SimpleSayakaRequirement requirement)
        {
            if (Requirements == null)
            {
                Requirements = new List<SimpleRequirement>();
            }
            Requirements.Add(requirement);
        }
        /// <summary>
        /// Returns an empty list for null activities. The fixed-start dictionary is local to each
        /// call, so only activities built together here share fixed-start chains.
        /// </summary>
        internal static IList<SimpleSayakaActivity> GetActivityChains(
            IEnumerable<IActivity> activities,
            IDictionary<ICalendar, SimpleSayakaResource> calendarDictionary,
            IList<SimpleSayakaResource> resourceChains,
            TimeRange timeRange,
            LimitPattern limitPattern,
            AlternativeMethod alternativeMethod,
            ScheduleDirection scheduleDirection,
            SimpleSayakaResource continuousCalendar)
        {
            if (activities == null)
            {
                return new List<SimpleSayakaActivity>();
            }
            var overloadPlacement = ConvertUtilities.ConvertOverloadPlacement(limitPattern);
            var alternativePattern = ConvertUtilities.ConvertSchedulePattern(alternativeMethod);
            var direction = ConvertUtilities.ConvertScheduleDirection(scheduleDirection);
            var fixedStartCalendarDictionary = new Dictionary<FixedTimes, FixedStartCalendarResourceChain>();
            // ToList runs every constructor now. With a lazy query, the fixed-start dictionary
            // would still be empty when its values are read below.
            var activityChains = activities.Select(act => new SimpleSayakaActivity(
                act,
                calendarDictionary,
                fixedStartCalendarDictionary,
                timeRange,
                overloadPlacement,
                alternativePattern,
                direction,
                limitPattern,
                continuousCalendar)).ToList();
            // Each distinct set of fixed start times adds exactly one chain to the caller's
            // resource list.
            fixedStartCalendarDictionary.Values.ToList().ForEach(fsr => resourceChains.Add(fsr));
            return activityChains;
        }
        /// <summary>
        /// Marks this activity backward, then recurses into the preceding activities of the
        /// constraints grouped under it in the dictionary, so everything upstream also ends up
        /// backward.
        /// </summary>
        internal void SetBackwardToPreceders(IDictionary<SimpleActivity, IGrouping<SimpleActivity, SimpleSayakaConstraint>> dictionary, LimitPattern limitPattern)
        {
            // An activity that is already backward has only backward preceders, so the walk stops
            // there; this also ends it on a loop of constraints.
            if (Direction == Direction.Backward)
            {
                return;
            }
            Direction = Direction.Backward;
            // The limit type depends on direction, so it is recomputed whenever the direction
            // changes.
            LimitType = ConvertUtilities.ConvertLimitType(limitPattern, Direction);
            if (dictionary.TryGetValue(this, out IGrouping<SimpleActivity, SimpleSayakaConstraint> constraints))
            {
                foreach (var constraint in constraints)
                {
                    ((SimpleSayakaActivity)constraint.PrecedingActivity).SetBackwardToPreceders(dictionary, limitPattern);
                }
            }
        }
        /// <summary>
        /// Mirror of SetBackwardToPreceders: marks this activity forward, then recurses into the
        /// succeeding activities of its grouped constraints.
        /// </summary>
        internal void SetForwardToSucceeders(IDictionary<SimpleActivity, IGrouping<SimpleActivity, SimpleSayakaConstraint>> dictionary, LimitPattern limitPattern)
        {
            // An activity that is already forward has only forward succeeders, so the walk stops
            // there; this also ends it on a loop of constraints.
            if (Direction == Direction.Forward)
            {
                return;
            }
            Direction = Direction.Forward;
            LimitType = ConvertUtilities.ConvertLimitType(limitPattern, Direction);
            if (dictionary.TryGetValue(this, out IGrouping<SimpleActivity, SimpleSayakaConstraint> constraints))
            {
                foreach (var constraint in constraints)
                {
                    ((SimpleSayakaActivity)constraint.SucceedingActivity).SetForwardToSucceeders(dictionary, limitPattern);
                }
            }
        }
        /// <summary>
        /// Tests each compulsory start at its own unit and each compulsory finish at the unit
        /// before it; for example, a finish at index 10 tests unit 9. Only calendar-type
        /// requirements are checked, and workability of zero or less counts as non-working. Every
        /// activity is checked before a single exception is thrown.
        /// </summary>
        internal static void CheckCompulsoryDateErrors(IEnumerable<SimpleSayakaActivity> activities)
        {
            var raise = false;
            foreach (var activity in activities.Where(act => act.CompulsoryStart != null))
            {
                if (activity.Requirements.Any(req =>
                req.Resource.ResType == ResourceType.Calendar
                && req.Resource.Workability.GetQty((int)activity.CompulsoryStart) <= 0))
                {
                    raise = true;
                    activity.SetCompulsoryDateError();
                }
            }
            foreach (var activity in activities.Where(act => act.CompulsoryFinish != null))
            {
                if (activity.Requirements.Any(req =>
                req.Resource.ResType == ResourceType.Calendar
                && req.Resource.Workability.GetQty(((int)activity.CompulsoryFinish) - 1) <= 0))
                {
                    raise = true;
                    activity.SetCompulsoryDateError();
                }
            }
            if (raise)
            {
                // The list is built from flags on the base activities, which
                // SetCompulsoryDateError sets together with the wrapper's own result.
                throw new CompulsoryDateException(activities.Where(activity => activity.BaseActivity.ActivityResult != null
                && activity.BaseActivity.ActivityResult.CompulsoryDateError).Select(activity => activity.BaseActivity).ToList());
            }
        }
        /// <summary>
        /// Flags both results and creates either one when it is missing. The base activity's result
        /// must be a SimpleActivityResult for the cast to succeed.
        /// </summary>
        private void SetCompulsoryDateError()
        {
            if (ActivityResult == null)
            {
                ActivityResult = new SimpleActivityResult();
            }
            ActivityResult.SetCompulsoryDateError();
            if (BaseActivity.ActivityResult == null)
            {
                BaseActivity.ActivityResult = new SimpleActivityResult();
            }
            ((SimpleActivityResult)BaseActivity.ActivityResult).SetCompulsoryDateError();
        }

        /// <summary>
        /// Shows the wrapped activity, or null when no base activity is set.
        /// </summary>
        public override string ToString() => BaseActivity?.ToString();
    }
}
