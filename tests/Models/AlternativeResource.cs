using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests.Models
{
    internal class AlternativeResource : IAlternativeResource
    {
        public IResource Resource { get; set; }
        public int Priority { get; set; }
        /// <summary>
        /// The ratios start at one, so tests that set only Resource and Priority keep the
        /// quantities and durations unscaled.
        /// </summary>
        public decimal QtyRatio { get; set; } = 1;
        public decimal DurationRatio { get; set; } = 1;
    }
}
