namespace ZalriTra.Kamui.Simple
{
    internal class SimpleAlternativeResource
    {
        internal SimpleResource Resource { get; }

        internal int Priority { get; }

        internal decimal QtyRatio { get; }

        internal decimal DurationRatio { get; }

        /// <summary>
        /// Both ratios default to 1, so an alternative with no ratios given keeps the base quantity
        /// and duration.
        /// </summary>
        internal SimpleAlternativeResource(SimpleResource resource, int priority, decimal qtyRatio = 1, decimal durationRatio = 1)
        {
            Resource = resource;
            Priority = priority;
            QtyRatio = qtyRatio;
            DurationRatio = durationRatio;
        }

        public override string ToString() => $"({Priority}){Resource}:{DurationRatio}:{QtyRatio}";
    }
}
