/*
 * Represents one precedence link during analysis and turns a date of the activity on one side into
 * the link's own date window. The link's Duration is applied as a span after the anchoring date
 * going forward, or before it going backward. ConstraintType chooses that anchor: the
 * predecessor's finish for FinishToStart or FinishToFinish going forward, and the successor's
 * finish for FinishToFinish or StartToFinish going backward; otherwise the start is used. The span
 * is counted in plain days or through a single calendar. SetLateDates stores the backward result
 * on the link, where the preceding activity's GetLatestFinish reads it.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// スケジュール計算中の制約情報を扱うクラスです。
    /// </summary>
    public class SimpleAnalyzedConstraint : SimpleAnalyzed
    {
        /// <summary>
        /// 解析前の制約情報を取得します。
        /// </summary>
        internal SimpleConstraint BaseConstraint { get; }

        /// <summary>
        /// 解析方向を取得または設定します。
        /// </summary>
        internal Direction Direction { get; set; }

        /// <summary>
        /// 解析状況を取得または設定します。
        /// </summary>
        internal ConstraintStatus Status { get; set; }

        /// <summary>
        /// 先行工程を取得または設定します。
        /// </summary>
        internal SimpleAnalyzedActivity PrecedingActivity { get; set; }

        /// <summary>
        /// 後続工程を取得または設定します。
        /// </summary>
        internal SimpleAnalyzedActivity SucceedingActivity { get; set; }

        /// <summary>
        /// 品目0の工程の所要時間を取得または設定します。
        /// </summary>
        internal override int Duration =>
            BaseConstraint.Duration;

        /// <summary>
        /// カレンダ資源の要求リストを取得します。
        /// </summary>
        internal override IEnumerable<SimpleRequirement> CalendarRequirements
        {
            get
            {
                // Requirements is optional. A null collection yields an empty list, so the date
                // methods fall back to plain arithmetic.
                if (BaseConstraint.Requirements == null)
                {
                    return new List<SimpleRequirement>();
                }

                // The lazy Where query re-filters BaseConstraint.Requirements on each Any, Count
                // or First.
                return BaseConstraint.Requirements.Where(req =>
                    req.Resource.ResType == ResourceType.Calendar);
            }
        }

        /// <summary>
        /// 制約最大時間を取得しくは設定します。
        /// </summary>
        internal int? MaxDuration =>
            BaseConstraint.MaxDuration;

        /// <summary>
        /// 制約種別を取得します。
        /// </summary>
        internal ConstraintType ConstraintType
        {
            get { return BaseConstraint.ConstraintType; }
        }

        /// <summary>
        /// SimpleConstraintクラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="baseConstraint">解析基になる制約です。</param>
        /// <param name="status">解析開始状態です。</param>
        internal SimpleAnalyzedConstraint(SimpleConstraint baseConstraint, ConstraintStatus status)
        {
            BaseConstraint = baseConstraint;
            Status = status;
        }

        /// <summary>
        /// この分析上の制約を介して遅延日程を計算します。
        /// </summary>
        /// <param name="scheduler">計算を担うスケジューラです。</param>
        /// <param name="successor">後続工程を指定します。</param>
        internal void SetLateDates(SimpleScheduler scheduler, SimpleAnalyzedActivity successor)
        {
            int? start;
            int? finish;
            // The successor's late dates are converted into the link's window and stored. Any
            // previous values are replaced, even when the result is null.
            GetLateDates(scheduler, successor.LateStart, successor.LateFinish, out start, out finish);
            LateStart = start;
            LateFinish = finish;
        }

        /// <summary>
        /// この分析上の制約を介して日時区間から遅延日程を計算します。
        /// </summary>
        /// <param name="scheduler">計算を担うスケジューラです。</param>
        /// <param name="start">開始日です。</param>
        /// <param name="finish">終了日です。</param>
        /// <param name="lateStart">遅延日程計算結果の工程開始日の格納先です。</param>
        /// <param name="lateFinish">遅延日程計算結果の工程終了日の格納先です。</param>
        internal void GetLateDates(SimpleScheduler scheduler, int? start, int? finish, out int? lateStart, out int? lateFinish)
        {
            var calendarReqs = CalendarRequirements;
            // Both outputs start null and stay null when the anchoring date is missing.
            lateStart = null;
            lateFinish = null;

            if (!calendarReqs.Any())
            {
                // FinishToFinish and StartToFinish links are anchored on the successor's finish,
                // the others on its start. The anchor becomes lateFinish and the link Duration is
                // subtracted for lateStart: a FinishToStart successor starting at 20 with Duration
                // 2 gives 20 and 18. The preceding activity's GetLatestFinish then caps its finish
                // at 18.
                if (ConstraintType == ConstraintType.FinishToFinish
                    || ConstraintType == ConstraintType.StartToFinish)
                {
                    if (finish.HasValue)
                    {
                        lateFinish = finish.Value;
                        lateStart = finish.Value - BaseConstraint.Duration;
                    }
                }
                else
                {
                    if (start.HasValue)
                    {
                        lateFinish = start.Value;
                        lateStart = start.Value - BaseConstraint.Duration;
                    }
                }
            }
            else
            {
                // With a single calendar, the subtraction is counted on that calendar through
                // Workability.AddDate.
                if (calendarReqs.Count() == 1)
                {
                    var req = BaseConstraint.Requirements.Where(r =>
                        r.Resource.ResType == ResourceType.Calendar).First();

                    if (ConstraintType == ConstraintType.FinishToFinish
                        || ConstraintType == ConstraintType.StartToFinish)
                    {
                        if (finish.HasValue)
                        {
                            lateFinish = finish.Value;
                            lateStart = req.Resource.Workability.AddDate(finish.Value, -BaseConstraint.Duration);
                        }
                    }
                    else
                    {
                        if (start.HasValue)
                        {
                            lateFinish = start.Value;
                            lateStart = req.Resource.Workability.AddDate(start.Value, -BaseConstraint.Duration);
                        }
                    }
                }
                else
                {
                    // Links with more than one calendar requirement throw NotSupportedException.
                    // This also stops callers such as SetFloat.
                    throw new System.NotSupportedException();
                }
            }
        }

        /// <summary>
        /// この分析上の制約を介して日時区間から早期日程を計算します。
        /// </summary>
        /// <param name="scheduler">計算を担うスケジューラです。</param>
        /// <param name="start">開始日です。</param>
        /// <param name="finish">終了日です。</param>
        /// <param name="earlyStart">早期日程計算結果の工程開始日の格納先です。</param>
        /// <param name="earlyFinish">早期日程計算結果の工程終了日の格納先です。</param>
        internal void GetEarlyDates(SimpleScheduler scheduler, int? start, int? finish, out int? earlyStart, out int? earlyFinish)
        {
            var calendarReqs = CalendarRequirements;
            earlyStart = null;
            // Both outputs start null and stay null when the anchoring date is missing.
            earlyFinish = null;

            if (!calendarReqs.Any())
            {
                // Going forward, FinishToStart and FinishToFinish links are anchored on the
                // predecessor's finish, the others on its start. The anchor becomes earlyStart and
                // Duration is added: a predecessor finish of 10 with Duration 2 gives 10 and 12.
                // GetEarliestStart then lets a FinishToStart successor start no earlier than 12.
                if (ConstraintType == ConstraintType.FinishToStart
                    || ConstraintType == ConstraintType.FinishToFinish)
                {
                    if (finish.HasValue)
                    {
                        earlyStart = finish.Value;
                        earlyFinish = finish.Value + BaseConstraint.Duration;
                    }
                }
                else
                {
                    if (start.HasValue)
                    {
                        earlyStart = start.Value;
                        earlyFinish = start.Value + BaseConstraint.Duration;
                    }
                }
            }
            else
            {
                // With a single calendar, the addition is counted through that calendar's
                // Workability.AddDate. Several calendars throw NotSupportedException.
                if (calendarReqs.Count() == 1)
                {
                    var req = BaseConstraint.Requirements.Where(r =>
                        r.Resource.ResType == ResourceType.Calendar).First();

                    if (ConstraintType == ConstraintType.FinishToStart
                        || ConstraintType == ConstraintType.FinishToFinish)
                    {
                        if (finish.HasValue)
                        {
                            earlyStart = finish.Value;
                            earlyFinish = req.Resource.Workability.AddDate(finish.Value, BaseConstraint.Duration);
                        }
                    }
                    else
                    {
                        if (start.HasValue)
                        {
                            earlyStart = start.Value;
                            earlyFinish = req.Resource.Workability.AddDate(start.Value, BaseConstraint.Duration);
                        }
                    }
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }

        /// <summary>
        /// この分析工程の最早開始日を取得します。
        /// </summary>
        /// <param name="scheduler">スケジューラのインスタンスを指定します。</param>
        /// <param name="start">範囲開始日です。</param>
        /// <param name="finish">範囲終了日です。</param>
        /// <returns>この分析工程の最早開始日です。</returns>
        internal override int? GetEarliestStart(SimpleScheduler scheduler, int? start, int? finish)
        {
            // Returns whichever of the two given dates anchors the link going forward, the finish
            // for finish-based predecessors and the start otherwise. The scheduler is not
            // consulted.
            if (ConstraintType == ConstraintType.FinishToStart || ConstraintType == ConstraintType.FinishToFinish)
            {
                return finish;
            }
            else
            {
                return start;
            }
        }

        /// <summary>
        /// 制約を文字列で表現します。
        /// </summary>
        /// <returns>文字列表現です。</returns>
        public override string ToString()
        {
            return BaseConstraint.ToString();
        }
    }
}
