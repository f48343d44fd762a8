namespace ZalriTra.Kamui
{
    /// <summary>
    /// The kind of an alternate group. Only a SubGroup has a parent group.
    /// </summary>
    public enum AlternativeGroupType
    {
        Unknown,
        SubGroup,
        RequirementSubGroup
    }
}
