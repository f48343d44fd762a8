namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// A placement that also holds the heads of the placements before and after it. A value of
    /// INVALID means there is none.
    /// </summary>
    public class SimpleSetupPlacement : SimplePlacement
    {
        internal int PreviousHead { get; set; } = INVALID;
        internal int NextHead { get; set; } = INVALID;

        internal SimpleSetupPlacement(SimplePlacement basePlacement, int previousHead, int nextHead) :
            base(basePlacement.Placed, basePlacement.Head, basePlacement.Tail, basePlacement.Consumptions)
        {
            this.PreviousHead = previousHead;
            this.NextHead = nextHead;
        }
    }
}
