using System.Collections.Generic;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests.Models
{
    /// <summary>
    /// Holds the two ISkill members as settable properties, with no logic of its own.
    /// </summary>
    internal class Skill : ISkill
    {
        public IResource EquivalentResource { get; set; }
        public IEnumerable<IAlternativeResource> Alternatives { get; set; }
    }
}
