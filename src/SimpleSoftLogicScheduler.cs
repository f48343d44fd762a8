/*
 * Soft-logic scheduling on top of SimpleScheduler. TimeAnalysis first sorts activities into
 * soft-logic groups, then runs the base analysis, then repeatedly moves activities until every
 * constraint with a MaxDuration is met. Each non-loop, non-fixed activity becomes a
 * SimpleSoftLogicAnalyzedActivity. SetDecisiveActivity merges such activities into one group or
 * records cross-group preceder and succeeder links. SetSchedulingOrder and
 * SetSchedulingOrderAfterDecisives number a whole group as one block, after the outside activities
 * the group depends on, and the recursive SetSchedulingOrderInGroup sets the order within it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// Represents a Soft-Logic Scheduler.
    /// </summary>
    public class SimpleSoftLogicScheduler : SimpleScheduler
    {
        internal bool Secure { get; }

        /// <summary>
        /// Length, stretchDelay and the keys go to the base scheduler; only secure is kept here.
        /// </summary>
        internal SimpleSoftLogicScheduler(int length, bool secure, bool stretchDelay, string licenseKey = null, string protectKey = null) : base(length, stretchDelay, licenseKey, protectKey)
        {
            Secure = secure;
        }

        /// <summary>
        /// Depth-first numbering inside one group, where a ScheduleOrder of 0 means not yet
        /// numbered and an activity that already has one is skipped. A forward activity first
        /// numbers its forward preceders that are in the group, then itself, then its MaxDuration
        /// successors. A backward activity mirrors this. The updated counter is returned. Example:
        /// with A before B in the group and counter 0, a call on B gives A the order 1 and B the
        /// order 2.
        /// </summary>
        private int SetSchedulingOrderInGroup(SimpleAnalyzedActivity analyzed, int counter, IList<SimpleSoftLogicAnalyzedActivity> group, Comparison<SimpleAnalyzedActivity> comparison)
        {
            if (analyzed.ScheduleOrder == 0)
            {
                //前後のアクティビティを再帰的にスケジューリング
                var ancestors =
                    analyzed.IsForward ?
                    analyzed.PrecedingConstraints?.Select(con => con.PrecedingActivity).Where(ana => ana.IsForward) :
                    analyzed.SucceedingConstraints?.Select(con => con.SucceedingActivity).Where(ana => !ana.IsForward);
                if (ancestors != null && ancestors.Any())
                {
                    // Only ancestors in the same group are recursed into, sorted by the comparison
                    // so that ties are numbered in a fixed order.
                    var list = ancestors.Where(ana => group.Contains(ana)).ToList();
                    list.Sort(comparison);
                    foreach (var ana in list)
                    {
                        counter = SetSchedulingOrderInGroup(ana, counter, group, comparison);
                    }
                }

                //再帰処理で処理がされていないときは自分もスケジューリング
                if (analyzed.ScheduleOrder == 0)
                {
                    // The check is repeated because the ancestor recursion can reach this activity
                    // through a MaxDuration link and number it. The pre-increment makes the first
                    // order 1, so 0 can keep meaning unnumbered.
                    analyzed.SetScheduleOrder(++counter);

                    IEnumerable<SimpleAnalyzedActivity> dependables = null;
                    if (analyzed.IsForward)
                    {
                        if (analyzed.SucceedingConstraints != null && analyzed.SucceedingConstraints.Any())
                        {
                            // Activities tied by a MaxDuration constraint are numbered straight
                            // after this one. This recursion does not filter by group membership.
                            dependables = analyzed.SucceedingConstraints.Where(con => con.MaxDuration != null).Select(con => con.SucceedingActivity);
                        }
                    }
                    else
                    {
                        if (analyzed.PrecedingConstraints != null && analyzed.PrecedingConstraints.Any())
                        {
                            dependables = analyzed.PrecedingConstraints.Where(con => con.MaxDuration != null).Select(con => con.PrecedingActivity);
                        }
                    }

                    if (dependables != null)
                    {
                        foreach (var dependable in dependables)
                        {
                            counter = SetSchedulingOrderInGroup(dependable, counter, group, comparison);
                        }
                    }
                }
            }

            return counter;
        }

        /// <summary>
        /// ソフトロジック・グループを設定する
        /// </summary>
        protected void SetSoftLogicGroups()
        {
            // Preceders and succeeders are propagated until nothing changes, and only then is each
            // soft-logic activity asked to move its loopings into its members.
            SetPrecedersAndSucceedersToSoftLogicGroups();
            foreach (var act in AnalyzedActivities.Where(act => act is SimpleSoftLogicAnalyzedActivity))
            {
                ((SimpleSoftLogicAnalyzedActivity)act).MoveAllLoopingsToMembers();
            }
        }
        private void SetPrecedersAndSucceedersToSoftLogicGroups()
        {
            bool check;
            do
            {
                check = false;
                // Constraints without a MaxDuration that are not Dangling feed the groups. The
                // pass repeats while any TryAddSucceeder or TryAddPreceder reports an addition, so
                // it stops after one full pass that adds nothing.
                foreach (var constraint in AnalyzedConstraints.Where(con => con.MaxDuration == null && con.Status != ConstraintStatus.Dangling))
                {
                    if (constraint.PrecedingActivity is SimpleSoftLogicAnalyzedActivity &&
                        ((SimpleSoftLogicAnalyzedActivity)constraint.PrecedingActivity).TryAddSucceeder(constraint.SucceedingActivity))
                    {
                        check = true;
                    }

                    if (constraint.SucceedingActivity is SimpleSoftLogicAnalyzedActivity &&
                        ((SimpleSoftLogicAnalyzedActivity)constraint.SucceedingActivity).TryAddPreceder(constraint.PrecedingActivity))
                    {
                        check = true;
                    }
                }
            } while (check);

        }

        /// <summary>
        /// MaxDurationの調整
        /// </summary>
        protected void SoftLogicAdjustment()
        {
            // check is reset on each pass and collects the result of every Delay or Advance call
            // made in that pass, so the loop runs again whenever any call in it reports a change.
            bool check = false;
            do
            {
                check = false;
                // Only constraints with a MaxDuration are adjusted here. The switch picks which
                // ends of the two activities are compared.
                foreach (var constraint in AnalyzedConstraints.Where(con => con.MaxDuration != null))
                {
                    switch (constraint.ConstraintType)
                    {
                        case ConstraintType.FinishToStart:
                            adjustFinishToStart(constraint);
                            break;
                        case ConstraintType.FinishToFinish:
                            adjustFinishToFinish(constraint);
                            break;
                        case ConstraintType.StartToFinish:
                            adjustStartToFinish(constraint);
                            break;
                        case ConstraintType.StartToStart:
                            adjustStartToStart(constraint);
                            break;
                    }
                }
            } while (check);


            // Finish-to-start: the preceder receives the successor's EarlyStart moved back by
            // MaxDuration through constraint.AddDate, for DelayByEarlyFinish. The successor
            // receives the preceder's LateFinish moved forward by MaxDuration, for
            // AdvanceByLateStart. An end that is Fixed, or a date that is null, is skipped.
            void adjustFinishToStart(SimpleAnalyzedConstraint constraint)
            {
                if (constraint.SucceedingActivity.EarlyStart != null && !constraint.PrecedingActivity.Fixed)
                {
                    int? preceder = constraint.AddDate((int)constraint.SucceedingActivity.EarlyStart, -(int)constraint.MaxDuration);
                    check |= constraint.PrecedingActivity.DelayByEarlyFinish(this, preceder);
                }
                if (constraint.PrecedingActivity.LateFinish != null && !constraint.SucceedingActivity.Fixed)
                {
                    int? succeeder = constraint.AddDate((int)constraint.PrecedingActivity.LateFinish, (int)constraint.MaxDuration);
                    check |= constraint.SucceedingActivity.AdvanceByLateStart(this, succeeder);
                }
            }

            // Finish-to-finish: the preceder is delayed from the successor's EarlyFinish minus
            // MaxDuration, and the successor is advanced by its late finish from the preceder's
            // LateFinish plus MaxDuration.
            void adjustFinishToFinish(SimpleAnalyzedConstraint constraint)
            {
                if (constraint.SucceedingActivity.EarlyFinish != null && !constraint.PrecedingActivity.Fixed)
                {
                    int? preceder = constraint.AddDate((int)constraint.SucceedingActivity.EarlyFinish, -(int)constraint.MaxDuration);
                    check |= constraint.PrecedingActivity.DelayByEarlyFinish(this, preceder);
                }
                if (constraint.PrecedingActivity.LateFinish != null && !constraint.SucceedingActivity.Fixed)
                {
                    int? succeeder = constraint.AddDate((int)constraint.PrecedingActivity.LateFinish, (int)constraint.MaxDuration);
                    check |= constraint.SucceedingActivity.AdvanceByLateFinish(this, succeeder);
                }
            }

            // Start-to-finish: the preceder's early start is checked against the successor's
            // EarlyFinish minus MaxDuration, and the successor's late finish against the
            // preceder's LateStart plus MaxDuration.
            void adjustStartToFinish(SimpleAnalyzedConstraint constraint)
            {
                if (constraint.SucceedingActivity.EarlyFinish != null && !constraint.PrecedingActivity.Fixed)
                {
                    int? preceder = constraint.AddDate((int)constraint.SucceedingActivity.EarlyFinish, -(int)constraint.MaxDuration);
                    check |= constraint.PrecedingActivity.DelayByEarlyStart(this, preceder);
                }
                if (constraint.PrecedingActivity.LateStart != null && !constraint.SucceedingActivity.Fixed)
                {
                    int? succeeder = constraint.AddDate((int)constraint.PrecedingActivity.LateStart, (int)constraint.MaxDuration);
                    check |= constraint.SucceedingActivity.AdvanceByLateFinish(this, succeeder);
                }
            }

            // Start-to-start: the preceder's early start is checked against the successor's
            // EarlyStart minus MaxDuration, and the successor's late start against the preceder's
            // LateStart plus MaxDuration.
            void adjustStartToStart(SimpleAnalyzedConstraint constraint)
            {
                if (constraint.SucceedingActivity.EarlyStart != null && !constraint.PrecedingActivity.Fixed)
                {
                    int? preceder = constraint.AddDate((int)constraint.SucceedingActivity.EarlyStart, -(int)constraint.MaxDuration);
                    check |= constraint.PrecedingActivity.DelayByEarlyStart(this, preceder);
                }
                if (constraint.PrecedingActivity.LateStart != null && !constraint.SucceedingActivity.Fixed)
                {
                    int? succeeder = constraint.AddDate((int)constraint.PrecedingActivity.LateStart, (int)constraint.MaxDuration);
                    check |= constraint.SucceedingActivity.AdvanceByLateStart(this, succeeder);
                }
            }
        }

        /// <summary>
        /// スケジューリング準備と時間解析を行う
        /// </summary>
        protected override void TimeAnalysis()
        {
            // The groups are built before the base analysis. SoftLogicAdjustment runs last, and it
            // reads the early and late dates on the analyzed activities.
            SetSoftLogicGroups();
            base.TimeAnalysis();
            SoftLogicAdjustment();
        }

        /// <summary>
        /// SimpleAnalyzedActivityを生成する。
        /// </summary>
        internal override SimpleAnalyzedActivity NewAnalyzedActivity(SimpleActivity baseActivity, bool loop, Direction direction = Direction.Both)
        {
            // Loop activities and fixed activities keep the base analyzed type, so they never join
            // a soft-logic group.
            if (!loop && !baseActivity.Fixed)
            {
                return new SimpleSoftLogicAnalyzedActivity(baseActivity, loop, direction);
            }
            return base.NewAnalyzedActivity(baseActivity, loop, direction);
        }

        internal override SimpleScheduledActivity NewScheduledActivity(SimpleAnalyzedActivity analyzedActivity)
        {
            if (analyzedActivity is SimpleSoftLogicAnalyzedActivity)
            {
                // A soft-logic analyzed activity gets the matching scheduled type, built with a
                // null second argument and the scheduler's Length.
                return new SimpleSoftLogicScheduledActivity(analyzedActivity, null, Length);
            }
            return base.NewScheduledActivity(analyzedActivity);
        }

        internal override IList<SimpleAnalyzedConstraint> SortedAnalyzedConstraints()
        {
            // Nullable ordering treats null as the smallest value, so constraints without a
            // MaxDuration come last and the largest MaxDuration comes first.
            return AnalyzedConstraints.OrderByDescending(anc => anc.MaxDuration).ToList();
        }

        /// <summary>
        /// For a soft-logic activity, the DecisiveActivities of every group member are merged
        /// without duplicates. Those outside the group are numbered first, in comparison order, and
        /// then the whole group is numbered.
        /// </summary>
        internal override int SetSchedulingOrderAfterDecisives(SimpleAnalyzedActivity analyzed, int counter, Comparison<SimpleAnalyzedActivity> comparison)
        {
            if (analyzed.ScheduleOrder == 0)
            {
                if (analyzed is SimpleSoftLogicAnalyzedActivity)
                {
                    var group = ((SimpleSoftLogicAnalyzedActivity)analyzed).SoftLogicGroup.Members;
                    var list = group.Select(saa => saa.DecisiveActivities).Aggregate((x, y) => x.Concat(y).Distinct().ToList());
                    if (list != null)
                    {
                        list.Sort(comparison);
                        foreach (var ana in list.Where(ana => !group.Contains(ana)))
                        {
                            counter = SetSchedulingOrderAfterDecisives(ana, counter, comparison);
                        }
                    }

                }
                counter = SetSchedulingOrder(analyzed, counter, comparison);
            }
            return counter;
        }

        /// <summary>
        /// SimpleAnalyzedActivity配列のそれぞれの要素のScheduleOrderを定める再帰処理 (*ソフトロジック)
        /// </summary>
        internal override int SetSchedulingOrder(SimpleAnalyzedActivity analyzed, int counter, Comparison<SimpleAnalyzedActivity> comparison)
        {
            // A soft-logic activity numbers every member of its group in comparison order, so the
            // group gets consecutive orders. Other activities use the base numbering.
            if (analyzed is SimpleSoftLogicAnalyzedActivity)
            {
                var group = ((SimpleSoftLogicAnalyzedActivity)analyzed).SoftLogicGroup.Members;
                group.Sort(comparison);
                if (group != null)
                {
                    foreach (var ana in group)
                    {
                        counter = SetSchedulingOrderInGroup(ana, counter, group, comparison);
                    }
                    return counter;
                }
            }

            return base.SetSchedulingOrder(analyzed, counter, comparison);
        }

        /// <summary>
        /// Two soft-logic activities not yet in one group are merged when the predecessor
        /// IsPreceding the successor or the constraint has a MaxDuration. Otherwise the base
        /// handling runs and each group records the other as a succeeder or preceder. A constraint
        /// with any other kind of end goes to the base handling.
        /// </summary>
        internal override void SetDecisiveActivity(SimpleAnalyzedConstraint constraint)
        {
            if (constraint.PrecedingActivity is SimpleSoftLogicAnalyzedActivity &&
                constraint.SucceedingActivity is SimpleSoftLogicAnalyzedActivity)
            {
                var predecessor = (SimpleSoftLogicAnalyzedActivity)constraint.PrecedingActivity;
                var successor = (SimpleSoftLogicAnalyzedActivity)constraint.SucceedingActivity;

                if (!predecessor.SoftLogicGroup.Members.Contains(successor))
                {
                    if (predecessor.IsPreceding(successor) || constraint.MaxDuration != null)
                    {
                        predecessor.JoinSoftLogicGroup(successor);
                    }
                    else
                    {
                        base.SetDecisiveActivity(constraint);
                        predecessor.SoftLogicGroup.Succeeders.Add(successor);
                        successor.SoftLogicGroup.Preceders.Add(predecessor);
                    }
                }
            }
            else
            {
                base.SetDecisiveActivity(constraint);
            }
        }
    }

}
