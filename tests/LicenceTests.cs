using Xunit;
using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Exceptions;

namespace ZalriTra.Kamui.Tests
{
    [Collection("Scheduler")]
    public class LicenceTests
    {
        private readonly SchedulerFixture fixture;

        public LicenceTests(SchedulerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void TheFirstRunIsRefusedForWantOfALicence()
        {
            var refusal = Assert.IsType<LicenseNotFoundException>(fixture.FirstRunException);
            Assert.IsType<LicenseException>(refusal.InnerException);
        }
    }
}
