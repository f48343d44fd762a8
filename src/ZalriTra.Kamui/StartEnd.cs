namespace ZalriTra.Kamui
{
    /// <summary>
    /// Which edge of a time unit an index is converted to.
    /// </summary>
    public enum StartEnd
    {
        Start,
        End
    }
}
