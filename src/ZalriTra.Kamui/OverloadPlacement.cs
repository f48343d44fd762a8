namespace ZalriTra.Kamui
{
    /// <summary>
    /// Where an activity that does not fit is placed overloaded.
    /// </summary>
    public enum OverloadPlacement
    {
        Forbidden,
        EarliestStart,
        LowestCost
    }
}
