using System.Collections.Generic;

namespace ZalriTra.Kamui.Sayaka.Models
{
    public interface IResource
    {
        ResType ResType { get; }

        decimal Cost { get; }

        ICalendar Calendar { get; }

        /// <summary>
        /// These are the quantities available in each window, and the example gives one window
        /// covering the run.
        /// </summary>
        IEnumerable<IAvailability> Availabilities { get; }
    }
}
