using System;
using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when the activity has both a skill requirement and a work-contents requirement.
    /// </summary>
    public class SkillAndWorkContentsRequirementsFoundException : KamuiException
    {
        public IActivity Activity { get; }

        public SkillAndWorkContentsRequirementsFoundException(IActivity activity, string message, Exception innerException) : base(message, innerException)
        {
            Activity = activity;
        }
    }
}
