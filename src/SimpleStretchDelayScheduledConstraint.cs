/*
 * A scheduled constraint whose MaxDuration counts as broken only when Interval is strictly greater
 * than it. With no MaxDuration it is never broken.
 */
namespace ZalriTra.Kamui.Simple
{
    internal class SimpleStretchDelayScheduledConstraint : SimpleScheduledConstraint
    {
        internal SimpleStretchDelayScheduledConstraint(SimpleAnalyzedConstraint baseConstraint, int length, SimpleScheduledActivity precedingActivity, SimpleScheduledActivity succeedingActivity) : base (baseConstraint, length, precedingActivity, succeedingActivity)
        {
        }

        internal override bool IsMaxDurationBroken()
        {
            return MaxDuration != null && Interval > MaxDuration;
        }
    }
}
