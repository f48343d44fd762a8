namespace ZalriTra.Kamui.Sayaka.Models
{
    public interface ISkillWithAlternativeMethod : ISkill
    {
        /// <summary>
        /// This lets one skill carry its own method beside the one passed to Run.
        /// </summary>
        AlternativeMethod AlternativeMethod { get; }
    }
}
