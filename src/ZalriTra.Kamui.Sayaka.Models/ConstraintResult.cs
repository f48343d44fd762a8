namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// Run sets this on each constraint, including ignored ones whose activity was not handed in.
    /// </summary>
    public class ConstraintResult
    {
        public ConstraintStatus Status { get; }

        public ConstraintResult(ConstraintStatus status)
        {
            Status = status;
        }
    }
}
