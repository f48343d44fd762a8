namespace ZalriTra.Kamui
{
    /// <summary>
    /// The placement state of an activity or constraint: not yet placed, placed, placed with a
    /// shortage of some resource, or not placeable.
    /// </summary>
    public enum ScheduleStatus
    {
        UnexecuteSchedule,
        NormalExecuteSchedule,
        SchedulePossibledWorkabilityImperfect,
        Unplaceable
    }
}
