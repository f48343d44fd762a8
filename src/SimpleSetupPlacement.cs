namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// A placement that also holds the heads of the placements before and after it. A value of -1
    /// means there is none.
    /// </summary>
    public class SimpleSetupPlacement : SimplePlacement
    {
        internal int PreviousHead { get; set; } = -1;
        internal int NextHead { get; set; } = -1;

        internal SimpleSetupPlacement(SimplePlacement basePlacement, int previousHead, int nextHead) :
            base(basePlacement.Placed, basePlacement.Head, basePlacement.Tail, basePlacement.Consumptions)
        {
            this.PreviousHead = previousHead;
            this.NextHead = nextHead;
        }
    }
}
