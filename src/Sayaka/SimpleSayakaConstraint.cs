/*
 * Turns the scheduler's input model (constraints, resources, calendars, skills, requirements) into
 * the Simple engine's objects, and wraps the engine's scheduled activities back into result
 * interfaces. Conversion starts in GetSayakaResources, which builds every resource's per-slot
 * Workability in a fixed order: availability, then running totals for consumables, then calendar
 * masking. The calendar-keyed resource dictionary and the activity dictionary it yields are then
 * used to build constraints and skills. Durations and leads move between TimeSpan and integer time
 * units through a shared TimeRange, and quantities move through SimpleSayaka.GetSimpleQuantity and
 * GetSourceQuantity. The factory can also produce SimpleWrappedSayaka, which itself asks the
 * factory for the unwrapped scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriTra.Kamui.Sayaka;
using ZalriTra.Kamui.Sayaka.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;
using Models = ZalriTra.Kamui.Sayaka.Models;
using ZalriTra.Kamui.Sayaka.Wrapper;

namespace ZalriTra.Kamui.Simple.Sayaka
{
    #region SimpleSayakaConstraint
    /// <summary>
    /// Precedence link between two converted activities that keeps a reference to its source
    /// IConstraint, so results can later be matched back to it.
    /// </summary>
    internal class SimpleSayakaConstraint : SimpleConstraint
    {
        /// <summary>
        /// Source constraint; GetConstraintChain writes its ConstraintResult before this object
        /// exists.
        /// </summary>
        internal IConstraint BaseConstraint { get; private set; }
        /// <summary>
        /// Casts the base PrecedingActivity, which is always a SimpleSayakaActivity when built
        /// through GetConstraintChain.
        /// </summary>
        internal SimpleSayakaActivity BasePrecedingActivity => (SimpleSayakaActivity)PrecedingActivity;
        internal SimpleSayakaActivity BaseSucceedingActivity => (SimpleSayakaActivity)SucceedingActivity;
        internal ICalendar Calendar { get; private set; }

        /// <summary>
        /// Private so constraints are only created by GetConstraintChain, after both activities
        /// have been resolved.
        /// </summary>
        private SimpleSayakaConstraint(IConstraint source,
                                       SimpleActivity predecessor,
                                       SimpleActivity successor,
                                       IDictionary<ICalendar, SimpleSayakaResource> calendarDictionary,
                                       TimeRange timeRange)
            : base(predecessor, successor)
        {
            BaseConstraint = source;
            // Converts the TimeSpan lag into integer time units of the scheduling span, so
            // Duration uses the same unit as activity durations.
            Duration = timeRange.TimeSpan2TimeUnits(source.Duration);
            Calendar = source.Calendar;
            ConstraintType = source.ConstraintType;
            // A null MaxDuration stays null instead of being converted, so "no upper limit"
            // survives the conversion.
            MaxDuration = source.MaxDuration.HasValue ? (int?)timeRange.TimeSpan2TimeUnits(source.MaxDuration.Value) : null;
            // Without a calendar the constraint carries no requirements and its lag is not tied to
            // any calendar's working slots.
            if (Calendar != null)
            {
                if (calendarDictionary.TryGetValue(Calendar, out SimpleSayakaResource calendarResource))
                {
                    // Ties the lag to the calendar's working slots through a Line requirement of
                    // quantity 1 with lead 0, breakable at both ends, so the lag can run across
                    // non-working gaps.
                    Requirements = new[] {
                                             new SimpleRequirement(calendarResource,
                                                                    RequirementProfile.Line,
                                                                    Breakability.Both,
                                                                    1,
                                                                    0)
                                         }.ToList();
                }
                else
                {
                    // A calendar that is not among the converted calendar resources stops the
                    // whole conversion instead of being dropped quietly.
                    throw new CalendarMasterOnConstraintNotFoundException(source);
                }
            }
        }

        /// <summary>
        /// Resolves one constraint, returning null when either end cannot be mapped.
        /// </summary>
        private static SimpleSayakaConstraint GetConstraintChain(IConstraint constraint, IDictionary<IActivity, SimpleSayakaActivity> activityDictionary, IDictionary<ICalendar, SimpleSayakaResource> calendarDictionary, TimeRange timeRange)
        {
            SimpleSayakaActivity pre = null;
            SimpleSayakaActivity succ = null;
            // Short-circuit order matters: a null activity is never used as a dictionary key, and
            // succ is only looked up once pre has been found.
            if (constraint.PrecedingActivity == null
                || !activityDictionary.TryGetValue(constraint.PrecedingActivity, out pre)
                || constraint.SucceedingActivity == null
                || !activityDictionary.TryGetValue(constraint.SucceedingActivity, out succ))
            {
                // Overwrites the Unscheduled status set in GetConstraintChains, so unresolved
                // constraints report Ignored in their result.
                constraint.ConstraintResult = new ConstraintResult(ConstraintStatus.Ignored);
                return null;
            }
            return new SimpleSayakaConstraint(constraint, pre, succ, calendarDictionary, timeRange);
        }

        internal static IList<SimpleSayakaConstraint> GetConstraintChains(IEnumerable<IConstraint> constraints,
                                                                          IDictionary<IActivity, SimpleSayakaActivity> activityDictionary,
                                                                          IDictionary<ICalendar, SimpleSayakaResource> calendarDictionary,
                                                                          TimeRange timeRange)
        {
            // A null input gives an empty list, and no constraint gets a status.
            if (constraints == null) { return new List<SimpleSayakaConstraint>(); }
            // Every constraint is first marked Unscheduled; the ones that cannot be mapped are
            // switched to Ignored inside GetConstraintChain.
            constraints.ToList().ForEach(con => con.ConstraintResult = new ConstraintResult(ConstraintStatus.Unscheduled));
            // The List constructor enumerates the lazy Select right away, so statuses are set and
            // calendar exceptions are thrown here, not when the list is used later.
            return new List<SimpleSayakaConstraint>(constraints.Select(con => GetConstraintChain(con, activityDictionary, calendarDictionary, timeRange)).Where(con => con != null));
        }
    }
    #endregion

    #region SimpleSayakaFactory
    /// <summary>
    /// Single entry point for creating schedulers, with or without the wrapper.
    /// </summary>
    public class SimpleSayakaFactory
    {
        public IScheduler CreateScheduler(bool isWrapped = false)
        {
            if (isWrapped)
            {
                // The wrapper calls CreateScheduler with the default false, so it gets a raw
                // SimpleSayaka and the nesting stops after one level.
                return new SimpleWrappedSayaka();
            }
            else
            {
                return new SimpleSayaka();
            }
        }
    }
    #endregion

    #region SimpleSayakaRequirement
    /// <summary>
    /// Requirement whose properties give read and write access to the base fields Qty, Leadr and
    /// Dur.
    /// </summary>
    internal class SimpleSayakaRequirement : SimpleRequirement
    {
        internal int Quantity
        {
            get => Qty;
            set => Qty = value;
        }
        internal int Lead
        {
            get => Leadr;
            set => Leadr = value;
        }
        internal int? Duration
        {
            get => Dur;
            set => Dur = value;
        }
        /// <summary>
        /// Only Breakability.Both reads as true; any other value reads as false, and assigning
        /// false stores None.
        /// </summary>
        internal bool IsBreakable
        {
            get => Breakability == Breakability.Both;
            set => Breakability = value ? Breakability.Both : Breakability.None;
        }

        public SimpleSayakaRequirement(SimpleResource resource,
                                       RequirementProfile proType,
                                       Breakability breakability,
                                       int qty,
                                       int leadr, int? dur = null)
            : base(resource, proType, breakability, qty, leadr, dur)
        {
        }

        /// <summary>
        /// Boolean form of the public constructor: true maps to Both, false maps to None.
        /// </summary>
        public SimpleSayakaRequirement(SimpleResource resource,
                                       RequirementProfile proType,
                                       bool breakability,
                                       int qty,
                                       int leadr, int? dur = null)
            : base(resource, proType, breakability ? Breakability.Both : Breakability.None, qty, leadr, dur)
        {
        }

        /// <summary>
        /// Full form that also passes alternative group, quantity limits and profile limit to the
        /// base.
        /// </summary>
        protected SimpleSayakaRequirement(SimpleResource resource,
                                          RequirementProfile proType,
                                          bool isBreakable,
                                          int quantity,
                                          int lead,
                                          int? duration,
                                          SimpleAlternativeGroup alternativeGroup,
                                          int maximumQuantity,
                                          int minimumQuantity,
                                          ProfileLimit profileLimit)
            : base(resource, proType, isBreakable ? Breakability.Both : Breakability.None, quantity, lead, duration, alternativeGroup, maximumQuantity, minimumQuantity, profileLimit)
        {
        }

        /// <summary>
        /// Quantity shown is the internal Qty, not the value scaled back by GetSourceQuantity.
        /// </summary>
        public override string ToString()
        {
            return Resource.ToString() + ":" + Qty;
        }
    }
    #endregion

    #region SimpleSayakaResource
    /// <summary>
    /// Engine resource built from an IResource, or from a length for calendar-type subclasses,
    /// holding the per-slot Workability used in scheduling.
    /// </summary>
    internal class SimpleSayakaResource : SimpleResource
    {
        /// <summary>
        /// Null for calendar resources built through the length constructor; SetupActivityResult
        /// filters on this field.
        /// </summary>
        internal IResource BaseResource;
        internal ICalendar Calendar;
        internal IEnumerable<IAvailability> Availabilities;
        /// <summary>
        /// Not assigned in these members.
        /// </summary>
        internal ResourceError ErrorCode;

        /// <summary>
        /// Private, so resources from IResource are only made by GetSayakaResources, which then
        /// fills Workability.
        /// </summary>
        private SimpleSayakaResource(IResource resource)
            : base(ConvertUtilities.ConvertResType(resource.ResType),
                   resource.Cost)
        {
            BaseResource = resource;
            Calendar = resource.Calendar;
            Availabilities = resource.Availabilities;
        }

        /// <summary>
        /// Used by calendar-type subclasses: cost 0 and quantity 1 set across the range given to
        /// SetQty.
        /// </summary>
        protected SimpleSayakaResource(int length)
            : base(ResourceType.Calendar, 0)
        {
            Workability = new SimpleWorkability(length);
            Workability.SetQty(0, length, 1);
        }

        /// <summary>
        /// Builds Workability over the whole scheduling span from the resource's availability
        /// windows.
        /// </summary>
        internal void InitializeWorkabilityByAvailability(SimpleSayaka sayaka)
        {
            var timeRange = sayaka.SchedulingSpan.TimeRange;
            // Demand resources get SimpleSetupWorkability and all other types get
            // SimpleWorkability, each the length of the time range.
            Workability = BaseResource.ResType == Models.ResType.Demand ? new SimpleSetupWorkability(timeRange.Length)
                                                                 : new SimpleWorkability(timeRange.Length);
            if (Availabilities != null)
            {
                foreach (var availability in Availabilities)
                {
                    // Window ends are clamped into the span, so windows that start before the span
                    // or end after it are cut.
                    var fromIndex = Math.Max(timeRange.ConvDate2Index(availability.From), 0);
                    var toIndex = Math.Min(timeRange.ConvDate2Index(availability.To), timeRange.Length - 1);
                    // The end index is exclusive, and overlapping windows add together: windows of
                    // 2 and 3 covering slot 4 give it 5.
                    for (var j = fromIndex; j < toIndex; j++)
                    {
                        Workability.AddQty(j, SimpleSayaka.GetSimpleQuantity(availability.Quantity));
                    }
                }
            }
        }

        /// <summary>
        /// Turns per-slot additions into running totals from the present onwards, so each slot
        /// holds what has built up by then.
        /// </summary>
        internal void InitializeConsumableWorkability(SchedulingSpan schedulingSpan)
        {
            var nowIndex = schedulingSpan.TimeRange.ConvDate2Index(schedulingSpan.TimeNow);
            var gotQty = 0;
            // Slots before now are set to zero because gotQty is still 0 while this loop runs.
            for (var j = 0; j < nowIndex; j++)
            {
                Workability.SetQty(j, gotQty);
            }
            for (var j = nowIndex; j < schedulingSpan.TimeRange.Length; j++)
            {
                // Passes the previous slot's total to AddQty and then reads the slot back; for a
                // slot-by-slot increase of 2, 0, 3 from now, the slots hold 2, 2, 5.
                Workability.AddQty(j, gotQty);
                gotQty = Workability.GetQty(j);
            }
        }

        /// <summary>
        /// Builds the full resource list and its workabilities; the order of the steps below
        /// matters.
        /// </summary>
        internal static IList<SimpleSayakaResource> GetSayakaResources(IEnumerable<IResource> resources, IEnumerable<ICalendar> calendars, SimpleSayaka sayaka, SimpleSayakaContinuousCalendarResource continuousCalendar)
        {
            var simpleResources = new List<SimpleSayakaResource>();
            // Calendars come first, then the continuous calendar, then ordinary resources.
            if (calendars != null) { simpleResources.AddRange(calendars.Select(cal => new SimpleSayakaCalendarResource(cal, sayaka.SchedulingSpan.TimeRange))); }
            simpleResources.Add(continuousCalendar);
            if (resources != null) { simpleResources.AddRange(resources.Select(res => new SimpleSayakaResource(res))); }

            // Calendar-type resources are skipped because their workability comes from their own
            // constructors.
            foreach (var sres in simpleResources.Where(res => res.ResType != ResourceType.Calendar))
            {
                sres.InitializeWorkabilityByAvailability(sayaka);
            }
            // Runs after the availability step because it accumulates the quantities that step
            // wrote.
            foreach (var consumable in simpleResources.Where(resource => resource.ResType == ResourceType.Consumable))
            {
                consumable.InitializeConsumableWorkability(sayaka.SchedulingSpan);
            }
            // adjust qty of <D-resource> by qty of <Calendar>
            var calendarDictionary = simpleResources.Where(res => res.ResType == ResourceType.Calendar && res.Calendar != null).ToDictionary(res => res.Calendar, res => res);
            // Masking runs last, so consumable running totals are also zeroed in non-working
            // slots.
            foreach (var sres in simpleResources.Where(resource => resource.ResType != ResourceType.Calendar && resource.Calendar != null))
            {
                if (calendarDictionary.TryGetValue(sres.Calendar, out SimpleSayakaResource calendarResource))
                {
                    sres.AdjustWorkabilityByCalendar(calendarResource);
                }
                else
                {
                    // A resource that points to a calendar with no converted calendar resource
                    // ends the conversion with an exception.
                    throw new CalendarMasterOnResourceNotFoundException(sres.BaseResource);
                }
            }

            return simpleResources;
        }

        /// <summary>
        /// Zeroes this resource's quantity wherever the calendar has none: calendar [1,0,1] over
        /// [3,3,3] gives [3,0,3].
        /// </summary>
        private void AdjustWorkabilityByCalendar(SimpleSayakaResource calendarResource)
        {
            // The loop follows this resource's length and reads the calendar at the same indices.
            for (var i = 0; i < Workability.Length; i++)
            {
                if (calendarResource.Workability.GetQty(i) == 0)
                {
                    Workability.SetQty(i, 0);
                }
            }
        }

        public override string ToString()
        {
            return BaseResource.ToString();
        }
    }
    #endregion

    #region SimpleSayakaScheduledRequirement
    /// <summary>
    /// SimpleSayakaのRequirementを所有するActivityのインスタンスから参照されるラッパークラス
    /// </summary>
    internal class SimpleSayakaScheduledRequirement : IRequirement
    {
        /// <summary>
        /// Engine requirement whose values are converted back to the input units on each read.
        /// </summary>
        private SimpleRequirement KamuiRequirement { get; }
        private SimpleSayaka Sayaka { get; }

        public IResource Resource { get; }

        public RequirementProfile ProType => KamuiRequirement.ProType;
        /// <summary>
        /// Quantity and the time values below are recomputed on every read through
        /// GetSourceQuantity and the span's TimeRange.
        /// </summary>
        public decimal Quantity => SimpleSayaka.GetSourceQuantity(KamuiRequirement.Qty);
        public TimeSpan Lead => Sayaka.SchedulingSpan.TimeRange.TimeUnits2TimeSpan(KamuiRequirement.Leadr);

        /// <summary>
        /// A null Dur stays null instead of being replaced by the activity duration, unlike
        /// SetupResultRequirement.
        /// </summary>
        public TimeSpan? Duration => (KamuiRequirement.Dur != null) ? (TimeSpan?)Sayaka.SchedulingSpan.TimeRange.TimeUnits2TimeSpan((int)KamuiRequirement.Dur) : null;
        public bool IsBreakable => KamuiRequirement.Breakability == Breakability.Both;
        public object AlternateGroup => KamuiRequirement.AlternativeGroup;

        internal SimpleSayakaScheduledRequirement(SimpleRequirement kamuiRequirement, IResource resource, SimpleSayaka sayaka)
        {
            KamuiRequirement = kamuiRequirement;
            Sayaka = sayaka;
            Resource = resource;
        }
    }
    #endregion

    #region SimpleSayakaSetupActivity
    /// <summary>
    /// Engine activity for setup work, identified only by an activity code.
    /// </summary>
    internal class SimpleSayakaSetupActivity : SimpleActivity
    {
        private string ActivityCode { get; }
        internal SimpleSayakaSetupActivity(int duration, string activityCode) : base(duration)
        {
            ActivityCode = activityCode;
        }

        public override string ToString()
        {
            // The code given at construction is the whole text form.
            return ActivityCode;
        }
    }
    #endregion

    #region SimpleSayakaSkill
    /// <summary>
    /// Skill converted from an ISkill, tied to the engine resources that can stand in for the
    /// equivalent resource.
    /// </summary>
    internal class SimpleSayakaSkill : SimpleSkill
    {
        internal SimpleSayakaSkill(SimpleResource equivalentResource, ICollection<SimpleAlternativeResource> alternativeResources) : base(equivalentResource, alternativeResources)
        {
        }

        /// <summary>
        /// Builds one skill, returning null when its equivalent resource has no converted
        /// counterpart.
        /// </summary>
        private static SimpleSayakaSkill GetSkillChain(ISkill skill, IDictionary<IResource, SimpleSayakaResource> resourceDictionary, AlternativeMethod alternativeMethod)
        {
            var alternatives = new List<SimpleAlternativeResource>();
            // Alternatives whose resource is not in the dictionary are skipped one by one, so a
            // skill can end up with fewer alternatives or none.
            foreach (var alternative in skill.Alternatives)
            {
                if (resourceDictionary.TryGetValue(alternative.Resource, out SimpleSayakaResource resource))
                {
                    alternatives.Add(new SimpleSayakaAlternativeResource(resource, alternative));
                }
            }

            if (skill is ISkillWithAlternativeMethod skillwam)
            {
                alternativeMethod = skillwam.AlternativeMethod;
            }

            if (resourceDictionary.TryGetValue(skill.EquivalentResource, out SimpleSayakaResource equivalentResource))
            {
                return new SimpleSayakaSkill(equivalentResource, alternatives);
            }
            return null;
        }

        internal static IList<SimpleSayakaSkill> GetSkillChains(IEnumerable<ISkill> skills, IDictionary<IResource, SimpleSayakaResource> resourceDictionary, AlternativeMethod alternativeMethod)
        {
            // A null input gives an empty list; skills that cannot be resolved are left out of the
            // result.
            if (skills == null) { return new List<SimpleSayakaSkill>(); }
            return new List<SimpleSayakaSkill>(skills.Select(skl => GetSkillChain(skl, resourceDictionary, alternativeMethod)).Where(skl => skl != null));
        }
    }
    #endregion

    #region SimpleSayakaAlternativeResource
    /// <summary>
    /// Carries priority and the quantity and duration ratios over from the source alternative.
    /// </summary>
    internal class SimpleSayakaAlternativeResource : SimpleAlternativeResource
    {
        internal SimpleSayakaAlternativeResource(SimpleResource resource, IAlternativeResource source)
            : base(resource, source.Priority, source.QtyRatio, source.DurationRatio)
        {
        }
    }
    #endregion

    #region SetupResultRequirement
    /// <summary>
    /// Revised Kamui Sayakaから追加\改変が必要な、sample-programruの出力値の改変が必要な項目のラッパークラス
    /// </summary>
    public class SetupResultRequirement : IRequirement
    {
        /// <summary>
        /// Engine requirement of a setup activity, read back through the span's time range.
        /// </summary>
        private SimpleRequirement BaseRequirement { get; }
        private TimeRange TimeRange { get; }
        private int ActivityDuration { get; }
        public object AlternateGroup => null;

        /// <summary>
        /// Falls back to the owning activity's duration when the requirement has no own Dur: Dur
        /// null with activity duration 4 gives 4 time units.
        /// </summary>
        public TimeSpan? Duration => TimeRange.TimeUnits2TimeSpan(BaseRequirement.Dur ?? ActivityDuration);
        public bool IsBreakable => BaseRequirement.Breakability == Breakability.Both;
        public TimeSpan Lead => TimeRange.TimeUnits2TimeSpan(BaseRequirement.Leadr);
        public RequirementProfile ProType => BaseRequirement.ProType;
        public decimal Quantity => SimpleSayaka.GetSourceQuantity(BaseRequirement.Qty);
        /// <summary>
        /// SetupActivityResult only creates these for resources with a non-null BaseResource, so
        /// this resolves to the original IResource.
        /// </summary>
        public IResource Resource => (BaseRequirement.Resource as SimpleSayakaResource).BaseResource;

        internal SetupResultRequirement(SimpleRequirement baseRequirement, int activityDuration, TimeRange timeRange)
        {
            BaseRequirement = baseRequirement;
            ActivityDuration = activityDuration;
            TimeRange = timeRange;
        }
    }
    #endregion

    #region SetupActivityResult
    /// <summary>
    /// Revised Kamui Sayakaから追加\改変が必要な、sample-programruの出力値の改変が必要な項目のラッパークラス
    /// </summary>
    public class SetupActivityResult : IActivityResult
    {
        /// <summary>
        /// Scheduled setup activity whose time-unit results are turned into dates and TimeSpans on
        /// each read.
        /// </summary>
        private SimpleScheduledActivity BaseActivity { get; }
        private TimeRange TimeRange { get; }

        /// <summary>
        /// Early, late and scheduled-limit dates are not tracked for setup activities and always
        /// read as null.
        /// </summary>
        public DateTime? EarlyStart => null;
        public DateTime? EarlyFinish => null;
        public DateTime? LateStart => null;
        public DateTime? LateFinish => null;
        public DateTime? ScheduledEarlyStart => null;
        public DateTime? ScheduledLateFinish => null;
        public Direction AnalyzedDirection => BaseActivity.Direction;
        /// <summary>
        /// The float values come from the underlying activity's BaseActivity, not from the
        /// scheduled copy.
        /// </summary>
        public TimeSpan? TotalFloat => TimeRange.TimeUnits2TimeSpan(BaseActivity.BaseActivity.TotalFloat);
        public TimeSpan? FreeFloat => TimeRange.TimeUnits2TimeSpan(BaseActivity.BaseActivity.FreeFloat);
        public bool CompulsoryDateError => false;
        public bool Loop => false;
        public TimeSpan? ScheduledDuration => TimeRange.TimeUnits2TimeSpan(BaseActivity.ScheduledDuration);
        /// <summary>
        /// Null scheduled indices stay null; set indices are turned into dates on the time range.
        /// </summary>
        public DateTime? ScheduledStart => BaseActivity.ScheduledStart.HasValue ? TimeRange.ConvIndex2Date((int)BaseActivity.ScheduledStart, StartEnd.Start) : (DateTime?)null;
        public DateTime? ScheduledFinish => BaseActivity.ScheduledFinish.HasValue ? TimeRange.ConvIndex2Date((int)BaseActivity.ScheduledFinish, StartEnd.Start) : (DateTime?)null;
        public ScheduleStatus Status => BaseActivity.Status;

        /// <summary>
        /// Calendar resources and other engine-only resources are filtered out; the sequence is
        /// lazy and builds new wrappers on each enumeration.
        /// </summary>
        public IEnumerable<IRequirement> ScheduledRequirements => BaseActivity.Requirements.Where(req => (req.Resource as SimpleSayakaResource)?.BaseResource != null)
                                                                                           .Select(req => new SetupResultRequirement(req, BaseActivity.Duration, TimeRange));
        public int ScheduleOrder => BaseActivity.BaseActivity.ScheduleOrder;

        internal SetupActivityResult(SimpleScheduledActivity baseActivity, TimeRange timeRange)
        {
            BaseActivity = baseActivity;
            TimeRange = timeRange;
        }
    }
    #endregion

    #region SimpleSetupResultActivity
    /// <summary>
    /// Kamuiが出力するActivityからRevised Kamui Sayakaに必要な情報だけ抽出\保持し、SetupResultRequirementわたすためのラッパークラス
    /// </summary>
    public class SimpleSetupResultActivity : IWCSActivity
    {
        /// <summary>
        /// Built once in the constructor from the same activity and time range.
        /// </summary>
        public IActivityResult ActivityResult { get; set; }         // 自製ActivityResult。Sample-programのActivityResult相当

        #region implementation of IWCSActivity
        // 必要とされていないが実装する
        public ICalendar Calendar => (BaseActivity.Calendars.FirstOrDefault()?.Resource as SimpleSayakaResource)?.Calendar;
        public DateTime? CompulsoryFinish => null;
        public DateTime? CompulsoryStart => null;
        public Direction Direction { get; }
        public TimeSpan Duration { get; }
        public bool IsBottleneck => false;
        public int Priority => 0;
        public ICalendar StartLimit => null;
        public DateTime? TargetFinishLate => null;
        public DateTime? TargetStartEarly => null;
        /// <summary>
        /// Fixed at one split, with shortest split equal to the full Duration.
        /// </summary>
        public int MaximumSplits => 1;
        public TimeSpan? MaximumElapse => TimeSpan.MaxValue;
        public TimeSpan? ShortestSplits => Duration;
        public TimeSpan? MaximumInterval => TimeSpan.Zero;
        public IEnumerable<TimeSpan> FixedStarts => null;
        #endregion

        /// <summary>
        /// Kept for ToString and the Calendar lookup.
        /// </summary>
        private SimpleScheduledActivity BaseActivity { get; }

        internal SimpleSetupResultActivity(SimpleScheduledActivity baseActivity, TimeRange timeRange)
        {
            BaseActivity = baseActivity;
            Direction = baseActivity.Direction;
            // Direction and Duration are read once here, so later changes to the scheduled
            // activity do not show in them.
            Duration = timeRange.TimeUnits2TimeSpan(baseActivity.Duration);
            ActivityResult = new SetupActivityResult(baseActivity, timeRange);
        }

        public override string ToString()
        {
            return BaseActivity.ToString();
        }
    }
    #endregion

    #region SimpleWrappedSayaka
    /// <summary>
    /// Wrapper whose inner scheduler is a raw SimpleSayaka from the factory.
    /// </summary>
    public class SimpleWrappedSayaka : AbstractWrappedSayaka
    {
        /// <summary>
        /// Created per wrapper instance when the field is initialized and returned by RawScheduler.
        /// </summary>
        private IScheduler rawScheduler = (new SimpleSayakaFactory()).CreateScheduler();
        protected override IScheduler RawScheduler => rawScheduler;
    }
    #endregion

}
