using System;
using ZalriTra.Kamui.Exceptions;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when no valid licence is found; the engine's exception is the inner one.
    /// </summary>
    public class LicenseNotFoundException : KamuiException
    {
        public LicenseNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
