using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.Kamui.Simple
{
    internal class SimpleAlternativeGroup
    {
        internal AlternativeGroupType Type { get; }

        internal object Core { get; }

        internal SimpleAlternativeGroup Parent { get; set; }

        internal SimpleAlternativeGroup(object core, AlternativeGroupType type)
        {
            Core = core;
            Type = type;
        }

        /// <summary>
        /// With a FirstlySelected resource, only that resource passes; a SubGroup defers to its
        /// parent's selectable list; otherwise the selectables are returned ordered by ascending
        /// Priority, so lower numbers come first.
        /// </summary>
        internal IEnumerable<SimpleAlternativeResource> ApplyCriteria(IEnumerable<SimpleAlternativeResource> source, AlternativeGroupType type, IDictionary<object, SimpleAlternativeGroupCriteria> alternativeGroupDictionary)
        {
            // TryGetValue leaves criteria null when Core has no entry, and the next line then
            // throws.
            alternativeGroupDictionary.TryGetValue(Core, out SimpleAlternativeGroupCriteria criteria);
            if ((type != AlternativeGroupType.RequirementSubGroup) && (criteria.FirstlySelected != null))
            {
                return source.Where(alt => criteria.FirstlySelected.Equals(alt.Resource));
            }
            else if (type == AlternativeGroupType.SubGroup)
            {
                // Passing RequirementSubGroup makes the parent skip its FirstlySelected check and
                // filter by selectables only.
                return Parent.ApplyCriteria(source, AlternativeGroupType.RequirementSubGroup, alternativeGroupDictionary);
            }
            else
            {
                return source.Where(alt => criteria.Selectables.Contains(alt.Resource)).OrderBy(x => x.Priority);
            }
        }

        public override string ToString() => Type.ToString() + "|" + Core.ToString();
    }
}
