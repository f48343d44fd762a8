using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Simple.Sayaka
{
    internal partial class SimpleSayakaActivityRequirement
    {
        /// <summary>
        /// Quantities are scaled by GetSimpleQuantity, spans are converted into time units, and a
        /// missing Duration stays null.
        /// </summary>
        internal SimpleSayakaActivityRequirement(SimpleSayakaResource resource, IWCSActivityRequirement requirement, SimpleAlternativeGroup alternativeGroup, TimeRange timeRange)
            : base(resource,
                   requirement.ProType,
                   requirement.IsBreakable,
                   SimpleSayaka.GetSimpleQuantity(requirement.Quantity),
                   timeRange.TimeSpan2TimeUnits(requirement.Lead),
                   requirement.Duration.HasValue ? timeRange.TimeSpan2TimeUnits(requirement.Duration.Value) : (int?)null,
                   alternativeGroup,
                   SimpleSayaka.GetSimpleQuantity(requirement.MaximumQuantity),
                   SimpleSayaka.GetSimpleQuantity(requirement.MinimumQuantity),
                   requirement.ProfileLimit)
        {
        }

        /// <summary>
        /// A plain requirement has no quantity limits and the default profile limit.
        /// </summary>
        internal SimpleSayakaActivityRequirement(SimpleSayakaResource resource, IRequirement requirement, SimpleAlternativeGroup alternativeGroup, TimeRange timeRange)
            : base(resource,
                   requirement.ProType,
                   requirement.IsBreakable,
                   SimpleSayaka.GetSimpleQuantity(requirement.Quantity),
                   timeRange.TimeSpan2TimeUnits(requirement.Lead),
                   requirement.Duration.HasValue ? timeRange.TimeSpan2TimeUnits(requirement.Duration.Value) : (int?)null,
                   alternativeGroup,
                   int.MaxValue,
                   0,
                   default)
        {
        }
    }
}
