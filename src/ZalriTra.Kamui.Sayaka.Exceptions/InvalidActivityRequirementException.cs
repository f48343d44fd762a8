using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when a requirement's activity or resource is missing or not handed in.
    /// </summary>
    public class InvalidActivityRequirementException : KamuiException
    {
        public IActivityRequirement Requirement { get; }

        public InvalidActivityRequirementException(IActivityRequirement requirement)
            : base($"The activity or resource of the requirement {requirement} is missing or not handed in.")
        {
            Requirement = requirement;
        }
    }
}
