/*
 * A calendar resource with no calendar, so no items set any of its units to zero.
 */
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Simple.Sayaka
{
    internal class SimpleSayakaContinuousCalendarResource : SimpleSayakaCalendarResource
    {
        internal SimpleSayakaContinuousCalendarResource(TimeRange timeRange) : base(null, timeRange)
        {
        }

    }
}
