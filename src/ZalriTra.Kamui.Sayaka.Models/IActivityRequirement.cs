namespace ZalriTra.Kamui.Sayaka.Models
{
    public interface IActivityRequirement : IRequirement
    {
        /// <summary>
        /// This must be one of the scheduler's Activities, or Run refuses the requirement.
        /// </summary>
        IActivity Activity { get; }
    }
}
