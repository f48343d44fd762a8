using System;
using System.Collections.Generic;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka
{
    /// <summary>
    /// A scheduler as a host drives it: the inputs are set, Run places the activities and writes
    /// each activity's and constraint's result, and the costs are read afterwards.
    /// </summary>
    public interface IScheduler
    {
        IEnumerable<IResource> Resources { get; set; }

        IEnumerable<ICalendar> Calendars { get; set; }

        IEnumerable<ISkill> Skills { get; set; }

        IEnumerable<IActivity> Activities { get; set; }

        IEnumerable<IConstraint> Constraints { get; set; }

        IEnumerable<IActivityRequirement> ActivityRequirements { get; set; }

        ISetupManager SetupManager { get; set; }

        string LicenseKey { get; set; }

        string ProtectKey { get; set; }

        ResultCode Run(ScheduleDirection scheduleDirection, LimitPattern limitPattern, AlternativeMethod alternativeMethod,
            DateTime start, DateTime finish, TimeSpan timeUnit, DateTime timeNow,
            Comparison<IActivityPrioritization> comparison = null, DateTime? equalizeStart = null, DateTime? equalizeFinish = null,
            bool secure = false, bool stretchDelay = true);

        /// <summary>
        /// The changeovers placed by the last Run.
        /// </summary>
        IEnumerable<IWCSActivity> GetSetupActivities();

        decimal GetTotalRemainingCost();

        decimal GetTotalLoadCost();

        decimal GetTotalOverloadCost();

        decimal GetMaxOverloadCost();
    }
}
