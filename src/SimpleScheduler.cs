/*
 * Builds a precedence network of activities and constraints, checks it for dangling links and
 * cycles, computes early and late dates and floats, and then schedules the activities one by one
 * in a computed priority order. Inputs arrive through the Set methods. LoopCheck must run next to
 * create the analysed activities and constraints, Analyze then links them and runs the time
 * passes, and Schedule builds the scheduled copies and places them. Each stage reads lists that
 * the previous stage stored on the instance, so calling the stages out of order meets null or
 * stale lists. Virtual factory and ordering methods let derived schedulers swap in their own
 * activities, constraints and numbering.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.License;


namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// State lives in instance properties that successive stages fill in; only the license is
    /// static and so shared by all instances.
    /// </summary>
    public class SimpleScheduler
    {
        /// <summary>
        /// Runs the forward pass before the backward pass and is virtual so a derived scheduler can
        /// add steps; both passes read the constraint links made by SetActivitiesToConstraints.
        /// </summary>
        protected virtual void TimeAnalysis()
        {
            ForwardPass();
            BackwardPass();
        }

        // Forward pass to determine early start and early finish.

        protected void ForwardPass()
        {
            // Holds the base activities whose early dates are set; an activity becomes ready once
            // every preceding activity of its constraints is in this set.
            HashSet<SimpleActivity> alreadyDone = new HashSet<SimpleActivity>();
            bool loop;
            // Sweeps repeat until one sets nothing, and the lazy Where filter lets an activity
            // made ready earlier in a sweep be handled later in the same sweep. For A before B,
            // listed as [B, A]: sweep one skips B and sets A, sweep two sets B, and sweep three
            // finds nothing and stops. An activity whose predecessors never all finish is skipped
            // every time and gets no early dates.
            do
            {
                loop = false;
                foreach (SimpleAnalyzedActivity analyzed in AnalyzedActivities.Where(act => !alreadyDone.Contains(act.BaseActivity)))
                {
                    // A null constraint list means the activity has no predecessors, so it is
                    // ready at once.
                    if (analyzed.PrecedingConstraints != null)
                    {
                        if (!analyzed.PrecedingConstraints.All(cons => alreadyDone.Contains(cons.BaseConstraint.PrecedingActivity)))
                        {
                            continue;
                        }
                    }
                    analyzed.SetEarlyDates(this);
                    analyzed.PropagateEarlyDates(this, false);
                    // The activity joins the done set only after its dates are set and propagated,
                    // so no successor becomes ready before that.
                    alreadyDone.Add(analyzed.BaseActivity);
                    loop = true;
                }
            }
            while (loop);
        }

        // Backward pass to determine late start and late finish.

        protected void BackwardPass()
        {
            HashSet<SimpleActivity> alreadyDone = new HashSet<SimpleActivity>();
            bool loop;
            // Mirrors the forward pass: an activity is ready once every succeeding activity of its
            // constraints has late dates, so the sweeps work from the end of the network
            // backwards.
            do
            {
                loop = false;
                foreach (SimpleAnalyzedActivity analyzed in AnalyzedActivities.Where(act => !alreadyDone.Contains(act.BaseActivity)))
                {
                    if (analyzed.SucceedingConstraints != null)
                    {
                        if (!analyzed.SucceedingConstraints.All(cons => alreadyDone.Contains(cons.BaseConstraint.SucceedingActivity)))
                        {
                            continue;
                        }
                    }
                    analyzed.SetLateDates(this);
                    analyzed.PropagateLateDates(this, false);
                    alreadyDone.Add(analyzed.BaseActivity);
                    loop = true;
                }
            }
            while (loop);
        }

        /// <summary>
        /// Sets each analysed activity's float; Analyze calls this only after both passes have run.
        /// </summary>
        protected void SetFloats()
        {
            foreach (SimpleAnalyzedActivity act in this.AnalyzedActivities)
            {
                act.SetFloat(this);
            }
        }

        /// <summary>
        /// Connects each analysed constraint to its analysed activities in both directions.
        /// Dangling constraints have a null or unknown end and are skipped. A constraint whose
        /// preceding activity was not analysed is still attached to its successor, but gets no
        /// predecessor and no decisive link.
        /// </summary>
        protected void SetActivitiesToConstraints()
        {
            // Keyed by base activity, so ToDictionary throws if two analysed activities share one.
            Dictionary<SimpleActivity, SimpleAnalyzedActivity> baseDictionary =
                AnalyzedActivities.ToDictionary(aa => aa.BaseActivity);

            // The order given by SortedAnalyzedConstraints fixes the order in which constraints
            // are added to each activity's lists.
            foreach (var cons in this.SortedAnalyzedConstraints())
            {
                SimpleAnalyzedActivity analyzed;
                if (cons.BaseConstraint.SucceedingActivity != null && 
                    cons.BaseConstraint.PrecedingActivity != null && 
                    baseDictionary.TryGetValue(cons.BaseConstraint.SucceedingActivity, out analyzed))
                {
                    cons.SucceedingActivity = analyzed;
                    analyzed.AddPrecedingConstraint(cons);
                    SimpleAnalyzedActivity precedingAnalyzed;
                    if (baseDictionary.TryGetValue(cons.BaseConstraint.PrecedingActivity, out precedingAnalyzed))
                    {
                        cons.PrecedingActivity = precedingAnalyzed;
                        precedingAnalyzed.AddSucceedingConstraint(cons);
                        // Decisive links are recorded only when both ends are analysed.
                        SetDecisiveActivity(cons);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored list itself, unsorted; an override can change the order in which
        /// constraints are attached.
        /// </summary>
        internal virtual IList<SimpleAnalyzedConstraint> SortedAnalyzedConstraints()
        {
            return this.AnalyzedConstraints;
        }

        /// <summary>
        /// A Forward constraint makes the predecessor decisive for the successor, and a Backward
        /// one the reverse; any other direction adds no link. Decisive activities are later
        /// numbered before the activity that depends on them.
        /// </summary>
        internal virtual void SetDecisiveActivity(SimpleAnalyzedConstraint constraint)
        {
            if (constraint.Direction == Direction.Forward)
            {
                constraint.SucceedingActivity.AddDecisiveActivity(constraint.PrecedingActivity);
            }
            else if (constraint.Direction == Direction.Backward)
            {
                constraint.PrecedingActivity.AddDecisiveActivity(constraint.SucceedingActivity);
            }
        }

        // Internal scheduler functions.

        internal IList<SimpleResource> Resources { get; private set; }
        /// <summary>
        /// Private, unlike the other inputs; it is read by LoopCheck and by the split license check
        /// in Schedule.
        /// </summary>
        private IList<SimpleActivity> Activities { get; set; }

        internal IList<SimpleAnalyzedActivity> AnalyzedActivities { get; private set; }
        internal IList<SimpleScheduledActivity> ScheduledActivities { get; private set; }
        /// <summary>
        /// Null in this class; an override can supply extra scheduled activities.
        /// </summary>
        internal virtual IList<SimpleScheduledActivity> SetupScheduledActivities { get { return null; } }

        internal IList<SimpleConstraint> Constraints { get; private set; }
        internal IList<SimpleAnalyzedConstraint> AnalyzedConstraints { get; private set; }
        internal IList<SimpleScheduledConstraint> ScheduledConstraints { get; private set; }

        internal IList<SimpleSkill> Skills { get; private set; }

        /// <summary>
        /// Set by Analyze and used as the default start of the equalized window.
        /// </summary>
        internal int Timenow { get; private set; }
        /// <summary>
        /// Horizon length handed to scheduled activities, scheduled constraints and new consumable
        /// workabilities; the default equalized finish is one less than this value.
        /// </summary>
        internal int Length { get; }

        internal int EqualizedStart { get; private set; }
        internal int EqualizedFinish { get; private set; }

        internal IDictionary<SimpleResource, SimpleSkill> SkillDictionary { get; private set; }
        internal IDictionary<object, SimpleAlternativeGroupCriteria> AlternativeGroupDictionary { get; set; }

        /// <summary>
        /// Chooses the stretch-delay constraint type in CreateEmptyScheduledNetwork.
        /// </summary>
        internal bool StretchDelay { get; }

        /// <summary>
        /// Because the field is static, the license is created and checked only while no instance
        /// has created it yet; later instances reuse it.
        /// </summary>
        static private KamuiLicense License;

        /// <summary>
        /// Stores the length and stretch flag. If no license exists yet, it builds one from the
        /// keys, initialises it, records the invocation and throws LicenseException when the
        /// license reports no valid license.
        /// </summary>
        internal SimpleScheduler(int length, bool stretchDelay, String licenseKey = null, string protectKey = null)
        {
            this.Length = length;
            this.StretchDelay = stretchDelay;
            if (License == null)
            {
                License = new KamuiLicense(licenseKey, protectKey);
                License.Initialize(false, false);
                License.UpdateLastInvocation();
                if (!License.HasValidLicense())
                {
                    throw new LicenseException();
                }
            }
        }

        /// <summary>
        /// Must follow LoopCheck, whose lists it links; the passes read those links, and floats are
        /// set only after both passes.
        /// </summary>
        internal void Analyze(int timenow)
        {
            this.Timenow = timenow;
            this.SetActivitiesToConstraints();
            this.TimeAnalysis();
            this.SetFloats();
        }

        internal void SetSchedulingOrders(Comparison<SimpleAnalyzedActivity> comparison)
        {
            // This first numbering, by text form, gives a stable tie-break: when the comparison
            // returns equal, the lower number sorts first.
            List<SimpleAnalyzedActivity> actList =
                this.AnalyzedActivities.OrderBy(ana => ana.ToString()).ToList();
            int counter = 0;
            actList.ForEach(analyzed => analyzed.SetScheduleOrder(++counter));
            
            if (comparison == null)
            {
                // The default ranks activities with lower total float first.
                comparison = (x, y) => x.TotalFloat.CompareTo(y.TotalFloat);
            }
            Comparison<SimpleAnalyzedActivity> ordering = (x, y) =>
            {
                int cmp = comparison(x, y);
                return cmp != 0 ? cmp : x.ScheduleOrder.CompareTo(y.ScheduleOrder);
            };
            actList.Sort(ordering);
            
            // Numbers are reset so that 0 means not yet placed; fixed activities then take the
            // first numbers, in sorted order.
            actList.ForEach(analyzed => analyzed.SetScheduleOrder(0));
            counter = 0;
            actList.Where(analyzed => analyzed.Fixed).ToList().ForEach(analyzed => analyzed.SetScheduleOrder(++counter));
            // Every other activity is numbered after its decisive activities, depth first. For
            // example, A with float 0 depends on decisive B with float 5, so the sorted list is
            // [A, B]. Visiting A numbers B first, so after two fixed activities B gets 3 and A
            // gets 4, and the later visit to B does nothing.
            foreach (SimpleAnalyzedActivity analyzed in actList)
            {
                counter = this.SetSchedulingOrderAfterDecisives(analyzed, counter, ordering);
            }
        }

        /// <summary>
        /// Skips an activity that already has a number. Otherwise it numbers the activity's
        /// decisive activities first, in comparison order, then the activity itself, and returns
        /// the last number used.
        /// </summary>
        internal virtual int SetSchedulingOrderAfterDecisives(
            SimpleAnalyzedActivity analyzed, int counter, Comparison<SimpleAnalyzedActivity> comparison)
        {
            if (analyzed.ScheduleOrder == 0)
            {
                if (analyzed.DecisiveActivities != null)
                {
                    // Sorts the activity's own decisive list in place.
                    analyzed.DecisiveActivities.Sort(comparison);
                    foreach (var dec in analyzed.DecisiveActivities)
                    {
                        counter = SetSchedulingOrderAfterDecisives(dec, counter, comparison);
                    }
                }
                counter = this.SetSchedulingOrder(analyzed, counter, comparison);
            }
            return counter;
        }
        
        /// <summary>
        /// Hook that assigns the next number; an override can number extra activities here.
        /// </summary>
        internal virtual int SetSchedulingOrder(
            SimpleAnalyzedActivity analyzed, int counter, Comparison<SimpleAnalyzedActivity> comparison)
        {
            analyzed.SetScheduleOrder(++counter);
            return counter;
        }

        internal bool Schedule(
            Comparison<SimpleAnalyzedActivity> comparison = null, int? equalizeStart = null, int? equalizeFinish = null)
        {
            // Each license option is checked against the input that needs it, and an unlicensed
            // option in use throws LicenseOptionException before any scheduler state changes.
            if (!License.IsSkillsScheduleLicensed())
            {
                if (this.Resources.Any(res => res.ResType == ResourceType.Skill || res.ResType == ResourceType.EqualizedSkill))
                {
                    throw new LicenseOptionException(LicenseOption.SKILL);
                }
            }
            if (!License.IsWorkContentsScheduleLicensed())
            {
                if (this.Resources.Any(res => res.ResType == ResourceType.WorkContents))
                {
                    throw new LicenseOptionException(LicenseOption.WORK_CONTENTS);
                }
            }
            if (!License.IsSoftLogicLicensed())
            {
                // A maximum duration on any constraint counts as soft logic.
                if (this.Constraints.Any(con => con.MaxDuration.HasValue))
                {
                    throw new LicenseOptionException(LicenseOption.SOFT_LOGIC);
                }
            }
            if (!License.IsSplitLicensed())
            {
                // More than one split on any activity needs the split option.
                if (this.Activities.Any(act => act.MaximumSplits > 1))
                {
                    throw new LicenseOptionException(LicenseOption.SPLIT);
                }
            }
            this.EqualizedStart = equalizeStart ?? Timenow;
            // The finish is stored as the last included slot: with Length 100 and no argument it
            // is 99, and an equalizeFinish of 50 gives 49.
            this.EqualizedFinish = (equalizeFinish ?? Length) - 1;
            // Scheduling numbers are set first, the scheduled network is built from the analysed
            // links, and the skill map and added consumables exist before any activity is placed.
            this.SetSchedulingOrders(comparison);
            this.CreateEmptyScheduledNetwork();
            this.SkillDictionary = this.Skills == null? 
                new Dictionary<SimpleResource, SimpleSkill>() : this.Skills.ToDictionary(skill => skill.EquivalentResource);
            this.CreateConsumableResourcesForEqualizedSkills();
            // BaseActivity here is the analysed activity, so activities are placed one at a time
            // in ascending schedule number.
            foreach (var scheduled in this.ScheduledActivities.OrderBy(aa => aa.BaseActivity.ScheduleOrder))
            {
                scheduled.Schedule(this);
            }
            // Only constraints with Normal status get the duration consistency step after
            // placement.
            foreach (var cons in this.ScheduledConstraints.Where(con => con.BaseConstraint.Status == ConstraintStatus.Normal))
            {
                cons.SetDurationConsistency();
            }
            // Returns true whenever it completes; failures surface as exceptions.
            return true;
        }

        /// <summary>
        /// For equalized skills, gives each alternative resource that lacks one a consumable
        /// total-load resource with the same cost and a workability over Length, and appends it to
        /// Resources. The null check keeps a resource shared by several skills from getting a
        /// second one.
        /// </summary>
        private void CreateConsumableResourcesForEqualizedSkills()
        {
            if (this.Skills != null)
            {
                foreach (SimpleSkill skill in this.Skills.Where(
                    skl => skl.EquivalentResource.ResType == ResourceType.EqualizedSkill))
                {
                    foreach (SimpleAlternativeResource alt in skill.Alternatives.Where(
                        alt => alt.Resource.TotalLoadResource == null))
                    {
                        alt.Resource.TotalLoadResource = new SimpleResource(
                            ResourceType.Consumable, alt.Resource.Cost, new SimpleWorkability(Length));
                        this.Resources.Add(alt.Resource.TotalLoadResource);
                    }
                }
            }
        }

        private void CreateEmptyScheduledNetwork()
        {
            // Creates one scheduled activity per analysed one through the overridable factory.
            this.ScheduledActivities = AnalyzedActivities.Select(
                aa => NewScheduledActivity(aa)).ToList();

            Dictionary<SimpleActivity, SimpleScheduledActivity> baseDictionary =
                this.ScheduledActivities.ToDictionary(sa => sa.BaseActivity.BaseActivity);
            this.ScheduledConstraints = new List<SimpleScheduledConstraint>();
            // Each constraint is built once, from its preceding activity's succeeding list, then
            // added to both ends and to ScheduledConstraints. Only constraints linked by
            // SetActivitiesToConstraints appear here, and both their ends were analysed, so the
            // successor lookup finds an entry.
            foreach (SimpleScheduledActivity sca in
                this.ScheduledActivities.Where(sca => sca.BaseActivity.SucceedingConstraints != null))
            {
                foreach (SimpleAnalyzedConstraint succ in sca.BaseActivity.SucceedingConstraints)
                {
                    SimpleScheduledConstraint cons = this.StretchDelay ? 
                        new SimpleStretchDelayScheduledConstraint(succ, Length, sca, baseDictionary[succ.BaseConstraint.SucceedingActivity]) :
                        new SimpleScheduledConstraint(succ, Length, sca, baseDictionary[succ.BaseConstraint.SucceedingActivity]);
                    cons.SucceedingActivity.PrecedingConstraints.Add(cons);
                    this.ScheduledConstraints.Add(cons);
                    sca.SucceedingConstraints.Add(cons);
                }
            }
        }

        /// <summary>
        /// Factory hook for derived schedulers; the base version creates a plain scheduled activity
        /// sized by Length.
        /// </summary>
        internal virtual SimpleScheduledActivity NewScheduledActivity(SimpleAnalyzedActivity analyzedActivity)
        {
            return new SimpleScheduledActivity(analyzedActivity, null, Length);
        }

        /// <summary>
        /// The caller's list is stored as is, and CreateConsumableResourcesForEqualizedSkills
        /// appends to it.
        /// </summary>
        internal void SetResources(IList<SimpleResource> resources)
        {
            this.Resources = resources;
        }

        internal void SetActivities(IList<SimpleActivity> activities)
        {
            this.Activities = activities;
        }

        internal void SetConstraints(IList<SimpleConstraint> constraints)
        {
            this.Constraints = constraints;
        }

        internal void SetSkills(IList<SimpleSkill> skills)
        {
            this.Skills = skills;
        }

        /// <summary>
        /// Sorts the input into analysed activities and constraints. Walks forward from activities
        /// with no predecessors, then backward from unreached activities with no successors,
        /// consuming each constraint it crosses. Whatever constraints remain must lie on or between
        /// cycles.
        /// </summary>
        internal bool LoopCheck()
        {
            this.AnalyzedActivities = new List<SimpleAnalyzedActivity>();
            // Works on a copy, so removing dangling and consumed constraints leaves Constraints
            // intact.
            var remainingConstraints = this.Constraints == null ? 
                new List<SimpleConstraint>() : this.Constraints.ToList();
            // Dangling constraints are taken out before the librarian is built, so its
            // dictionaries never see a null end.
            this.AnalyzedConstraints = this.HandleDanglingConstraints(remainingConstraints, this.Activities);
            ConstraintLibrarian constraintLibrarian = new ConstraintLibrarian(remainingConstraints);
            if (this.Activities != null)
            {
                foreach (SimpleActivity act in
                    this.Activities.Where(a => !constraintLibrarian.GetBySucceeding(a).Any()).ToList())
                {
                    this.AddToAnalyzedActivitiesWithSuccessors(constraintLibrarian, act, false);
                }
                Dictionary<SimpleActivity, SimpleAnalyzedActivity> analyzedActivityDictionary =
                    this.AnalyzedActivities.ToDictionary(aa => aa.BaseActivity);
                // Activities the forward walk never reached lie after a cycle. Walking back from
                // those with no outgoing constraint peels them off until the cycle stops the walk.
                foreach (SimpleActivity act in
                    this.Activities.Where(a => !analyzedActivityDictionary.ContainsKey(a) && !constraintLibrarian.GetByPreceding(a).Any()).ToList())
                {
                    this.AddToAnalyzedActivitiesWithPredecessors(constraintLibrarian, act, false);
                }
            }
            // The librarian now holds only constraints among activities on or locked by cycles.
            HandleLoopConstraints(constraintLibrarian.GetAll());
            // True only when no constraint is Dangling or Loop.
            return !this.AnalyzedConstraints.Any(cons => cons.Status != ConstraintStatus.Normal);
        }

        private IList<SimpleAnalyzedConstraint> HandleDanglingConstraints(IList<SimpleConstraint> constraints, IList<SimpleActivity> activities)
        {
            var result = new List<SimpleAnalyzedConstraint>();
            // Throws when the same activity appears twice in the list.
            var activityDictionary = (activities ?? new List<SimpleActivity>()).ToDictionary(act => act);
            // A constraint is dangling when either end is null or not in the activity list, so
            // with no activity list every constraint is dangling. ToList lets the loop remove
            // items from the list it filters.
            foreach (SimpleConstraint cons in
                constraints.Where(cons =>
                    cons.PrecedingActivity == null || !activityDictionary.ContainsKey(cons.PrecedingActivity)
                    || cons.SucceedingActivity == null || !activityDictionary.ContainsKey(cons.SucceedingActivity)).ToList())
            {
                SimpleAnalyzedConstraint danglingCons = new SimpleAnalyzedConstraint(cons, ConstraintStatus.Dangling);
                result.Add(danglingCons);
                constraints.Remove(cons);
            }
            return result;
        }

        /// <summary>
        /// Marks each leftover constraint Loop and ensures both of its ends have an analysed
        /// activity created with the loop flag. Finally any listed activity still missing gets one
        /// as well, so every input activity is analysed exactly once.
        /// </summary>
        private void HandleLoopConstraints(ICollection<SimpleConstraint> loopConstraints)
        {
            foreach (SimpleConstraint remainingConstraint in loopConstraints)
            {
                if (!AnalyzedActivities.Any(a => a.BaseActivity == remainingConstraint.PrecedingActivity))
                {                   
                    SimpleAnalyzedActivity analyzed = NewAnalyzedActivity(remainingConstraint.PrecedingActivity, true);
                    AnalyzedActivities.Add(analyzed);
                }
                if (!AnalyzedActivities.Any(a => a.BaseActivity == remainingConstraint.SucceedingActivity))
                {
                    SimpleAnalyzedActivity analyzed = NewAnalyzedActivity(remainingConstraint.SucceedingActivity, true);
                    AnalyzedActivities.Add(analyzed);
                }
                SimpleAnalyzedConstraint analyzedCons = new SimpleAnalyzedConstraint(remainingConstraint, ConstraintStatus.Loop);
                AnalyzedConstraints.Add(analyzedCons);
            }
            var alreadyCreated = new HashSet<SimpleActivity>(this.AnalyzedActivities.Select(a => a.BaseActivity));
            if (this.Activities != null)
            { 
                foreach (SimpleActivity act in this.Activities.Where(a => !alreadyCreated.Contains(a)))
                {
                    var analyzed = NewAnalyzedActivity(act, true);
                    AnalyzedActivities.Add(analyzed);
                }
            }
        }

        /// <summary>
        /// Adds the activity, turns each outgoing constraint into a Normal analysed one and removes
        /// it, then recurses into a successor once its last incoming constraint is gone. Each
        /// activity is therefore added once, after all its predecessors.
        /// </summary>
        private void AddToAnalyzedActivitiesWithSuccessors(ConstraintLibrarian constraints, SimpleActivity activity, bool forward)
        {
            // A Forward predecessor forces Forward; otherwise the activity keeps its own
            // direction. The flag comes from the predecessor whose constraint was removed last.
            SimpleAnalyzedActivity analyzed = NewAnalyzedActivity(activity, false, forward ? Direction.Forward : activity.Direction);
            this.AnalyzedActivities.Add(analyzed);
            var cons = constraints.GetByPreceding(activity);
            if (cons != null)
            {
                // ToList is needed because Remove edits the very list that GetByPreceding
                // returned.
                foreach (SimpleConstraint succ in cons.ToList())
                {
                    SimpleAnalyzedConstraint analyzedCons = new SimpleAnalyzedConstraint(succ, ConstraintStatus.Normal);
                    // The constraint is Forward after a Forward activity, Both when a non-Forward
                    // activity leads to one whose own direction is Forward, and Backward
                    // otherwise. Example: Backward A to Forward B gives Both and B stays Forward;
                    // Forward A to Backward B gives Forward and B is analysed as Forward.
                    analyzedCons.Direction =
                        analyzed.AnalyzedDirection == Direction.Forward ?
                        Direction.Forward :
                        succ.SucceedingActivity.Direction == Direction.Forward ?
                        Direction.Both : Direction.Backward;
                    this.AnalyzedConstraints.Add(analyzedCons);
                    constraints.Remove(succ);
                    if (!constraints.GetBySucceeding(succ.SucceedingActivity).Any(movingCons => movingCons != succ))
                    {
                        AddToAnalyzedActivitiesWithSuccessors(constraints, succ.SucceedingActivity, analyzed.AnalyzedDirection == Direction.Forward);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the forward walk with predecessor and successor swapped and Backward in place of
        /// Forward.
        /// </summary>
        private void AddToAnalyzedActivitiesWithPredecessors(ConstraintLibrarian constraints, SimpleActivity activity, bool backward)
        {
            SimpleAnalyzedActivity analyzed = NewAnalyzedActivity(activity, false, backward ? Direction.Backward : activity.Direction);
            this.AnalyzedActivities.Add(analyzed);
            var cons = constraints.GetBySucceeding(activity);
            if (cons != null)
            {
                foreach (SimpleConstraint pred in cons.ToList())
                {
                    SimpleAnalyzedConstraint analyzedCons = new SimpleAnalyzedConstraint(pred, ConstraintStatus.Normal);
                    analyzedCons.Direction =
                        analyzed.AnalyzedDirection == Direction.Backward ?
                        Direction.Backward :
                        pred.PrecedingActivity.Direction == Direction.Backward ?
                        Direction.Both : Direction.Forward;
                    this.AnalyzedConstraints.Add(analyzedCons);
                    constraints.Remove(pred);
                    if (!constraints.GetByPreceding(pred.PrecedingActivity).Any(movingCons => movingCons != pred))
                    {
                        AddToAnalyzedActivitiesWithPredecessors(constraints, pred.PrecedingActivity, analyzed.AnalyzedDirection == Direction.Backward);
                    }
                }
            }
        }

        /// <summary>
        /// Indexes the remaining constraints by each end so the walks can find and remove them.
        /// Both ends must be non-null, because a null dictionary key throws.
        /// </summary>
        private class ConstraintLibrarian
        {
            private IDictionary<SimpleActivity, IList<SimpleConstraint>> PrecedingDictionary;
            private IDictionary<SimpleActivity, IList<SimpleConstraint>> SucceedingDictionary;

            internal ConstraintLibrarian(IEnumerable<SimpleConstraint> constraints)
            {
                this.PrecedingDictionary = new Dictionary<SimpleActivity, IList<SimpleConstraint>>();
                this.SucceedingDictionary = new Dictionary<SimpleActivity, IList<SimpleConstraint>>();
                foreach (SimpleConstraint cons in constraints)
                {
                    IList<SimpleConstraint> sameList;
                    if (!this.PrecedingDictionary.TryGetValue(cons.PrecedingActivity, out sameList))
                    {
                        sameList = new List<SimpleConstraint>();
                        this.PrecedingDictionary.Add(cons.PrecedingActivity, sameList);
                    }
                    // The same constraint object goes into one list per end.
                    sameList.Add(cons);
                    if (!this.SucceedingDictionary.TryGetValue(cons.SucceedingActivity, out sameList))
                    {
                        sameList = new List<SimpleConstraint>();
                        this.SucceedingDictionary.Add(cons.SucceedingActivity, sameList);
                    }
                    sameList.Add(cons);
                }
            }

            /// <summary>
            /// Removes the constraint from both indexes so the two stay consistent.
            /// </summary>
            internal void Remove(SimpleConstraint constraint)
            {
                IList<SimpleConstraint> sameList;
                if (this.PrecedingDictionary.TryGetValue(constraint.PrecedingActivity, out sameList))
                {
                    sameList.Remove(constraint);
                }
                if (this.SucceedingDictionary.TryGetValue(constraint.SucceedingActivity, out sameList))
                {
                    sameList.Remove(constraint);
                }
            }

            internal IList<SimpleConstraint> GetByPreceding(SimpleActivity activity)
            {
                IList<SimpleConstraint> result;
                if (!this.PrecedingDictionary.TryGetValue(activity, out result))
                {
                    // An unknown activity gets a fresh empty list rather than a stored one, so
                    // changes to that list are not kept.
                    return new List<SimpleConstraint>();
                }
                return result;
            }

            internal IList<SimpleConstraint> GetBySucceeding(SimpleActivity activity)
            {
                IList<SimpleConstraint> result;
                if (!this.SucceedingDictionary.TryGetValue(activity, out result))
                {
                    return new List<SimpleConstraint>();
                }
                return result;
            }

            /// <summary>
            /// Collects from the preceding index only, where each remaining constraint appears
            /// exactly once.
            /// </summary>
            internal IList<SimpleConstraint> GetAll()
            {
                List<SimpleConstraint> result = new List<SimpleConstraint>();
                foreach (IList<SimpleConstraint> cons in this.PrecedingDictionary.Values)
                {
                    result.AddRange(cons);
                }
                return result;
            }
        }

        /// <summary>
        /// Factory hook; loop is true only for activities created while handling leftover
        /// constraints, and Both is the default direction.
        /// </summary>
        internal virtual SimpleAnalyzedActivity NewAnalyzedActivity(SimpleActivity baseActivity, bool loop, Direction direction = Direction.Both)
        {
            return new SimpleAnalyzedActivity(baseActivity, loop, direction);
        }
    }
}
