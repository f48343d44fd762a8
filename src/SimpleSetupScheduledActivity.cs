/*
 * Schedules a job on a setup resource together with the changeovers it needs from the job before
 * it and to the job after it. Search first finds a slot for the job, then tries to fit each
 * changeover between the job and its neighbour, retrying the job elsewhere until both fit, and
 * keeps the result as Placement. PlaceForward or PlaceBackward then books the changeovers and the
 * job at those heads, links each new changeover to the neighbour it serves, and swaps entries in
 * the manager's shared list. Search must run before either placement method, since both read
 * Placement.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.Kamui.Simple
{
    internal class SimpleSetupScheduledActivity : SimpleScheduledActivity
    {
        /// <summary>
        /// Supplies the changeover for each neighbour pair and owns the shared list that placed
        /// changeovers are added to and removed from.
        /// </summary>
        private SimpleSetupManager SetupManager { get; }

        /// <summary>
        /// The first requirement whose resource is a setup resource decides it; with none,
        /// searching and placing fall back to the base class unchanged.
        /// </summary>
        protected SimpleResource SetupResource
        {
            get
            {
                var setupReq = Requirements.FirstOrDefault(req => req.Resource.IsSetup);
                if (setupReq == null) return null;
                return setupReq.Resource;
            }
        }

        /// <summary>
        /// Changeover booked between the job before this one and this one; that job points to it
        /// through its NextSetup.
        /// </summary>
        internal SimpleScheduledActivity PreviousSetup { get; set; }

        /// <summary>
        /// Changeover booked between this job and the one after; that job points to it through its
        /// PreviousSetup.
        /// </summary>
        internal SimpleScheduledActivity NextSetup { get; set; }

        /// <summary>
        /// Heads from the last setup-aware search: Head for the job, PreviousHead and NextHead for
        /// the changeovers, INVALID where none was found.
        /// </summary>
        internal SimpleSetupPlacement Placement { get; private set; }

        internal SimpleSetupScheduledActivity(SimpleAnalyzedActivity baseActivity, ICollection<SimpleRequirement> requirements, int length, SimpleSetupManager setupManager)
            : base(baseActivity, requirements, length)
        {
            SetupManager = setupManager;
        }

        internal override SimplePlacement Search(int start, int end, LimitType limitType, bool isAlternative)
        {
            return IsForward ? SearchForward(start, end, limitType, isAlternative) : SearchBackward(start, end, limitType, isAlternative);
        }

        protected override void Place(SimplePlacement placement)
        {
            // Only a setup placement is kept, so a plain placement leaves the heads from the last
            // search in place while the base booking still happens.
            if(placement is SimpleSetupPlacement){
                Placement = placement as SimpleSetupPlacement;
            }
            base.Place(placement);
        }

        /// <summary>
        /// With a setup resource, at only locates the neighbour before; the job itself is booked at
        /// Placement.Head. The order is changeover before, job, changeover after, then links.
        /// </summary>
        internal override bool PlaceForward(int at, int duIndex)
        {
            var res = SetupResource;
            if (res == null) return base.PlaceForward(at, duIndex);

            // The as cast drops a neighbour that is not setup-aware, and then no changeover is
            // placed before this job.
            var previousScheduled = res.GetPreviousActivity(at - 1) as SimpleSetupScheduledActivity;

            if (previousScheduled != null)
            {
                var baseActivity = SetupManager.GetSetup(previousScheduled.BaseActivity.BaseActivity, BaseActivity.BaseActivity, res);
                if (baseActivity != null)
                {
                    var analyzedActivity = new SimpleAnalyzedActivity(baseActivity, false, Direction);
                    // The changeover is booked as an ordinary scheduled activity in this job's
                    // direction, with consumption recording switched on.
                    PreviousSetup = new SimpleScheduledActivity(analyzedActivity, baseActivity.Requirements, Length) { RecordConsumptions = true };
                    if (!PreviousSetup.Place(Placement.PreviousHead)) return false;
                    PreviousSetup.RestoreSetupWorkabilities();
                }
            }

            // Booking the job here, before looking for the neighbour after, is what makes
            // ScheduledFinish available below.
            if (!base.PlaceForward(Placement.Head, duIndex)) return false;


            // The neighbour after is looked for from the job's finish slot onward.
            var subsequentScheduled = res.GetNextActivity(ScheduledFinish.Value) as SimpleSetupScheduledActivity;

            if (subsequentScheduled != null)
            {
                var baseActivity = SetupManager.GetSetup(BaseActivity.BaseActivity, subsequentScheduled.BaseActivity.BaseActivity, res);
                if (baseActivity != null)
                {
                    var analyzedActivity = new SimpleAnalyzedActivity(baseActivity, false, Direction);
                    NextSetup = new SimpleScheduledActivity(analyzedActivity, baseActivity.Requirements, Length) { RecordConsumptions = true };
                    if (!NextSetup.Place(Placement.NextHead)) return false;
                    NextSetup.RestoreSetupWorkabilities();
                }
            }

            // Links are set only after every booking has succeeded. A changeover that an earlier
            // placement put in this gap is taken out of the shared list, and replaced where this
            // job needs one.
            if (previousScheduled != null && previousScheduled.NextSetup != null)
            {
                SetupManager.SetupScheduledActivities.Remove(previousScheduled.NextSetup);
            }
            if (PreviousSetup != null)
            {
                // The job before now points at the new changeover, which is also listed in the
                // manager.
                previousScheduled.NextSetup = PreviousSetup;
                SetupManager.SetupScheduledActivities.Add(PreviousSetup);
            }
            if(NextSetup != null)
            {
                if (subsequentScheduled != null && subsequentScheduled.PreviousSetup != null)
                {
                    SetupManager.SetupScheduledActivities.Remove(subsequentScheduled.PreviousSetup);
                }

                // The old changeover before the following job leaves the list, and this job's
                // NextSetup takes its place.
                subsequentScheduled.PreviousSetup = NextSetup;
                SetupManager.SetupScheduledActivities.Add(NextSetup);
            }
            

            return true;
        }

        /// <summary>
        /// Mirror of PlaceForward for backward scheduling: the changeover toward the following job
        /// is booked first, then the job at Placement.Head, then the changeover from the job
        /// before, found from the slot before ScheduledStart.
        /// </summary>
        protected override bool PlaceBackward(int at, int duIndex)
        {
            var res = SetupResource;
            if (res == null) return base.PlaceBackward(at, duIndex);

            var subsequentScheduled = res.GetNextActivity(at - 1) as SimpleSetupScheduledActivity;

            if (subsequentScheduled != null)
            {
                var baseActivity = SetupManager.GetSetup(BaseActivity.BaseActivity, subsequentScheduled.BaseActivity.BaseActivity, res);
                if (baseActivity != null)
                {
                    var analyzedActivity = new SimpleAnalyzedActivity(baseActivity, false, Direction);
                    NextSetup = new SimpleScheduledActivity(analyzedActivity, baseActivity.Requirements, Length) { RecordConsumptions = true };
                    if (!NextSetup.Place(Placement.NextHead)) return false;
                    NextSetup.RestoreSetupWorkabilities();
                }
            }

            if (!base.PlaceBackward(Placement.Head, duIndex)) return false;

            var previousScheduled = res.GetPreviousActivity(ScheduledStart.Value - 1) as SimpleSetupScheduledActivity;

            if (previousScheduled != null)
            {
                var baseActivity = SetupManager.GetSetup(previousScheduled.BaseActivity.BaseActivity, BaseActivity.BaseActivity, res);
                if (baseActivity != null)
                {
                    var analyzedActivity = new SimpleAnalyzedActivity(baseActivity, false, Direction);
                    PreviousSetup = new SimpleScheduledActivity(analyzedActivity, baseActivity.Requirements, Length) { RecordConsumptions = true };
                    if (!PreviousSetup.Place(Placement.PreviousHead)) return false;
                    PreviousSetup.RestoreSetupWorkabilities();
                }
            }

            // Same replacement of shared-list entries as in PlaceForward, done only after every
            // booking has succeeded.
            if (previousScheduled != null && previousScheduled.NextSetup != null)
            {
                SetupManager.SetupScheduledActivities.Remove(previousScheduled.NextSetup);
            }
            if (PreviousSetup != null)
            {
                previousScheduled.NextSetup = PreviousSetup;
                SetupManager.SetupScheduledActivities.Add(PreviousSetup);
            }
            if (NextSetup != null)
            {
                if (subsequentScheduled != null && subsequentScheduled.PreviousSetup != null)
                {
                    SetupManager.SetupScheduledActivities.Remove(subsequentScheduled.PreviousSetup);
                }

                subsequentScheduled.PreviousSetup = NextSetup;
                SetupManager.SetupScheduledActivities.Add(NextSetup);
            }

            return true;
        }

        /// <summary>
        /// Each failed attempt moves start past the last job head and searches again; the loop ends
        /// with a full result or returns a failed job search as it is.
        /// </summary>
        private SimplePlacement SearchForward(int start, int end, LimitType limitType, bool isAlternative)
        {
            var res = SetupResource;
            SimpleSetupPlacement result;

            while (true)
            {
                SimplePlacement placement = base.Search(start, end, limitType, isAlternative);

                // A failed job search, or a resource without setups, returns the plain placement
                // and leaves Placement untouched.
                if (placement == null || !placement.Placed) return placement;

                if (res == null) return placement;

                int jobHead = placement.Head;

                int setupHead = SimplePlacement.INVALID;

                var previousScheduled = res.GetPreviousActivity(placement.Head - 1) as SimpleScheduledActivity;

                if (previousScheduled != null)
                {
                    var baseActivity = SetupManager.GetSetup(previousScheduled.BaseActivity.BaseActivity, BaseActivity.BaseActivity, res);
                    if (baseActivity != null)
                    {
                        var analyzedActivity = new SimpleAnalyzedActivity(baseActivity, false, Direction);
                        var pre = new SimpleScheduledActivity(analyzedActivity, baseActivity.Requirements, Length);
                        // A calendar requirement on the changeover makes its duration count along
                        // that calendar, so the start bound is taken back in calendar time.
                        var setupCalendar = baseActivity.Requirements.FirstOrDefault(req => req.Resource.ResType == ResourceType.Calendar);
                        int startBound;
                        if (setupCalendar != null)
                        {
                            int? startOnCalendar = setupCalendar.Resource.AddDate(placement.Head, -baseActivity.Duration);
                            startBound = startOnCalendar.GetValueOrDefault();
                        }
                        else
                        {
                            startBound = placement.Head - baseActivity.Duration;
                        }
                        // The changeover cannot start before the job before finishes. Example: job
                        // head 100, changeover duration 10, job before finishing at 95 gives
                        // max(95, 90) = 95.
                        startBound = Math.Max(previousScheduled.ScheduledFinish.Value, startBound);
                        var p = pre.Search(startBound, end, limitType, false);

                        if (p == null || !p.Placed)
                        {
                            start = jobHead + 1;
                            continue;
                        }

                        // Another activity between the job before and the changeover would make
                        // this changeover the wrong one, so the search restarts from the
                        // changeover's head.
                        if (previousScheduled != res.GetPreviousActivity(p.Head - 1))
                        {
                            start = p.Head;
                            continue;
                        }

                        setupHead = p.Head;

                        // The job is searched again no earlier than the changeover's tail and must
                        // still come after the same job.
                        placement = base.Search(p.Tail, end, limitType, false);
                        if (placement == null || !placement.Placed || previousScheduled != res.GetPreviousActivity(placement.Head - 1))
                        {
                            start = jobHead + 1;
                            continue;
                        }
                    }
                }

                // Only the changeover before is known here; NextHead is filled in below when one
                // is needed.
                result = new SimpleSetupPlacement(placement, setupHead, SimplePlacement.INVALID);

                var nextScheduled = res.GetNextActivity(placement.Tail) as SimpleScheduledActivity;


                if (nextScheduled != null)
                {
                    var baseActivity = SetupManager.GetSetup(BaseActivity.BaseActivity, nextScheduled.BaseActivity.BaseActivity, res);
                    if (baseActivity != null)
                    {
                        var analyzedActivity = new SimpleAnalyzedActivity(baseActivity, false, Direction);
                        var post = new SimpleScheduledActivity(analyzedActivity, baseActivity.Requirements, Length);
                        var p = post.Search(placement.Tail, end, limitType, false);

                        // The changeover after must fit from the job's tail and still be followed
                        // by the same job; otherwise the job is tried one slot later.
                        if (p != null && p.Placed && res.GetNextActivity(p.Tail) == nextScheduled)
                        {
                            result.NextHead = p.Head;

                            break;
                        }
                        start = jobHead + 1;
                        continue;
                    }
                }
                // With no job after, or no changeover needed toward it, the placement is accepted
                // as it stands.
                break;
            }

            Placement = result;

            return Placement;
        }

        /// <summary>
        /// Mirror of SearchForward for backward scheduling: the changeover to the following job is
        /// fitted first, the job is searched again up to that changeover's tail, then the
        /// changeover from the job before is fitted; failures narrow end to just below the last job
        /// head.
        /// </summary>
        private SimplePlacement SearchBackward(int start, int end, LimitType limitType, bool isAlternative)
        {
            var res = SetupResource;
            SimpleSetupPlacement result;

            while (true)
            {
                SimplePlacement placement = base.Search(start, end, limitType, isAlternative);

                if (placement == null || !placement.Placed) return placement;

                if (res == null) return placement;

                int jobHead = placement.Head;

                int setupHead = SimplePlacement.INVALID;


                var next = res.GetNextActivity(placement.Head) as SimpleScheduledActivity;

                if (next != null)
                {
                    var baseActivity = SetupManager.GetSetup(BaseActivity.BaseActivity, next.BaseActivity.BaseActivity, res);
                    if (baseActivity != null)
                    {
                        var analyzedActivity = new SimpleAnalyzedActivity(baseActivity, false, Direction);
                        var post = new SimpleScheduledActivity(analyzedActivity, baseActivity.Requirements, Length);
                        var setupCalendar = baseActivity.Requirements.FirstOrDefault(req => req.Resource.ResType == ResourceType.Calendar);
                        // Without a calendar the bound is Head plus the changeover duration; with
                        // one the duration is counted along the calendar, and either is clamped to
                        // the following job's start.
                        int endBound = setupCalendar == null ? placement.Head + baseActivity.Duration : setupCalendar.Resource.AddDate(placement.Head, baseActivity.Duration).GetValueOrDefault();
                        endBound = Math.Min(next.ScheduledStart.Value, endBound);
                        var p = post.Search(start, endBound, limitType, false);
                        if (p == null || !p.Placed)
                        {
                            end = jobHead - 1;
                            continue;
                        }

                        if (res.GetNextActivity(p.Head) != next)
                        {
                            end = p.Head;
                        }

                        setupHead = p.Head;

                        placement = base.Search(start, p.Tail, limitType, false);
                        if (placement == null || !placement.Placed || res.GetNextActivity(placement.Head) != next)
                        {
                            end = jobHead - 1;
                            continue;
                        }
                    }
                }

                // Here only the changeover after is known, so it goes in the next-head slot.
                result = new SimpleSetupPlacement(placement, SimplePlacement.INVALID, setupHead);

                var previousScheduled = res.GetPreviousActivity(placement.Tail - 1) as SimpleScheduledActivity;

                // With no job before, or no changeover needed from it, the placement is accepted
                // with only the changeover after recorded.
                if (previousScheduled == null) break;

                var previousSetupActivity = SetupManager.GetSetup(previousScheduled.BaseActivity.BaseActivity, BaseActivity.BaseActivity, res);
                if (previousSetupActivity == null) break;

                var previousAnalyzed = new SimpleAnalyzedActivity(previousSetupActivity, false, Direction);
                var pre = new SimpleScheduledActivity(previousAnalyzed, previousSetupActivity.Requirements, Length);
                var prePlacement = pre.Search(start, placement.Tail, limitType, false);

                // The changeover before is searched up to the job's tail and must still sit after
                // the same job.
                if (prePlacement != null && prePlacement.Placed && res.GetPreviousActivity(prePlacement.Tail + 1) == previousScheduled)
                {
                    result.PreviousHead = prePlacement.Head;

                    break;
                }
                // Any failure here retries the job with end just below its last head.
                end = jobHead - 1;
            }

            Placement = result;

            return Placement;
        }
    }
}
