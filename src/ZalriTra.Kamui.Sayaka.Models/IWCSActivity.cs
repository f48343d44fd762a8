using System;

namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// An activity with limits on how it may be split.
    /// </summary>
    public interface IWCSActivity : IFixedStartableActivity
    {
        int MaximumSplits { get; }

        TimeSpan? MaximumElapse { get; }

        TimeSpan? ShortestSplits { get; }

        TimeSpan? MaximumInterval { get; }
    }
}
