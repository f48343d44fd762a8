using System;
using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when the activity has more than one work-contents requirement.
    /// </summary>
    public class MultipleWorkContentsRequirementsFoundException : KamuiException
    {
        public IActivity Activity { get; }

        public MultipleWorkContentsRequirementsFoundException(IActivity activity, string message, Exception innerException) : base(message, innerException)
        {
            Activity = activity;
        }
    }
}
