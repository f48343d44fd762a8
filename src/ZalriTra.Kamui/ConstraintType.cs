namespace ZalriTra.Kamui
{
    /// <summary>
    /// Which end of the preceding activity a constraint measures from, and which end of the
    /// succeeding activity it binds.
    /// </summary>
    public enum ConstraintType
    {
        FinishToStart,
        StartToStart,
        FinishToFinish,
        StartToFinish
    }
}
