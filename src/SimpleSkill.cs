/*
 * Pairs a resource with the alternative resources that can stand for it.
 */
using System.Linq;
using System.Collections.Generic;

namespace ZalriTra.Kamui.Simple
{
    public class SimpleSkill
    {
        internal SimpleResource EquivalentResource { get; }
        internal ICollection<SimpleAlternativeResource> Alternatives { get; }

        internal SimpleSkill(SimpleResource equivalentResource, ICollection<SimpleAlternativeResource> alternatives)
        {
            EquivalentResource = equivalentResource;
            Alternatives = alternatives;
        }

        public override string ToString()
        {
            // Joins all names with slashes, for example "A/B/C"; Aggregate has no seed, so an
            // empty Alternatives throws.
            return EquivalentResource.ToString() + "/" + Alternatives.Select(alt => alt.ToString()).Aggregate((x, y) => x + "/" + y);
        }
    }
}
