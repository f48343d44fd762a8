using System;
using System.Collections.Generic;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka
{
    /// <summary>
    /// Holds the host's inputs for a scheduler.
    /// </summary>
    public abstract class SayakaBase : IScheduler
    {
        public IEnumerable<IResource> Resources { get; set; }

        public IEnumerable<ICalendar> Calendars { get; set; }

        public IEnumerable<ISkill> Skills { get; set; }

        public IEnumerable<IActivity> Activities { get; set; }

        public IEnumerable<IConstraint> Constraints { get; set; }

        public IEnumerable<IActivityRequirement> ActivityRequirements { get; set; }

        public ISetupManager SetupManager { get; set; }

        public string LicenseKey { get; set; }

        public string ProtectKey { get; set; }

        /// <summary>
        /// The span of the last Run.
        /// </summary>
        public SchedulingSpan SchedulingSpan { get; protected set; }

        /// <summary>
        /// Set when a constraint has a MaxDuration, which needs the soft-logic scheduler.
        /// </summary>
        protected bool SoftLogicScheduler { get; set; }

        public abstract ResultCode Run(ScheduleDirection scheduleDirection, LimitPattern limitPattern, AlternativeMethod alternativeMethod,
            DateTime start, DateTime finish, TimeSpan timeUnit, DateTime timeNow,
            Comparison<IActivityPrioritization> comparison = null, DateTime? equalizeStart = null, DateTime? equalizeFinish = null,
            bool secure = false, bool stretchDelay = true);

        /// <summary>
        /// Without setups there are no setup activities.
        /// </summary>
        public virtual IEnumerable<IWCSActivity> GetSetupActivities()
        {
            return new List<IWCSActivity>();
        }

        public abstract decimal GetTotalRemainingCost();

        public abstract decimal GetTotalLoadCost();

        public abstract decimal GetTotalOverloadCost();

        public abstract decimal GetMaxOverloadCost();
    }
}
