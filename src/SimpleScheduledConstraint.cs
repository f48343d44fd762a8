/*
 * Models a constraint between two scheduled activities as a schedulable item of its own, whose
 * length is the constraint's duration. Its direction, placement and checks come from the analyzed
 * constraint it wraps and from the current dates of the preceding and succeeding activities. Place
 * sets its start and finish from a given point, either by plain arithmetic or through the single
 * requirement's resource, so SetRequirements should run before it. Once the activities are placed,
 * IsDurationBroken, IsMaxDurationBroken and SetDurationConsistency compare the gap between them
 * against Duration and the optional MaxDuration, and SetDurationConsistency and
 * SetMaxDurationInvalid record problems in the analyzed constraint's Status.
 */
using System;
using System.Linq;

namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// It is never fixed or splittable, and it forbids overload placement, which is why the split
    /// hooks near the end do nothing.
    /// </summary>
    public class SimpleScheduledConstraint: SimpleScheduled
    {
        /// <summary>
        /// Two levels are involved: the raw constraint behind this wrapper supplies Duration,
        /// ConstraintType, MaxDuration and Requirements, while AddDate and Subtract go through the
        /// wrapper itself.
        /// </summary>
        internal SimpleAnalyzedConstraint BaseConstraint { get; private set; }
        internal SimpleScheduledActivity PrecedingActivity { get; private set; }
        internal SimpleScheduledActivity SucceedingActivity { get; private set; }
        internal override int Duration { get { return this.BaseConstraint.BaseConstraint.Duration; } }

        /// <summary>
        /// A declared Forward or Backward is used as is; only Both is resolved here, and it is
        /// resolved again on every read from the activities' current schedule order.
        /// </summary>
        internal override Direction Direction
        {
            get
            {
                if (this.BaseConstraint.Direction == Direction.Both) { // When Direction is undetermined, determine by the schedule order of the activities
                    // Ties go forward: preceding order 4 against succeeding order 2 gives Forward,
                    // 3 against 3 gives Forward, and 1 against 5 gives Backward.
                    if (this.PrecedingActivity.BaseActivity.ScheduleOrder >= this.SucceedingActivity.BaseActivity.ScheduleOrder) { return Direction.Forward; }
                    else { return Direction.Backward; }
                }
                else { return this.BaseConstraint.Direction; }
            }
        }
        internal override OverloadPlacement OverloadPlacement { get { return OverloadPlacement.Forbidden; } }
        internal override AlternativePattern AlternativePattern { get { return AlternativePattern.None; } }
        internal override bool Fixed { get { return false; } }
        internal override bool IsSplittable { get { return false; } }
        internal ConstraintType ConstraintType { get { return this.BaseConstraint.BaseConstraint.ConstraintType; } }
        /// <summary>
        /// Null either after SetMaxDurationInvalid or when the raw constraint has no maximum; in
        /// both cases IsMaxDurationBroken reports false and SetDurationConsistency skips the
        /// maximum comparison.
        /// </summary>
        internal int? MaxDuration { get { if (!this.MaxDurationValid) { return null; } return this.BaseConstraint.BaseConstraint.MaxDuration; } }
        internal bool MaxDurationValid { get; private set; } = true;

        /// <summary>
        /// The length goes to the base class, and the item starts out unexecuted until Place marks
        /// it as normally executed.
        /// </summary>
        internal SimpleScheduledConstraint(SimpleAnalyzedConstraint baseConstraint, int length, SimpleScheduledActivity precedingActivity, SimpleScheduledActivity succeedingActivity) : base(length)
        {
            this.BaseConstraint = baseConstraint;
            this.PrecedingActivity = precedingActivity;
            this.SucceedingActivity = succeedingActivity;
            this.Status = ScheduleStatus.UnexecuteSchedule;
        }

        /// <summary>
        /// Builds one SimpleRequirement per raw requirement, each sized to this constraint's
        /// Duration. When the raw list is null, Requirements is left as it was, and Place then
        /// treats a null or empty list as having no resource.
        /// </summary>
        internal void SetRequirements()
        {
            if (this.BaseConstraint.BaseConstraint.Requirements != null)
            {
                this.Requirements = this.BaseConstraint.BaseConstraint.Requirements.Select(req => new SimpleRequirement(req, this.Duration)).ToList();
            }
        }

        /// <summary>
        /// One-way: nothing in this class sets MaxDurationValid back to true, so the maximum stays
        /// ignored for the rest of this object's life.
        /// </summary>
        internal void SetMaxDurationInvalid()
        {
            this.MaxDurationValid = false;
            this.BaseConstraint.Status = ConstraintStatus.MaxDurationInvalid;
        }

        internal override bool Place(int at)
        {
            int duration = this.Duration;
            // Without requirements the other end is plain arithmetic: forward at 10 with duration
            // 3 gives start 10 and finish 13, and backward at 10 gives finish 10 and start 7.
            if (this.Requirements == null || !this.Requirements.Any())
            {
                if (this.IsForward)
                {
                    this.ScheduledStart = at;
                    this.ScheduledFinish = at + duration;
                }
                else
                {
                    this.ScheduledFinish = at;
                    this.ScheduledStart = at - duration;
                }
                this.Status = ScheduleStatus.NormalExecuteSchedule;
            }
            else if (this.Requirements.Count == 1)
            {
                // With exactly one requirement, the other end is offset by that resource's
                // AddDate, so the span follows the resource's own date handling rather than simple
                // addition.
                var resource = this.Requirements.First().Resource;
                if (this.IsForward)
                {
                    this.ScheduledStart = at;
                    if (this.ScheduledStart != null)
                    {
                        this.ScheduledFinish = resource.AddDate((int)this.ScheduledStart, duration);
                        this.Status = ScheduleStatus.NormalExecuteSchedule;
                    }
                    else { this.PlaceFail(); }
                }
                else
                {
                    this.ScheduledFinish = at;
                    if (this.ScheduledFinish != null)
                    {
                        this.ScheduledStart = resource.AddDate((int)this.ScheduledFinish, -duration);
                        this.Status = ScheduleStatus.NormalExecuteSchedule;
                    }
                    else { this.PlaceFail(); }
                }
            }
            else
            {
                // Two or more requirements are not supported and throw.
                throw new NotImplementedException();
            }
            // Returns true on every path that does not throw.
            return true;
        }

        /// <summary>
        /// Reports whether the activities sit further apart than MaxDuration allows, measured
        /// according to the constraint type and direction; an unplaced end counts as not broken.
        /// </summary>
        internal virtual bool IsMaxDurationBroken()
        {
            if (this.MaxDuration == null) { return false; }
            switch (this.ConstraintType)
            {
                case ConstraintType.FinishToFinish:
                    if (this.IsForward)
                    {
                        if (this.SucceedingActivity.ScheduledFinish != null)
                        {
                            // Forward finish-to-finish: step MaxDuration back from the successor's
                            // finish on the constraint's calendar, then measure from the
                            // predecessor's start to that point with the predecessor's own
                            // Subtract and compare the result with the predecessor's Duration.
                            int? previousStart = this.AddDate((int)this.SucceedingActivity.ScheduledFinish, -(int)this.MaxDuration);
                            if (this.PrecedingActivity.ScheduledStart != null && previousStart != null)
                            {
                                return this.PrecedingActivity.Subtract((int)this.PrecedingActivity.ScheduledStart, (int)previousStart) > this.PrecedingActivity.Duration;
                            }
                            else { return false; }
                        }
                        else { return false; }
                    }
                    else
                    {
                        // Backward finish-to-finish compares the finish-to-finish Interval
                        // directly; a null Interval makes the lifted comparison false.
                        return this.Interval > this.MaxDuration;
                    }
                case ConstraintType.FinishToStart:
                    if (this.IsForward)
                    {
                        if (this.SucceedingActivity.ScheduledStart != null)
                        {
                            int? start = this.AddDate((int)this.SucceedingActivity.ScheduledStart, -(int)this.MaxDuration);
                            if (this.PrecedingActivity.ScheduledStart != null && start != null)
                            {
                                return this.PrecedingActivity.Subtract((int)this.PrecedingActivity.ScheduledStart, (int)start) > this.PrecedingActivity.Duration;
                            }
                            else { return false; }
                        }
                        else { return false; }
                    }
                    else
                    {
                        // Backward finish-to-start steps MaxDuration forward from the
                        // predecessor's finish, then measures from that point to the successor's
                        // finish on the successor's calendar and compares it with the successor's
                        // Duration.
                        if (this.PrecedingActivity.ScheduledFinish != null)
                        {
                            int? finish = this.AddDate((int)this.PrecedingActivity.ScheduledFinish, (int)this.MaxDuration);
                            if (finish != null && this.SucceedingActivity.ScheduledFinish != null)
                            {
                                return this.SucceedingActivity.Subtract((int)finish, (int)this.SucceedingActivity.ScheduledFinish) > this.SucceedingActivity.Duration;
                            }
                            else { return false; }
                        }
                        else { return false; }
                    }
                // Start-to-finish uses the Interval in both directions.
                case ConstraintType.StartToFinish:
                    return this.Interval > this.MaxDuration;
                case ConstraintType.StartToStart:
                    if (this.IsForward)
                    {
                        return this.Interval > this.MaxDuration;
                    }
                    else
                    {
                        if (this.PrecedingActivity.ScheduledStart != null)
                        {
                            // Backward start-to-start works like backward finish-to-start, except
                            // that it counts from the predecessor's start.
                            int? start = this.AddDate((int)this.PrecedingActivity.ScheduledStart, (int)this.MaxDuration);
                            if (start != null && this.SucceedingActivity.ScheduledFinish != null)
                            {
                                return this.SucceedingActivity.Subtract((int)start, (int)this.SucceedingActivity.ScheduledFinish) > this.SucceedingActivity.Duration;
                            }
                            else { return false; }
                        }
                        else { return false; }
                    }
            }
            // Constraint types not listed above are never reported as broken.
            return false;
        }

        /// <summary>
        /// Mirrors IsMaxDurationBroken with Duration as the minimum gap: each branch uses the same
        /// anchors and calendars but tests with less-than, so it detects activities placed too
        /// close together.
        /// </summary>
        internal bool IsDurationBroken()
        {
            switch (this.ConstraintType)
            {
                case ConstraintType.FinishToFinish:
                    if (this.IsForward)
                    {
                        if (this.SucceedingActivity.ScheduledFinish != null)
                        {
                            int? previousStart = this.AddDate((int)this.SucceedingActivity.ScheduledFinish, -this.Duration);
                            if (this.PrecedingActivity.ScheduledStart != null && previousStart != null)
                            {
                                return this.PrecedingActivity.Subtract((int)this.PrecedingActivity.ScheduledStart, (int)previousStart) < this.PrecedingActivity.Duration;
                            }
                            else { return false; }
                        }
                        else { return false; }
                    }
                    else
                    {
                        return this.Interval < this.Duration;
                    }
                case ConstraintType.FinishToStart:
                    if (this.IsForward)
                    {
                        if (this.SucceedingActivity.ScheduledStart != null)
                        {
                            int? start = this.AddDate((int)this.SucceedingActivity.ScheduledStart, -this.Duration);
                            if (this.PrecedingActivity.ScheduledStart != null && start != null)
                            {
                                return this.PrecedingActivity.Subtract((int)this.PrecedingActivity.ScheduledStart, (int)start) < this.PrecedingActivity.Duration;
                            }
                            else { return false; }
                        }
                        else { return false; }
                    }
                    else
                    {
                        if (this.PrecedingActivity.ScheduledFinish != null)
                        {
                            int? finish = this.AddDate((int)this.PrecedingActivity.ScheduledFinish, this.Duration);
                            if (finish != null && this.SucceedingActivity.ScheduledFinish != null)
                            {
                                return this.SucceedingActivity.Subtract((int)finish, (int)this.SucceedingActivity.ScheduledFinish) < this.SucceedingActivity.Duration;
                            }
                            else { return false; }
                        }
                        else { return false; }
                    }
                case ConstraintType.StartToFinish:
                    return this.Interval < this.Duration;
                case ConstraintType.StartToStart:
                    if (this.IsForward)
                    {
                        return this.Interval < this.Duration;
                    }
                    else
                    {
                        if (this.PrecedingActivity.ScheduledStart != null)
                        {
                            int? start = this.AddDate((int)this.PrecedingActivity.ScheduledStart, this.Duration);
                            if (start != null && this.SucceedingActivity.ScheduledFinish != null)
                            {
                                return this.SucceedingActivity.Subtract((int)start, (int)this.SucceedingActivity.ScheduledFinish) < this.SucceedingActivity.Duration;
                            }
                            else { return false; }
                        }
                        else { return false; }
                    }
            }
            return false;
        }

        /// <summary>
        /// Only ever sets a failing status and never clears an earlier one. Example: Interval 3
        /// with Duration 5 marks the duration as inconsistent, and Interval 10 with MaxDuration 8
        /// marks the maximum as inconsistent.
        /// </summary>
        internal void SetDurationConsistency()
        {
            int? interval = this.Interval;
            // A null Interval or a null MaxDuration makes these lifted comparisons false, so
            // unplaced activities or an invalidated maximum leave the status unchanged.
            if (interval < this.Duration)
            {
                this.BaseConstraint.Status = ConstraintStatus.DurationAndTimeIntervalInconsistent;
            }
            else if (interval > this.MaxDuration)
            {
                this.BaseConstraint.Status = ConstraintStatus.MaxDurationAndTimeIntervalInconsistent;
            }
        }

        /// <summary>
        /// The gap is taken from the endpoints named by the constraint type, for example preceding
        /// finish to succeeding start for finish-to-start, computed with the constraint's Subtract.
        /// It is null while either endpoint is unscheduled or when the type is not listed.
        /// </summary>
        protected int? Interval
        {
            get
            {
                switch (this.ConstraintType)
                {
                    // This type measures between the two finishes.
                    case ConstraintType.FinishToFinish:
                        if (this.PrecedingActivity.ScheduledFinish != null && this.SucceedingActivity.ScheduledFinish != null)
                        {
                            return this.Subtract((int)this.PrecedingActivity.ScheduledFinish, (int)this.SucceedingActivity.ScheduledFinish);
                        }
                        else { return null; }
                    case ConstraintType.FinishToStart:
                        if (this.PrecedingActivity.ScheduledFinish != null && this.SucceedingActivity.ScheduledStart != null)
                        {
                            return this.Subtract((int)this.PrecedingActivity.ScheduledFinish, (int)this.SucceedingActivity.ScheduledStart);
                        }
                        else { return null; }
                    case ConstraintType.StartToFinish:
                        if (this.PrecedingActivity.ScheduledStart != null && this.SucceedingActivity.ScheduledFinish != null)
                        {
                            return this.Subtract((int)this.PrecedingActivity.ScheduledStart, (int)this.SucceedingActivity.ScheduledFinish);
                        }
                        else { return null; }
                    case ConstraintType.StartToStart:
                        if (this.PrecedingActivity.ScheduledStart != null && this.SucceedingActivity.ScheduledStart != null)
                        {
                            return this.Subtract((int)this.PrecedingActivity.ScheduledStart, (int)this.SucceedingActivity.ScheduledStart);
                        }
                        else { return null; }
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The offset is computed by the analyzed constraint and may come back null, which the
        /// callers above treat as not broken.
        /// </summary>
        internal int? AddDate(int from, int duration)
        {
            return this.BaseConstraint.AddDate(from, duration);
        }

        /// <summary>
        /// The difference is computed by the analyzed constraint, so every Interval is measured the
        /// same way as its Subtract.
        /// </summary>
        internal int Subtract(int from, int until)
        {
            return this.BaseConstraint.Subtract(from, until);
        }

        /// <summary>
        /// Placement against a total-load resource is not supported here and throws if it is
        /// reached.
        /// </summary>
        protected override void PlaceWithTotalLoadResource(int at)
        {
            throw new NotImplementedException();
        }

        protected override void InitializeSplitLimits()
        {
        }

        protected override bool CheckSplitBreak()
        {
            return false;
        }

        protected override void SplitWork()
        {
        }

        /// <summary>
        /// Displays as the analyzed constraint, which makes log output name the relationship rather
        /// than this scheduling wrapper.
        /// </summary>
        public override string ToString()
        {
            return this.BaseConstraint.ToString();
        }
    }
}
