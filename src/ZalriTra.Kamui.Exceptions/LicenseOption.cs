namespace ZalriTra.Kamui.Exceptions
{
    /// <summary>
    /// The scheduling options that the licence must cover separately.
    /// </summary>
    public enum LicenseOption
    {
        SKILL,
        WORK_CONTENTS,
        SOFT_LOGIC,
        SPLIT
    }
}
