/*
 * Workability that, besides quantities, remembers which setup-aware activity booked each time
 * slot, so neighbours on a setup resource can be found by scanning slots.
 */
namespace ZalriTra.Kamui.Simple
{
    internal class SimpleSetupWorkability : SimpleWorkability
    {
        internal SimpleScheduled[] Activities { get; private set; }

        internal SimpleSetupWorkability(int length) : base(length)
        {
            Activities = new SimpleScheduled[Length];
        }

        public override void AddQty(int when, int qty, SimpleScheduled activity)
        {
            base.AddQty(when, qty, activity);
            // Only setup-aware activities within the horizon are kept, a later booking overwrites
            // a slot, and changeovers, being plain scheduled activities, are never recorded.
            if (activity is SimpleSetupScheduledActivity && when >= 0 && when < Length) Activities[when] = activity;
        }

        /// <summary>
        /// Scans down from when inclusive; when must be below Length.
        /// </summary>
        internal SimpleScheduled GetPreviousActivity(int when)
        {
            for (int i = when; i >= 0; i--)
            {
                SimpleScheduled result = Activities[i];
                if (result != null) return result;
            }

            return null;
        }

        /// <summary>
        /// Scans up from when inclusive, returning null past the horizon; when must not be
        /// negative.
        /// </summary>
        internal SimpleScheduled GetNextActivity(int when)
        {
            for (int i = when; i < Length; i++)
            {
                SimpleScheduled result = Activities[i];
                if (result != null) return result;
            }

            return null;
        }
    }
}
