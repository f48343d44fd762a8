/*
 * Wraps a caller-supplied function that picks the changeover activity needed between a predecessor
 * and a successor on a resource, and keeps the one list into which setup-aware activities record
 * the changeovers they place.
 */
using System;
using System.Collections.Generic;

namespace ZalriTra.Kamui.Simple
{
    public class SimpleSetupManager
    {
        private Func<SimpleActivity, SimpleActivity, SimpleResource, SimpleActivity> InnerManager { get; }

        internal virtual IList<SimpleScheduledActivity> SetupScheduledActivities { get; } = new List<SimpleScheduledActivity>();

        internal SimpleSetupManager(Func<SimpleActivity, SimpleActivity, SimpleResource, SimpleActivity> innerManager)
        {
            InnerManager = innerManager;
        }

        internal SimpleActivity GetSetup(SimpleActivity predecessor, SimpleActivity successor, SimpleResource resource)
        {
            // Without a function no pair ever needs a changeover, so callers place none.
            return InnerManager == null ? null : InnerManager(predecessor, successor, resource);
        }
    }
}
