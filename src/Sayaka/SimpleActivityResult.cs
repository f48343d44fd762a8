/*
 * Holds the outcome of analysis and scheduling for one activity, turning the engine's integer
 * time-unit indexes into dates and time spans through a TimeRange. SetAnalysisResults fills the
 * early and late dates, floats, direction, loop flag and order. SetSchedulingResults fills the
 * scheduled dates, duration, status and resource requirements. The two setters touch separate
 * properties. A nullable property stays null until its setter runs with a value for it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Simple.Sayaka {

    internal class SimpleActivityResult : IActivityResult {
        /// <summary>
        /// Sets the compulsory date flag; nothing in this class ever clears it again.
        /// </summary>
        internal void SetCompulsoryDateError() {
            CompulsoryDateError = true;
        }
        public bool CompulsoryDateError { get; private set; }

        /// <inheritdoc />
        public DateTime? EarlyFinish { get; protected set; }

        /// <inheritdoc />
        public DateTime? EarlyStart { get; protected set; }

        /// <inheritdoc />
        public DateTime? LateFinish { get; protected set; }

        /// <inheritdoc />
        public DateTime? LateStart { get; protected set; }

        /// <inheritdoc />
        public TimeSpan? ScheduledDuration { get; protected set; }

        /// <inheritdoc />
        public DateTime? ScheduledStart { get; protected set; }

        /// <inheritdoc />
        public DateTime? ScheduledFinish { get; protected set; }

        /// <inheritdoc />
        public DateTime? ScheduledEarlyStart { get; protected set; }

        /// <inheritdoc />
        public DateTime? ScheduledLateFinish { get; protected set; }

        /// <inheritdoc />
        public Direction AnalyzedDirection { get; protected set; }

        /// <inheritdoc />
        public TimeSpan? TotalFloat { get; protected set; }

        /// <inheritdoc />
        public TimeSpan? FreeFloat { get; protected set; }

        /// <inheritdoc />
        public bool Loop { get; protected set; }

        /// <inheritdoc />
        public int ScheduleOrder { get; protected set; }

        /// <inheritdoc />
        public ScheduleStatus Status { get; protected set; }

        /// <inheritdoc />
        public IEnumerable<IRequirement> ScheduledRequirements { get; protected set; }

        /// <summary>
        /// Every analysis date, the finish values included, is converted with StartEnd.Start. The
        /// floats are converted as durations, not dates. A missing index on the analyzed activity
        /// becomes a null property instead of a default date.
        /// </summary>
        internal void SetAnalysisResults(SimpleAnalyzedActivity analyzedActivity, TimeRange timeRange) {
            EarlyStart = ConvertFromIntToDate(analyzedActivity.EarlyStart, timeRange);
            EarlyFinish = ConvertFromIntToDate(analyzedActivity.EarlyFinish, timeRange);
            LateStart = ConvertFromIntToDate(analyzedActivity.LateStart, timeRange);
            LateFinish = ConvertFromIntToDate(analyzedActivity.LateFinish, timeRange);
            AnalyzedDirection = analyzedActivity.AnalyzedDirection;
            TotalFloat = ConvertFromIndexToTimeSpan(analyzedActivity.TotalFloat, timeRange);
            FreeFloat = ConvertFromIndexToTimeSpan(analyzedActivity.FreeFloat, timeRange);
            Loop = analyzedActivity.Loop;
            ScheduleOrder = analyzedActivity.ScheduleOrder;
        }

        /// <summary>
        /// Returns null for a missing index without calling the TimeRange. Otherwise the index is
        /// read as a start point, so index 0 maps to whatever date the range gives for its first
        /// unit.
        /// </summary>
        private DateTime? ConvertFromIntToDate(int? index, TimeRange timeRange) {
            if (!index.HasValue) {
                return null;
            }

            return timeRange.ConvIndex2Date(index.Value, StartEnd.Start);
        }

        /// <summary>
        /// Treats the index as a count of time units, so float values become spans, and a missing
        /// value stays null.
        /// </summary>
        private TimeSpan? ConvertFromIndexToTimeSpan(int? index, TimeRange timeRange) {
            if (!index.HasValue) {
                return null;
            }

            return timeRange.TimeUnits2TimeSpan(index.Value);
        }

        internal void SetSchedulingResults(SimpleScheduledActivity scheduledActivity, SimpleSayaka sayaka) {
            // The time range comes from the sayaka's scheduling span, while SetAnalysisResults
            // uses a range passed in by its caller.
            var timeRange = sayaka.SchedulingSpan.TimeRange;
            ScheduledStart = ConvertFromIntToDate(scheduledActivity.ScheduledStart, timeRange);
            ScheduledFinish = ConvertFromIntToDate(scheduledActivity.ScheduledFinish, timeRange);
            // The scheduled duration goes straight to TimeUnits2TimeSpan with no null check,
            // unlike the dates around it.
            ScheduledDuration = timeRange.TimeUnits2TimeSpan(scheduledActivity.ScheduledDuration);
            ScheduledEarlyStart = ConvertFromIntToDate(scheduledActivity.ScheduledEarlyStart, timeRange);
            ScheduledLateFinish = ConvertFromIntToDate(scheduledActivity.ScheduledLateFinish, timeRange);
            Status = scheduledActivity.Status;
            // When Requirements is null, ScheduledRequirements is left unchanged, so it stays null
            // if it was never set.
            if (scheduledActivity.Requirements != null) {
                // Calendar requirements are dropped here, so ScheduledRequirements only ever holds
                // resource assignments. ToList evaluates the query once, so the result does
                // not change if the source list changes later.
                ScheduledRequirements = scheduledActivity.Requirements
                    .Where(req => req.Resource.ResType != ResourceType.Calendar)
                    .Select(req => new SimpleSayakaScheduledRequirement(req, ((SimpleSayakaResource)req.Resource).BaseResource, sayaka))
                    .ToList();
            }
        }
    }
}
