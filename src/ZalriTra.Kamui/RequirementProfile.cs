namespace ZalriTra.Kamui
{
    /// <summary>
    /// Line takes the quantity in every time unit of the requirement; Total spreads it over the
    /// requirement's duration.
    /// </summary>
    public enum RequirementProfile
    {
        Line,
        Total
    }
}
