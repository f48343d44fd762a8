using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests.Models
{
    internal class AlternativeGroup : IAlternativeGroup
    {
        public AlternativeGroupType AlternativeGroupType { get; set; }
        /// <summary>
        /// This is null for a top-level group, and a SubGroup points at its parent.
        /// </summary>
        public IAlternativeGroup Parent { get; set; }
    }
}
