/*
 * Places an activity whose links carry maximum durations and repairs placements that break them.
 * Schedule first takes off the activities on the downstream side of the scheduling direction and
 * places this one through the base scheduler. If a link on the upstream side then exceeds its
 * maximum duration, it moves the linked upstream activities by tightening their
 * SoftLogicEarlyStart or SoftLogicLateFinish bounds and schedules itself again. When that fails it
 * either steps to the next whole-activity alternative or marks the links invalid and re-places
 * earlier members of its group. GetEarliestStart and GetLatestFinish feed the stored bounds back
 * to the base scheduler, and the removed downstream activities are placed again last.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.Kamui.Simple
{
    internal class SimpleSoftLogicScheduledActivity : SimpleScheduledActivity
    {
        /// <summary>
        /// Alternative sets cached from the base class by GetAlternatives; set to null wherever
        /// they must be rebuilt, and shortened by one set in ProceedToNextAlternative.
        /// </summary>
        IEnumerable<IEnumerable<SimpleSpreadAlternative>> Alternatives { get; set; }

        /// <summary>
        /// True only when the whole activity is tied to one alternative set and more than one set
        /// is left; Count() enumerates the sequence, so any Skip applied by
        /// ProceedToNextAlternative is evaluated again on each check.
        /// </summary>
        bool IsAlternativeResetRequired => AlternativePattern == AlternativePattern.BelongWhole &&
            Alternatives != null && Alternatives.Count() > 1;

        /// <summary>
        /// Consumptions are always recorded; Place starts a new list before each placement.
        /// </summary>
        internal override bool RecordConsumptions => true;

        /// <summary>
        /// Lower bound on the start, set while repairing broken preceding links in forward
        /// scheduling; only raised by DelaySoftLogicEarlyStart and reset to null by
        /// ClearSoftLogicEarlyStart.
        /// </summary>
        int? SoftLogicEarlyStart { get; set; }

        /// <summary>
        /// Upper bound on the finish for backward scheduling; only lowered by
        /// AdvanceSoftLogicLateFinish and reset to null by ClearSoftLogicLateFinish.
        /// </summary>
        int? SoftLogicLateFinish { get; set; }

        internal SimpleSoftLogicScheduledActivity(SimpleAnalyzedActivity baseActivity,
            ICollection<SimpleRequirement> requirements, int length) : base(baseActivity, requirements, length)
        {
            // Nothing to do
        }

        internal override void Schedule(SimpleScheduler scheduler)
        {
            // Downstream activities are taken off before placing this one and are placed again at
            // the end, so they are scheduled against its new dates.
            var followers = UnplaceFollowers(scheduler);

            base.Schedule(scheduler);

            if (IsPlaced && ScheduledStart.HasValue && ScheduledFinish.HasValue)
            {
                if (IsForward)
                {
                    // In forward scheduling only preceders can be moved, so only preceding links
                    // are checked.
                    var brokenPreceders = PrecedingConstraints.Where(scn =>
                        scn.IsMaxDurationBroken()).ToList();
                    if (brokenPreceders.Any())
                    {
                        Unplace();

                        var retry = false;

                        // On the first pass preceders are moved towards this activity; after a new
                        // alternative, retry makes ReschedulePreceder clear their bounds instead.
                        // The loop ends once this activity is placed or once the broken links have
                        // been ignored.
                        while (true)
                        {
                            // Groups by preceder so each one is moved once for all its broken
                            // links; All stops at the first preceder that is fixed or can't be
                            // placed again, leaving later groups as they are.
                            if (brokenPreceders.ToLookup(scn =>
                                scn.PrecedingActivity).All(grp =>
                                ReschedulePreceder(scheduler, grp, retry)))
                            {
                                // Drop cached alternatives whose group selection may have changed
                                // while preceders moved, then the recursive Schedule repeats the
                                // broken-link check at the new position.
                                CheckLinkedAlternativesUpdated(scheduler);
                                Schedule(scheduler);
                                if (IsPlaced) break;
                            }

                            retry = false;
                            Unplace();

                            if (IsAlternativeResetRequired)
                            {
                                ProceedToNextAlternative(scheduler);
                                retry = true;
                            }
                            else
                            {
                                // Schedules this activity itself; retry stays false, so the loop
                                // ends after it.
                                IgnoreBrokenConstraintsAndReschedule(scheduler, brokenPreceders);
                            }

                            if (!retry) break;
                        }
                    }
                }
                else
                {
                    // Backward mirror of the forward branch: succeeders are moved through their
                    // late-finish bounds.
                    var brokenSucceeders = SucceedingConstraints.Where(scn =>
                        scn.IsMaxDurationBroken()).ToList();
                    if (brokenSucceeders.Any())
                    {
                        Unplace();

                        var retry = false;

                        while (true)
                        {
                            if (brokenSucceeders.ToLookup(scn =>
                                scn.SucceedingActivity).All(grp =>
                                RescheduleSucceeder(scheduler, grp, retry)))
                            {
                                CheckLinkedAlternativesUpdated(scheduler);
                                Schedule(scheduler);
                                if (IsPlaced) break;
                            }

                            retry = false;
                            Unplace();

                            if (IsAlternativeResetRequired)
                            {
                                ProceedToNextAlternative(scheduler);
                                retry = true;
                            }
                            else
                            {
                                IgnoreBrokenConstraintsAndReschedule(scheduler, brokenSucceeders);
                            }

                            if (!retry) break;
                        }
                    }
                }
            }

            // Followers are placed again in the order they were collected, each one before its own
            // followers.
            followers.ForEach(ssa => ssa.Schedule(scheduler));
        }

        /// <summary>
        /// Gives up on the broken maximum durations: the links are marked invalid, group members
        /// earlier in the schedule order are placed again from a clean state, and this activity is
        /// scheduled once more.
        /// </summary>
        void IgnoreBrokenConstraintsAndReschedule(SimpleScheduler scheduler, List<SimpleScheduledConstraint> brokenConstraints)
        {
            brokenConstraints.ForEach(scn => scn.SetMaxDurationInvalid());

            // The cast requires the base activity to be the soft-logic analyzed kind; only members
            // ordered before this activity are taken.
            var members = ((SimpleSoftLogicAnalyzedActivity)BaseActivity).SoftLogicGroup.Members.Where(saa =>
                saa.ScheduleOrder < BaseActivity.ScheduleOrder);
            var reschedules = scheduler.ScheduledActivities.Where(sca =>
                members.Contains(sca.BaseActivity)).ToList();

            foreach (var sca in reschedules)
            {
                sca.Unplace();

                if (sca is SimpleSoftLogicScheduledActivity member)
                {
                    // Cached alternatives and both bounds are dropped so the member is placed as
                    // if no repair had happened; clearing also cascades through its soft-logic
                    // neighbours.
                    member.Alternatives = null;
                    member.ClearSoftLogicEarlyStart(scheduler);
                    member.ClearSoftLogicLateFinish(scheduler);
                }
            }

            if (IsForward)
            {
                // Constraints leading into the members are reset to Normal before the members
                // are placed again.
                foreach (var scn in scheduler.ScheduledConstraints.Where(con =>
                    reschedules.Contains(con.SucceedingActivity)))
                {
                    scn.BaseConstraint.Status = ConstraintStatus.Normal;
                }
            }
            else
            {
                // Constraints leading out of the members are reset to Normal in backward
                // scheduling.
                foreach (var scn in scheduler.ScheduledConstraints.Where(con =>
                    reschedules.Contains(con.PrecedingActivity)))
                {
                    scn.BaseConstraint.Status = ConstraintStatus.Normal;
                }
            }

            // Members are placed again in the order they appear in scheduler.ScheduledActivities.
            reschedules.ForEach(saa => saa.Schedule(scheduler));

            Alternatives = null;

            Schedule(scheduler);
        }

        /// <summary>
        /// Drops the cached alternatives when, for any requirement in an alternative group, a
        /// cached set uses a resource from that group's current selectables in the scheduler;
        /// checking stops at the first match.
        /// </summary>
        void CheckLinkedAlternativesUpdated(SimpleScheduler scheduler)
        {
            if (Alternatives != null &&
                BaseActivity.BaseActivity.Requirements != null &&
                BaseActivity.BaseActivity.Requirements.Any())
            {
                foreach (var requirement in BaseActivity.BaseActivity.Requirements.Where(req =>
                    req.AlternativeGroup != null))
                {
                    if (scheduler.AlternativeGroupDictionary.TryGetValue(
                        requirement.AlternativeGroup.Core, out var current) &&
                        Alternatives.Any(sas => sas.Any(spa =>
                            spa.SkillRequirement.AlternativeGroup.Core == requirement.AlternativeGroup.Core &&
                            current.Selectables.Contains(spa.AlternativeResource.Resource))))
                    {
                        Alternatives = null;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves one preceder so its links to this activity can meet their maximum durations, then
        /// schedules it; returns whether it was placed.
        /// </summary>
        bool ReschedulePreceder(SimpleScheduler scheduler, IGrouping<SimpleScheduledActivity,
            SimpleScheduledConstraint> brokenConstraints, bool clear)
        {
            // A fixed preceder can't move, and false makes the caller stop its All.
            if (brokenConstraints.Key.Fixed) return false;

            var activity = (SimpleSoftLogicScheduledActivity)brokenConstraints.Key;

            activity.Unplace();

            if (clear)
            {
                // Clearing also cascades through the preceder's soft-logic successors.
                activity.ClearSoftLogicEarlyStart(scheduler);

                // Preceders further up that have maximum durations are cleared and placed again
                // too; the result of All is not used.
                activity.PrecedingConstraints.Where(con => con.MaxDuration.HasValue).ToLookup(scn =>
                    scn.PrecedingActivity).All(grp => ReschedulePreceder(scheduler, grp, true));
            }
            else
            {
                if (((SimpleSoftLogicScheduler)scheduler).Secure)
                {
                    // Secure mode moves by one time unit per pass: a preceder starting at 12 gets
                    // an early start of at least 13.
                    activity.DelaySoftLogicEarlyStart(activity.ScheduledStart.Value + 1);
                }
                else
                {
                    foreach (var scn in brokenConstraints)
                    {
                        scn.Unplace();

                        switch (scn.ConstraintType)
                        {
                            case ConstraintType.FinishToFinish:
                                {
                                    // The preceder must finish no earlier than this activity's
                                    // finish less the maximum duration; GetStart turns that finish
                                    // into a start.
                                    var delay = scn.AddDate(ScheduledFinish.Value, -scn.MaxDuration.Value);

                                    if (delay.HasValue)
                                    {
                                        var start = activity.GetStart(delay.Value);
                                        if (scheduler.StretchDelay)
                                        {
                                            var finish = activity.GetFinish(start);

                                            // With StretchDelay, a start whose finish still falls
                                            // before the target is pushed one unit later.
                                            if (finish < delay.Value) start++;
                                        }

                                        activity.DelaySoftLogicEarlyStart(start);
                                    }
                                }

                                break;

                            case ConstraintType.FinishToStart:
                                {
                                    var delay = scn.AddDate(ScheduledStart.Value, -scn.MaxDuration.Value);

                                    if (delay.HasValue)
                                    {
                                        var start = activity.GetStart(delay.Value);
                                        if (scheduler.StretchDelay)
                                        {
                                            var finish = activity.GetFinish(start);

                                            if (finish < delay.Value) start++;
                                        }

                                        activity.DelaySoftLogicEarlyStart(start);
                                    }
                                }

                                break;

                            case ConstraintType.StartToFinish:
                                // For start-based links the preceder's own start is bounded
                                // directly; a null date leaves an existing bound unchanged.
                                activity.DelaySoftLogicEarlyStart(scn.AddDate(ScheduledFinish.Value,
                                    -scn.MaxDuration.Value));
                                break;

                            case ConstraintType.StartToStart:
                                activity.DelaySoftLogicEarlyStart(scn.AddDate(ScheduledStart.Value,
                                    -scn.MaxDuration.Value));
                                break;
                        }
                    }
                }
            }

            // Scheduling the preceder runs this same logic for it, including taking off and
            // placing again its own followers.
            activity.Schedule(scheduler);

            return activity.IsPlaced;
        }

        /// <summary>
        /// Backward mirror of ReschedulePreceder: moves one succeeder earlier through its
        /// late-finish bound and returns whether it was placed.
        /// </summary>
        bool RescheduleSucceeder(SimpleScheduler scheduler, IGrouping<SimpleScheduledActivity,
            SimpleScheduledConstraint> brokenConstraints, bool clear)
        {
            if (brokenConstraints.Key.Fixed) return false;

            var activity = (SimpleSoftLogicScheduledActivity)brokenConstraints.Key;

            activity.Unplace();

            if (clear)
            {
                activity.ClearSoftLogicLateFinish(scheduler);

                activity.SucceedingConstraints.Where(con =>
                    con.MaxDuration.HasValue).ToLookup(scn =>
                    scn.SucceedingActivity).All(grp =>
                    RescheduleSucceeder(scheduler, grp, true));
            }
            else
            {
                if (((SimpleSoftLogicScheduler)scheduler).Secure)
                {
                    // Secure mode moves by one unit per pass: a succeeder finishing at 20 gets a
                    // late finish of at most 19.
                    activity.AdvanceSoftLogicLateFinish(activity.ScheduledFinish.Value - 1);
                }
                else
                {
                    foreach (var scn in brokenConstraints)
                    {
                        scn.Unplace();

                        switch (scn.ConstraintType)
                        {
                            case ConstraintType.FinishToFinish:
                                // The succeeder must finish no later than this activity's finish
                                // plus the maximum duration.
                                activity.AdvanceSoftLogicLateFinish(scn.AddDate(ScheduledFinish.Value,
                                    scn.MaxDuration.Value));
                                break;

                            case ConstraintType.FinishToStart:
                                {
                                    // The succeeder must start no later than this activity's
                                    // finish plus the maximum duration; GetFinish turns that start
                                    // into a finish.
                                    var advance = scn.AddDate(ScheduledFinish.Value,
                                    scn.MaxDuration.Value);

                                    if (advance.HasValue)
                                    {
                                        var finish = activity.GetFinish(advance.Value);
                                        if (scheduler.StretchDelay)
                                        {
                                            var start = activity.GetStart(finish);

                                            // With StretchDelay, a finish whose start would fall
                                            // after the target is pulled one unit earlier.
                                            if (start > advance.Value) finish--;
                                        }

                                        activity.AdvanceSoftLogicLateFinish(finish);
                                    }
                                }

                                break;


                            case ConstraintType.StartToFinish:
                                // The succeeder must finish no later than this activity's start
                                // plus the maximum duration.
                                activity.AdvanceSoftLogicLateFinish(scn.AddDate(ScheduledStart.Value,
                                    scn.MaxDuration.Value));
                                break;

                            case ConstraintType.StartToStart:
                                {
                                    // The succeeder must start no later than this activity's start
                                    // plus the maximum duration, converted to a finish as in the
                                    // finish-to-start case.
                                    var advance = scn.AddDate(ScheduledStart.Value,
                                    scn.MaxDuration.Value);

                                    if (advance.HasValue)
                                    {
                                        var finish = activity.GetFinish(advance.Value);
                                        if (scheduler.StretchDelay)
                                        {
                                            var start = activity.GetStart(finish);

                                            if (start > advance.Value) finish--;
                                        }

                                        activity.AdvanceSoftLogicLateFinish(finish);
                                    }
                                }

                                break;
                        }
                    }
                }
            }

            activity.Schedule(scheduler);

            return activity.IsPlaced;
        }

        /// <summary>
        /// Takes off the linked activities on the scheduling side, and theirs in turn, and returns
        /// them for placing again. Activities that are not placed yet stay as they are.
        /// </summary>
        List<SimpleSoftLogicScheduledActivity> UnplaceFollowers(SimpleScheduler scheduler)
        {
            var followers = new List<SimpleSoftLogicScheduledActivity>();

            if (IsForward)
            {
                // Links to every succeeder are unplaced, but only soft-logic succeeders are
                // unplaced and returned.
                foreach (var scn in SucceedingConstraints) scn.Unplace();

                foreach (var grp in SucceedingConstraints.ToLookup(scn =>
                    scn.SucceedingActivity).Where(grp =>
                    grp.Key is SimpleSoftLogicScheduledActivity))
                {
                    var follower = (SimpleSoftLogicScheduledActivity)grp.Key;
                    // Succeeders in UnexecuteSchedule status are skipped together with everything
                    // beyond them.
                    if (follower.Status != ScheduleStatus.UnexecuteSchedule)
                    {
                        follower.Unplace();
                        followers.Add(follower);
                        followers.AddRange(follower.UnplaceFollowers(scheduler));
                    }
                }
            }
            else
            {
                foreach (var scn in PrecedingConstraints) scn.Unplace();

                foreach (var grp in PrecedingConstraints.ToLookup(scn =>
                    scn.PrecedingActivity).Where(grp =>
                    grp.Key is SimpleSoftLogicScheduledActivity))
                {
                    var follower = (SimpleSoftLogicScheduledActivity)grp.Key;
                    if (follower.Status != ScheduleStatus.UnexecuteSchedule)
                    {
                        follower.Unplace();
                        followers.Add(follower);
                        followers.AddRange(follower.UnplaceFollowers(scheduler));
                    }
                }
            }

            return followers;
        }

        /// <summary>
        /// Raises the bound only: with 10 stored, 8 keeps 10 and 12 stores 12; a null argument is
        /// stored only when nothing is set.
        /// </summary>
        void DelaySoftLogicEarlyStart(int? earlyStart)
        {
            if (!SoftLogicEarlyStart.HasValue || SoftLogicEarlyStart < earlyStart)
            {
                SoftLogicEarlyStart = earlyStart;
            }
        }

        void ClearSoftLogicEarlyStart(SimpleScheduler scheduler)
        {
            SoftLogicEarlyStart = null;

            // The earliest index is recomputed before the clearing cascades to each soft-logic
            // successor.
            UpdateEarliestIndex(scheduler);

            foreach (var scn in SucceedingConstraints.Where(con =>
                con.SucceedingActivity is SimpleSoftLogicScheduledActivity))
            {
                ((SimpleSoftLogicScheduledActivity)scn.SucceedingActivity).ClearSoftLogicEarlyStart(scheduler);
            }
        }

        /// <summary>
        /// Lowers the bound only: with 20 stored, 22 keeps 20 and 18 stores 18; a null argument is
        /// stored only when nothing is set.
        /// </summary>
        void AdvanceSoftLogicLateFinish(int? lateFinish)
        {
            if (!SoftLogicLateFinish.HasValue || SoftLogicLateFinish > lateFinish)
            {
                SoftLogicLateFinish = lateFinish;
            }
        }

        void ClearSoftLogicLateFinish(SimpleScheduler scheduler)
        {
            SoftLogicLateFinish = null;

            // The latest index is recomputed before the clearing cascades to each soft-logic
            // predecessor.
            UpdateLatestIndex(scheduler);

            foreach (var scn in PrecedingConstraints.Where(con =>
                con.PrecedingActivity is SimpleSoftLogicScheduledActivity))
            {
                ((SimpleSoftLogicScheduledActivity)scn.PrecedingActivity).ClearSoftLogicLateFinish(scheduler);
            }
        }

        /// <summary>
        /// Only the BelongWhole pattern is handled; the bound in the scheduling direction is
        /// cleared so the next set starts without it.
        /// </summary>
        protected override void ProceedToNextAlternative(SimpleScheduler scheduler)
        {
            if (AlternativePattern == AlternativePattern.BelongWhole)
            {
                if (IsForward)
                {
                    ClearSoftLogicEarlyStart(scheduler);
                }
                else
                {
                    ClearSoftLogicLateFinish(scheduler);
                }

                // The next GetAlternatives call returns the remaining sets, starting with the next
                // one.
                Alternatives = Alternatives.Skip(1);
            }
        }

        protected override IEnumerable<IEnumerable<SimpleSpreadAlternative>> GetAlternatives(SimpleScheduler scheduler)
        {
            if (Alternatives == null)
            {
                // Built once and reused until something sets Alternatives to null.
                Alternatives = base.GetAlternatives(scheduler);
            }

            return Alternatives;
        }

        /// <summary>
        /// In forward scheduling the stored bound can only move the start later: a base value of 10
        /// with a bound of 14 gives 14, while a null base value stays null.
        /// </summary>
        internal override int? GetEarliestStart(SimpleScheduler scheduler)
        {
            var early = base.GetEarliestStart(scheduler);

            if (IsForward)
            {
                if (SoftLogicEarlyStart > early)
                {
                    early = SoftLogicEarlyStart;
                }
            }

            return early;
        }

        /// <summary>
        /// In backward scheduling the stored bound can only move the finish earlier: a base value
        /// of 30 with a bound of 25 gives 25.
        /// </summary>
        internal override int? GetLatestFinish(SimpleScheduler scheduler)
        {
            var late = base.GetLatestFinish(scheduler);

            if (!IsForward)
            {
                if (SoftLogicLateFinish < late)
                {
                    late = SoftLogicLateFinish;
                }
            }

            return late;
        }

        internal override bool Place(int at)
        {
            // A new list for each placement, so consumptions from an earlier placement are not
            // kept.
            Consumptions = new List<SimpleConsumption>();
            return base.Place(at);
        }
    }
}
