namespace ZalriTra.Kamui
{
    /// <summary>
    /// How an alternative resource is chosen for a skill requirement.
    /// </summary>
    public enum AlternativePattern
    {
        None,
        ProrataOnNotExceeding,
        TryCostOptimal,
        UniqueWorker,
        BelongWhole
    }
}
