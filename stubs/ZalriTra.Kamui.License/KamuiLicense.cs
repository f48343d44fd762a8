// Stand-in for the licence service's KamuiLicense, which is not part of this project. It checks
// no key and always refuses: HasValidLicense and every Is...Licensed answer false, and
// Initialize and UpdateLastInvocation do no work.
namespace ZalriTra.Kamui.License
{
    public class KamuiLicense
    {
        public KamuiLicense(string licenseKey, string protectKey)
        {
        }

        public void Initialize(bool firstFlag, bool secondFlag)
        {
        }

        public void UpdateLastInvocation()
        {
        }

        public bool HasValidLicense() => false;

        public bool IsSkillsScheduleLicensed() => false;

        public bool IsWorkContentsScheduleLicensed() => false;

        public bool IsSoftLogicLicensed() => false;

        public bool IsSplitLicensed() => false;
    }
}
