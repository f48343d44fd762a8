using System.Collections.Generic;

namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// A skill resource and the resources that can stand in for it.
    /// </summary>
    public interface ISkill
    {
        IResource EquivalentResource { get; }

        IEnumerable<IAlternativeResource> Alternatives { get; }
    }
}
