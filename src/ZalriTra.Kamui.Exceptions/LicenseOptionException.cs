namespace ZalriTra.Kamui.Exceptions
{
    /// <summary>
    /// Thrown when the licence does not cover an option that the plan uses.
    /// </summary>
    public class LicenseOptionException : KamuiException
    {
        public LicenseOption Option { get; }

        public LicenseOptionException(LicenseOption option) : base($"The licence does not cover the {option} option.")
        {
            Option = option;
        }
    }
}
