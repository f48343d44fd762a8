using System;
using System.Collections.Generic;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests.Models
{
    internal class Activity : PlainActivity, IWCSActivity
    {
        public IEnumerable<TimeSpan> FixedStarts { get; set; }
        public int MaximumSplits => 1;
        public TimeSpan? MaximumElapse { get; set; }
        public TimeSpan? ShortestSplits { get; set; }
        public TimeSpan? MaximumInterval { get; set; }
    }
}
