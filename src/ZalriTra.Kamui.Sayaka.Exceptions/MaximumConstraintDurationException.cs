using System.Collections.Generic;
using System.Linq;
using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Sayaka.Exceptions
{
    /// <summary>
    /// Thrown by Run when the Duration of constraints exceeds their MaxDuration.
    /// </summary>
    public class MaximumConstraintDurationException : KamuiException
    {
        public IEnumerable<IConstraint> Constraints { get; }

        /// <summary>
        /// The constraints are copied to a list, so the message and Constraints agree, and only the
        /// offending constraints are expected here.
        /// </summary>
        public MaximumConstraintDurationException(IEnumerable<IConstraint> constraints)
            : this(constraints.ToList())
        {
        }

        private MaximumConstraintDurationException(List<IConstraint> constraints)
            : base($"The duration of the constraints {string.Join(", ", constraints)} exceeds their maximum duration.")
        {
            Constraints = constraints;
        }
    }
}
