/*
 * Holds a soft-logic group's members and the activities outside it that come before or after it.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.Kamui.Simple
{
    internal class SimpleSoftLogicGroup
    {
        internal List<SimpleSoftLogicAnalyzedActivity> Members { get; private set; } = new List<SimpleSoftLogicAnalyzedActivity>();
        internal List<SimpleAnalyzedActivity> Preceders { get; private set; } = new List<SimpleAnalyzedActivity>();
        internal List<SimpleAnalyzedActivity> Succeeders { get; private set; } = new List<SimpleAnalyzedActivity>();

        internal void Union(SimpleSoftLogicGroup anotherGroup)
        {
            Members.AddRange(anotherGroup.Members);
            Preceders.AddRange(anotherGroup.Preceders);
            // Anything now a member leaves the outside lists, but duplicates stay. Example:
            // members {A}, preceders {B}, united with members {B}, preceders {C}, gives members
            // {A,B}, preceders {C}.
            Preceders.RemoveAll(ana => Members.Contains(ana));
            Succeeders.AddRange(anotherGroup.Succeeders);
            Succeeders.RemoveAll(ana => Members.Contains(ana));
        }
    }
}
