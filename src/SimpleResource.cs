/*
 * Represents a resource by its type, its cost and its Workability timeline, and passes date
 * arithmetic and neighbour lookups on to that timeline.
 */
namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// 羅列用簡易実装資源
    /// </summary>
    public class SimpleResource
    {
        internal ResourceType ResType { get; }
        internal decimal Cost { get; }

        internal SimpleWorkability Workability { get; set; }
        internal SimpleResource TotalLoadResource { get; set; }

        /// <summary>
        /// Both Skill and EqualizedSkill count as skills.
        /// </summary>
        internal bool IsSkills => ResType == ResourceType.Skill || ResType == ResourceType.EqualizedSkill;

        internal bool IsSetup => Workability is SimpleSetupWorkability;

        internal SimpleResource(ResourceType resType, decimal cost)
        {
            ResType = resType;
            Cost = cost;
        }

        internal SimpleResource(ResourceType resType, decimal cost, SimpleWorkability workability) : this(resType, cost)
        {
            Workability = workability;
        }

        public int? AddDate(int start, int duration)
        {
            return Workability.AddDate(start, duration);
        }

        /// <param name="when">スケジュール済み活動の開始</param>
        /// <returns>スケジュール済み活動</returns>
        internal SimpleScheduled GetPreviousActivity(int when)
        {
            // Only a setup workability tracks neighbouring activities; for any other workability
            // this method and GetNextActivity return null.
            return (Workability as SimpleSetupWorkability)?.GetPreviousActivity(when);
        }

        internal SimpleScheduled GetNextActivity(int when)
        {
            return (Workability as SimpleSetupWorkability)?.GetNextActivity(when);
        }
    }
}
