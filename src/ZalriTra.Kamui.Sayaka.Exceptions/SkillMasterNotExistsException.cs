using System;
using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when an activity requires a skill resource that no skill describes.
    /// </summary>
    public class SkillMasterNotExistsException : KamuiException
    {
        public IActivity Activity { get; }

        public IResource Resource { get; }

        public SkillMasterNotExistsException(IActivity activity, IResource resource, string message, Exception innerException) : base(message, innerException)
        {
            Activity = activity;
            Resource = resource;
        }
    }
}
