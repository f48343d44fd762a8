using System;

namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// A quantity of a resource needed from Lead after the start, for Duration or the rest of
    /// the activity.
    /// </summary>
    public interface IRequirement
    {
        IResource Resource { get; }

        RequirementProfile ProType { get; }

        decimal Quantity { get; }

        TimeSpan Lead { get; }

        TimeSpan? Duration { get; }

        bool IsBreakable { get; }

        object AlternateGroup { get; }
    }
}
