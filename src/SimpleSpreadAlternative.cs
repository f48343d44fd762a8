/*
 * Enumerates every way to cover an activity's skill requirements with alternative resources. Each
 * combination holds one SimpleSpreadAlternative per requirement that has a skill entry.
 * CartesianProduct recurses on the requirements after the first such one and appends each allowed
 * alternative of that head, which GetAlternatives picks by priority or by alternative-group
 * criteria. GetEqualizingOrderedAlternatives then ranks the combinations by the equalizing cost of
 * their EqualizedSkill parts.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// 代替ステップ検討で利用する、スキルの代替えを表現したクラス
    /// </summary>
    public class SimpleSpreadAlternative
    {
        internal SimpleAlternativeResource AlternativeResource { get; }

        internal SimpleRequirement SkillRequirement { get; }

        internal SimpleSpreadAlternative(SimpleAlternativeResource alternativeResource, SimpleRequirement skillRequirement)
        {
            this.AlternativeResource = alternativeResource;
            this.SkillRequirement = skillRequirement;
        }

        /// <summary>
        /// SpreadAlternativeの組合せを作る
        /// </summary>
        /// <param name="skillRequirements">対象アクティビティに必要なスキルの一覧</param>
        /// <param name="skillDict">対象アクティビティに必要なスキルをまとめたもの</param>
        /// <param name="noAlternative">代替を指定しない</param>
        /// <returns>SpreadAlternativeの組合せ</returns>
        internal static IEnumerable<IEnumerable<SimpleSpreadAlternative>> CartesianProduct(IEnumerable<SimpleRequirement> skillRequirements, IDictionary<SimpleResource, SimpleSkill> skillDict, IDictionary<object, SimpleAlternativeGroupCriteria> alternativeGroupDict, bool noAlternative)
        {
            // The base case returns one empty combination rather than none, so the step above
            // still yields one combination per head alternative. Example: requirements with 2 and
            // 3 alternatives give 6 combinations, or 1 when noAlternative is set.
            if (skillRequirements == null || skillDict == null || !skillRequirements.Any(req => skillDict.ContainsKey(req.Resource)))
            {
                return new IEnumerable<SimpleSpreadAlternative>[] { new SimpleSpreadAlternative[] { } };
            }

            var skillRequirement = skillRequirements.First(req => skillDict.ContainsKey(req.Resource));
            var headSkill = skillDict[skillRequirement.Resource];
            // The tail starts after the head chosen above. The requirements before it have no
            // skill entry, so none of them would be chosen at a later step either.
            var cartesianProduct = CartesianProduct(skillRequirements.SkipWhile(req => req != skillRequirement).Skip(1), skillDict, alternativeGroupDict, noAlternative);

            var toReturn = new List<IEnumerable<SimpleSpreadAlternative>>();
            // Each result lists the tail's elements first and the head last, one combination for
            // every pair of tail combination and head alternative.
            foreach (var cp in cartesianProduct)
            {
                var alternatives = GetAlternatives(noAlternative, skillRequirement, alternativeGroupDict, headSkill, cp);
                foreach (var alt in alternatives)
                {
                    var combination = new List<SimpleSpreadAlternative>();
                    combination.AddRange(cp);
                    var spreadAlternative = new SimpleSpreadAlternative(alt, skillRequirement);
                    combination.Add(spreadAlternative);
                    toReturn.Add(combination);
                }
            }
            return toReturn;
        }

        /// <summary>
        /// 平準化を前提としたソート済みの代替手段リストを作る
        /// </summary>
        /// <param name="scheduler">スケジューラ</param>
        /// <param name="source">ソート対象リスト</param>
        /// <returns></returns>
        internal static IEnumerable<IEnumerable<SimpleSpreadAlternative>> GetEqualizingOrderedAlternatives(SimpleScheduler scheduler, IEnumerable<IEnumerable<SimpleSpreadAlternative>> source)
        {
            // Only EqualizedSkill requirements add to the key, and higher totals come first.
            // OrderByDescending is stable, so ties keep the order built by CartesianProduct.
            return source.OrderByDescending((alts) => alts.Where(spa => spa.SkillRequirement.Resource.ResType == ResourceType.EqualizedSkill).Sum((spa) => spa.GetEqualizingCost(scheduler)));
        }

        private decimal GetEqualizingCost(SimpleScheduler scheduler)
        {
            var simpleResource = AlternativeResource.Resource.TotalLoadResource;
            // Resource cost times the difference between Workability.GetQty at EqualizedFinish and
            // at EqualizedStart - 1, taken on the alternative's TotalLoadResource.
            return simpleResource.Cost * (simpleResource.Workability.GetQty(scheduler.EqualizedFinish) - simpleResource.Workability.GetQty(scheduler.EqualizedStart - 1));
        }

        private static IEnumerable<SimpleAlternativeResource> GetAlternatives(bool noAlternative, SimpleRequirement requirement, IDictionary<object, SimpleAlternativeGroupCriteria> alternativeGroupDict, SimpleSkill skill, IEnumerable<SimpleSpreadAlternative> partialElement)
        {
            if (noAlternative)
            {
                // Only the lowest-Priority alternative is kept, and a skill with no alternatives
                // yields an empty sequence.
                return skill.Alternatives.OrderBy(x => x.Priority).Take(1);
            }
            else
            {
                SimpleAlternativeGroupCriteria criteria;
                // Group criteria apply only when the requirement has an AlternativeGroup whose
                // Core is a key of the dictionary. Otherwise every alternative is offered in
                // Priority order.
                if (requirement.AlternativeGroup != null &&
                    alternativeGroupDict.TryGetValue(requirement.AlternativeGroup.Core, out criteria))
                {
                    return requirement.AlternativeGroup.ApplyCriteria(skill.Alternatives, requirement.AlternativeGroup.Type, alternativeGroupDict);
                }
                else
                {
                    return skill.Alternatives.OrderBy(x => x.Priority);
                }
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Produces the requirement's text and the alternative's text joined by a slash.
            return SkillRequirement.ToString() + "/" + AlternativeResource.ToString();
        }
    }
}
