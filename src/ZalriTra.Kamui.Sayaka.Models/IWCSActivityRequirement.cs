namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// A requirement with limits on the quantity taken in each time unit.
    /// </summary>
    public interface IWCSActivityRequirement : IActivityRequirement
    {
        decimal MaximumQuantity { get; }

        decimal MinimumQuantity { get; }

        ProfileLimit ProfileLimit { get; }
    }
}
