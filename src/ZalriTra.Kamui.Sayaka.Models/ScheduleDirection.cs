namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// ForwardFull keeps each activity's own direction; the partial directions set every activity
    /// forward, or backward, and then outward from the bottleneck activities.
    /// </summary>
    public enum ScheduleDirection
    {
        ForwardFull,
        ForwardPartial,
        BackwardPartial
    }
}
