using System;
using System.Collections.Generic;

namespace ZalriTra.Kamui.Sayaka.Models
{
    public interface IFixedStartableActivity : IActivity
    {
        /// <summary>
        /// The times of day at which the activity may start.
        /// </summary>
        IEnumerable<TimeSpan> FixedStarts { get; }
    }
}
