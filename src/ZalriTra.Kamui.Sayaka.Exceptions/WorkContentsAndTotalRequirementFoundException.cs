using System;
using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when the activity has both a work-contents requirement and a total requirement.
    /// </summary>
    public class WorkContentsAndTotalRequirementFoundException : KamuiException
    {
        public IActivity Activity { get; }

        public WorkContentsAndTotalRequirementFoundException(IActivity activity, string message, Exception innerException) : base(message, innerException)
        {
            Activity = activity;
        }
    }
}
