using System;
using System.Collections.Generic;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka.Wrapper
{
    /// <summary>
    /// A scheduler that hands every input, Run and result on to RawScheduler.
    /// </summary>
    public abstract class AbstractWrappedSayaka : IScheduler
    {
        /// <summary>
        /// This must return the same instance on every call, because setters, Run and the result
        /// getters each read it afresh, and inputs set on one instance never reach another's Run.
        /// </summary>
        protected abstract IScheduler RawScheduler { get; }

        public IEnumerable<IResource> Resources
        {
            // Getters return what RawScheduler holds, because nothing is kept in the wrapper.
            get => RawScheduler.Resources;
            set => RawScheduler.Resources = value;
        }

        public IEnumerable<ICalendar> Calendars
        {
            get => RawScheduler.Calendars;
            set => RawScheduler.Calendars = value;
        }

        public IEnumerable<ISkill> Skills
        {
            get => RawScheduler.Skills;
            set => RawScheduler.Skills = value;
        }

        public IEnumerable<IActivity> Activities
        {
            get => RawScheduler.Activities;
            set => RawScheduler.Activities = value;
        }

        public IEnumerable<IConstraint> Constraints
        {
            get => RawScheduler.Constraints;
            set => RawScheduler.Constraints = value;
        }

        public IEnumerable<IActivityRequirement> ActivityRequirements
        {
            get => RawScheduler.ActivityRequirements;
            set => RawScheduler.ActivityRequirements = value;
        }

        public ISetupManager SetupManager
        {
            get => RawScheduler.SetupManager;
            set => RawScheduler.SetupManager = value;
        }

        /// <summary>
        /// The keys live only on RawScheduler, so they must be set on the instance that later runs.
        /// </summary>
        public string LicenseKey
        {
            get => RawScheduler.LicenseKey;
            set => RawScheduler.LicenseKey = value;
        }

        public string ProtectKey
        {
            get => RawScheduler.ProtectKey;
            set => RawScheduler.ProtectKey = value;
        }

        /// <summary>
        /// Optional arguments are passed on explicitly, so when a caller omits them the wrapper's
        /// defaults apply, not RawScheduler's.
        /// </summary>
        public ResultCode Run(ScheduleDirection scheduleDirection, LimitPattern limitPattern, AlternativeMethod alternativeMethod,
            DateTime start, DateTime finish, TimeSpan timeUnit, DateTime timeNow,
            Comparison<IActivityPrioritization> comparison = null, DateTime? equalizeStart = null, DateTime? equalizeFinish = null,
            bool secure = false, bool stretchDelay = true)
        {
            return RawScheduler.Run(scheduleDirection, limitPattern, alternativeMethod, start, finish, timeUnit, timeNow,
                comparison, equalizeStart, equalizeFinish, secure, stretchDelay);
        }

        /// <summary>
        /// These come from the last Run on RawScheduler.
        /// </summary>
        public IEnumerable<IWCSActivity> GetSetupActivities() => RawScheduler.GetSetupActivities();

        /// <summary>
        /// The cost totals describe the last Run on RawScheduler.
        /// </summary>
        public decimal GetTotalRemainingCost() => RawScheduler.GetTotalRemainingCost();

        public decimal GetTotalLoadCost() => RawScheduler.GetTotalLoadCost();

        public decimal GetTotalOverloadCost() => RawScheduler.GetTotalOverloadCost();

        public decimal GetMaxOverloadCost() => RawScheduler.GetMaxOverloadCost();
    }
}
