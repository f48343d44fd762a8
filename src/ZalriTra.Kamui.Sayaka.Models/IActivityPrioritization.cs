using System;

namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// What the priority comparison handed to Run sees of an analysed activity.
    /// </summary>
    public interface IActivityPrioritization
    {
        int Priority { get; }

        DateTime? EarlyStart { get; }

        DateTime? LateStart { get; }

        DateTime? EarlyFinish { get; }

        DateTime? LateFinish { get; }

        TimeSpan TotalFloat { get; }

        TimeSpan Duration { get; }

        Direction Direction { get; }

        decimal Cost { get; }
    }
}
