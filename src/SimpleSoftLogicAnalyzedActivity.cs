/*
 * Analyzed activity that belongs to a soft-logic group holding its members plus the preceders and
 * succeeders outside it. Each activity starts in a group of only itself. IsPreceding and
 * JoinSoftLogicGroup merge groups, pointing every member at the surviving group and reconciling
 * decisive activities, and MoveAllLoopingsToMembers folds in activities that lie both before and
 * after the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.Kamui.Simple
{
    internal class SimpleSoftLogicAnalyzedActivity : SimpleAnalyzedActivity
    {
        internal SimpleSoftLogicGroup SoftLogicGroup { get; private set; } = new SimpleSoftLogicGroup();

        internal SimpleSoftLogicAnalyzedActivity(SimpleActivity baseActivity, bool loop, Direction direction = Direction.Forward) : base(baseActivity, loop, direction)
        {
            SoftLogicGroup.Members.Add(this);
        }

        /// <summary>
        /// Members share one group object, so this extends the outside links of the whole group; a
        /// duplicate returns false.
        /// </summary>
        internal bool TryAddSucceeder(SimpleAnalyzedActivity succeeder)
        {
            if (!SoftLogicGroup.Succeeders.Contains(succeeder))
            {
                SoftLogicGroup.Succeeders.Add(succeeder);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same duplicate check, for the group's preceders.
        /// </summary>
        internal bool TryAddPreceder(SimpleAnalyzedActivity preceder)
        {
            if (!SoftLogicGroup.Preceders.Contains(preceder))
            {
                SoftLogicGroup.Preceders.Add(preceder);
                return true;
            }
            return false;
        }
        
        internal void MoveAllLoopingsToMembers()
        {
            // An activity that is both a preceder and a succeeder lies on a loop through the
            // group; ToList copies the intersection because the body removes from both lists, and
            // the cast throws for a non-soft-logic activity.
            foreach(SimpleAnalyzedActivity looping in SoftLogicGroup.Preceders.Intersect(SoftLogicGroup.Succeeders).ToList())
            {
                SimpleSoftLogicAnalyzedActivity solLogLoop = (SimpleSoftLogicAnalyzedActivity)looping;
                // No member keeps the folded-in activity as decisive once it is part of the group.
                SoftLogicGroup.Members.ForEach(saa => saa.RemoveFromDecisiveActivities(looping));
                
                SoftLogicGroup.Members.Add(solLogLoop);
                SoftLogicGroup.Preceders.Remove(looping);
                SoftLogicGroup.Succeeders.Remove(looping);

                solLogLoop.SoftLogicGroup = SoftLogicGroup;
            }
        }

        internal void RemoveFromDecisiveActivities(SimpleAnalyzedActivity removing)
        {
            if (DecisiveActivities.Contains(removing))
            {
                DecisiveActivities.Remove(removing);
            }
        }

        internal bool IsPreceding(SimpleAnalyzedActivity candidate)
        {
            if(candidate is SimpleSoftLogicAnalyzedActivity)
            {
                SimpleSoftLogicAnalyzedActivity solLogCand = candidate as SimpleSoftLogicAnalyzedActivity;
                // candidateの中に、このActivityのグループの先工程が存在する -> true
                if(solLogCand.SoftLogicGroup.Members.Any(mem => SoftLogicGroup.Preceders.Contains(mem)))
                {
                    return true;
                }

                // Aggregate has no seed, which holds because every group keeps the member that
                // created it; the succeeders of all the candidate's group members are gathered
                // without duplicates.
                var candsSuccessorsWithinGroup = solLogCand.SoftLogicGroup.Members.Select(mem => mem.SoftLogicGroup.Succeeders).Aggregate((x, y) => x.Concat(y).ToList()).Distinct();

                // candidateの後工程と、このActivityがIsPreceding -> true, グループ合併
                bool result = false;
                // Every succeeder is visited even after a match, and each one this activity
                // precedes is merged into this group.
                foreach(SimpleAnalyzedActivity candSuccWithinGroup in candsSuccessorsWithinGroup)
                {
                    if (IsPreceding(candSuccWithinGroup))
                    {
                        JoinSoftLogicGroup(candSuccWithinGroup);
                        result = true;
                    }
                }
                return result;
            }
            return false;
        }

        /// <summary>
        /// A non-soft-logic activity leaves both sides unchanged.
        /// </summary>
        internal override void JoinSoftLogicGroup(SimpleAnalyzedActivity activityToJoin)
        {
            
            if(activityToJoin is SimpleSoftLogicAnalyzedActivity)
            {
                SimpleSoftLogicAnalyzedActivity solLogActToJoin = (SimpleSoftLogicAnalyzedActivity)activityToJoin;

                // グループを統合 and vice versa
                // A group that is already this one is not united with itself, which would list
                // its members, preceders and succeeders twice.
                if (solLogActToJoin.SoftLogicGroup != SoftLogicGroup)
                {
                    SoftLogicGroup.Union(solLogActToJoin.SoftLogicGroup);
                }
                // The joined side's old group object still lists its members, so each one is
                // pointed at this group.
                solLogActToJoin.SoftLogicGroup.Members.ForEach(saa => saa.SoftLogicGroup = SoftLogicGroup);

                // Both null: one new empty list is shared, then replaced below by a copy. One
                // null: this activity takes the available list without group members. Neither: the
                // other list first gains this one's entries.
                if (DecisiveActivities == null && activityToJoin.DecisiveActivities == null)
                {
                    SetDecisiveActivities(new List<SimpleAnalyzedActivity>());
                    activityToJoin.SetDecisiveActivities(DecisiveActivities);
                }
                else if (DecisiveActivities == null)
                {
                    SetDecisiveActivities(activityToJoin.DecisiveActivities.Except(SoftLogicGroup.Members).ToList());
                }
                else if (activityToJoin.DecisiveActivities == null)
                {
                    SetDecisiveActivities(DecisiveActivities.Except(SoftLogicGroup.Members).ToList());
                }
                else
                {
                    activityToJoin.DecisiveActivities.AddRange(DecisiveActivities.Except(SoftLogicGroup.Members));
                    SetDecisiveActivities(activityToJoin.DecisiveActivities.Except(SoftLogicGroup.Members).ToList());
                }

                // The joined activity ends with its own copy, so later edits on one side do not
                // reach the other.
                activityToJoin.SetDecisiveActivities(DecisiveActivities.ToList());
            }
        }
    }
}
