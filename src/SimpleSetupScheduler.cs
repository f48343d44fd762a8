/*
 * Scheduler that turns every analyzed activity into a setup-aware scheduled activity sharing one
 * setup manager, and exposes that manager's list of placed changeovers.
 */
using System.Collections.Generic;

namespace ZalriTra.Kamui.Simple
{
    public class SimpleSetupScheduler : SimpleScheduler
    {
        /// <summary>
        /// Null when no manager was given.
        /// </summary>
        internal override IList<SimpleScheduledActivity> SetupScheduledActivities => SetupManager?.SetupScheduledActivities;

        protected SimpleSetupManager SetupManager { get; }

        public SimpleSetupScheduler(int length, bool stretchDelay, SimpleSetupManager setupManager, string licenseKey = null, string protectKey = null) : base(length, stretchDelay, licenseKey, protectKey)
        {
            SetupManager = setupManager;
        }

        internal override SimpleScheduledActivity NewScheduledActivity(SimpleAnalyzedActivity analyzedActivity)
        {
            // Every activity gets the same manager, so all changeovers land in one list.
            return new SimpleSetupScheduledActivity(analyzedActivity, null, Length, SetupManager);
        }
    }
}
