namespace ZalriTra.Kamui
{
    /// <summary>
    /// The state of a constraint after analysis and scheduling.
    /// </summary>
    public enum ConstraintStatus
    {
        Normal,
        Loop,
        Dangling,
        Ignored,
        Unscheduled,
        SuccessorInvalid,
        MaxDurationInvalid,
        DurationAndTimeIntervalInconsistent,
        MaxDurationAndTimeIntervalInconsistent
    }
}
