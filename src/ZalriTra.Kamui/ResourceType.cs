namespace ZalriTra.Kamui
{
    /// <summary>
    /// The engine's kinds of resource. Calendar resources only mark working time; Consumable
    /// resources hold a running total from which a take stays taken.
    /// </summary>
    public enum ResourceType
    {
        Normal,
        Calendar,
        Consumable,
        Skill,
        EqualizedSkill,
        WorkContents,
        Space
    }
}
