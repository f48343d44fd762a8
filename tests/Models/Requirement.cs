using System;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests.Models
{
    internal class Requirement : IActivityRequirement
    {
        public IActivity Activity { get; set; }
        public IResource Resource { get; set; }
        public RequirementProfile ProType { get; set; }
        public decimal Quantity { get; set; } = 1;
        public TimeSpan Lead { get; set; }
        public TimeSpan? Duration { get; set; }
        public bool IsBreakable { get; set; }
        public object AlternateGroup { get; set; }
    }
}
