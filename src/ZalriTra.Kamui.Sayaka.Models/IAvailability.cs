using System;

namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// A quantity of a resource available from From until To.
    /// </summary>
    public interface IAvailability
    {
        DateTime From { get; }

        DateTime To { get; }

        decimal Quantity { get; }
    }
}
