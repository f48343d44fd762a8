using System.Collections.Generic;
using System.Linq;
using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when compulsory dates fall on non-working time.
    /// </summary>
    public class CompulsoryDateException : KamuiException
    {
        public IEnumerable<IActivity> Activities { get; }

        /// <summary>
        /// The sequence is copied once, so the message and Activities hold the same items even if
        /// the source changes later.
        /// </summary>
        public CompulsoryDateException(IEnumerable<IActivity> activities)
            : this(activities.ToList())
        {
        }

        private CompulsoryDateException(List<IActivity> activities)
            : base($"The compulsory dates of the activities {string.Join(", ", activities)} fall on non-working time.")
        {
            Activities = activities;
        }
    }
}
