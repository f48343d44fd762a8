using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Simple.Sayaka
{
    /// <summary>
    /// Converts the host's enum values into the engine's.
    /// </summary>
    internal static class ConvertUtilities
    {
        /// <summary>
        /// Each kind maps to the engine kind of the same name, and Demand to Normal.
        /// </summary>
        internal static ResourceType ConvertResType(ResType resType)
        {
            // Demand and any value not listed fall to Normal.
            switch (resType)
            {
                case ResType.Space:
                    return ResourceType.Space;
                case ResType.Consumable:
                    return ResourceType.Consumable;
                case ResType.Skill:
                    return ResourceType.Skill;
                case ResType.EqualizedSkill:
                    return ResourceType.EqualizedSkill;
                case ResType.WorkContents:
                    return ResourceType.WorkContents;
                default:
                    return ResourceType.Normal;
            }
        }

        /// <summary>
        /// ResourceLimited balances in either direction; both time-limited patterns keep the
        /// activity inside its dates.
        /// </summary>
        internal static LimitType ConvertLimitType(LimitPattern limitPattern, Direction direction)
        {
            // Any pattern other than ResourceLimited, including values not listed, gives Limited.
            return limitPattern == LimitPattern.ResourceLimited ? LimitType.Balanced : LimitType.Limited;
        }

        /// <summary>
        /// Only the two time-limited patterns place overload, and every other pattern forbids it.
        /// </summary>
        internal static OverloadPlacement ConvertOverloadPlacement(LimitPattern limitPattern)
        {
            switch (limitPattern)
            {
                case LimitPattern.TimeLimited:
                    return OverloadPlacement.EarliestStart;
                case LimitPattern.TimeLimitedLowestCost:
                    return OverloadPlacement.LowestCost;
                default:
                    return OverloadPlacement.Forbidden;
            }
        }

        /// <summary>
        /// Each method maps to the pattern of the same name, and None or an unlisted value gives
        /// None.
        /// </summary>
        internal static AlternativePattern ConvertSchedulePattern(AlternativeMethod alternativeMethod)
        {
            switch (alternativeMethod)
            {
                case AlternativeMethod.ProrataOnNotExceeding:
                    return AlternativePattern.ProrataOnNotExceeding;
                case AlternativeMethod.TryCostOptimal:
                    return AlternativePattern.TryCostOptimal;
                case AlternativeMethod.UniqueWorker:
                    return AlternativePattern.UniqueWorker;
                case AlternativeMethod.BelongWhole:
                    return AlternativePattern.BelongWhole;
                default:
                    return AlternativePattern.None;
            }
        }

        /// <summary>
        /// ForwardFull gives None, so that each activity keeps its own direction.
        /// </summary>
        internal static Direction ConvertScheduleDirection(ScheduleDirection scheduleDirection)
        {
            // Only the partial directions impose one direction, and every other value gives None.
            switch (scheduleDirection)
            {
                case ScheduleDirection.ForwardPartial:
                    return Direction.Forward;
                case ScheduleDirection.BackwardPartial:
                    return Direction.Backward;
                default:
                    return Direction.None;
            }
        }
    }
}
