using System.Collections.Generic;
using System.Linq;
using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when constraints form a loop.
    /// </summary>
    public class LoopException : KamuiException
    {
        public IEnumerable<IConstraint> Constraints { get; }

        /// <summary>
        /// The constraints are copied into a list, so they are enumerated once and kept as they
        /// were thrown.
        /// </summary>
        public LoopException(IEnumerable<IConstraint> constraints)
            : this(constraints.ToList())
        {
        }

        private LoopException(List<IConstraint> constraints)
            : base($"The constraints {string.Join(", ", constraints)} form a loop.")
        {
            Constraints = constraints;
        }
    }
}
