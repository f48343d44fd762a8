using System;
using System.Linq;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Simple.Sayaka
{
    /// <summary>
    /// An analysed activity as the host's comparison sees it, through IActivityPrioritization.
    /// </summary>
    class SimpleActivityPrioritization : IActivityPrioritization
    {
        /// <summary>
        /// Priority of the activity.
        /// </summary>
        public int Priority => AnalyzedActivity.BaseActivity.Priority;

        /// <summary>
        /// The date of scheduled start of the activity.
        /// </summary>
        public DateTime? EarlyStart => ConvertIndexToDate(AnalyzedActivity.EarlyStart, TimeRange);

        /// <summary>
        /// The latest date of scheduled start of the activity.
        /// </summary>
        public DateTime? LateStart => ConvertIndexToDate(AnalyzedActivity.LateStart, TimeRange);

        /// <summary>
        /// The date of scheduled finish of the activity.
        /// </summary>
        public DateTime? EarlyFinish => ConvertIndexToDate(AnalyzedActivity.EarlyFinish, TimeRange);

        /// <summary>
        /// The latest date of scheduled finish of the activity.
        /// </summary>
        public DateTime? LateFinish => ConvertIndexToDate(AnalyzedActivity.LateFinish, TimeRange);

        /// <summary>
        /// Total Float of the activity.
        /// </summary>
        public TimeSpan TotalFloat => TimeRange.TimeUnits2TimeSpan(AnalyzedActivity.TotalFloat);

        /// <summary>
        /// Duration of the activity.
        /// </summary>
        public TimeSpan Duration => TimeRange.TimeUnits2TimeSpan(AnalyzedActivity.Duration);

        /// <summary>
        /// The direction of scheduling of the activity.
        /// </summary>
        public Direction Direction => AnalyzedActivity.AnalyzedDirection;

        /// <summary>
        /// Total resource cost of the activity.
        /// </summary>
        public decimal Cost => AnalyzedActivity.BaseActivity.Requirements.Sum(req =>
            (req.Qty * req.Resource.Cost) * (
                req.ProType != RequirementProfile.Total ? Convert.ToDecimal(req.Dur ?? AnalyzedActivity.Duration - req.Leadr) / TimeUnitMinutes
                : 1m)
            );

        /// <summary>
        /// The simple activity.
        /// </summary>
        private SimpleAnalyzedActivity AnalyzedActivity { get; }

        private TimeRange TimeRange { get; }

        internal SimpleActivityPrioritization(SimpleAnalyzedActivity analyzedActivity, TimeRange timeRange)
        {
            AnalyzedActivity = analyzedActivity;
            TimeRange = timeRange;
        }

        /// <summary>
        /// 相対的な時間を何分間隔で考えるかを設定する。
        /// 例：[1 Day]は1,440分。[８h]は480分
        /// </summary>
        /// <param name="timeUnit">TimeUnitとする時間間隔</param>
        internal static void SetTimeSpan(TimeSpan timeUnit)
        {
            TimeUnitMinutes = Convert.ToDecimal(timeUnit.TotalMinutes);
        }

        /// <summary>
        /// indexをDateTimeに変換する。
        /// </summary>
        /// <param name="index">変換元のindex</param>
        /// <param name="timeRange">timeRangeの情報</param>
        /// <returns>DateTime?</returns>
        private DateTime? ConvertIndexToDate(int? index, TimeRange timeRange) => index != null ? timeRange.ConvIndex2Date((int)index, StartEnd.Start) : (DateTime?)null;
        /// <summary>
        /// Defaults to one day in minutes.
        /// </summary>
        private static decimal TimeUnitMinutes { get; set; } = 1440m;
    }
}
