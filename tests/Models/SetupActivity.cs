using System;
using System.Collections.Generic;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests.Models
{
    /// <summary>
    /// A changeover's duration, requirements and calendar, as SetupManager returns it.
    /// </summary>
    internal class SetupActivity : ISetupActivity
    {
        public TimeSpan Duration { get; set; }
        public IEnumerable<IRequirement> Requirements { get; set; }
        public ICalendar Calendar { get; set; }
    }
}
