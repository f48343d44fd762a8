/*
 * Holds the scheduling state of one activity during analysis and computes its dates from its base
 * activity, its calendar requirements and the links on either side of it. Early dates are bounded
 * by the time-now, a target start, compulsory dates and the early dates of incoming links. Late
 * dates are bounded by the horizon end, a target finish, compulsory dates and the late dates of
 * outgoing links. Links are registered through AddPrecedingConstraint and AddSucceedingConstraint,
 * and the date methods read those lists. Changed dates can be pushed along the links recursively,
 * with early dates only moving later and late dates only moving earlier. Float is derived once
 * both an early and a late start exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// スケジュール計算中の受注明細情報を扱うクラスです。
    /// </summary>
    public class SimpleAnalyzedActivity : SimpleAnalyzed
    {
        /// <summary>
        /// 解析前の受注明細情報を取得します。
        /// </summary>
        internal SimpleActivity BaseActivity { get; private set; }

        /// <summary>
        /// 決定型制約の追加に伴い一時的に無効化された制約を取得または設定します。
        /// </summary>
        internal List<SimpleAnalyzedActivity> DecisiveActivities { get; private set; }

        /// <summary>
        /// トータルフロートを取得または設定します。
        /// </summary>
        internal int TotalFloat { get; private set; }

        /// <summary>
        /// フリーフロートを取得または設定します。
        /// </summary>
        internal int FreeFloat { get; private set; }

        /// <summary>
        /// 固定値化を取得または設定します。
        /// </summary>
        internal bool Fixed =>
            BaseActivity.Fixed;

        /// <summary>
        /// スケジュールされた順番を取得または設定します。
        /// </summary>
        internal int ScheduleOrder { get; private set; }

        /// <summary>
        /// ループ状況での解析かを取得します。
        /// </summary>
        internal bool Loop { get; private set; }

        /// <summary>
        /// 自分が後続の制約のリストを取得または設定します。
        /// </summary>
        internal IList<SimpleAnalyzedConstraint> PrecedingConstraints { get; private set; }

        /// <summary>
        /// 自分が先行となっている制約のリストを取得または設定します。
        /// </summary>
        internal IList<SimpleAnalyzedConstraint> SucceedingConstraints { get; private set; }

        /// <summary>
        /// 品目0の工程の所要時間を取得します。
        /// </summary>
        internal override int Duration =>
            BaseActivity.Duration;

        /// <summary>
        /// カレンダ資源の要求リストを取得します。
        /// </summary>
        internal override IEnumerable<SimpleRequirement> CalendarRequirements
        {
            get
            {
                // A missing requirement collection yields an empty list rather than null, so
                // callers can use Any, Count and First directly.
                if (BaseActivity.Requirements == null)
                {
                    return new List<SimpleRequirement>();
                }

                // The Where query is lazy, so each Any, Count or First on the result filters
                // BaseActivity.Requirements again, as the collection stands at that moment.
                return BaseActivity.Requirements.Where(req =>
                    req.Resource.ResType == ResourceType.Calendar);
            }
        }

        /// <summary>
        /// 順方向解析かを取得します。
        /// </summary>
        internal bool IsForward =>
            AnalyzedDirection == Direction.Forward;

        /// <summary>
        /// 解析方向を取得します。
        /// </summary>
        internal Direction AnalyzedDirection { get; private set; } = Direction.None;

        /// <summary>
        /// SimpleAnalyzedActivity クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="baseActivity">分析される受注明細情報です。</param>
        /// <param name="loop">ループ状況からの分析であるかを示します。</param>
        internal SimpleAnalyzedActivity(SimpleActivity baseActivity, bool loop, Direction direction = Direction.None)
        {
            BaseActivity = baseActivity;
            Loop = loop;
            // The direction defaults to None, which counts as not forward, so SetFloat takes its
            // backward branch for such an activity.
            AnalyzedDirection = direction;
        }

        /// <summary>
        /// 自分を順方向に配置します。
        /// </summary>
        /// <param name="calendarReqs">自分の有効なカレンダ資源以外の要求です。</param>
        /// <param name="index">検索開始日です。</param>
        /// <returns>配置終了日です。配置できなかったときは負数値を返します。</returns>
        private int TryPlaceForward(SimpleScheduler scheduler, IEnumerable<SimpleRequirement> calendarReqs, int index)
        {
            // The first pass only runs when some Leadr is negative. It then checks each day from
            // index-1 back to index+minLeadr.
            var minLeadr = calendarReqs.Min(req => req.Leadr);
            // maxOffset is the furthest day any requirement reaches past the start: its Leadr plus
            // its own Dur, or the activity Duration when Dur is unset. For example, Leadr 1 with
            // no Dur and Duration 3 gives 4.
            var maxOffset = calendarReqs.Max(req => req.Leadr + (req.Dur.HasValue ? req.Dur.Value : BaseActivity.Duration));
            // Breakable calendars allow the work to stretch over non-working days. Unbreakable
            // calendars reject the placement outright when a day is non-working.
            var splittables = calendarReqs.Where(req => req.Breakability == Breakability.Both);
            // A requirement is checked only if its Breakability is Both or None.
            var nonsplittables = calendarReqs.Where(req => req.Breakability == Breakability.None);
            var breakOffset = 0;

            // First pass, over lead days before index. A non-workable breakable day pushes
            // breakOffset one more day back and the same offset is tested again, so offset only
            // moves once every requirement accepts the day.
            for (var offset = -1; offset >= minLeadr;)
            {
                if (splittables.Any(req =>
                    !req.IsWorkable(index, offset, breakOffset, BaseActivity.Duration)))
                {
                    breakOffset--;
                }
                else if (nonsplittables.Any(req =>
                    !req.IsWorkable(index, offset, breakOffset, BaseActivity.Duration)))
                {
                    return -1;
                }
                else
                {
                    offset--;
                }
            }

            // The lead-time shift is discarded, so the second pass counts breaks from the start
            // day forwards only.
            breakOffset = 0;
            int? finishSkipOffset = null;

            // Second pass, from the start day through the operation and any requirement tails up
            // to maxOffset. breakOffset widens by one for each non-working day of a breakable
            // calendar.
            for (var offset = 0; offset < maxOffset;)
            {
                if (splittables.Any(req =>
                    !req.IsWorkable(index, offset, breakOffset, BaseActivity.Duration)))
                {
                    if (offset == 0) // 前方配置の際はskipがあり得ないから
                    {
                        return -1;
                    }

                    breakOffset++;
                }
                else if (nonsplittables.Any(req =>
                    !req.IsWorkable(index, offset, breakOffset, BaseActivity.Duration)))
                {
                    return -1;
                }
                else
                {
                    offset++;

                    // Reaching Duration marks the end of the operation proper. Breaks found after
                    // this belong to requirement tails beyond Duration and are kept out of the
                    // finish.
                    if (offset == BaseActivity.Duration)
                    {
                        finishSkipOffset = breakOffset;
                    }
                }
            }

            // The finish is the start plus Duration plus the breaks inside the operation. If no
            // shift was recorded at offset Duration, the total breakOffset is used. For example,
            // index 10, Duration 3 and one skipped day gives 14.
            return index + BaseActivity.Duration + (finishSkipOffset ?? breakOffset);
        }

        /// <summary>
        /// 逆方向スケジューリングによる遅延日程を設定します。
        /// </summary>
        /// <param name="scheduler">スケジューラのインスタンスです。</param>
        internal void SetLateDates(SimpleScheduler scheduler)
        {
            // Late placement begins from the latest allowed finish, which already takes in
            // compulsory dates, the horizon, the target finish and successor links.
            var latestFinish = GetLatestFinish(scheduler);
            var calendarReqs = BaseActivity.Requirements == null
                ? new List<SimpleRequirement>()
                : BaseActivity.Requirements.Where(req => req.Resource.ResType == ResourceType.Calendar);

            // Without calendars the dates are plain day arithmetic: a latest finish of 20 and
            // Duration 5 give LateStart 15.
            if (!calendarReqs.Any())
            {
                LateFinish = latestFinish;
                LateStart = latestFinish - BaseActivity.Duration;
                return;
            }

            if (calendarReqs.Count() == 1)
            {
                var req = calendarReqs.First();
                // With one calendar, SearchCalendar looks backward from latestFinish for room to
                // fit Duration. A null result leaves both late dates null.
                LateFinish = req.SearchCalendar(latestFinish, BaseActivity.Duration, Direction.Backward);
                LateStart = LateFinish == null
                    ? (int?)null
                    : req.Resource.AddDate(LateFinish.Value, -BaseActivity.Duration);
                // LateFinish is recomputed forward from the calendar-based start, so the pair
                // stays consistent under the resource's AddDate.
                if (LateStart != null)
                {
                    LateFinish = req.Resource.AddDate(LateStart.Value, BaseActivity.Duration);
                }

                return;
            }

            // With several calendars, each candidate finish is tried from latestFinish down to 1
            // and the first one TryPlaceBackward accepts is kept. Day 0 is never tried, and if no
            // day fits, LateStart and LateFinish keep the values they had.
            for (var index = latestFinish; index > 0; index--)
            {
                var lateStart = TryPlaceBackward(scheduler, calendarReqs, index);

                if (lateStart >= 0)
                {
                    LateFinish = index;
                    LateStart = lateStart;

                    return;
                }
            }
        }

        /// <summary>
        /// 自分を逆方向に配置します。
        /// </summary>
        /// <param name="calendarReqs">自分の有効なカレンダ資源以外の要求です。</param>
        /// <param name="index">検索開始日です。</param>
        /// <returns>配置開始日です。配置できなかったときは負数値を返します。</returns>
        private int TryPlaceBackward(SimpleScheduler scheduler, IEnumerable<SimpleRequirement> calendarReqs, int index)
        {
            // index is the candidate finish. Every IsWorkable call is therefore anchored at the
            // start, index - Duration, and offsets are counted from that start.
            var duOffset = BaseActivity.Duration;
            var minLeadr = calendarReqs.Min(req => req.Leadr);
            var maxOffset = calendarReqs.Max(req => req.Leadr + (req.Dur.HasValue ? req.Dur.Value : BaseActivity.Duration));
            var splittables = calendarReqs.Where(req => req.Breakability == Breakability.Both);
            var nonsplittables = calendarReqs.Where(req => req.Breakability == Breakability.None);
            var breakOffset = 0;

            // First pass, over requirement tails that run past the finish (offsets Duration up to
            // maxOffset-1 from the start). A breakable non-working day adds to breakOffset, and
            // placement fails once the shifted day passes scheduler.Length.
            for (var offset = 1; offset <= maxOffset - duOffset;)
            {
                if (splittables.Any(req =>
                    !req.IsWorkable(index - duOffset, offset + duOffset - 1, breakOffset, Duration)))
                {
                    breakOffset++;

                    if (index + offset + breakOffset - 1 > scheduler.Length)
                    {
                        return -1;
                    }
                }
                else if (nonsplittables.Any(req =>
                    !req.IsWorkable(index - duOffset, offset + duOffset - 1, breakOffset, Duration)))
                {
                    return -1;
                }
                else
                {
                    offset++;
                }
            }

            // Breaks after the finish do not move the start, so the count restarts for the
            // backward pass.
            breakOffset = 0;

            // Second pass, back from the last operation day (offset Duration-1 from the start)
            // through the operation and its lead days down to minLeadr-1. Breaks found here move
            // the start earlier.
            for (var offset = 0; offset >= minLeadr - duOffset;)
            {
                if (splittables.Any(req =>
                    !req.IsWorkable(index - duOffset, offset + duOffset - 1, breakOffset, Duration)))
                {
                    // The last operation day, just before index, must itself be workable, or the
                    // finish would not be index.
                    if (offset == 0)
                    {
                        return -1;
                    }

                    breakOffset--;

                    // A shift past day 0 would put work before the start of the horizon, so
                    // placement fails.
                    if (index + offset + breakOffset - 1 < 0)
                    {
                        return -1;
                    }
                }
                else if (nonsplittables.Any(req =>
                    !req.IsWorkable(index - duOffset, offset + duOffset - 1, breakOffset, Duration)))
                {
                    return -1;
                }
                else
                {
                    offset--;
                }
            }

            // breakOffset counts every break met in the second pass, lead days included. For
            // example, index 20, Duration 3 and one non-working day give a start of 16.
            return index - duOffset + breakOffset;
        }

        /// <summary>
        /// この受注明細の最遅終了日を取得します。
        /// </summary>
        /// <param name="scheduler">スケジューラのインスタンスです。</param>
        /// <returns>この受注明細の最遅終了日です。</returns>
        internal int GetLatestFinish(SimpleScheduler scheduler)
        {
            // A compulsory finish overrides every other bound, including links and the horizon.
            if (BaseActivity.CompulsoryFinish != null)
            {
                return (int)BaseActivity.CompulsoryFinish;
            }

            if (BaseActivity.CompulsoryStart != null)
            {
                // A compulsory start fixes the finish at start plus Duration through AddDate. A
                // null AddDate result falls through to the regular bounds.
                var finishAfterStart = AddDate((int)BaseActivity.CompulsoryStart, BaseActivity.Duration);

                if (finishAfterStart != null)
                {
                    return (int)finishAfterStart;
                }
            }

            // Otherwise the bound starts at the last day of the horizon and is pulled down by the
            // target finish. A null TargetFinishLate compares false and leaves the bound
            // unchanged.
            var latest = scheduler.Length - 1;

            if (latest > BaseActivity.TargetFinishLate)
            {
                latest = (int)BaseActivity.TargetFinishLate;
            }

            if (SucceedingConstraints != null)
            {
                foreach (var succeedingConstraint in SucceedingConstraints)
                {
                    // For FinishToStart and FinishToFinish links, the link's LateStart is the
                    // latest day this activity may finish, so it caps latest directly. A null
                    // LateStart compares false and is ignored.
                    if (succeedingConstraint.ConstraintType == ConstraintType.FinishToStart
                        || succeedingConstraint.ConstraintType == ConstraintType.FinishToFinish)
                    {
                        if (latest > succeedingConstraint.LateStart)
                        {
                            latest = (int)succeedingConstraint.LateStart;
                        }
                    }
                    else
                    {
                        // For start-based links the cap applies to this activity's start. The
                        // implied start AddDate(latest, -Duration) is compared with the link's
                        // LateStart; when it is later, the finish becomes LateStart plus Duration.
                        // With latest 30, Duration 5 and LateStart 20, the start 25 exceeds 20, so
                        // latest becomes AddDate(20, 5).
                        var latestCandidate = AddDate(latest, -BaseActivity.Duration);
                        if (latestCandidate > succeedingConstraint.LateStart)
                        {
                            latestCandidate = AddDate((int)succeedingConstraint.LateStart, BaseActivity.Duration);
                            latest = (int)latestCandidate;
                        }
                    }
                }
            }

            return latest;
        }

        /// <summary>
        /// フロートを設定します。
        /// </summary>
        /// <param name="scheduler">Schedulerインスタンスを取得または設定します。</param>
        internal void SetFloat(SimpleScheduler scheduler)
        {
            // Float needs both an early and a late start. If either is missing, both floats are
            // reported as unbounded with int.MaxValue.
            if (LateStart == null || EarlyStart == null)
            {
                TotalFloat = int.MaxValue;
                FreeFloat = int.MaxValue;
                return;
            }

            // TotalFloat comes from the gap between EarlyStart and LateStart through the base
            // Subtract. FreeFloat starts at the same value and can only be lowered below.
            TotalFloat = Subtract((int)EarlyStart, (int)LateStart);
            FreeFloat = TotalFloat;

            // In forward analysis, free float is limited by successors. Each outgoing link's late
            // window is computed from the successor's early dates, giving how late this activity
            // could run while the successor keeps its earliest dates. GetLateDates throws
            // NotSupportedException for a link with several calendars, and that exception leaves
            // this method.
            if (AnalyzedDirection == Direction.Forward)
            {
                if (SucceedingConstraints != null)
                {
                    var candidate = int.MaxValue;

                    foreach (var succeedingConstraint in SucceedingConstraints)
                    {
                        succeedingConstraint.GetLateDates(scheduler, succeedingConstraint.SucceedingActivity.EarlyStart, succeedingConstraint.SucceedingActivity.EarlyFinish, out int? lateStart, out int? lateFinish);

                        if (lateStart != null)
                        {
                            // Finish-based links compare the link's late start with this
                            // activity's EarlyFinish; start-based ones compare it with EarlyStart.
                            if (succeedingConstraint.ConstraintType == ConstraintType.FinishToFinish
                                || succeedingConstraint.ConstraintType == ConstraintType.FinishToStart)
                            {
                                if (EarlyFinish != null)
                                {
                                    candidate = Subtract((int)EarlyFinish, (int)lateStart);
                                }
                            }
                            else
                            {
                                if (EarlyStart != null)
                                {
                                    candidate = Subtract((int)EarlyStart, (int)lateStart);
                                }
                            }

                            // candidate is not reset between constraints. When a link yields no
                            // value, the previous candidate is compared again, which has no effect
                            // because FreeFloat is already at or below it.
                            if (candidate < FreeFloat)
                            {
                                FreeFloat = candidate;
                            }
                        }
                    }
                }
            }
            else
            {
                // In backward analysis the mirror rule applies. Each incoming link's early window
                // comes from the predecessor's late dates, and its early finish is measured
                // against LateStart for FinishToStart or StartToStart links, or against LateFinish
                // otherwise.
                if (PrecedingConstraints != null)
                {
                    var candidate = int.MaxValue;

                    foreach (var precedingConstraint in PrecedingConstraints)
                    {
                        precedingConstraint.GetEarlyDates(scheduler, precedingConstraint.PrecedingActivity.LateStart, precedingConstraint.PrecedingActivity.LateFinish, out int? earlyStart, out int? earlyFinish);
                        if (earlyFinish != null)
                        {
                            if (precedingConstraint.ConstraintType == ConstraintType.FinishToStart
                                || precedingConstraint.ConstraintType == ConstraintType.StartToStart)
                            {
                                if (LateStart != null)
                                {
                                    candidate = Subtract((int)earlyFinish, (int)LateStart);
                                }
                            }
                            else
                            {
                                if (LateFinish != null)
                                {
                                    candidate = Subtract((int)earlyFinish, (int)LateFinish);
                                }
                            }

                            if (candidate < FreeFloat)
                            {
                                FreeFloat = candidate;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 早期日程を後続分析される工程に伝播させます。
        /// </summary>
        /// <param name="scheduler">スケジューラを指定します。</param>
        /// <param name="recursive">再帰的に実行するかを指定します。</param>
        internal void PropagateEarlyDates(SimpleScheduler scheduler, bool recursive = false)
        {
            // Each outgoing link first takes new early dates from this activity. Without
            // recursive, propagation stops at the links and successors are not touched.
            if (SucceedingConstraints != null)
            {
                foreach (var succeedingConstraint in SucceedingConstraints)
                {
                    succeedingConstraint.SetEarlyDates(scheduler, EarlyStart, EarlyFinish);

                    if (recursive)
                    {
                        // A start-based successor is pushed by the link's EarlyFinish as a start,
                        // a finish-based one as a finish. Each Delay call returns false when the
                        // candidate is not later, which ends that branch.
                        if (succeedingConstraint.ConstraintType == ConstraintType.FinishToStart
                            || succeedingConstraint.ConstraintType == ConstraintType.StartToStart)
                        {
                            if (succeedingConstraint.SucceedingActivity.DelayByEarlyStart(scheduler, succeedingConstraint.EarlyFinish))
                            {
                                succeedingConstraint.SucceedingActivity.PropagateEarlyDates(scheduler, true);
                            }
                        }
                        else
                        {
                            if (succeedingConstraint.SucceedingActivity.DelayByEarlyFinish(scheduler, succeedingConstraint.EarlyFinish))
                            {
                                succeedingConstraint.SucceedingActivity.PropagateEarlyDates(scheduler, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 遅延日程を分析される前工程に伝播させます。
        /// </summary>
        /// <param name="scheduler">スケジューラを指定します。</param>
        /// <param name="recursive">再帰的に実行するかを指定します。</param>
        internal void PropagateLateDates(SimpleScheduler scheduler, bool recursive = false)
        {
            // Each incoming link takes its late dates from this activity. Without recursive,
            // predecessors are not touched.
            if (PrecedingConstraints != null)
            {
                foreach (var precedingConstraint in PrecedingConstraints)
                {
                    precedingConstraint.SetLateDates(scheduler, this);

                    if (recursive)
                    {
                        if (precedingConstraint.ConstraintType == ConstraintType.FinishToStart
                            || precedingConstraint.ConstraintType == ConstraintType.FinishToFinish)
                        {
                            // Finish-based links give the predecessor a new latest finish and
                            // start-based ones a new latest start; the link's LateStart carries
                            // the value in both cases. A false return, meaning the predecessor did
                            // not move earlier, ends that branch.
                            if (precedingConstraint.PrecedingActivity.AdvanceByLateFinish(scheduler, precedingConstraint.LateStart))
                            {
                                precedingConstraint.PrecedingActivity.PropagateLateDates(scheduler, true);
                            }
                        }
                        else
                        {
                            if (precedingConstraint.PrecedingActivity.AdvanceByLateStart(scheduler, precedingConstraint.LateStart))
                            {
                                precedingConstraint.PrecedingActivity.PropagateLateDates(scheduler, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 早期終了日有効変更する。
        /// </summary>
        /// <param name="scheduler">スケジューラを指定します。</param>
        /// <param name="earlyFinishCandidate">候補となる早期終了日です。</param>
        /// <returns>影響の有無です。</returns>
        internal bool DelayByEarlyFinish(SimpleScheduler scheduler, int? earlyFinishCandidate)
        {
            // Only a strictly later candidate is applied. A null on either side compares false, so
            // nothing changes and false is returned.
            if (EarlyFinish < earlyFinishCandidate)
            {
                EarlyFinish = earlyFinishCandidate;
                // The start is rederived from the new finish so the pair keeps Duration apart, and
                // successors are then updated recursively. For example, EarlyFinish 10 moved to 12
                // with Duration 3 gives EarlyStart AddDate(12, -3).
                EarlyStart = AddDate((int)EarlyFinish, -Duration);
                PropagateEarlyDates(scheduler, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 早期開始日有効変更する。
        /// </summary>
        /// <param name="scheduler">スケジューラを指定します。</param>
        /// <param name="earlyStartCandidate">候補となる早期開始日です。</param>
        /// <returns>影響の有無です。</returns>
        internal bool DelayByEarlyStart(SimpleScheduler scheduler, int? earlyStartCandidate)
        {
            // Only a strictly later start is applied, with a null on either side comparing false.
            // The finish follows at Duration after it before successors are updated.
            if (EarlyStart < earlyStartCandidate)
            {
                EarlyStart = earlyStartCandidate;
                EarlyFinish = AddDate((int)EarlyStart, Duration);
                PropagateEarlyDates(scheduler, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 遅延開始日を有効変更します。
        /// </summary>
        /// <param name="scheduler">スケジューラを指定します。</param>
        /// <param name="lateStartCandidate">候補となる早期開始日です。</param>
        /// <returns>影響の有無です。</returns>
        internal bool AdvanceByLateStart(SimpleScheduler scheduler, int? lateStartCandidate)
        {
            // Only a strictly earlier candidate is applied. Moving LateFinish with it keeps
            // Duration between the two before predecessors are updated.
            if (LateStart > lateStartCandidate)
            {
                LateStart = lateStartCandidate;
                LateFinish = AddDate((int)LateStart, Duration);
                PropagateLateDates(scheduler, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 遅延開始日を有効変更します。
        /// </summary>
        /// <param name="scheduler">スケジューラを指定します。</param>
        /// <param name="lateFinishCandidate">候補となる早期開始日です。</param>
        /// <returns>影響の有無です。</returns>
        internal bool AdvanceByLateFinish(SimpleScheduler scheduler, int? lateFinishCandidate)
        {
            // Only a strictly earlier finish is applied, and the start is rederived Duration
            // before it.
            if (LateFinish > lateFinishCandidate)
            {
                LateFinish = lateFinishCandidate;
                LateStart = AddDate((int)LateFinish, -Duration);
                PropagateLateDates(scheduler, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 決定型制約により有効変更された工程をリストに加えます。
        /// </summary>
        /// <param name="addingActivity">リストに加えられる工程です。</param>
        internal void AddDecisiveActivity(SimpleAnalyzedActivity addingActivity)
        {
            // The list is created on first use, so DecisiveActivities stays null until an activity
            // is added. Duplicates are not filtered.
            if (DecisiveActivities == null)
            {
                DecisiveActivities = new List<SimpleAnalyzedActivity>();
            }

            DecisiveActivities.Add(addingActivity);
        }

        /// <summary>
        /// 自身に従属する決定型制約により無効化された工程のリストを差し替えます。
        /// </summary>
        /// <param name="decisiveActivities">決定型制約による無効化が確認された工程です。</param>
        internal void SetDecisiveActivities(List<SimpleAnalyzedActivity> decisiveActivities)
        {
            // The given list reference is stored itself, not a copy, so later changes the caller
            // makes to it show here. Passing null clears it.
            DecisiveActivities = decisiveActivities;
        }

        /// <summary>
        /// 自分が後続となる制約を追加します。
        /// </summary>
        /// <param name="addingConstraint">追加される制約です。</param>
        internal void AddPrecedingConstraint(SimpleAnalyzedConstraint addingConstraint)
        {
            // PrecedingConstraints is null until the first link is added, and the date methods
            // check for null before iterating. No duplicate check is made.
            if (PrecedingConstraints == null)
            {
                PrecedingConstraints = new List<SimpleAnalyzedConstraint>();
            }

            PrecedingConstraints.Add(addingConstraint);
        }

        /// <summary>
        /// 自分が先行となる制約を追加します。
        /// </summary>
        /// <param name="addingConstraint">追加される制約です。</param>
        internal void AddSucceedingConstraint(SimpleAnalyzedConstraint addingConstraint)
        {
            // SucceedingConstraints is null until the first link is added. No duplicate check is
            // made.
            if (SucceedingConstraints == null)
            {
                SucceedingConstraints = new List<SimpleAnalyzedConstraint>();
            }

            SucceedingConstraints.Add(addingConstraint);
        }

        /// <summary>
        /// スケジュールの順序を設定します。
        /// </summary>
        /// <param name="scheduleOrder">スケジュールの順序です。</param>
        internal void SetScheduleOrder(int scheduleOrder)
        {
            ScheduleOrder = scheduleOrder;
        }

        /// <summary>
        /// ソフトロジックに参加させます。
        /// </summary>
        /// <param name="activityToJoin">参加させる受注明細です。</param>
        internal virtual void JoinSoftLogicGroup(SimpleAnalyzedActivity activityToJoin)
        {
        }

        /// <summary>
        /// この分析工程の最早開始日を取得します。
        /// </summary>
        /// <param name="scheduler">スケジューラのインスタンスを指定します。</param>
        /// <param name="start">範囲開始日です。</param>
        /// <param name="finish">範囲終了日です。</param>
        /// <returns>この分析工程の最早開始日です。</returns>
        internal override int? GetEarliestStart(SimpleScheduler scheduler, int? start = null, int? finish = null)
        {
            // A compulsory start wins outright. When a compulsory finish is also set,
            // BaseActivity.Duration is overwritten with the span between them, which changes
            // Duration for every later calculation on this activity.
            if (BaseActivity.CompulsoryStart != null)
            {
                var compulsoryStart = (int)BaseActivity.CompulsoryStart;

                if (BaseActivity.CompulsoryFinish != null)
                {
                    var compulsoryFinish = (int)BaseActivity.CompulsoryFinish;

                    BaseActivity.Duration = Subtract(compulsoryStart, compulsoryFinish);
                }

                return compulsoryStart;
            }

            if (BaseActivity.CompulsoryFinish != null)
            {
                var compulsoryFinish = (int)BaseActivity.CompulsoryFinish;
                // A compulsory finish alone places the start Duration days before it through
                // AddDate. A null result falls through to the regular bounds.
                var startBeforeFinish = AddDate(compulsoryFinish, -BaseActivity.Duration);

                if (startBeforeFinish != null)
                {
                    return (int)startBeforeFinish;
                }
            }

            // Regular bounds: the start is never before the scheduler's time-now and is raised to
            // TargetStartEarly when that is later. A null target compares false.
            var earliest = scheduler.Timenow;

            if (earliest < BaseActivity.TargetStartEarly)
            {
                earliest = (int)BaseActivity.TargetStartEarly;
            }

            if (PrecedingConstraints != null)
            {
                // Only links whose EarlyFinish is already known contribute, and each link can only
                // raise earliest.
                foreach (var precedingConstraint in PrecedingConstraints.Where(acn => acn.EarlyFinish.HasValue))
                {
                    // For FinishToStart and StartToStart links, this activity's start must not
                    // precede the link's EarlyFinish.
                    if (precedingConstraint.ConstraintType == ConstraintType.FinishToStart
                        || precedingConstraint.ConstraintType == ConstraintType.StartToStart)
                    {
                        if (earliest < precedingConstraint.EarlyFinish)
                        {
                            earliest = (int)precedingConstraint.EarlyFinish;
                        }
                    }
                    else
                    {
                        // For finish-based links, this activity's finish must reach the link's
                        // EarlyFinish. The start bound is therefore that day minus Duration,
                        // counted according to the calendars.
                        var calendarReqs = CalendarRequirements;

                        if (!calendarReqs.Any())
                        {
                            // Without calendars: earliest 5, Duration 4 and link EarlyFinish 12
                            // give 9 < 12, so earliest becomes 8.
                            if (earliest + BaseActivity.Duration < precedingConstraint.EarlyFinish)
                            {
                                earliest = (int)precedingConstraint.EarlyFinish - BaseActivity.Duration;
                            }
                        }
                        else
                        {
                            if (calendarReqs.Count() == 1)
                            {
                                if (precedingConstraint.EarlyFinish.HasValue)
                                {
                                    // With one calendar, the step back of Duration days is counted
                                    // through that calendar's Workability.AddDate.
                                    var earliestCandidate = calendarReqs.First().Resource.Workability.AddDate((int)precedingConstraint.EarlyFinish, -BaseActivity.Duration);

                                    if (earliest < earliestCandidate)
                                    {
                                        earliest = (int)earliestCandidate;
                                    }
                                }
                            }
                            else
                            {
                                // With several calendars, the operation days are walked back from
                                // the finish one offset at a time. Any calendar that cannot work a
                                // day adds a break and the same offset is retried, whatever its
                                // Breakability.
                                var earlyFinish = (int)precedingConstraint.EarlyFinish;
                                var duIndex = Duration;
                                var breakOffset = 0;

                                for (var offset = duIndex; offset > 0;)
                                {
                                    if (calendarReqs.Any(req =>
                                        !req.IsWorkable(earlyFinish - duIndex, offset - 1, breakOffset, Duration)))
                                    {
                                        breakOffset--;

                                        // Running past day 0 means the operation cannot fit before
                                        // this finish, so null is returned for the whole start.
                                        if (earlyFinish + offset + breakOffset < 0)
                                        {
                                            // スケジュール不能
                                            return null;
                                        }
                                    }
                                    else
                                    {
                                        offset--;
                                    }
                                }

                                // For example, EarlyFinish 12, Duration 3 and one non-working day
                                // give breakOffset -1 and a bound of 8.
                                var boundStart = earlyFinish - duIndex + breakOffset;

                                if (earliest < boundStart)
                                {
                                    earliest = boundStart;
                                }
                            }
                        }
                    }
                }
            }

            // The latest of all bounds is returned.
            return earliest;
        }

        /// <summary>
        /// 分析工程を文字列で表現します。
        /// </summary>
        /// <returns>文字列表現です。</returns>
        public override string ToString()
        {
            return BaseActivity.ToString();
        }
    }
}
