namespace ZalriTra.Kamui.Sayaka.Models
{
    public interface IAlternativeResource
    {
        IResource Resource { get; }

        int Priority { get; }

        /// <summary>
        /// The test alternatives set both ratios to one unless told otherwise.
        /// </summary>
        decimal QtyRatio { get; }

        decimal DurationRatio { get; }
    }
}
