using System;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests.Models
{
    internal class Availability : IAvailability
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public decimal Quantity { get; set; }
    }
}
