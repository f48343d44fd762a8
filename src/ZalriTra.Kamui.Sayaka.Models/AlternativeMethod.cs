namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// How an alternative resource is chosen for a skill requirement.
    /// </summary>
    public enum AlternativeMethod
    {
        ProrataOnNotExceeding,
        TryCostOptimal,
        UniqueWorker,
        BelongWhole,
        None
    }
}
