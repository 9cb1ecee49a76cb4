using System.IO;
using System.Linq;
using Xunit;

namespace Sweepwise.Tests
{
    public class AppsTests : Scratch
    {
        private string Installed(params string[] packages)
        {
            return Write("packages", string.Join("\n", packages) + "\n");
        }

        [Fact]
        public void ScanFindsJustTheInstalledCatalogApps()
        {
            Installed("Microsoft.BingNews", "Microsoft.WindowsCalculator", "Microsoft.GamingApp");
            var found = Apps.Scan();
            Assert.Equal(new[] { "Microsoft News", "Xbox" }, found.Select(a => a.Name));
            Assert.True(found[1].Caution);
        }

        [Fact]
        public void RemoveTakesAppsAwayAndReportsTheOneThatFailed()
        {
            Installed("Microsoft.BingNews", "Microsoft.BingWeather", "Microsoft.Getstarted", "Microsoft.WindowsCalculator");
            var chosen = Apps.Scan();
            string packages = Installed("Microsoft.BingWeather", "Microsoft.Getstarted", "Microsoft.WindowsCalculator");
            var errors = Apps.Remove(chosen);

            Assert.Equal(new[] { "Microsoft News" }, errors.Keys);
            Assert.Equal("Microsoft News is not installed.", errors["Microsoft News"]);
            Assert.Empty(Apps.Scan());
            Assert.Equal(new[] { "Microsoft.WindowsCalculator" }, File.ReadAllLines(packages));
        }

        [Fact]
        public void RestorePointIsMadeThenKeptThenRefused()
        {
            RestoreResult made = RestorePoint.Create();
            Assert.True(made.Ok);
            Assert.False(made.Recent);
            Assert.Single(File.ReadAllLines(Path.Combine(Dir, "restorepoints")));

            RestoreResult kept = RestorePoint.Create();
            Assert.True(kept.Ok);
            Assert.True(kept.Recent);
            Assert.Single(File.ReadAllLines(Path.Combine(Dir, "restorepoints")));

            Write("restorepoints", "2026-01-01T00:00:00.0000000Z\tOld\n");
            Write("protection", "off\n");
            RestoreResult refused = RestorePoint.Create();
            Assert.False(refused.Ok);
            Assert.Contains("System Protection is turned off", refused.Message);
        }
    }
}
