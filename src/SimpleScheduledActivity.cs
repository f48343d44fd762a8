/*
 * Places one activity on a time-index line. The bounds come first: the earliest start is built
 * from the current time, actual or target dates and preceding constraints, and the latest finish
 * from succeeding constraints and the calendars. Constraints that have no position yet are placed
 * on the way. The kinds of requirement then pick a strategy: a plain search, a work-contents
 * search that derives the length from a quantity, or a skill search over sets of alternative
 * resources, taken one skill at a time when there are several. ScheduledDuration and Requirements
 * are shared work state that each attempt rewrites, and Duration reports ScheduledDuration to the
 * base class. When more than one split is allowed, placement goes through the split variants, and
 * AdjustSplit then rewrites the requirements into contiguous pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriTra.Kamui.Sayaka;

namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// 複数工数を充てるアクティビティのスケジューリングに特化したクラスです。
    /// </summary>
    public class SimpleScheduledActivity : SimpleScheduled
    {
        /// <summary>
        /// The analyzed activity behind this placement. Duration, requirements, limits and split
        /// settings are read from its own BaseActivity. Direction, fixedness, early and late dates,
        /// calendar requirements, AddDate and Subtract come from this wrapper.
        /// </summary>
        internal SimpleAnalyzedActivity BaseActivity { get; }

        /// <summary>
        /// The length that Duration reports. It starts at the base duration and each strategy
        /// rewrites it: WCSSearch sets it to 1 and IsPlaceableWCS grows it, IsPlaceableRectangle
        /// sets it for each length it tries, SetAlternativeRequirements scales it by the slowest
        /// alternative, WCSPlace's result replaces it, and AdjustSplit recomputes it from the
        /// placed start and finish.
        /// </summary>
        internal int ScheduledDuration { get; private set; }

        /// <summary>
        /// Copy of EarliestIndex, taken only when the bound was found. A null result from
        /// GetEarliestStart leaves the previous value here.
        /// </summary>
        internal int? ScheduledEarlyStart { get; private set; }

        /// <summary>
        /// Copy of LatestIndex, taken only when the bound was found. A null result leaves the
        /// previous value here.
        /// </summary>
        internal int? ScheduledLateFinish { get; private set; }

        internal override AlternativePattern AlternativePattern => this.BaseActivity.BaseActivity.AlternativePattern;

        internal override OverloadPlacement OverloadPlacement => this.BaseActivity.BaseActivity.OverloadPlacement;

        internal override Direction Direction => this.BaseActivity.AnalyzedDirection;

        /// <summary>
        /// Any strategy that changes ScheduledDuration therefore changes the length every later
        /// check and placement uses, including GetStart, GetFinish and the offset computations.
        /// </summary>
        internal override int Duration => this.ScheduledDuration;

        internal override bool Fixed => this.BaseActivity.Fixed;

        /// <summary>
        /// True when at least one requirement other than a calendar may break on both sides;
        /// breakable calendars alone do not count. The check reads the current Requirements, which
        /// each strategy rebuilds, so the answer can change during scheduling.
        /// </summary>
        internal override bool IsSplittable =>
                this.Requirements.Any(
                    req => req.Resource.ResType != ResourceType.Calendar
                           && req.Breakability == Breakability.Both);

        /// <summary>
        /// This class tests for Limited and Balanced. Balanced widens the bounds in
        /// GetEarliestStart and GetLatestFinish, and Limited turns on the overloaded fallbacks in
        /// the work-contents and skill strategies.
        /// </summary>
        internal LimitType LimitType => this.BaseActivity.BaseActivity.LimitType;

        /// <summary>
        /// Constraints toward preceding activities. GetEarliestStart may place them and then reads
        /// their positions. The default is an empty list, so the null check there only matters if a
        /// caller assigns null.
        /// </summary>
        internal ICollection<SimpleScheduledConstraint> PrecedingConstraints { get; set; }
            = new List<SimpleScheduledConstraint>();

        /// <summary>
        /// Constraints toward succeeding activities. GetLatestFinish places and reads them in the
        /// same way as the preceding ones.
        /// </summary>
        internal ICollection<SimpleScheduledConstraint> SucceedingConstraints { get; set; }
            = new List<SimpleScheduledConstraint>();

        /// <summary>
        /// Lower bound for the current run, set by UpdateEarliestIndex. Every strategy reads it
        /// with .Value, so it must be set before any search. MultipleSkillsSchedule moves it
        /// forward when a later skill pushes the start.
        /// </summary>
        private int? EarliestIndex { get; set; }

        /// <summary>
        /// Upper bound for the current run, set by UpdateLatestIndex. MultipleSkillsSchedule moves
        /// it back when a later skill pushes the finish in a backward run.
        /// </summary>
        private int? LatestIndex { get; set; }

        /// <summary>
        /// Reading this property also stores its value in Interval. A null MaximumInterval gives
        /// int.MaxValue, so breaks of any length are allowed.
        /// </summary>
        private int MaximumInterval => this.Interval = this.BaseActivity.BaseActivity.MaximumInterval ?? int.MaxValue;

        /// <summary>
        /// Reading this property also stores its value in WorkedLength. A null ShortestSplits gives
        /// 1, so a single worked unit meets the minimum.
        /// </summary>
        private int MinimumWorkLength => this.WorkedLength = this.BaseActivity.BaseActivity.ShortestSplits ?? 1;

        /// <summary>
        /// Split allowance left for this attempt. CheckSplitBreak counts it down each time it is
        /// called right after a worked unit.
        /// </summary>
        private int Splits { get; set; }

        /// <summary>
        /// Break units left before CheckSplitBreak returns true for a break. SplitWork resets it to
        /// MaximumInterval when work resumes.
        /// </summary>
        private int Interval { get; set; }

        /// <summary>
        /// Worked units still needed before the minimum work length is met. SplitWork resets it and
        /// counts it down, and CheckSplitBreak also counts it down.
        /// </summary>
        private int WorkedLength { get; set; }

        /// <summary>
        /// True while the previous unit was worked. SplitWork sets it, and CheckSplitBreak clears
        /// it whenever it returns false.
        /// </summary>
        private bool LastWorked { get; set; }

        /// <summary>
        /// The length argument goes to the base class. The activity's own length comes from the
        /// base activity below.
        /// </summary>
        internal SimpleScheduledActivity(SimpleAnalyzedActivity baseActivity, ICollection<SimpleRequirement> requirements, int length)
            : base(length)
        {
            this.BaseActivity = baseActivity;
            // Starting from the base duration gives Duration a value for the bound computations,
            // which use it in GetStart, GetFinish and AdjustLateFinishByStartCalendar before any
            // strategy runs.
            this.ScheduledDuration = this.BaseActivity.BaseActivity.Duration;
            // This list stays until Schedule replaces it. The calendar lookup in
            // AdjustLateFinishByStartCalendar therefore sees it during the first bound
            // computation.
            this.Requirements = requirements;
            // UnexecuteSchedule is the status that the constraint code in GetEarliestStart and
            // GetLatestFinish compares against.
            this.Status = ScheduleStatus.UnexecuteSchedule;
        }

        /// <summary>
        /// AdjustSplit and BuildConversionTable call this on start and finish positions of the
        /// placement.
        /// </summary>
        internal int Subtract(int from, int until)
            => this.BaseActivity.Subtract(from, until);

        /// <summary>
        /// HasndlerのScheduleメソッドから呼ばれるメソッドです。オーバーライドして使用することは推奨しません。
        /// </summary>
        internal virtual void Schedule(SimpleScheduler scheduler)
        {
            // The first matching kind wins. With no base requirements, or none of the special
            // kinds, SimpleSchedule runs. A work-contents requirement takes precedence over
            // skills, and WorkContentsSchedule throws if skills are also present.
            void schedule()
            {
                if (this.BaseActivity.BaseActivity.Requirements == null)
                {
                    this.SimpleSchedule();
                }
                else if (this.BaseActivity.BaseActivity.Requirements.Any(
                    req => req.Resource.ResType == ResourceType.WorkContents))
                {
                    this.WorkContentsSchedule(scheduler);
                }
                else if (this.BaseActivity.BaseActivity.Requirements.Any(
                    requirement => requirement.Resource.IsSkills))
                {
                    this.SkillsSchedule(scheduler);
                }
                else
                {
                    this.SimpleSchedule();
                }
            }

            // Both bounds must exist before any strategy, because the strategies read
            // EarliestIndex.Value and LatestIndex.Value. The && short-circuits: when no earliest
            // start is found, the latest finish and the constraint placements it would make are
            // never computed.
            if (this.UpdateEarliestIndex(scheduler) && this.UpdateLatestIndex(scheduler))
            {
                // Emptied here because each strategy adds its own list. The earlier list was still
                // needed by GetLatestFinish just above.
                this.Requirements = new List<SimpleRequirement>();
                schedule();  // 通常のスケジュール
            }
            else
            {
                // A null bound means a neighbouring constraint could not be placed, so the
                // activity fails without any search.
                this.PlaceFail();
            }

            // Runs after both the placed path and the failed path.
            this.ClearWorkArea();
        }

        /// <summary>
        /// Calls ReturnResource(false) on each recorded consumption whose resource has a
        /// SimpleSetupWorkability. Consumptions of other resources stay recorded.
        /// </summary>
        internal void RestoreSetupWorkabilities()
        {
            foreach (var consumption in
                this.Consumptions.Where(
                    cns => cns.Resource.Workability is SimpleSetupWorkability))
            {
                consumption.ReturnResource(false);
            }
        }

        private void SimpleSchedule()
        {
            // このメソッドをオーバーライドでカスタマイズすることは推奨しません。
            // 従属してGetEarliestStart(HandlerでPrecedingConstraintがある場合)/GetLatestFinish(同SucceedingConstraints)/
            // HandlerのOverloadedBreak拡張ポイント/ClearWorkArea拡張ポイント以外の拡張ポイントが、提供されていないためです。

            if (this.BaseActivity.BaseActivity.Requirements != null)
            {
                foreach (var simpleRequirement in this.BaseActivity.BaseActivity.Requirements)
                {
                    // Each copied requirement runs from its Leadr to the end of the activity. With
                    // Duration 5 and Leadr 2 it gets 3 units.
                    var dur = this.BaseActivity.BaseActivity.Duration - simpleRequirement.Leadr;
                    // A requirement without its own Dur that would start at or after the end, such
                    // as Leadr 5 on Duration 5 giving 0, is dropped. A requirement with an
                    // explicit Dur is always kept.
                    if (simpleRequirement.Dur.HasValue || dur > 0)
                    {
                        this.Requirements.Add(new SimpleRequirement(simpleRequirement, dur));
                    }
                }
            }

            // Reset to the base duration because a work-contents attempt may have changed it
            // before falling back here.
            this.ScheduledDuration = this.BaseActivity.BaseActivity.Duration;

            // The whole window from EarliestIndex to LatestIndex is searched under the activity's
            // own LimitType. The last argument is false here, where the skill candidate loop
            // passes true.
            var placement = this.Search(this.EarliestIndex.Value, this.LatestIndex.Value, this.LimitType, false);

            if (placement != null && placement.Placed)
            {
                this.Place(placement);
            }
            else
            {
                this.PlaceFail();
            }
        }

        /// <summary>
        /// 終了時刻と仕損時間から開始時刻を求めます。
        /// </summary>
        /// <param name="finish">終了時刻。</param>
        /// <returns>開始時刻。</returns>
        protected int GetStart(int finish)
        {
            // このメソッドをオーバーライドでカスタマイズすることは推奨しません。

            var calendars =
                this.BaseActivity.CalendarRequirements.Where(req => req.Dur == null);  // 作業カレンダからNoProcessable日
            // Walks backward from finish until Duration workable units have been counted. Only
            // calendar requirements without their own Dur take part. Each blocked unit pushes the
            // start one unit earlier through a negative breakOffset.
            var durationIndex = this.Duration;
            var breakOffset = 0;

            for (var offset = durationIndex; offset > 0;)  // offsetは完了後まわりストッパーの役回りもする（offset-1の比較条件）
            {
                // A unit where any of those calendars cannot work is skipped by lowering
                // breakOffset instead of counting down offset. The Where is lazy, so it is
                // evaluated again at each check.
                if (calendars.Any(req => !req.IsWorkable(finish - durationIndex, (offset - 1), breakOffset, this.Duration, null)))  // NoProcess時
                {
                    // If skipping would reach before index 0, -1 is returned as an out-of-range
                    // start, and callers compare it with their own limits.
                    if (finish + offset + --breakOffset < 0)
                    {
                        return -1;  // 開始日を前にずらすことができないカレンダに当たったら場外
                    }
                }
                else
                {
                    --offset;
                }
            }

            // Example: finish 10, Duration 3 and one blocked unit leave breakOffset at -1, giving
            // 10 - 3 - 1 = 6.
            return finish - durationIndex + breakOffset;
        }

        /// <summary>
        /// 開始時刻と仕損時間から終了時刻を求めます。
        /// </summary>
        /// <param name="start">開始時刻。</param>
        /// <returns>終了時刻。</returns>
        protected int GetFinish(int start)
        {
            // このメソッドをオーバーライドでカスタマイズすることは推奨しません。

            var calendars =
                this.BaseActivity.CalendarRequirements.Where(req => req.Dur == null);  // 作業カレンダからNoProcessable日
            var duIndex = this.Duration;
            var breakOffset = 0;

            // Counts Duration workable units forward from start. Each blocked unit moves the
            // finish one unit later through breakOffset.
            for (var offset = 0; offset < duIndex;)
            {
                if (calendars.Any(req => !req.IsWorkable(start, offset, breakOffset, this.Duration, this)))  // NoProcess時
                {
                    // When the finish would reach Length, Length itself is returned.
                    if (start + offset + ++breakOffset >= this.Length)
                    {
                        return this.Length;
                    }
                }
                else
                {
                    ++offset;
                }
            }

            // Example: start 4, Duration 3 and two blocked units give 4 + 3 + 2 = 9.
            return start + duIndex + breakOffset;
        }

        /// <summary>
        /// 先行作業の終了から仕損なしの最早開始を求めます。
        /// </summary>
        protected bool UpdateEarliestIndex(SimpleScheduler scheduler)
        {
            this.EarliestIndex = this.GetEarliestStart(scheduler);

            // On null, EarliestIndex stays null and ScheduledEarlyStart keeps its older value, and
            // Schedule then fails the activity.
            if (this.EarliestIndex == null)
            {
                return false;
            }

            this.ScheduledEarlyStart = this.EarliestIndex;

            return true;
        }

        /// <summary>
        /// 後続作業の開始から仕損なしの最遅終了を求めます。
        /// </summary>
        protected bool UpdateLatestIndex(SimpleScheduler scheduler)
        {
            this.LatestIndex = this.GetLatestFinish(scheduler);

            // Same rule as the earliest bound. GetLatestFinish may return null after a failed
            // constraint placement or from the calendar adjustment.
            if (this.LatestIndex == null)
            {
                return false;
            }

            this.ScheduledLateFinish = this.LatestIndex;

            return true;
        }

        /// <summary>
        /// 作業量指定リソースを条件として配置アルゴリズムを実行します。
        /// </summary>
        private void WorkContentsSchedule(SimpleScheduler scheduler)
        {
            var reqs =
                this.BaseActivity.BaseActivity.Requirements
                    .Where(req => req.Resource.ResType == ResourceType.WorkContents);

            // Before anything is placed, exceptions reject each of these cases: more than one
            // work-contents requirement, a mix with skills, a Total profile on another
            // requirement, and any splittable non-calendar requirement. The splittable check also
            // covers the work-contents requirement itself.
            if (reqs.Count() > 1)
            {
                throw new SimpleMultipleWorkContentsRequirementsException(this.BaseActivity.BaseActivity);
            }

            var workContentsRequirement = reqs.First();

            if (this.BaseActivity.BaseActivity.Requirements.Any(requirement => requirement.Resource.IsSkills))
            {
                throw new SimpleSkillAndWorkContentsRequirementsException(this.BaseActivity.BaseActivity);
            }

            if (this.BaseActivity.BaseActivity.Requirements
                    .Where(req => req.Resource.ResType != ResourceType.WorkContents)
                    .Any(req => req.ProType == RequirementProfile.Total))
            {
                throw new SimpleWorkContentsAndTotalRequirementException(this.BaseActivity.BaseActivity);
            }

            if (this.BaseActivity.BaseActivity.Requirements
                    .Any(req => req.Resource.ResType != ResourceType.Calendar
                                && req.Breakability == Breakability.Both))
            {
                throw new SimpleWorkContentsAndSplitException(this.BaseActivity.BaseActivity);
            }

            // Every other requirement is copied unchanged. The work-contents requirement is left
            // out because the fixed path, WCSPlace or the rectangle search adds its own version.
            // The rectangle search replaces this whole list with all base requirements at the
            // length it tries.
            foreach (var requirement in
                this.BaseActivity.BaseActivity.Requirements.Where(requirement => requirement != workContentsRequirement))
            {
                this.Requirements.Add(new SimpleRequirement(requirement));
            }

            // A fixed activity is not searched. It goes to LatestIndex when analyzed backward and
            // to EarliestIndex otherwise, at the base duration, with the work-contents requirement
            // stretched over that duration.
            if (this.Fixed)
            {
                var start = (this.BaseActivity.AnalyzedDirection == Direction.Backward
                            ? this.LatestIndex
                            : this.EarliestIndex).Value;
                this.ScheduledDuration = this.BaseActivity.BaseActivity.Duration;
                this.Requirements.Add(new SimpleRequirement(
                    workContentsRequirement,
                    this.ScheduledDuration));

                this.Place(start);
                return;
            }

            {
                // LimitType.None is passed whatever the activity's own limit is, so WCSSearch
                // returns null instead of an overloaded placement when nothing fits. The Limited
                // case is handled below.
                var wcsPlacement = this.WCSSearch(workContentsRequirement, this.EarliestIndex.Value, this.LatestIndex.Value, LimitType.None);

                // Because the search was not limited, a Limited activity also rejects a fit whose
                // Tail lies past LatestIndex.
                if (wcsPlacement != null && wcsPlacement.Placed
                    && (this.LimitType != LimitType.Limited
                        || wcsPlacement.Tail <= this.LatestIndex.Value))
                {
                    // A rectangle fit is placed as found, with the requirements that
                    // IsPlaceableRectangle left for its length. Other profile limits are placed
                    // unit by unit by WCSPlace, and the unit count it returns becomes
                    // ScheduledDuration.
                    if (workContentsRequirement.ProfileLimit == ProfileLimit.Rectangle)
                    {
                        this.Place(wcsPlacement);
                    }
                    else
                    {
                        this.ScheduledDuration = this.WCSPlace(workContentsRequirement, wcsPlacement.Head);
                    }

                    return;
                }

                // Under Limited, when no fit lies within the latest index, the activity falls back
                // to a fixed-duration placement that may overload. SimpleSchedule adds every base
                // requirement itself, so the ones added above are dropped first. Under any other
                // limit type the activity fails.
                if (this.LimitType == LimitType.Limited)
                {
                    this.Requirements = new List<SimpleRequirement>();
                    this.SimpleSchedule();
                }
                else
                {
                    this.PlaceFail();
                }
            }
        }

        internal SimplePlacement WCSSearch(SimpleRequirement workContentsRequirement, int start, int end, LimitType limitType)
        {
            // The search starts from a one-unit duration. IsPlaceableWCS grows it as quantity is
            // consumed, and IsPlaceableRectangle sets it for each length tried.
            this.ScheduledDuration = 1;

            // MinOffset reaches back to the smallest Leadr, the work-contents requirement's
            // included. MaxOffset is the farthest requirement end, using the current Duration of 1
            // for requirements without Dur, or 0 when there are none.
            this.MinOffset =
                Math.Min(this.Requirements.Any() ? this.Requirements.Min(req => req.Leadr) : 0, workContentsRequirement.Leadr);
            this.MaxOffset = this.Requirements.Any()
                             ? this.Requirements.Max(req => req.Leadr + (req.Dur ?? this.Duration))
                             : 0;
            // Breakable requirements let the window slide past a shortfall. An unbreakable
            // shortfall rejects the index.
            this.Breakables = this.Requirements.Where(req => req.Breakability == Breakability.Both).ToList();
            this.Unbreakables = this.Requirements.Where(req => req.Breakability == Breakability.None).ToList();
            // Reset for this search. The Limited fallback at the end places at BestIndex, which
            // starts out equal to start.
            this.BestIndex = start;
            this.MinimumCost = -1;

            // Limited with LowestCost scans every index from the direction's bound and takes the
            // first fit.
            if (limitType == LimitType.Limited && this.OverloadPlacement == OverloadPlacement.LowestCost)
            {
                if (this.IsForward)
                {
                    for (var index = start; index <= end; index++)
                    {
                        var placement = this.IsPlaceableWithoutAbortion(workContentsRequirement, index);

                        if (placement != null && placement.Placed)
                        {
                            return placement;
                        }
                    }
                }
                else
                {
                    for (var index = end; index >= start; index--)
                    {
                        var placement = this.IsPlaceableWithoutAbortion(workContentsRequirement, index);

                        if (placement != null && placement.Placed)
                        {
                            return placement;
                        }
                    }
                }
            }
            else if (workContentsRequirement.ProfileLimit == ProfileLimit.MaxQuantity)
            {
                // For MaxQuantity, each index is tried as the point where the work starts
                // (forward) or ends (backward). Indexes nearest the direction's bound are tried
                // first, and the first fit is returned.
                if (this.IsForward)
                {
                    for (var index = start; index <= end; index++)
                    {
                        var placement = this.IsPlaceableWCS(workContentsRequirement, index);

                        if (placement != null && placement.Placed)
                        {
                            return placement;
                        }
                    }
                }
                else
                {
                    for (var index = end; index >= start; index--)
                    {
                        var placement = this.IsPlaceableWCS(workContentsRequirement, index);

                        if (placement != null && placement.Placed)
                        {
                            return placement;
                        }
                    }
                }
            }
            else
            {
                // A non-positive MaximumQuantity leaves no defined minimum length below, so no
                // placement is returned.
                if (workContentsRequirement.MaximumQuantity <= 0)
                {
                    return null;
                }

                // The shortest length that holds the quantity at the maximum rate. Qty 10 with
                // MaximumQuantity 4 gives ceil(2.5) = 3.
                var minDurationIndex = Convert.ToInt32(Math.Ceiling((double)workContentsRequirement.Qty / workContentsRequirement.MaximumQuantity));

                if (this.IsForward)
                {
                    // Forward, index is taken as the finish, starting just after start. start is
                    // the limit that the computed start must not cross, and end - index is the
                    // longest length tried.
                    for (var index = start + 1; index <= end; index++)
                    {
                        var placement = this.IsPlaceableRectangle(
                                            workContentsRequirement, index, start, end - index, minDurationIndex);

                        if (placement != null && placement.Placed)
                        {
                            return placement;
                        }
                    }
                }
                else
                {
                    // Backward, index is taken as the start, starting just before end. end is the
                    // limit for the computed finish, and index - start is the longest length
                    // tried.
                    for (var index = end - 1; index >= start; index--)
                    {
                        var placement = this.IsPlaceableRectangle(
                                            workContentsRequirement, index, end, index - start, minDurationIndex);

                        if (placement != null && placement.Placed)
                        {
                            return placement;
                        }
                    }
                }
            }

            // Only a Limited search returns an overloaded result here. EarliestStart puts it at
            // start and other overload rules put it at BestIndex, each spanning the Duration left
            // by the last attempt.
            if (limitType == LimitType.Limited)
            {
                if (this.OverloadPlacement == OverloadPlacement.EarliestStart)
                {
                    return new SimplePlacement(true, start, start + this.Duration);
                }

                return new SimplePlacement(true, this.BestIndex, this.BestIndex + this.Duration);
            }

            return null;
        }

        /// <summary>
        /// スキルリソースを条件とした場合の配置アルゴリズムを実行します。
        /// </summary>
        private void SkillsSchedule(SimpleScheduler scheduler)
        {
            // The base activity's AlternativePattern is overwritten for a fixed activity, and the
            // change stays after this call. The candidate loop then accepts only candidates whose
            // head stays at the bound.
            if (this.Fixed)
            {
                this.BaseActivity.BaseActivity.AlternativePattern = AlternativePattern.UniqueWorker;
            }

            // A single skill requirement is searched over all its alternatives at once. Several
            // skill requirements are decided one after another by MultipleSkillsSchedule.
            if (this.BaseActivity.BaseActivity.Requirements.Where(req => req.Resource.IsSkills).Count() == 1)
            {
                var alternatives =
                    this.GetAlternatives(scheduler);

                this.SkillsSchedule(scheduler, alternatives);
            }
            else
            {
                this.MultipleSkillsSchedule(scheduler);
            }
        }

        /// <summary>
        /// スキルリソースを備えるための転がし代替候補候補を取得します。任意拡張するには配置クラスの生成も実装する必要があります。
        /// </summary>
        protected virtual IEnumerable<IEnumerable<SimpleSpreadAlternative>> GetAlternatives(SimpleScheduler scheduler)
        {
            var skillRequirements =
                this.BaseActivity.BaseActivity.Requirements.Where(req => req.Resource.IsSkills);

            // A skill without an entry in the skill dictionary stops scheduling with an exception
            // that names the first such requirement.
            if (skillRequirements.Any(sr => !scheduler.SkillDictionary.ContainsKey(sr.Resource)))
            {
                throw new SimpleSkillMasterNotFoundException(
                    this.BaseActivity.BaseActivity,
                    skillRequirements.First(sr => !scheduler.SkillDictionary.ContainsKey(sr.Resource)));
            }

            // Candidate sets are the cartesian product of each skill's alternatives, built
            // together with the alternative group dictionary. The last argument is true when
            // AlternativePattern is None.
            var alternatives =
                SimpleSpreadAlternative.CartesianProduct(
                    skillRequirements, scheduler.SkillDictionary, scheduler.AlternativeGroupDictionary, this.AlternativePattern == AlternativePattern.None);

            // If any skill is equalized, the whole candidate sequence is reordered by
            // GetEqualizingOrderedAlternatives.
            if (skillRequirements.Any(req => req.Resource.ResType == ResourceType.EqualizedSkill))
            {
                alternatives = SimpleSpreadAlternative.GetEqualizingOrderedAlternatives(scheduler, alternatives);
            }

            return alternatives;
        }

        /// <summary>
        /// スキルリソースを条件とした場合の配置アルゴリズムを実行します。
        /// </summary>
        private void SkillsSchedule(SimpleScheduler scheduler, IEnumerable<IEnumerable<SimpleSpreadAlternative>> alternatives)
        {
            // The best candidate is kept for after the loop together with the alternatives that
            // produced it. Requirements are overwritten by every later attempt, so they must be
            // rebuilt from these.
            SimplePlacement costOptimalPlacement = null;
            IEnumerable<SimpleSpreadAlternative> costOptimalAlternatives = null;
            // No unplaced candidate is kept yet, so the first one whose search recorded a cost is.
            var minCost = decimal.MaxValue;

            foreach (var spreadAlternatives in alternatives)
            {
                // Rebuilds Requirements and ScheduledDuration for this candidate, so the search
                // sees its resources and its length.
                this.SetAlternativeRequirements(spreadAlternatives);

                var placement = this.Search(this.EarliestIndex.Value, this.LatestIndex.Value, this.LimitType, true);

                if (placement == null)
                {
                    // A null search result drops the candidate, while an unplaced non-null result
                    // still competes on cost below.
                    this.ProceedToNextAlternative(scheduler);
                    continue;
                }

                if (this.BaseActivity.BaseActivity.AlternativePattern == AlternativePattern.UniqueWorker
                    && (this.BaseActivity.AnalyzedDirection == Direction.Forward && placement.Head != this.EarliestIndex.Value
                        || (this.BaseActivity.AnalyzedDirection == Direction.Backward && placement.Head != this.LatestIndex.Value)))
                {
                    // 開始日が変わる場合の代替は無視する
                    this.ProceedToNextAlternative(scheduler);
                    continue;
                }

                // Outside TryCostOptimal the first placed candidate wins: it is placed and its
                // groups are saved at once.
                if (placement.Placed)
                {
                    if (this.BaseActivity.BaseActivity.AlternativePattern == AlternativePattern.TryCostOptimal)
                    {
                        // A placed candidate replaces a kept unplaced one, and its minCost of 0
                        // keeps any later unplaced one out. Among placed candidates, an earlier
                        // tail is preferred when forward and a later tail when backward.
                        if (costOptimalPlacement == null || !costOptimalPlacement.Placed ||
                            (this.BaseActivity.AnalyzedDirection == Direction.Forward && placement.Tail < costOptimalPlacement.Tail
                             || this.BaseActivity.AnalyzedDirection == Direction.Backward && placement.Tail > costOptimalPlacement.Tail))
                        {
                            costOptimalPlacement = placement;
                            costOptimalAlternatives = spreadAlternatives;
                            minCost = 0;
                        }
                    }
                    else
                    {
                        this.Place(placement);
                        this.SaveByAlternativeGroup(scheduler, spreadAlternatives);
                        return;
                    }
                }
                else
                {
                    // Unplaced candidates compete on the MinimumCost that their search left, and
                    // the lowest one is kept.
                    if (this.MinimumCost < minCost)
                    {
                        costOptimalPlacement = placement;
                        costOptimalAlternatives = spreadAlternatives;
                        minCost = this.MinimumCost;
                    }
                }

                // The hook is called after every candidate that was not placed at once, including
                // ones kept as the best.
                this.ProceedToNextAlternative(scheduler);
            }

            // 該当代替無しのケース

            if (costOptimalPlacement != null)
            {
                // Only TryCostOptimal and UniqueWorker use the kept candidate. Its requirements
                // are rebuilt first because the loop left the last candidate's in place. Under
                // UniqueWorker only unplaced candidates can have been kept, since a placed one
                // returns inside the loop.
                if (this.AlternativePattern == AlternativePattern.TryCostOptimal
                    || this.AlternativePattern == AlternativePattern.UniqueWorker)
                {
                    this.SetAlternativeRequirements(costOptimalAlternatives);
                    this.Place(costOptimalPlacement);

                    this.SaveByAlternativeGroup(scheduler, costOptimalAlternatives);
                    return;
                }
            }

            // A Limited activity with no usable candidate is still put on the first candidate set.
            // Under EarliestStart it goes at the direction's bound. Otherwise it goes where a
            // search with false as its last argument places it, and that set's groups are saved.
            if (this.LimitType == LimitType.Limited && alternatives.Any())
            {
                this.SetAlternativeRequirements(alternatives.First());

                if (this.OverloadPlacement == OverloadPlacement.EarliestStart)
                {
                    if (this.IsForward)
                    {
                        this.Place(this.EarliestIndex.Value);  // とりあえず
                    }
                    else
                    {
                        this.Place(this.LatestIndex.Value);  // とりあえず
                    }
                }
                else
                {
                    var placement = this.Search(this.EarliestIndex.Value, this.LatestIndex.Value, this.LimitType, false);

                    if (placement != null && placement.Placed)
                    {
                        this.Place(placement);
                    }
                }

                this.SaveByAlternativeGroup(scheduler, alternatives.First());
                return;
            }

            // A fixed activity that reaches here is put on the first candidate set at its bound.
            // Forward it runs from EarliestIndex for Duration units; backward its head is
            // LatestIndex and its tail LatestIndex - Duration.
            if (this.Fixed)
            {
                this.SetAlternativeRequirements(alternatives.First());
                this.Place(new SimplePlacement(
                    true,
                    this.IsForward ? this.EarliestIndex.Value : this.LatestIndex.Value,
                    this.IsForward ? this.EarliestIndex.Value + this.Duration : this.LatestIndex.Value - this.Duration));
                return;
            }

            // 場外判定
            this.PlaceFail();
            // After the failure, duration and requirements go back to the base values at full
            // length, so they no longer hold the last candidate's resources and length.
            this.ScheduledDuration = this.BaseActivity.BaseActivity.Duration;
            this.Requirements = this.BaseActivity.BaseActivity.Requirements.Select(
                    req => new SimpleRequirement(req, this.Duration))
                .ToList();
        }

        /// <summary>
        /// 多重スキル要件を条件とした場合の配置アルゴリズムを実行します。
        /// </summary>
        private void MultipleSkillsSchedule(SimpleScheduler scheduler)
        {
            // Consumptions are recorded across the per-skill placements. While RecordConsumptions
            // is true, SaveByAlternativeGroup does nothing except in
            // SimpleSoftLogicScheduledActivity. Group exclusions are therefore saved once at the
            // end, with the final decided set.
            this.RecordConsumptions = true;
            this.Consumptions = new List<SimpleConsumption>();

            var decidedAlternatives = new List<SimpleSpreadAlternative>();
            bool isSkillImpossible;
            do
            {
                // Each pass starts again with no decided alternatives. A pass repeats only when a
                // later skill pushed the start and the bound was moved.
                decidedAlternatives.Clear();
                var criticalStart = -1;
                var criticalEnd = -1;
                isSkillImpossible = false;

                // Skills whose slowest alternative has the highest DurationRatio are placed first.
                // The query is lazy, so Last and the foreach each evaluate it again.
                var deferredSkillRequirements =
                    this.BaseActivity.BaseActivity.Requirements.Where(req => req.Resource.IsSkills)
                        .OrderByDescending(
                            req => scheduler.SkillDictionary[req.Resource].Alternatives.Max(alt => alt.DurationRatio));

                var lastSkillRequirement = deferredSkillRequirements.Last();

                foreach (var skillRequirement in deferredSkillRequirements)
                {
                    var skill = scheduler.SkillDictionary[skillRequirement.Resource];
                    SimpleAlternativeGroupCriteria alternativeGroupCriteria = null;

                    if (skillRequirement.AlternativeGroup != null)
                    {
                        scheduler.AlternativeGroupDictionary.TryGetValue(
                            skillRequirement.AlternativeGroup.Core,
                            out alternativeGroupCriteria);
                    }

                    // A candidate for this skill is the decided alternatives of the earlier skills
                    // plus one alternative of this skill. When the requirement's alternative group
                    // has criteria in the dictionary, the skill's alternatives go through
                    // ApplyCriteria first.
                    var alternatives = (alternativeGroupCriteria != null
                                            ? skillRequirement.AlternativeGroup.ApplyCriteria(skill.Alternatives,
                                                                                      skillRequirement.AlternativeGroup.Type,
                                                                                      scheduler.AlternativeGroupDictionary)
                                            : skill.Alternatives)
                        .Select(
                            alt =>
                            {
                                var spreadAlternatives = decidedAlternatives.ToList();
                                spreadAlternatives.Add(new SimpleSpreadAlternative(alt, skillRequirement));
                                return spreadAlternatives.AsEnumerable();
                            });

                    if (skillRequirement.Resource.ResType == ResourceType.EqualizedSkill)
                    {
                        alternatives = SimpleSpreadAlternative.GetEqualizingOrderedAlternatives(scheduler, alternatives);
                    }

                    // Earlier skills were unplaced after their alternative was recorded, so this
                    // placement carries all decided skills together.
                    this.SkillsSchedule(scheduler, alternatives);

                    // No start means no candidate could be placed. The whole activity fails, its
                    // requirements return to the base at full length, and recording is switched
                    // off before returning.
                    if (this.ScheduledStart == null)
                    {
                        this.PlaceFail();
                        this.ScheduledDuration = this.BaseActivity.BaseActivity.Duration;
                        this.Requirements = this.BaseActivity.BaseActivity.Requirements.Select(
                                req => new SimpleRequirement(req, this.Duration))
                            .ToList();

                        this.RecordConsumptions = false;
                        this.Consumptions = null;
                        return;
                    }

                    // The first skill's placement sets the reference window. Forward it takes
                    // start then finish; backward it takes finish then start.
                    if (criticalStart == -1)
                    {
                        criticalStart = !this.IsForward ? this.ScheduledFinish.Value : this.ScheduledStart.Value;
                        criticalEnd = this.IsForward ? this.ScheduledFinish.Value : this.ScheduledStart.Value;
                    }
                    else if (this.IsForward && criticalStart < this.ScheduledStart.Value ||
                             !this.IsForward && criticalStart > this.ScheduledFinish.Value)
                    {
                        // 最早開始が動いた場合
                        // 最早開始をスキルの決定済み開始にして再スケジュール

                        if (this.IsForward)
                        {
                            // A later skill began after the reference start, so the earliest index
                            // moves one past it and all skills are redone. Example: reference
                            // start 10 and a later start of 12 give EarliestIndex 11.
                            this.EarliestIndex = criticalStart + 1;
                        }
                        else
                        {
                            // Backward mirror: a later skill ended before the reference finish, so
                            // the latest index moves one before it. Example: reference finish 30
                            // gives LatestIndex 29.
                            this.LatestIndex = criticalStart - 1;
                        }

                        isSkillImpossible = true;

                        this.Unplace();
                        break;
                    }
                    else if (this.IsForward && criticalEnd < this.ScheduledFinish.Value ||
                             !this.IsForward && criticalEnd > this.ScheduledStart.Value)
                    {
                        // 最遅終了が動いた場合

                        this.Unplace();
                        // When only the far end moved, the activity is unplaced and scheduled once
                        // more over the full product of all skills from GetAlternatives. The pass
                        // then ends without a retry.
                        this.SkillsSchedule(scheduler, this.GetAlternatives(scheduler));
                        break;
                    }

                    // decidedAlternatives is rebuilt from the placed Requirements. An alternative
                    // requirement's OriginalRequirement is the skill requirement it stands for,
                    // and its resource leads back to the chosen alternative.
                    decidedAlternatives.Clear();

                    // 残りのスキル0-N個の場合の代替決定済み取得

                    if (this.BaseActivity.BaseActivity.MaximumSplits == 1)
                    {
                        // Without splits, each alternative requirement maps straight to one
                        // decided alternative.
                        foreach (var requirement
                            in this.Requirements.Where(req => !req.Resource.IsSkills && req.OriginalRequirement != null
                                                                      && req.OriginalRequirement.Resource.IsSkills))
                        {
                            var decidedSkill = scheduler.SkillDictionary[requirement.OriginalRequirement.Resource];
                            decidedAlternatives.Add(
                                new SimpleSpreadAlternative(
                                    decidedSkill.Alternatives.First(alt => alt.Resource == requirement.Resource),
                                    requirement.OriginalRequirement));
                        }
                    }
                    else
                    {
                        // With splits, AdjustSplit turned each alternative requirement into pieces
                        // whose origin is the unsplit alternative requirement. Grouping by that
                        // origin adds each alternative only once.
                        foreach (var group in
                            this.Requirements.Where(
                                req => !req.Resource.IsSkills && (req.OriginalRequirement?.OriginalRequirement != null
                                                                 && req.OriginalRequirement.OriginalRequirement.Resource.IsSkills))
                                .ToLookup(req => req.OriginalRequirement))
                        {
                            var decidedSkill = scheduler.SkillDictionary[group.Key.OriginalRequirement.Resource];

                            decidedAlternatives.Add(
                                new SimpleSpreadAlternative(
                                    decidedSkill.Alternatives.First(alt => alt.Resource == group.Key.Resource),
                                    group.Key.OriginalRequirement));
                        }
                    }

                    // Every skill except the last is unplaced again, so the next skill is searched
                    // with this skill's alternative included. The last skill's placement is the
                    // final one.
                    if (skillRequirement != lastSkillRequirement)
                    {
                        // 次のスキルの探索に進むために戻す
                        this.Unplace();
                    }
                }
            }
            while (isSkillImpossible);

            // Recording is switched off before saving, so that SaveByAlternativeGroup acts on
            // decidedAlternatives.
            this.RecordConsumptions = false;
            this.Consumptions = null;

            this.SaveByAlternativeGroup(scheduler, decidedAlternatives);
        }

        private void SaveByAlternativeGroup(SimpleScheduler scheduler,
                                            IEnumerable<SimpleSpreadAlternative> alternatives)
        {
            // Each chosen alternative that belongs to a group has its resource passed to
            // ExcludeResource on that group's criteria, and for sub groups on the parent's
            // criteria too. Groups missing from the dictionary are skipped.
            if (!this.RecordConsumptions || this is SimpleSoftLogicScheduledActivity)
            {
                foreach (var spreadAlternative in alternatives.Where(alt => alt.SkillRequirement.AlternativeGroup != null))
                {
                    SimpleAlternativeGroupCriteria alternativeGroupCriteria;

                    if (spreadAlternative.SkillRequirement.AlternativeGroup.Type == AlternativeGroupType.SubGroup)
                    {
                        // 親グループIDを先に消して、この後の判定で消えないようにしておく
                        if (scheduler.AlternativeGroupDictionary.TryGetValue(
                                spreadAlternative.SkillRequirement.AlternativeGroup.Parent.Core,
                                out alternativeGroupCriteria))
                        {
                            alternativeGroupCriteria.ExcludeResource(spreadAlternative.AlternativeResource.Resource);
                        }
                    }

                    if (scheduler.AlternativeGroupDictionary.TryGetValue(
                            spreadAlternative.SkillRequirement.AlternativeGroup.Core,
                            out alternativeGroupCriteria))
                    {
                        alternativeGroupCriteria.ExcludeResource(spreadAlternative.AlternativeResource.Resource);
                    }
                }
            }
        }

        private void SetAlternativeRequirements(IEnumerable<SimpleSpreadAlternative> alternatives)
        {
            // The slowest alternative sets the length for every requirement. Duration 8 with
            // ratios 1.0 and 1.25 gives ceil(8 × 1.25) = 10.
            var ratio = alternatives.Max(x => x.AlternativeResource.DurationRatio);
            this.ScheduledDuration = this.GetDuration(ratio);

            // The list is cleared in place, not replaced, before the non-skill base requirements
            // are added again at the new length.
            this.Requirements.Clear();

            foreach (var requirement in this.BaseActivity.BaseActivity.Requirements.Where(req => !req.Resource.IsSkills)
                .Select(simpleRequirement => new SimpleRequirement(simpleRequirement, this.ScheduledDuration)))
            {
                this.Requirements.Add(requirement);
            }

            foreach (var alternative in alternatives)
            {
                // Each alternative becomes a requirement on its own resource, with the skill's
                // profile, breakability and Leadr. Its quantity is scaled by QtyRatio and
                // truncated, so Qty 3 at ratio 1.5 gives 4. The skill requirement is kept as its
                // origin for MultipleSkillsSchedule.
                this.Requirements.Add(new SimpleRequirement(alternative.AlternativeResource.Resource,
                                                            alternative.SkillRequirement.ProType,
                                                            alternative.SkillRequirement.Breakability,
                                                            (int)(alternative.SkillRequirement.Qty * alternative.AlternativeResource.QtyRatio),
                                                            alternative.SkillRequirement.Leadr,
                                                            alternative.SkillRequirement.GetResourceDuration(this.ScheduledDuration, ratio),
                                                            alternative.SkillRequirement));
            }
        }

        /// <summary>
        /// Rounds up, so Duration 7 at ratio 1.1 (7.7) becomes 8.
        /// </summary>
        protected int GetDuration(decimal durationRatio)
            => (int)Math.Ceiling(this.BaseActivity.BaseActivity.Duration * durationRatio);

        private SimplePlacement IsPlaceableRectangle(SimpleRequirement workContentsRequirement, int index, int limit, int maxDuIndex, int minDuIndex)
        {
            // A positive MinimumQuantity caps the length. Qty 10 at no less than 3 per unit cannot
            // last longer than ceil(3.33) = 4 units.
            if (workContentsRequirement.MinimumQuantity > 0)
            {
                maxDuIndex = Math.Min(
                    maxDuIndex,
                    Convert.ToInt32(
                        Math.Ceiling(workContentsRequirement.Qty / (double)workContentsRequirement.MinimumQuantity)));
            }

            // Lengths are tried from the shortest upward, and the first placeable one is returned.
            for (var durationIndex = minDuIndex; durationIndex <= maxDuIndex; durationIndex++)
            {
                this.ScheduledDuration = durationIndex;

                // Forward, index is the finish and GetStart finds the start. Backward, index is
                // the start and GetFinish finds the finish. Both skip calendar breaks.
                var start = this.IsForward ? this.GetStart(index) : this.GetFinish(index);

                // A longer length only reaches further, so once the computed end crosses the limit
                // no longer length is tried. GetStart's -1 ends the loop whenever the limit is not
                // negative.
                if (this.IsForward ? start < limit : start > limit)
                {
                    break;
                }

                // All base requirements, the work-contents one included, are rebuilt at this
                // length and the offsets recomputed. A successful return therefore leaves
                // Requirements matching the placement.
                this.Requirements = this.BaseActivity.BaseActivity.Requirements
                                        .Select(req => new SimpleRequirement(req, durationIndex))
                                        .ToList();

                this.SetOffsets();

                var placement = this.IsPlaceable(start, index);

                if (placement != null && placement.Placed)
                {
                    return placement;
                }
            }

            return null;
        }

        private SimplePlacement IsPlaceableWCS(SimpleRequirement workContentsRequirement, int index)
        {
            // A trial only: quantity is consumed into a fresh Consumptions list, and every exit
            // calls RestoreConsumptions(false) before returning.
            var qty = workContentsRequirement.Qty;

            this.Consumptions = new List<SimpleConsumption>();
            var breakOffset = 0;

            // A null MaximumElapse puts no limit on how many units the work may span.
            var maxElapse = this.BaseActivity.BaseActivity.MaximumElapse ?? int.MaxValue;

            if (this.IsForward)
            {
                // Forward, the lead-in units before index are checked first, down to MinOffset. A
                // breakable shortfall moves further back, and an unbreakable one rejects the
                // index.
                for (var offset = -1; offset >= this.MinOffset;)
                {
                    if (this.Breakables.Any(req => !req.IsAdequate(index, offset, breakOffset, this.Duration, this.Consumptions, this)))
                    {
                        if (index + offset + --breakOffset < 0)
                        {
                            this.RestoreConsumptions(false);
                            return null;
                        }
                    }
                    else if (this.Unbreakables.Any(req => !req.IsAdequate(index, offset, breakOffset, this.Duration, this.Consumptions, this)))
                    {
                        this.RestoreConsumptions(false);
                        return null;
                    }
                    else
                    {
                        --offset;
                    }
                }

                breakOffset = 0;

                // Units from index onward are then worked until the quantity runs out and
                // MaxOffset is covered. A breakable shortfall at the first unit rejects the index,
                // because the work must start exactly at index.
                for (var offset = 0; offset < this.MaxOffset || qty > 0;)
                {
                    if (this.Breakables.Any(req => !req.IsAdequate(index, offset, breakOffset, this.Duration, this.Consumptions, this)))
                    {
                        if (offset == 0)
                        {
                            this.RestoreConsumptions(false);
                            return null;
                        }

                        if (index + offset + ++breakOffset >= this.Length)
                        {
                            this.RestoreConsumptions(false);
                            return null;
                        }
                    }
                    else if (this.Unbreakables.Any(req => !req.IsAdequate(index, offset, breakOffset, this.Duration, this.Consumptions, this)))
                    {
                        this.RestoreConsumptions(false);
                        return null;
                    }
                    else
                    {
                        // WorkContentsCheck lowers qty by what the unit can take, and a false
                        // result rejects the index. Once qty reaches 0 the remaining units up to
                        // MaxOffset are only checked.
                        if (qty > 0 && !workContentsRequirement.WorkContentsCheck(index, offset, breakOffset, this.Duration, ref qty, this.Consumptions))
                        {
                            this.RestoreConsumptions(false);
                            return null;
                        }

                        // Passing MaximumElapse worked units rejects the index.
                        if (++offset > maxElapse)
                        {
                            this.RestoreConsumptions(false);
                            return null;
                        }

                        // ScheduledDuration grows to one more than the units passed, and the tail
                        // formula below depends on that.
                        if (offset + 1 > this.Duration)
                        {
                            this.ScheduledDuration = offset + 1;
                        }
                    }
                }

                this.RestoreConsumptions(false);

                // Example: index 10 with units 0 to 2 worked and no breaks ends with offset 3 and
                // ScheduledDuration 4, so the tail is 10 + 4 + 0 - 1 = 13.
                return new SimplePlacement(true, index, index + this.Duration + breakOffset - 1);  // ラスト1単位はMaxOffsetの外
            }

            breakOffset = 0;  // 前後作業の一番外側のindex

            // Backward, index is the end, and the units before it are worked going back until the
            // quantity is used. This pass checks only breakable requirements; unbreakable ones are
            // checked in the two passes from startIndex.
            for (var offset = 0; qty > 0;)
            {
                if (this.Breakables.Any(
                    req => !req.IsAdequate(index - this.Duration - 1, (offset + this.Duration), breakOffset, this.Duration, this.Consumptions, this)))
                {
                    if (offset == 0)
                    {
                        this.RestoreConsumptions(false);
                        return null;
                    }

                    if (index + offset + --breakOffset < 0)
                    {
                        this.RestoreConsumptions(false);
                        return null;
                    }
                }
                else
                {
                    if (qty > 0 && !workContentsRequirement.WorkContentsCheck(index - 1, offset, breakOffset, this.Duration, ref qty, this.Consumptions))
                    {
                        this.RestoreConsumptions(false);
                        return null;
                    }

                    if (--offset < -maxElapse)
                    {
                        this.RestoreConsumptions(false);
                        return null;
                    }

                    // The duration grows in the same way as forward, one ahead of the units
                    // passed.
                    if (-offset + 1 > this.Duration)
                    {
                        this.ScheduledDuration = -offset + 1;
                    }
                }
            }

            --this.ScheduledDuration;  // 最終配置にcurDuIndex=0が残るので、前もって減らしておく

            // Example: index 20 with three units worked and no breaks ends at offset -3.
            // ScheduledDuration goes to 4 and then 3, and startIndex is 17, the first of the
            // worked units 17 to 19.
            var startIndex = index - this.Duration + breakOffset;
            breakOffset = 0;

            // From startIndex, the lead-in and the span up to MaxOffset are checked as in the
            // forward case, without consuming quantity.
            for (var offset = -1; offset >= this.MinOffset;)
            {
                if (this.Breakables.Any(req => !req.IsAdequate(startIndex, offset, breakOffset, this.Duration, this.Consumptions, this)))
                {
                    if (index + offset + --breakOffset < 0)
                    {
                        this.RestoreConsumptions(false);
                        return null;
                    }
                }
                else if (this.Unbreakables.Any(req => !req.IsAdequate(startIndex, offset, breakOffset, this.Duration, this.Consumptions, this)))
                {
                    this.RestoreConsumptions(false);
                    return null;
                }
                else
                {
                    --offset;
                }
            }

            breakOffset = 0;

            for (var offset = 0; offset < this.MaxOffset;)
            {
                if (this.Breakables.Any(req => !req.IsAdequate(startIndex, offset, breakOffset, this.Duration, this.Consumptions, this)))
                {
                    if (offset == 0)
                    {
                        this.RestoreConsumptions(false);
                        return null;
                    }

                    if (index + offset + ++breakOffset >= this.Length)
                    {
                        this.RestoreConsumptions(false);
                        return null;
                    }
                }
                else if (this.Unbreakables.Any(req => !req.IsAdequate(startIndex, offset, breakOffset, this.Duration, this.Consumptions, this)))
                {
                    this.RestoreConsumptions(false);
                    return null;
                }
                else
                {
                    ++offset;
                }
            }

            this.RestoreConsumptions(false);

            // The head is index and the tail lies before it. Index 20 with Duration 3 and no
            // breaks gives 16.
            return new SimplePlacement(true, index, index - this.Duration + breakOffset - 1);  // ラスト1単位はMaxOffsetの外)
        }

        /// <summary>
        /// The same check as IsPlaceableWCS. The Limited LowestCost scan in WCSSearch uses it.
        /// </summary>
        private SimplePlacement IsPlaceableWithoutAbortion(SimpleRequirement workContentsRequirement, int index)
        {
            return this.IsPlaceableWCS(workContentsRequirement, index);
        }

        protected int WCSPlace(SimpleRequirement workContentsRequirement, int at)
        {
            // The final unit-by-unit placement of the work-contents requirement at a found
            // position. Unlike IsPlaceableWCS it keeps the consumptions and sets ScheduledStart,
            // ScheduledFinish and Status. It returns the number of worked units, or the unchanged
            // Duration when a check fails.
            var qty = workContentsRequirement.Qty;

            this.Consumptions = new List<SimpleConsumption>();
            this.MinOffset =
                Math.Min(this.Requirements.Any() ? this.Requirements.Min(req => req.Leadr) : 0, workContentsRequirement.Leadr);
            this.MaxOffset = this.Requirements.Any()
                             ? this.Requirements.Max(req => req.Leadr + (req.Dur ?? this.Duration))
                             : 0;
            // Breakables and Unbreakables are lazy queries over Requirements here, evaluated at
            // each check. The requirements added at the end come after the last check.
            this.Breakables = this.Requirements.Where(req => req.Breakability == Breakability.Both);
            this.Unbreakables = this.Requirements.Where(req => req.Breakability == Breakability.None);

            var breakOffset = 0;

            var duIndex = this.Duration;
            var workabilityIsImperfect = false;

            if (this.IsForward)
            {
                this.ScheduledStart = at;

                // Lead-in: breakable gaps push back. An unbreakable shortfall does not fail the
                // placement but marks it as workability-imperfect.
                for (var offset = -1; offset >= this.MinOffset;)
                {
                    if (this.Breakables.Any(req => !req.IsWorkable(at, offset, breakOffset, this.Duration, this)))
                    {
                        if (at + offset + --breakOffset < 0)
                        {
                            // Early returns hand back Duration unchanged and skip the status and
                            // the per-unit requirements below.
                            return this.Duration;
                        }
                    }
                    else
                    {
                        workabilityIsImperfect |=
                            this.Unbreakables.Select(req => !req.IsWorkable(at, offset, breakOffset, this.Duration, this)).ToList()
                                .Any(b => b);

                        --offset;
                    }
                }

                breakOffset = 0;

                // Units are worked until qty is used up. The loop stops at that unit even if
                // MaxOffset is not yet covered.
                for (var offset = 0; offset < this.MaxOffset || qty > 0;)
                {
                    if (this.Breakables.Any(req => !req.IsWorkable(at, offset, breakOffset, this.Duration, this)))
                    {
                        if (at + offset + ++breakOffset >= this.Length)
                        {
                            return this.Duration;
                        }
                    }
                    else
                    {
                        if (!workContentsRequirement.WorkContentsCheck(at, offset, breakOffset, this.Duration, ref qty, this.Consumptions))
                        {
                            return this.Duration;
                        }

                        workabilityIsImperfect |=
                            this.Unbreakables.Select(req => !req.IsWorkable(at, offset, breakOffset, this.Duration, this)).ToList()
                                .Any(b => b);

                        if (qty <= 0)
                        {
                            // Example: at 10 with the quantity used up at offset 2 after one break
                            // gives finish 10 + 2 + 1 + 1 = 14 and three worked units.
                            this.ScheduledFinish = at + offset + breakOffset + 1;
                            duIndex = offset + 1;

                            break;
                        }

                        ++offset;
                    }
                }
            }
            else
            {
                this.ScheduledFinish = at;
                breakOffset = 0;  // 前後作業の一番外側のindex

                var offset = -1;

                // Backward, units before at are worked going back until the quantity is used, with
                // only the lead-in side of the window checked.
                while (qty > 0)
                {
                    if (this.Breakables.Any(req => !req.IsWorkable(at - this.Duration, offset + this.Duration, breakOffset, this.Duration, this)))
                    {
                        if (at + offset + --breakOffset < 0)
                        {
                            return this.Duration;
                        }
                    }
                    else
                    {
                        workabilityIsImperfect |=
                            this.Unbreakables
                                .Select(
                                    req => !req.IsWorkable(
                                               at - this.Duration,
                                               offset + this.Duration,
                                               breakOffset,
                                               this.Duration,
                                               this)).ToList().Any(b => b);

                        if (!workContentsRequirement.WorkContentsCheck(at, offset, breakOffset, this.Duration, ref qty, this.Consumptions))
                        {
                            return this.Duration;
                        }

                        --offset;
                    }
                }

                // Example: at 20 with three units worked and no breaks ends at offset -4, so
                // duIndex is 3 and the start is 20 - 4 + 0 + 1 = 17.
                duIndex = -(offset + 1);
                this.ScheduledStart = at + offset + breakOffset + 1;
            }

            this.Status = workabilityIsImperfect ? ScheduleStatus.SchedulePossibledWorkabilityImperfect : ScheduleStatus.NormalExecuteSchedule;

            foreach (var consumption in this.Consumptions.Where(c => c.Resource.Equals(workContentsRequirement.Resource)))
            {
                // Each consumption becomes a one-unit Line requirement, with its offset
                // measured from the activity's edge.
                var criticalPathOffset = consumption.Index - consumption.BreakOffset;
                // Forward example: start 10 and a consumption at Index 13 with BreakOffset 1 give
                // 12, so the piece starts 2 units in. Backward, duIndex is added so that the
                // offset counts from the start: finish 20, duIndex 3 and 17 give 0.
                var dur = this.IsForward
                              ? criticalPathOffset - this.ScheduledStart.Value
                              : criticalPathOffset - this.ScheduledFinish.Value + duIndex;

                this.Requirements.Add(new SimpleRequirement(consumption.Resource, RequirementProfile.Line, Breakability.None, consumption.Quantity, dur, 1));
            }

            return duIndex;
        }

        private bool PlaceForwardSplit(int at, int duIndex)
        {
            // Split placement forward from at. offsets collects the positions of the units
            // actually used, relative to at and shifted by breaks, for AdjustSplit.
            var breakOffset = 0;
            var offsets = new List<int>();

            this.Consumptions = new List<SimpleConsumption>();
            var workabilityIsImperfect = false;

            this.ScheduledStart = at;

            for (var offset = -1; offset >= this.MinOffset;)
            {
                // The split check keeps the consumptions of units that pass and hands back those
                // of units that fail.
                if (this.Breakables.Any(this.GetSplitBreakableResourceCheckFunction(at, offset, breakOffset, this.Duration, this.Consumptions)))
                {
                    if (at + offset + --breakOffset < 0)
                    {
                        return false;
                    }
                }
                else
                {
                    // An unbreakable shortfall only marks the result as imperfect.
                    workabilityIsImperfect |= this.Unbreakables.Count(this.GetResourceCheckFunction(at, offset, breakOffset, this.Duration, this.Consumptions, this)) > 0;

                    offsets.Add(breakOffset + offset--);
                }
            }

            breakOffset = 0;

            for (var offset = 0; offset < this.MaxOffset;)
            {
                if (this.Breakables.Any(this.GetSplitBreakableResourceCheckFunction(at, offset, breakOffset, this.Duration, this.Consumptions)))
                {
                    if (at + offset + ++breakOffset >= this.Length)
                    {
                        return false;
                    }
                }
                else
                {
                    if (offset == 0)
                    {
                        // The first worked unit fixes the start, after any breaks before it.
                        this.ScheduledStart = at + breakOffset;
                    }

                    workabilityIsImperfect |= this.Unbreakables.Count(this.GetResourceCheckFunction(at, offset, breakOffset, this.Duration, this.Consumptions, this)) > 0;

                    offsets.Add(breakOffset + offset++);

                    // The finish falls after the duIndex-th worked unit. If duIndex is not below
                    // MaxOffset the loop never gets there, and the finish is set after the loop.
                    if (offset == duIndex)
                    {
                        this.ScheduledFinish = at + offset + breakOffset;
                    }
                }
            }

            if (duIndex >= this.MaxOffset)
            {
                this.ScheduledFinish = at + duIndex + breakOffset;
            }

            this.Status = workabilityIsImperfect ? ScheduleStatus.SchedulePossibledWorkabilityImperfect : ScheduleStatus.NormalExecuteSchedule;

            // Example: at 10, with unit 0 worked, one blocked unit and then one worked unit,
            // passes offsets 0 and 2 together with any negative lead-in offsets.
            this.AdjustSplit(offsets);

            return true;
        }

        private bool PlaceBackwardSplit(int at, int duIndex)
        {
            var breakOffset = 0;  // 前後作業の一番外側のindex
            var offsets = new List<int>();

            this.Consumptions = new List<SimpleConsumption>();
            var workabilityIsImperfect = false;

            this.ScheduledFinish = at;

            // Backward, the units from at onward that requirements reach past the work, MaxOffset
            // - duIndex of them, are checked first. The work and the lead-in are then checked
            // going back from at.
            for (var offset = 0; offset < this.MaxOffset - duIndex;)
            {
                if (this.Breakables.Any(this.GetSplitBreakableResourceCheckFunction(at - duIndex, offset + duIndex, breakOffset, this.Duration, this.Consumptions)))
                {
                    if (at + offset + ++breakOffset >= this.Length)
                    {
                        return false;
                    }
                }
                else
                {
                    workabilityIsImperfect |= this.Unbreakables.Count(
                        this.GetResourceCheckFunction(at - duIndex, offset + duIndex, breakOffset, this.Duration, this.Consumptions, this)) > 0;

                    offsets.Add(breakOffset + offset++);
                }
            }

            breakOffset = 0;
            var startOffset = 0;

            for (var offset = -1; offset >= this.MinOffset - duIndex;)
            {
                if (this.Breakables.Any(this.GetSplitBreakableResourceCheckFunction(at - duIndex, offset + duIndex, breakOffset, this.Duration, this.Consumptions)))
                {
                    if (at + offset + --breakOffset < 0)
                    {
                        return false;
                    }
                }
                else
                {
                    // The first unit worked before at fixes the finish, shifted back by any
                    // breaks.
                    if (offset == -1)
                    {
                        this.ScheduledFinish = at + breakOffset;
                    }

                    workabilityIsImperfect |= this.Unbreakables.Count(
                        this.GetResourceCheckFunction(at - duIndex, offset + duIndex, breakOffset, this.Duration, this.Consumptions, this)) > 0;

                    // Reaching the duIndex-th unit back fixes the start and records startOffset
                    // for rebasing.
                    if (offset == -duIndex)
                    {
                        this.ScheduledStart = at - duIndex + breakOffset;
                        startOffset = breakOffset + offset;
                    }

                    offsets.Add(breakOffset + offset--);
                }
            }

            // Offsets are rebased so the start unit is 0. Example: at 20, duIndex 2 and no breaks
            // give start 18, and offsets -1 and -2 become 1 and 0.
            offsets = new List<int>(offsets.Select(i => i - startOffset));

            // With a positive MinOffset the loop never reaches -duIndex, so the start is set from
            // where the loop ended.
            if (this.MinOffset > 0)
            {
                this.ScheduledStart = at - duIndex + breakOffset;
            }

            this.Status = workabilityIsImperfect ? ScheduleStatus.SchedulePossibledWorkabilityImperfect : ScheduleStatus.NormalExecuteSchedule;

            this.AdjustSplit(offsets);

            return true;
        }

        /// <summary>
        /// 分割により必要要件を再構成します。
        /// </summary>
        /// <param name="workedOffsets">分割により得た就業ポイント。先頭はのっとの配置に影響を受けたオフセット。負値を指定。</param>
        protected void AdjustSplit(IEnumerable<int> workedOffsets)
        {
            // Works only when the base activity allows more than one split; otherwise the
            // requirements stay as they are.
            if (this.BaseActivity.BaseActivity.MaximumSplits > 1)
            {
                if (this.ScheduledStart != null && this.ScheduledFinish != null)
                {
                    // The length is recomputed from the placed start and finish through Subtract
                    // before the requirements are spread.
                    this.ScheduledDuration = this.Subtract(this.ScheduledStart.Value, this.ScheduledFinish.Value);
                }

                // The table maps each logical unit offset of a requirement to the offset where
                // that unit was actually worked.
                var conversionTable = this.BuildConversionTable(workedOffsets);
                var requirements = new List<SimpleRequirement>();

                // Requirements with Dur 0 are dropped, and a null Dur spans the whole Duration.
                foreach (var requirement
                    in this.Requirements.Where(
                        req => req.Dur != 0))
                {
                    SimpleRequirement modRequirement = null;
                    var current = requirement.Leadr;
                    var until = current + (requirement.Dur ?? this.Duration);

                    // For profiles other than Line, the quantity is spread evenly over the
                    // units. Integer division truncates, so Qty 10 over Dur 4 gives 2 per unit.
                    var totalQty = requirement.ProType != RequirementProfile.Line
                                       ? requirement.Qty / (requirement.Dur ?? this.Duration)
                                       : requirement.Qty;

                    for (var ix = current; ix < until; ix++)
                    {
                        // Example: Leadr 0 and Dur 3, with the table mapping 0, 1 and 2 to 0, 1
                        // and 4, give two pieces: Leadr 0 with Dur 2 and Leadr 4 with Dur 1.
                        var reConverted = conversionTable[ix];

                        if (modRequirement != null)
                        {
                            var deliveredEnd = modRequirement.Leadr + (modRequirement.Dur ?? this.Duration);

                            // Units that land next to the previous piece extend it. A gap starts a
                            // new piece. Total pieces also add to their quantity.
                            if (deliveredEnd == reConverted)
                            {
                                modRequirement.Dur =
                                    (modRequirement.Dur ?? this.Duration) + 1;

                                if (requirement.ProType == RequirementProfile.Total)
                                {
                                    modRequirement.Qty += totalQty;
                                }

                                continue;
                            }

                            requirements.Add(modRequirement);
                        }

                        // A new one-unit piece keeps the unsplit requirement as its origin, and
                        // MultipleSkillsSchedule groups pieces by that origin.
                        modRequirement = new SimpleRequirement(
                            requirement.Resource, requirement.ProType, requirement.Breakability, totalQty, reConverted, 1, requirement);
                    }

                    if (modRequirement != null)
                    {
                        requirements.Add(modRequirement);
                    }
                }

                this.Requirements = requirements;
            }
        }

        private IDictionary<int, int> BuildConversionTable(IEnumerable<int> workedOffsets)
        {
            var table = new Dictionary<int, int>();

            var count = 0;
            // Lead-in offsets get keys -1, -2 and so on, from nearest to farthest. Offsets -1 and
            // -3 become -1→-1 and -2→-3.
            foreach (var index in workedOffsets.Where(i => i < 0).OrderByDescending(i => i))
            {
                table.Add(--count, index);
            }

            count = 0;
            // Work offsets get keys 0, 1, 2 and so on in ascending order, each mapped through
            // Subtract from ScheduledStart, so ScheduledStart must already be set.
            foreach (var index in workedOffsets.Where(i => i >= 0).OrderBy(i => i))
            {
                var unit = this.Subtract(this.ScheduledStart.Value, this.ScheduledStart.Value + index);
                table.Add(count++, unit);
            }

            return table;
        }

        private Func<SimpleRequirement, bool> GetSplitBreakableResourceCheckFunction(int startIndex, int workOffset, int breakOffset, int du, ICollection<SimpleConsumption> baseConsumptions)
        {
            // The predicate is true when the requirement is not adequate at the unit. IsAdequate
            // records into a private list: on failure those consumptions are handed back, and on
            // success they are added to baseConsumptions.
            return requirement =>
                {
                    var curConsumptions = new List<SimpleConsumption>();
                    var result = !requirement.IsAdequate(startIndex, workOffset, breakOffset, du, curConsumptions, this);

                    if (result)
                    {
                        curConsumptions.ForEach(cns => { cns.ReturnResource(false); });
                        return result;
                    }

                    curConsumptions.ForEach(cns => { baseConsumptions.Add(cns); });
                    return result;
                };
        }

        /// <summary>
        /// SimpleScheduledActivityのスケジュールのための先行要因の最早終了を計算し、
        /// それと稼働予定日よりもあとの整数を、最早開始の時刻として採用します。
        /// 順系の場合はそれと開始済の実績を比較して時刻を採用します。
        /// </summary>
        /// <returns>最早開始の時刻入りのNull許容整数。</returns>
        internal virtual int? GetEarliestStart(SimpleScheduler scheduler)
        {
            // A backward activity under Balanced has no front bound, so 0 is returned without
            // looking at constraints.
            if (!this.IsForward && this.LimitType == LimitType.Balanced)
            {
                return 0;
            }

            // 循環的な先行関係を考慮して計算スタックを逆転しないために、引数に基づかない変更はしない。

            // 現時刻を暗黙の先行拘束要因として扱う。
            // ここには作業日（分割拘束時刻）は入っていない。
            var earliestStart = scheduler.Timenow;

            // The actual early start replaces the current time, even an earlier one, when the
            // activity is fixed, has no DecisiveActivities, or is backward. Otherwise a target
            // start can only raise the bound.
            if ((this.BaseActivity.Fixed || this.BaseActivity.DecisiveActivities == null || !this.IsForward) && this.BaseActivity.EarlyStart != null)
            {
                earliestStart = this.BaseActivity.EarlyStart.Value;  // 実際工程を最優先とする。
            }
            else if (this.BaseActivity.BaseActivity.TargetStartEarly != null)
            {
                var targetStart = this.BaseActivity.BaseActivity.TargetStartEarly.Value;

                if (earliestStart < targetStart)
                {
                    earliestStart = targetStart;
                }
            }

            // A fixed activity ignores its constraints.
            if (this.PrecedingConstraints != null && !this.Fixed)
            {
                // The end of the search window for placing a constraint: the late start, or the
                // horizon when that is unknown.
                var latestOfLatestFinish = this.BaseActivity.LateStart ?? scheduler.Length;  // 当初は制約対象作業は配置時点でTailが決定済だが、可変長化で前後区分が崩れた

                foreach (var constraint in this.PrecedingConstraints)
                {
                    // A constraint not yet placed is placed forward now, once its preceding
                    // activity has a finish. A failed placement makes the whole bound null, and
                    // the activity fails.
                    if (constraint.Status == ScheduleStatus.UnexecuteSchedule
                        && constraint.PrecedingActivity.Status != ScheduleStatus.UnexecuteSchedule)
                    {
                        // HandlerがScheduleしている最中はUnexecuteSchedule
                        if (constraint.PrecedingActivity.ScheduledFinish != null)
                        {
                            constraint.BaseConstraint.Direction = Direction.Forward;
                            constraint.SetRequirements();

                            // StartToStart and StartToFinish anchor on the preceding activity's
                            // start. All other types anchor on its finish.
                            var precedingCritical = constraint.ConstraintType != ConstraintType.StartToFinish
                                                        && constraint.ConstraintType != ConstraintType.StartToStart
                                                        ? constraint.PrecedingActivity.ScheduledFinish.Value
                                                        : constraint.PrecedingActivity.ScheduledStart.Value;

                            // Balanced searches up to the whole horizon.
                            var end = this.LimitType == LimitType.Balanced ? scheduler.Length : latestOfLatestFinish;

                            var placement = constraint.Search(precedingCritical, end, this.LimitType, false);  // 夜間の拡張は各制約にあるのでこの場で場外判定はできない

                            if (placement != null && placement.Placed)
                            {
                                constraint.Place(placement.Head);
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }

                    // A constraint whose preceding activity has no position yet does not limit the
                    // start.
                    if (!constraint.IsPlaced)
                    {
                        continue;
                    }

                    var start = earliestStart;

                    if (constraint.ScheduledFinish != null)
                    {
                        // FinishToFinish and StartToFinish take the constraint's finish as this
                        // activity's finish and find the start backward by Duration through
                        // GetStart. The other types start at the constraint's finish. Example:
                        // constraint finish 12, Duration 3 and no blocked units give 9 for the
                        // first pair and 12 otherwise.
                        switch (constraint.ConstraintType)
                        {
                            case ConstraintType.FinishToFinish:
                                start = this.GetStart(constraint.ScheduledFinish.Value);
                                break;
                            case ConstraintType.StartToFinish:
                                start = this.GetStart(constraint.ScheduledFinish.Value);
                                break;
                            case ConstraintType.StartToStart:
                                start = constraint.ScheduledFinish.Value;
                                break;
                            default:
                                start = constraint.ScheduledFinish.Value;
                                break;
                        }
                    }

                    // The latest bound wins. A -1 from GetStart never raises a bound that is not
                    // negative.
                    if (earliestStart < start)
                    {
                        earliestStart = start;
                    }
                }
            }

            return earliestStart;
        }

        /// <summary>
        /// SimpleScheduledActivityのスケジュールのための後続要因の最遅開始を計算し、
        /// それと稼働予定終了とカレンダの機械停止から算定される整数を、
        /// 最遅開始の時刻として採用します。
        /// </summary>
        /// <returns>最遅開始の時刻入りのNull許容整数。</returns>
        internal virtual int? GetLatestFinish(SimpleScheduler scheduler)
        {
            // A forward activity under Balanced has no back bound, so the last index is returned
            // with no constraints and no calendar adjustment.
            if (this.IsForward && this.LimitType == LimitType.Balanced)
            {
                return scheduler.Length - 1;
            }

            var latestFinish = scheduler.Length - 1;  // ともかく終了日最終単位は就業だが、

            // The same override rule as the earliest start, mirrored. A target finish can only
            // lower the bound.
            if ((this.BaseActivity.Fixed || this.BaseActivity.DecisiveActivities == null || this.IsForward) && this.BaseActivity.LateFinish != null)
            {
                latestFinish = this.BaseActivity.LateFinish.Value;  // 実際工程を基本的に最優先とする。
            }
            else if (this.BaseActivity.BaseActivity.TargetFinishLate != null)
            {
                var targetFinish = this.BaseActivity.BaseActivity.TargetFinishLate.Value;

                if (latestFinish > targetFinish)
                {
                    latestFinish = targetFinish;
                }
            }

            // A fixed base activity ignores its succeeding constraints.
            if (this.SucceedingConstraints != null && !this.BaseActivity.Fixed)
            {
                // The start of the search window for placing a constraint: the early finish, or 0
                // when that is unknown.
                var earliestOfEarliestStart = this.BaseActivity.EarlyFinish
                                                    .GetValueOrDefault();  // 後続作業は配置後に前後区分が崩れる可能性がある

                foreach (var constraint in this.SucceedingConstraints)
                {
                    // A constraint not yet placed is placed backward now, once its succeeding
                    // activity has a start. A failed placement returns null and fails the
                    // activity.
                    if (constraint.Status == ScheduleStatus.UnexecuteSchedule
                        && constraint.SucceedingActivity.Status != ScheduleStatus.UnexecuteSchedule)
                    {
                        // HandlerがScheduleしている最中はUnexecuteSchedule
                        if (constraint.SucceedingActivity.ScheduledStart != null)
                        {
                            constraint.BaseConstraint.Direction = Direction.Backward;
                            constraint.SetRequirements();

                            var start = this.LimitType == LimitType.Balanced ? 0 : earliestOfEarliestStart;

                            // StartToFinish and FinishToFinish anchor on the succeeding activity's
                            // finish. The other types anchor on its start.
                            var succeedingCritical = constraint.ConstraintType == ConstraintType.StartToFinish
                                                         ? constraint.SucceedingActivity.ScheduledFinish.Value
                                                         : (constraint.ConstraintType == ConstraintType.FinishToFinish
                                                                ? constraint.SucceedingActivity.ScheduledFinish.Value
                                                                : constraint.SucceedingActivity.ScheduledStart.Value);

                            var placement = constraint.Search(start, succeedingCritical, this.LimitType, false);  // 夜間の拡張は各制約にあるのでこの場で場外判定はできない

                            if (placement != null && placement.Placed)
                            {
                                constraint.Place(placement.Head);
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }

                    if (!constraint.IsPlaced)
                    {
                        continue;
                    }

                    var finish = latestFinish;

                    {
                        if (constraint.ScheduledStart != null)
                        {
                            // FinishToFinish and the default type use the constraint's start as
                            // this activity's finish. StartToFinish and StartToStart derive the
                            // finish forward by Duration through GetFinish. Example: constraint
                            // start 40, Duration 3 and no blocked units give 40 for the first pair
                            // and 43 for the second.
                            switch (constraint.ConstraintType)
                            {
                                case ConstraintType.FinishToFinish:
                                    {
                                        finish = constraint.ScheduledStart.Value;
                                    }

                                    break;
                                case ConstraintType.StartToFinish:
                                    {
                                        finish = this.GetFinish(constraint.ScheduledStart.Value);
                                    }

                                    break;
                                case ConstraintType.StartToStart:
                                    {
                                        finish = this.GetFinish(constraint.ScheduledStart.Value);
                                    }

                                    break;
                                default:
                                    {
                                        finish = constraint.ScheduledStart.Value;
                                    }

                                    break;
                            }
                        }
                    }

                    // The earliest bound wins.
                    if (latestFinish > finish)
                    {
                        latestFinish = finish;
                    }
                }
            }

            // The calendar adjustment below may return null, and Schedule treats that as failure.
            return this.AdjustLateFinishByStartCalendar(latestFinish);
        }

        private int? AdjustLateFinishByStartCalendar(int lateFinish)
        {
            // Reads this.Requirements, which during Schedule is still the list from before the
            // reset. The null-conditional means a null list finds neither calendar.
            var calendar = this.Requirements
                    ?.FirstOrDefault(req => req.Resource.ResType == ResourceType.Calendar && req.Breakability == Breakability.Both);

            var setupCalendar = this.Requirements
                    ?.FirstOrDefault(req => req.Resource.ResType == ResourceType.Calendar && req.Breakability == Breakability.None);

            // With a breakable calendar, the start is found by stepping back Duration
            // workable units on that calendar. Without one, it is plain subtraction.
            var startPoint = calendar == null ? lateFinish - this.Duration : calendar.Resource.Workability.AddDate(lateFinish, -this.Duration);

            // Example without a breakable calendar: late finish 50 and Duration 4 give start 46.
            // If the analyzed activity's AddDate(46, -1) gives 44, the start becomes 45 and the
            // result 49.
            if (setupCalendar != null)
            {
                // A non-breakable calendar moves the start to one unit after the previous
                // workable date of the activity calendar. A null result counts as 0.
                startPoint = this.BaseActivity.AddDate(startPoint ?? 0, -1).GetValueOrDefault() + 1;
            }

            // Without a breakable calendar, a null start counts as 0 here as well.
            return calendar == null ? startPoint.GetValueOrDefault() + this.Duration : calendar.Resource.Workability.AddDate(startPoint, this.Duration);
        }

        /// <summary>
        /// An empty hook here, called after each skill candidate that is skipped or only kept.
        /// Subclasses may override it.
        /// </summary>
        protected virtual void ProceedToNextAlternative(SimpleScheduler scheduler)
        {
        }

        internal override bool PlaceForward(int at, int duIndex)
        {
            // With more than one split allowed, the split variant is used, and AdjustSplit then
            // rewrites the requirements.
            if (this.BaseActivity.BaseActivity.MaximumSplits > 1)
            {
                return this.PlaceForwardSplit(at, duIndex);
            }

            return base.PlaceForward(at, duIndex);
        }

        protected override bool PlaceBackward(int at, int duIndex)
        {
            // Same rule as PlaceForward, for backward placement.
            if (this.BaseActivity.BaseActivity.MaximumSplits > 1)
            {
                return this.PlaceBackwardSplit(at, duIndex);
            }

            return base.PlaceBackward(at, duIndex);
        }

        protected override bool CheckSplitBreak()
        {
            // After a worked unit, true comes back once Splits runs out, or while WorkedLength is
            // still not negative. WorkedLength is only counted down when Splits has not run out.
            // After a break, true comes back once Interval reaches 0.
            if (this.LastWorked)
            {
                if (--this.Splits <= 0 || --this.WorkedLength >= 0)
                {
                    return true;
                }
            }
            else
            {
                if (--this.Interval <= 0)
                {
                    return true;
                }
            }

            // A false result also marks the previous unit as not worked.
            this.LastWorked = false;

            return false;
        }

        protected override void InitializeSplitLimits()
        {
            // Resets the counters for a new attempt. MaximumSplits 3 and ShortestSplits 2 give
            // Splits 3 and WorkedLength 2, and a null MaximumInterval removes the interval limit.
            this.Splits = this.BaseActivity.BaseActivity.MaximumSplits;
            this.Interval = this.MaximumInterval;
            this.WorkedLength = this.MinimumWorkLength;
            this.LastWorked = false;
        }

        protected override void PlaceWithTotalLoadResource(int at)
        {
            // A temporary activity on the same analyzed activity carries only the requirements
            // that have a TotalLoadResource, moved onto that resource and made unbreakable. It is
            // placed at the same index and not stored by this object.
            var scheduledActivity = new SimpleScheduledActivity(
                this.BaseActivity,
                this.Requirements.Where(req => req.Resource.TotalLoadResource != null)
                    .Select(req => new SimpleRequirement(req) { Resource = req.Resource.TotalLoadResource, Breakability = Breakability.None })
                    .ToList(),
                this.Length);
            scheduledActivity.Place(at);
        }

        protected override void SplitWork()
        {
            // On the first worked unit after a break, Interval and WorkedLength start again from
            // their limits. Every worked unit then counts WorkedLength down by one.
            if (!this.LastWorked)
            {
                this.Interval = this.MaximumInterval;
                this.WorkedLength = this.MinimumWorkLength;
            }

            this.LastWorked = true;

            --this.WorkedLength;
        }

        public override string ToString() => this.BaseActivity.ToString();
    }
}
