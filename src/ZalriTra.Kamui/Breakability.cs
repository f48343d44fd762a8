namespace ZalriTra.Kamui
{
    /// <summary>
    /// Whether a requirement may skip unworkable time units (Both) or must hold them contiguously
    /// (None).
    /// </summary>
    public enum Breakability
    {
        None,
        Both
    }
}
