using System.Collections.Generic;

namespace ZalriTra.Kamui.Simple
{
    internal class SimpleAlternativeGroupCriteria
    {
        internal ICollection<SimpleResource> Selectables { get; }

        internal SimpleResource FirstlySelected { get; private set; }

        internal SimpleAlternativeGroupCriteria(ICollection<SimpleResource> selectables)
        {
            Selectables = selectables;
        }

        /// <summary>
        /// The first resource ever excluded is remembered as FirstlySelected; later exclusions only
        /// shrink Selectables.
        /// </summary>
        internal void ExcludeResource(SimpleResource excludingResource)
        {
            Selectables.Remove(excludingResource);
            if (FirstlySelected == null)
            {
                FirstlySelected = excludingResource;
            }
        }
    }
}
