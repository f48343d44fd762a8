namespace ZalriTra.Kamui
{
    /// <summary>
    /// Limited keeps an activity inside its early and late dates and places it overloaded when
    /// it does not fit; Balanced lets it move to the end of the span to avoid overloads.
    /// </summary>
    public enum LimitType
    {
        None,
        Limited,
        Balanced
    }
}
