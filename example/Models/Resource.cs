using System.Collections.Generic;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Example.Models
{
    internal class Resource : IResource
    {
        public ResType ResType { get; set; }

        public decimal Cost { get; set; }

        /// <summary>
        /// This must be one of the calendars handed to the scheduler, or Run throws.
        /// </summary>
        public ICalendar Calendar { get; set; }

        public IEnumerable<IAvailability> Availabilities { get; set; }
    }
}
