namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// ResourceLimited never overloads and lets activities move; the time-limited patterns keep
    /// activities inside their dates and place them overloaded at the earliest start or at the
    /// lowest overload cost.
    /// </summary>
    public enum LimitPattern
    {
        ResourceLimited,
        TimeLimited,
        TimeLimitedLowestCost
    }
}
