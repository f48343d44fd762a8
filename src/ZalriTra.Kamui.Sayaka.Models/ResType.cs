namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// The kinds of resource a host hands in. A Demand resource is a normal one whose placements
    /// are tracked so that setups can see its neighbours.
    /// </summary>
    public enum ResType
    {
        Normal,
        Demand,
        Space,
        Consumable,
        Skill,
        EqualizedSkill,
        WorkContents
    }
}
