namespace ZalriTra.Kamui.Exceptions
{
    /// <summary>
    /// Thrown when no valid licence is found.
    /// </summary>
    public class LicenseException : KamuiException
    {
        public LicenseException() : base("No valid licence was found.") { }
    }
}
