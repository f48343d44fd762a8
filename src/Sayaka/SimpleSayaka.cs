/*
 * Converts the base-class model of resources, skills, activities, constraints and activity
 * requirements into engine chain objects, runs a SimpleScheduler over them and writes the analysis
 * and scheduling results back onto the base objects. Run fixes the order: it builds the scheduling
 * span, reads the model into the chain lists, checks errors, picks a scheduler variant, does a
 * loop check, sets activity directions, loads the scheduler, analyzes, and then schedules or
 * throws on a loop. Decimal quantities travel to the engine as integers scaled by
 * ResourceMultiplier. The cost queries read the resources' workability left after a run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka;
using ZalriTra.Kamui.Sayaka.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;
using Models = ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Simple.Sayaka{
    public class SimpleSayaka : SayakaBase
    {
        /// <summary>
        /// Engine-side chain lists, replaced by ReadFromInterface on each Run; every later step
        /// reads these rather than the base-class collections.
        /// </summary>
        private IList<SimpleSayakaActivity> KamuiActivities { get; set; } = new List<SimpleSayakaActivity>();
        private IList<SimpleSayakaConstraint> KamuiConstraints { get; set; } = new List<SimpleSayakaConstraint>();
        private IList<SimpleSayakaResource> KamuiResources { get; set; } = new List<SimpleSayakaResource>();
        private IList<SimpleSayakaSkill> KamuiSkills { get; set; } = new List<SimpleSayakaSkill>();
        /// <summary>
        /// Maps each base resource to its chain resource, built in ReadFromInterface; ToDictionary
        /// throws if two chain resources share a base resource.
        /// </summary>
        private IDictionary<IResource, SimpleSayakaResource> resourceChainDictionary;
        /// <summary>
        /// Decimal quantities are stored as integers scaled by this factor, so 1.5 becomes 15000
        /// and 15000 reads back as 1.5.
        /// </summary>
        public static readonly decimal ResourceMultiplier = 10000M;

        /// <summary>
        /// Replaced on every Run by SetKamuiScheduler, so it only holds the variant chosen for the
        /// latest run.
        /// </summary>
        protected SimpleScheduler Kamui { get; private set; }
        private SimpleSayakaContinuousCalendarResource ContinuousCalendar { get; set; }
        private IDictionary<ICalendar, SimpleSayakaResource> CalendarDictionary { get; set; }
        public override ResultCode Run(ScheduleDirection scheduleDirection, LimitPattern limitPattern, AlternativeMethod alternativeMethod,
            DateTime start, DateTime finish, TimeSpan timeUnit, DateTime timeNow,
            Comparison<IActivityPrioritization> comparison = null, DateTime? equalizeStart = null, DateTime? equalizeFinish = null,
            bool secure = false, bool stretchDelay = true)
        {
            // The span must exist first, because the continuous calendar and ReadFromInterface
            // both read SchedulingSpan.TimeRange.
            SchedulingSpan = new SchedulingSpan(start, finish, timeUnit, timeNow);
            ContinuousCalendar = new SimpleSayakaContinuousCalendarResource(SchedulingSpan.TimeRange);
            ReadFromInterface(limitPattern, alternativeMethod, scheduleDirection);
            // CheckErrors needs KamuiResources and CalendarDictionary from ReadFromInterface, and
            // it may turn on SoftLogicScheduler, so it must run before SetKamuiScheduler picks the
            // variant.
            var result = CheckErrors();
            SetKamuiScheduler(SchedulingSpan.TimeRange.Length, secure, stretchDelay);
            // This first pass loads only activities and constraints to test them for loops; the
            // ResultCode it returns is merged into result.
            result |= LoopCheck(Kamui);
            // SetActivityDirection can remove constraints from KamuiConstraints, so it has to run
            // before ConvertSayakaDataToKamui copies them into the scheduler.
            SetActivityDirection(scheduleDirection, limitPattern);
            ConvertSayakaDataToKamui(Kamui);
            Kamui.AlternativeGroupDictionary = GenerateAlternateGroupDictionary();
            // Second loop check, now on the fully loaded scheduler; the false branch writes the
            // analysis back and then throws.
            if (Kamui.LoopCheck())
            {
                // Analysis starts from the index of timeNow within the time range.
                Kamui.Analyze(SchedulingSpan.TimeRange.ConvDate2Index(timeNow));
                if (comparison == null)
                {
                    // Without a caller comparison, activities are ordered by ascending Priority.
                    comparison = (x, y) =>
                    {
                        return x.Priority.CompareTo(y.Priority);
                    };
                }
                try
                {
                    // The static time span is set before any SimpleActivityPrioritization is
                    // created by the comparison below.
                    SimpleActivityPrioritization.SetTimeSpan(timeUnit);
                    // Adapts the caller's comparison on IActivityPrioritization to the engine's
                    // analyzed activities by wrapping each one together with the time range.
                    Comparison<SimpleAnalyzedActivity> simpleComparison = (x, y) =>
                    {
                        return comparison(new SimpleActivityPrioritization(x, SchedulingSpan.TimeRange), new SimpleActivityPrioritization(y, SchedulingSpan.TimeRange));
                    };
                    // The equalize window defaults to the span from timeNow to finish when either
                    // bound is not given.
                    Kamui.Schedule(simpleComparison, SchedulingSpan.TimeRange.ConvDate2Index(equalizeStart ?? timeNow), SchedulingSpan.TimeRange.ConvDate2Index(equalizeFinish ?? finish));
                }
                catch (KamuiException ex)
                {
                    // Engine errors are translated with the chain activity and resource lists; if
                    // the handler returns, analysis and schedule results are still written below.
                    SimpleSayakaApplicationException.HandleKamuiException(ex, KamuiActivities, KamuiResources);
                }
                // Analysis results are written before SetScheduleResults, which needs each
                // activity's ActivityResult to exist already.
                SetAnalyzeResultsToActivities(Kamui.AnalyzedActivities, SchedulingSpan.TimeRange);
                result |= SetAnalyzeResultsToConstraints(Kamui.AnalyzedConstraints);
                SetScheduleResults(Kamui);
            }
            else
            {
                SetAnalyzeResultsToActivities(Kamui.AnalyzedActivities, SchedulingSpan.TimeRange);
                result |= SetAnalyzeResultsToConstraints(Kamui.AnalyzedConstraints);
                // The constraints picked here carry Loop status because
                // SetAnalyzeResultsToConstraints just wrote it; the result code computed above is
                // not returned on this path.
                throw new LoopException(Constraints.Where(con => con.ConstraintResult.Status == ConstraintStatus.Loop));
            }
            return result;
        }
        public override IEnumerable<IWCSActivity> GetSetupActivities()
        {
            if (Kamui is SimpleSetupScheduler)
            {
                // Setup activities exist only when a setup scheduler ran; each one is wrapped with
                // the current time range.
                return ((Kamui as SimpleSetupScheduler).SetupScheduledActivities).Select(ssa => new SimpleSetupResultActivity(ssa, this.SchedulingSpan.TimeRange));
            }
            return base.GetSetupActivities();
        }

        /// <summary>
        /// Precedence is a setup manager first, then soft logic, then the plain scheduler; a
        /// LicenseException from any constructor is rethrown as LicenseNotFoundException with the
        /// original as its inner exception.
        /// </summary>
        protected void SetKamuiScheduler(int length, bool secure, bool stretchDelay)
        {
            try
            {
                if (SetupManager != null)
                {
                    // For Setup Manager, Use Setup Scheduler
                    Kamui = new SimpleSetupScheduler(length, stretchDelay, BuildSetupManager(), this.LicenseKey, this.ProtectKey);
                }
                else if (SoftLogicScheduler)
                {
                    Kamui = new SimpleSoftLogicScheduler(length, secure, stretchDelay, this.LicenseKey, this.ProtectKey);
                }
                else
                {
                    Kamui = new SimpleScheduler(length, stretchDelay, this.LicenseKey, this.ProtectKey);
                }
            }
            catch (LicenseException e)
            {
                throw new LicenseNotFoundException(e.Message, e);
            }
        }


        // for resources data set/get
        internal static int GetSimpleQuantity(decimal sourceQuantity)
        {
            // Clamps values above int.MaxValue / 10000, about 214748.3647, to int.MaxValue instead
            // of overflowing.
            if (sourceQuantity > int.MaxValue / ResourceMultiplier)
            {
                return int.MaxValue;
            }
            else
            {
                // Convert.ToInt32 rounds half to even, so 0.00005 scales to 0.5 and becomes 0.
                return Convert.ToInt32(sourceQuantity * ResourceMultiplier);
            }
        }
        internal static decimal GetSourceQuantity(int simpleQuantity)
        {
            return (decimal)simpleQuantity / ResourceMultiplier;
        }
        /// <summary>
        /// The order matters: skills and calendars look up resources, activities need the calendar
        /// map, constraints and requirements need the activity map, and compulsory dates are
        /// checked last; every ToDictionary here throws on duplicate keys.
        /// </summary>
        private void ReadFromInterface(LimitPattern limitPattern, AlternativeMethod alternativeMethod, ScheduleDirection scheduleDirection)
        {
            KamuiResources = SimpleSayakaResource.GetSayakaResources(Resources, Calendars, this, this.ContinuousCalendar);
            resourceChainDictionary = KamuiResources.Where(res => res.BaseResource != null).ToDictionary(res => res.BaseResource);
            KamuiSkills = SimpleSayakaSkill.GetSkillChains(Skills, resourceChainDictionary, alternativeMethod);
            CalendarDictionary = KamuiResources.Where(res => res.ResType == ResourceType.Calendar && res.Calendar != null).ToDictionary(res => res.Calendar);
            KamuiActivities = SimpleSayakaActivity.GetActivityChains(Activities, CalendarDictionary, KamuiResources, this.SchedulingSpan.TimeRange, limitPattern, alternativeMethod, scheduleDirection, this.ContinuousCalendar);
            var activityDictionary = KamuiActivities.ToDictionary(act => act.BaseActivity);
            KamuiConstraints = SimpleSayakaConstraint.GetConstraintChains(Constraints, activityDictionary, CalendarDictionary, SchedulingSpan.TimeRange);
            SimpleSayakaActivityRequirement.SetActivityRequirementChainsToActivityChains(ActivityRequirements, activityDictionary, resourceChainDictionary, this);
            SimpleSayakaActivity.CheckCompulsoryDateErrors(KamuiActivities);
        }
        /// <summary>
        /// When the scheduler's LoopCheck returns true, stale activity results are cleared and the
        /// scheduler is emptied before ConvertSayakaDataToKamui reloads it; otherwise the analysis
        /// so far is written back. It always returns Success.
        /// </summary>
        private ResultCode LoopCheck(SimpleScheduler scheduler)
        {
            scheduler.SetActivities(new List<SimpleActivity>(KamuiActivities));
            scheduler.SetConstraints(new List<SimpleConstraint>(KamuiConstraints));
            if (scheduler.LoopCheck())
            {
                foreach (var act in KamuiActivities)
                {
                    act.ActivityResult = null;
                }
                scheduler.SetActivities(new SimpleActivity[0]);
                scheduler.SetConstraints(new SimpleConstraint[0]);
            }
            else
            {
                SetAnalyzeResultsToActivities(scheduler.AnalyzedActivities, SchedulingSpan.TimeRange);
                SetAnalyzeResultsToConstraints(scheduler.AnalyzedConstraints);
            }
            return ResultCode.Success;
        }

        /// <summary>
        /// Every chain activity gets a new result, which replaces any earlier one; analysis data is
        /// filled in only for activities the engine analyzed, and the result is then shared with
        /// the base activity.
        /// </summary>
        private void SetAnalyzeResultsToActivities(IEnumerable<SimpleAnalyzedActivity> analyzedActivities, TimeRange timeRange)
        {
            var analyzedDictionary = analyzedActivities.ToDictionary(act => act.BaseActivity);
            foreach (var act in KamuiActivities)
            {
                act.ActivityResult = new SimpleActivityResult();
                SimpleAnalyzedActivity analyzedAct;
                if (analyzedDictionary.TryGetValue(act, out analyzedAct))
                {
                    act.ActivityResult.SetAnalysisResults(analyzedAct, timeRange);
                }
            }
            foreach (var act in KamuiActivities.Where(act => act.ActivityResult != null && act.BaseActivity != null))
            {
                act.BaseActivity.ActivityResult = act.ActivityResult;
            }
        }
        private ResultCode SetAnalyzeResultsToConstraints(IEnumerable<SimpleAnalyzedConstraint> analysedConstraints)
        {
            var loop = false;
            // Keyed by chain constraint; constraints without a base constraint or missing from the
            // analysis keep their previous result.
            var analyzedDictionary = analysedConstraints.ToDictionary(cons => cons.BaseConstraint);
            foreach (var cons in KamuiConstraints.Where(con => con.BaseConstraint != null))
            {
                SimpleAnalyzedConstraint analyzedCons;
                if (analyzedDictionary.TryGetValue(cons, out analyzedCons))
                {
                    cons.BaseConstraint.ConstraintResult = new ConstraintResult(analyzedCons.Status);
                    if (analyzedCons.Status == ConstraintStatus.Loop)
                    {
                        loop = true;
                    }
                }
            }
            // Only Loop statuses raise CheckConstraintLoops. Other statuses are written back
            // without affecting the result code.
            if (loop) return ResultCode.CheckConstraintLoops;
            return ResultCode.Success;
        }
        /// <summary>
        /// Under ForwardFull, a constraint from a forward activity to a backward one is marked
        /// SuccessorInvalid and dropped; ToList is needed because the loop removes from the list it
        /// walks. Under the partial directions, each bottleneck activity pushes directions outward
        /// through its constraints.
        /// </summary>
        private void SetActivityDirection(ScheduleDirection scheduleDirection, LimitPattern limitPattern)
        {
            if (scheduleDirection == ScheduleDirection.ForwardFull)
            {
                foreach (var cons in KamuiConstraints.Where(cons => cons.PrecedingActivity.Direction == Direction.Forward && cons.SucceedingActivity.Direction == Direction.Backward).ToList())
                {
                    cons.BaseConstraint.ConstraintResult = new ConstraintResult(ConstraintStatus.SuccessorInvalid);
                    KamuiConstraints.Remove(cons);
                }
            }
            if (scheduleDirection == ScheduleDirection.ForwardPartial || scheduleDirection == ScheduleDirection.BackwardPartial)
            {
                // Groups constraints by preceding activity, and below by succeeding activity, so
                // each bottleneck finds its neighbours directly.
                var activitiesToSucceedingConstraints = KamuiConstraints.ToLookup(con => con.PrecedingActivity).ToDictionary(grp => grp.Key);
                var activitiesToPrecedingConstraints = KamuiConstraints.ToLookup(con => con.SucceedingActivity).ToDictionary(grp => grp.Key);
                foreach (var act in KamuiActivities.Where(act => act.IsBottleneck))
                {
                    act.SetForwardToSucceeders(activitiesToSucceedingConstraints, limitPattern);
                    act.SetBackwardToPreceders(activitiesToPrecedingConstraints, limitPattern);
                }
            }
        }
        /// <summary>
        /// For each alternate group of skill requirements, the allowed resources are the
        /// intersection of the alternatives of every distinct skill in the group. For example,
        /// skills with alternatives {R1, R2, R3} and {R2, R3} leave {R2, R3}.
        /// </summary>
        private IDictionary<object, SimpleAlternativeGroupCriteria> GenerateAlternateGroupDictionary()
        {
            if (this.ActivityRequirements != null)
            {
                // Only requirements on skill resources that belong to an alternate
                // group take part.
                var actReqs = this.ActivityRequirements.Where(req => req.AlternateGroup != null && (req.Resource.ResType == Models.ResType.Skill || req.Resource.ResType == Models.ResType.EqualizedSkill));
                if (actReqs.Any())
                {
                    var altGroups = actReqs.ToLookup(req => req.AlternateGroup);
                    // Keyed by each skill's equivalent resource; duplicates throw, and a
                    // requirement resource with no skill is skipped in the intersection.
                    var resSkill = (this.Skills ?? Enumerable.Empty<ISkill>()).ToDictionary(skl => skl.EquivalentResource);
                    Dictionary<object, SimpleAlternativeGroupCriteria> criteriaDictionary = new Dictionary<object, SimpleAlternativeGroupCriteria>();
                    foreach (var group in altGroups)
                    {
                        var workResources = group.Select(req => req.Resource).Distinct();
                        IEnumerable<IResource> validResources = null;
                        foreach (var res in workResources)
                        {
                            ISkill skill;
                            if (resSkill.TryGetValue(res, out skill))
                            {
                                var altResources = skill.Alternatives.Select(alt => alt.Resource);
                                if (validResources == null)
                                {
                                    validResources = altResources;
                                }
                                else
                                {
                                    validResources = validResources.Intersect(altResources);
                                }
                            }
                        }
                        // Base resources are mapped back to their engine resources through
                        // resourceChainDictionary. A group where no resource has a skill has no
                        // alternatives.
                        criteriaDictionary.Add(group.Key, new SimpleAlternativeGroupCriteria((validResources ?? Enumerable.Empty<IResource>()).Select(res => (SimpleResource)this.resourceChainDictionary[res]).ToList()));
                    }
                    return criteriaDictionary;
                }
            }
            return new Dictionary<object, SimpleAlternativeGroupCriteria>();
        }
        /// <summary>
        /// Each list is copied, so later changes to the chain lists do not reach the scheduler.
        /// </summary>
        private void ConvertSayakaDataToKamui(SimpleScheduler scheduler)
        {
            scheduler.SetResources(new List<SimpleResource>(KamuiResources));
            scheduler.SetActivities(new List<SimpleActivity>(KamuiActivities));
            scheduler.SetConstraints(new List<SimpleConstraint>(KamuiConstraints));
            scheduler.SetSkills(new List<SimpleSkill>(KamuiSkills));
        }
        /// <summary>
        /// The engine calls this back with the preceding activity, the succeeding activity and the
        /// resource; it returns null unless all three are chain objects and the setup manager
        /// returns a setup for their base objects.
        /// </summary>
        private SimpleSetupManager BuildSetupManager()
        {
            return new SimpleSetupManager((p, s, r) =>
            {
                if ((p is SimpleSayakaActivity) && (s is SimpleSayakaActivity) && (r is SimpleSayakaResource))
                {
                    var setupActivity = this.SetupManager.GetSetup((p as SimpleSayakaActivity).BaseActivity, (s as SimpleSayakaActivity).BaseActivity, (r as SimpleSayakaResource).BaseResource);
                    if (setupActivity != null)
                    {
                        // The setup duration is converted from a TimeSpan into time units of the
                        // range, and its requirements are mapped onto chain resources.
                        var duration = this.SchedulingSpan.TimeRange.TimeSpan2TimeUnits(setupActivity.Duration);
                        var sayakaRequirements = setupActivity.Requirements.Select(req => new SimpleSayakaActivityRequirement(resourceChainDictionary[req.Resource], req, null, this.SchedulingSpan.TimeRange));
                        var newSetupActivity = new SimpleSayakaSetupActivity(duration, p.ToString() + ":" + s.ToString())
                        {
                            Requirements = new List<SimpleRequirement>(sayakaRequirements.Select(req => new SimpleRequirement(req)))
                        };
                        SimpleSayakaResource res;
                        // The setup activity is tied to the calendar resource for its calendar
                        // only if that calendar is in CalendarDictionary; otherwise it gets no
                        // calendar requirement.
                        if (setupActivity.Calendar != null && CalendarDictionary.TryGetValue(setupActivity.Calendar, out res))
                        {
                            newSetupActivity.Requirements.Add(new SimpleRequirement(res, RequirementProfile.Line, Breakability.Both, 1, 0, null, null, int.MaxValue));
                        }
                        return newSetupActivity;
                    }
                }
                return null;
            });
        }
        private void SetScheduleResults(SimpleScheduler scheduler)
        {
            // The two BaseActivity steps lead from the scheduled activity back to the chain
            // activity used as the key.
            var schedulerDictionary = scheduler.ScheduledActivities.ToDictionary(act => act.BaseActivity.BaseActivity);
            foreach (var act in KamuiActivities)
            {
                SimpleScheduledActivity scheduledAct;
                if (schedulerDictionary.TryGetValue(act, out scheduledAct))
                {
                    // This relies on ActivityResult having been set by
                    // SetAnalyzeResultsToActivities earlier in Run.
                    act.ActivityResult.SetSchedulingResults(scheduledAct, this);
                }
            }
        }
        /// <summary>
        /// Any constraint with a MaxDuration switches on the soft-logic scheduler, and any
        /// constraint whose Duration exceeds its MaxDuration throws; the other checks only add
        /// flags to the result.
        /// </summary>
        protected ResultCode CheckErrors()
        {
            ResultCode result = ResultCode.Success;
            if (this.Constraints != null)
            {
                if (this.Constraints.Any(con => con.MaxDuration != null))
                {
                    this.SoftLogicScheduler = true;
                    var errors = this.Constraints.Where(con => con.Duration > con.MaxDuration);
                    if (errors.Any())
                    {
                        throw new MaximumConstraintDurationException(errors);
                    }
                }
            }
            if (this.Constraints != null && this.Constraints.Any(con => con.ConstraintResult.Status == ConstraintStatus.Loop))
                result |= ResultCode.CheckConstraintLoops;
            // A non-calendar resource with neither availabilities nor a calendar is flagged.
            if (this.KamuiResources.Any(res => res.Availabilities == null && res.Calendar == null && res.ResType != ResourceType.Calendar))
                result |= ResultCode.ResourcesHaveError;
            // An activity whose StartLimit calendar has no calendar resource in CalendarDictionary
            // is flagged.
            if (this.Activities != null && this.Activities.Any(act => act.StartLimit != null && !CalendarDictionary.ContainsKey(act.StartLimit)))
                result |= ResultCode.ActivitiesHaveError;
            return result;
        }

        /// <summary>
        /// Returns the Total Remaining Cost
        /// </summary>
        public override decimal GetTotalRemainingCost()
        {
            // Sums, over Normal and Space resources, the workability quantity left after
            // scheduling, scaled back to decimal and multiplied by the resource cost.
            return KamuiResources.Where(res => (res.ResType == ResourceType.Normal || res.ResType == ResourceType.Space) && res.Workability != null)
                .Sum(res => GetSourceQuantity(res.Workability.GetQtySum(null)) * res.Cost);
        }
        /// <summary>
        /// Returns the Total Cost of Load
        /// </summary>
        public override decimal GetTotalLoadCost()
        {
            // Line requirements are charged for Dur time units or, when Dur is null, for the
            // activity duration minus Leadr; other profiles count once. For example, Qty 20000,
            // duration 10 and Leadr 2 give 2 × 8 × cost.
            return KamuiActivities.Sum(act => act.Requirements.Where(req => req.Resource.ResType == ResourceType.Normal || req.Resource.ResType == ResourceType.Space)
                .Sum(req => GetSourceQuantity(req.Qty) * (req.ProType == RequirementProfile.Line ? (decimal)(req.Dur ?? (act.Duration - req.Leadr)) : 1m) * req.Resource.Cost));
        }
        /// <summary>
        /// Returns the Total Overload Cost 
        /// </summary>
        public override decimal GetTotalOverloadCost()
        {
            // Only negative workability quantities count as overload; the sum is negated so
            // overload cost comes out positive.
            return KamuiResources.Where(res => (res.ResType == ResourceType.Normal || res.ResType == ResourceType.Space) && res.Workability != null)
                .Sum(res => -GetSourceQuantity(res.Workability.GetQtySum(qty => Math.Min(0, qty))) * res.Cost);
        }
        /// <summary>
        /// Returns the Maximum Overload Cost of a Single Resource
        /// </summary>
        public override decimal GetMaxOverloadCost()
        {
            // Only Normal resources are compared here, unlike the totals, and an empty set returns
            // 0 because Max would throw on an empty sequence.
            var resources = KamuiResources.Where(res => res.ResType == ResourceType.Normal && res.Workability != null);
            if (!resources.Any()) return 0;
            // GetQtyMin over the negative parts picks each resource's deepest overload, and the
            // largest cost among the resources is returned.
            return resources.Max(res => -GetSourceQuantity(res.Workability.GetQtyMin(qty => Math.Min(0, qty))) * res.Cost);
        }
    }
}
