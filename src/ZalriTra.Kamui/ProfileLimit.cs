namespace ZalriTra.Kamui
{
    /// <summary>
    /// How a work-contents requirement spreads its quantity over time.
    /// </summary>
    public enum ProfileLimit
    {
        Rectangle,
        MaxQuantity
    }
}
