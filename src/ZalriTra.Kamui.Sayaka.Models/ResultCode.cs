using System;

namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// What Run found wrong with the input, as flags.
    /// </summary>
    [Flags]
    public enum ResultCode
    {
        Success = 0,
        CheckConstraintLoops = 1,
        ResourcesHaveError = 2,
        ActivitiesHaveError = 4
    }
}
