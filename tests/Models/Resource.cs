using System.Collections.Generic;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests.Models
{
    internal class Resource : IResource
    {
        public string Name { get; set; }
        public ResType ResType { get; set; }
        public decimal Cost { get; set; }
        public ICalendar Calendar { get; set; }
        public List<IAvailability> Availabilities { get; set; }
        IEnumerable<IAvailability> IResource.Availabilities => Availabilities;
        public override string ToString() => Name;
    }
}
