namespace ZalriTra.Kamui.Sayaka.Models
{
    public interface IAlternativeGroup
    {
        AlternativeGroupType AlternativeGroupType { get; }

        /// <summary>
        /// A SubGroup names its parent here, and the parent need not hold a requirement itself.
        /// </summary>
        IAlternativeGroup Parent { get; }
    }
}
