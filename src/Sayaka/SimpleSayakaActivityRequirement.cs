/*
 * Attaches each input activity requirement to its wrapped activity as a resource requirement.
 * First it collects the distinct alternate groups named by the requirements, wraps each one in a
 * group object keyed by the original, and links sub-groups to their parent group. Then, for each
 * requirement, it resolves the activity and resource through the dictionaries and picks up the
 * matching group. It builds the requirement with the scheduling time range, using the IWCS
 * constructor when the requirement implements that interface. Null requirements leave every
 * activity unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Simple.Sayaka
{
    internal partial class SimpleSayakaActivityRequirement : SimpleSayakaRequirement
    {
        internal static void SetActivityRequirementChainsToActivityChains(
            IEnumerable<IActivityRequirement> requirements,
            IDictionary<IActivity, SimpleSayakaActivity> activityDictionary,
            IDictionary<IResource, SimpleSayakaResource> resourceDictionary,
            SimpleSayaka sayaka)
        {
            if (requirements != null)
            {
                var targetAlternatives = requirements.Where(req => req.AlternateGroup != null).Select(req => req.AlternateGroup).Distinct();
                // Maps each distinct group to itself, so the parent loop can read back the
                // original group object by its key.
                Dictionary<object, object> alternatives = targetAlternatives.ToDictionary(alt => alt, alt => alt);
                Dictionary<object, SimpleAlternativeGroup> alternativeGroups =
                    targetAlternatives.Select(
                        alt => new SimpleAlternativeGroup(
                            alt, (alt as IAlternativeGroup)?.AlternativeGroupType ?? AlternativeGroupType.Unknown))
                        .ToDictionary(alt => alt.Core, alt => alt);
                // A group gets the SubGroup type only when its source is an IAlternativeGroup,
                // since every other source gets Unknown. The cast below therefore yields an
                // object.
                foreach (KeyValuePair<object, SimpleAlternativeGroup> kv in alternativeGroups.Where(
                    alt => alt.Value.Type == AlternativeGroupType.SubGroup))
                {
                    // Only SubGroup-type groups get a parent link; a parent that is not itself a
                    // requirement's group gets a group of its own.
                    var ag = (alternatives[kv.Key] as IAlternativeGroup).Parent;
                    if (ag != null)
                    {
                        kv.Value.Parent = alternativeGroups.TryGetValue(ag, out SimpleAlternativeGroup parent)
                            ? parent
                            : new SimpleAlternativeGroup(ag, ag.AlternativeGroupType);
                    }
                }

                foreach (IActivityRequirement requirement in requirements)
                {
                    SimpleSayakaActivity activity = null;
                    SimpleSayakaResource resource = null;
                    // A requirement with a missing activity or resource, or one absent from the
                    // dictionaries, aborts the whole call with an exception. Requirements handled
                    // before it stay attached.
                    if (requirement.Activity == null
                        || requirement.Resource == null
                        || !activityDictionary.TryGetValue(requirement.Activity, out activity)
                        || !resourceDictionary.TryGetValue(requirement.Resource, out resource))
                    {
                        throw new InvalidActivityRequirementException(requirement);
                    }
                    SimpleAlternativeGroup alternateGroup = null;
                    if (requirement.AlternateGroup != null)
                    {
                        alternativeGroups.TryGetValue(requirement.AlternateGroup, out alternateGroup);
                    }
                    TimeRange timeRange = sayaka.SchedulingSpan.TimeRange;
                    SimpleSayakaActivityRequirement sayakaRequirement = requirement is IWCSActivityRequirement
                        ? new SimpleSayakaActivityRequirement(resource, (IWCSActivityRequirement)requirement, alternateGroup, timeRange)
                        : new SimpleSayakaActivityRequirement(resource, requirement, alternateGroup, timeRange);
                    // Added straight to the list, which the activity constructor has already
                    // created.
                    activity.Requirements.Add(sayakaRequirement);
                }
            }
        }
    }
}
