using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Sweepwise.Tests
{
    public class TweaksTests : Scratch
    {
        private const string Personalize = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        private const string AdvertisingInfo = @"Software\Microsoft\Windows\CurrentVersion\AdvertisingInfo";
        private const string Balanced = "381b4222-f694-41f0-9685-ff5bb260df2e", PowerSaver = "a1841308-3541-4fab-bc81-f71556f20b4a";
        private readonly State state = new State();

        public TweaksTests()
        {
            Write("schemes", Balanced + "\tBalanced\n" + PowerSaver + "\tPower saver\n8c5e7fda-e8bf-4a96-9a85-cf48a0b0be98\tHigh performance\n");
            Write("active", PowerSaver + "\n");
        }

        public override void Dispose()
        {
            Registry.CurrentUser.DeleteSubKey(Personalize, false);
            Registry.CurrentUser.DeleteSubKey(AdvertisingInfo, false);
            base.Dispose();
        }

        private static TweakItem Find(string id, bool admin)
        {
            return Tweaks.Catalog(admin).Single(t => t.Id == id);
        }

        private static object Read(string key, string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                return k == null ? null : k.GetValue(name);
        }

        [Fact]
        public void RegistrySettingIsAppliedThenItsOldValuePutBack()
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Personalize))
                k.SetValue("EnableTransparency", 1, RegistryValueKind.DWord);
            TweakItem transparency = Find("transparency", false);
            Assert.False(transparency.Applied);
            Assert.Equal("Speed", transparency.Category);

            Tweaks.Apply(transparency, state);
            Assert.Equal(0, Read(Personalize, "EnableTransparency"));
            Assert.True(Find("transparency", false).Applied);
            Tweaks.Revert(transparency, state);
            Assert.Equal(1, Read(Personalize, "EnableTransparency"));
            Assert.False(Tweaks.IsApplied(transparency));
            Assert.Empty(state.Kept);

            TweakItem adid = Find("adid", false);
            Tweaks.Apply(adid, state);
            Assert.Equal(0, Read(AdvertisingInfo, "Enabled"));
            Tweaks.Revert(adid, state);
            Assert.Null(Read(AdvertisingInfo, "Enabled"));
        }

        [Fact]
        public void PowerPlanIsSwitchedAndPutBack()
        {
            TweakItem plan = Find("powerplan", false);
            Assert.True(plan.CanChange);
            Assert.False(plan.Applied);

            Tweaks.Apply(plan, state);
            Assert.True(Tweaks.IsApplied(plan));
            Tweaks.Revert(plan, state);
            Assert.Equal(PowerSaver, File.ReadAllText(Path.Combine(Dir, "active")).Trim());
        }

        [Fact]
        public void AdminSettingAndMissingPlanCantBeChanged()
        {
            Write("schemes", Balanced + "\tBalanced\n");
            Write("active", Balanced + "\n");
            TweakItem telemetry = Find("telemetry", false);
            Assert.False(telemetry.CanChange);
            Assert.Equal("Needs admin", telemetry.Note);
            Assert.True(Find("telemetry", true).CanChange);

            TweakItem plan = Find("powerplan", true);
            Assert.False(plan.CanChange);
            Assert.NotNull(plan.Note);
        }
    }
}
