using System;
using ZalriTra.Kamui.Exceptions;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when the licence does not cover an option the plan uses; the engine's
    /// exception, which names the option, is the inner one.
    /// </summary>
    public class LicenseOptionNotFoundException : KamuiException
    {
        public LicenseOptionNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
