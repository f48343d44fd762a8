using System;
using Xunit;
using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Exceptions;
using ZalriTra.Kamui.Sayaka.Models;
using ZalriTra.Kamui.Tests.Models;

namespace ZalriTra.Kamui.Tests
{
    /// <summary>
    /// The licence stand-in refuses every key and every option.
    /// </summary>
    [Collection("Scheduler")]
    public class LicenceTests
    {
        /// <summary>
        /// The fixture is shared across the collection and holds the exception from its first run.
        /// </summary>
        private readonly SchedulerFixture fixture;

        public LicenceTests(SchedulerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void TheFirstRunIsRefusedForWantOfALicence()
        {
            // A missing licence surfaces as LicenseNotFoundException wrapping a LicenseException.
            var refusal = Assert.IsType<LicenseNotFoundException>(fixture.FirstRunException);
            Assert.IsType<LicenseException>(refusal.InnerException);
        }

        [Fact]
        public void SkillsAreRefused()
        {
            // The alternate groups, one the parent of the other, are read before the refusal; a
            // group may also hold a requirement on a plain resource, which takes no part.
            var plan = new Plan();
            var welder = plan.AddResource(resType: ResType.Skill);
            var ann = plan.AddResource();
            plan.Skills.Add(new Skill
            {
                EquivalentResource = welder,
                Alternatives = new[] { new AlternativeResource { Resource = ann }, new AlternativeResource { Resource = plan.AddResource(), Priority = 1 } }
            });
            var crew = new AlternativeGroup();
            var pair = new AlternativeGroup { AlternativeGroupType = AlternativeGroupType.SubGroup, Parent = crew };
            var a = plan.AddActivity("A", 1);
            var b = plan.AddActivity("B", 1);
            plan.Need(a, welder).AlternateGroup = crew;
            plan.Need(b, welder).AlternateGroup = pair;
            // Ann is both an alternative of the skill and a plain resource in a group.
            plan.Need(b, ann).AlternateGroup = crew;

            AssertRefused(plan, LicenseOption.SKILL);
        }

        [Fact]
        public void ASkillWithoutAMasterInAnAlternateGroupIsRefusedToo()
        {
            var plan = new Plan();
            // No Skill entry names this skill resource, yet the option is still demanded.
            plan.Need(plan.AddActivity("A", 1), plan.AddResource(resType: ResType.Skill)).AlternateGroup = new AlternativeGroup();

            AssertRefused(plan, LicenseOption.SKILL);

            // Nor when the host hands in no list of skills at all.
            plan.Scheduler.Skills = null;
            Assert.Throws<LicenseOptionNotFoundException>(() => plan.Scheduler.Run(ScheduleDirection.ForwardFull, LimitPattern.ResourceLimited,
                AlternativeMethod.None, Plan.Start, Plan.Finish, TimeSpan.FromDays(1), Plan.Start));
        }

        [Fact]
        public void WorkContentsAreRefused()
        {
            var plan = new Plan();
            plan.Need(plan.AddActivity("A", 1), plan.AddResource(resType: ResType.WorkContents));

            AssertRefused(plan, LicenseOption.WORK_CONTENTS);
        }

        [Fact]
        public void AMaximumDurationNeedsTheSoftLogicOption()
        {
            var plan = new Plan();
            // A one-day lag is within the two-day maximum, so this is a licence refusal, not a
            // duration error.
            plan.Link(plan.AddActivity("A", 1), plan.AddActivity("B", 1), lagDays: 1).MaxDuration = TimeSpan.FromDays(2);

            AssertRefused(plan, LicenseOption.SOFT_LOGIC);
        }

        [Fact]
        public void AnActivityThatMaySplitNeedsTheSplitOption()
        {
            var plan = new Plan();
            // This activity may split, so the split option is demanded.
            plan.Add(new PlainActivity { Name = "A", Duration = TimeSpan.FromDays(1) });

            AssertRefused(plan, LicenseOption.SPLIT);
        }

        /// <summary>
        /// Both the message and the inner exception must name the refused option.
        /// </summary>
        private static void AssertRefused(Plan plan, LicenseOption option)
        {
            var refusal = Assert.Throws<LicenseOptionNotFoundException>(() => plan.Run());
            Assert.Contains(option.ToString(), refusal.Message);
            Assert.Equal(option, Assert.IsType<LicenseOptionException>(refusal.InnerException).Option);
        }
    }
}
