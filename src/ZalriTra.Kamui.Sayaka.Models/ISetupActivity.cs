using System;
using System.Collections.Generic;

namespace ZalriTra.Kamui.Sayaka.Models
{
    public interface ISetupActivity
    {
        TimeSpan Duration { get; }

        /// <summary>
        /// These are IRequirement, not IActivityRequirement, so each names no activity of its own.
        /// </summary>
        IEnumerable<IRequirement> Requirements { get; }

        ICalendar Calendar { get; }
    }
}
