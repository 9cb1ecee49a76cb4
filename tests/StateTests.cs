using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace Sweepwise.Tests
{
    public class StateTests : Scratch
    {
        private string StateFile
        {
            get { return Path.Combine(Dir, "Sweepwise", "state.xml"); }
        }

        [Fact]
        public void SavedStateLoadsBackInOrder()
        {
            var state = State.Load();
            Assert.Empty(state.History);
            state.History.Add(new HistoryEntry { Time = "2026-12-01T10:00:00.0000000Z", Text = "first" });
            state.History.Add(new HistoryEntry { Time = "2026-12-02T10:00:00.0000000Z", Text = "second" });
            state.TotalFreed = 5000000000;
            state.Kept.Add(new KeptValue { Id = "adid", Value = null });
            state.Save();

            State loaded = State.Load();
            Assert.Equal(new[] { "first", "second" }, loaded.History.ConvertAll(h => h.Text));
            Assert.Equal("2026-12-02T10:00:00.0000000Z", loaded.History[1].Time);
            Assert.Equal(5000000000, loaded.TotalFreed);
            Assert.Equal("adid", loaded.Kept[0].Id);
            Assert.Null(loaded.Kept[0].Value);
        }

        [Fact]
        public void DemoStateWritesNothingAndBrokenFileGivesNewState()
        {
            new State { DoNotSave = true, TotalFreed = 1 }.Save();
            Assert.False(File.Exists(StateFile));

            Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
            File.WriteAllText(StateFile, "<State><TotalFreed>not a number");
            State broken = State.Load();
            Assert.Equal(0, broken.TotalFreed);
            Assert.Empty(broken.History);
        }

        [Fact]
        public void FormatBytesStepsBy1024()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            const long GB = 1024L * 1024 * 1024, MB = 1024L * 1024;
            Assert.Equal("0 B", Sys.FormatBytes(0));
            Assert.Equal("1023 B", Sys.FormatBytes(1023));
            Assert.Equal("1.5 KB", Sys.FormatBytes(1536));
            Assert.Equal("640 MB", Sys.FormatBytes(640 * MB));
            Assert.Equal("2.4 GB", Sys.FormatBytes((long)(2.4 * GB)));
            Assert.Equal("86.4 GB", Sys.FormatBytes((long)(86.4 * GB)));
            Assert.Equal("476 GB", Sys.FormatBytes(476 * GB));
            Assert.Equal("2 TB", Sys.FormatBytes(2048 * GB));
        }

        [Fact]
        public void WindowsDescriptionTellsElevenByItsBuild()
        {
            const string path = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            Assert.Null(Registry.LocalMachine.OpenSubKey(path));
            Assert.Equal("Windows", Sys.WindowsDescription());
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                {
                    key.SetValue("ProductName", "Windows 10 Pro");
                    key.SetValue("CurrentBuildNumber", "26100");
                    key.SetValue("DisplayVersion", "24H2");
                    Assert.Equal("Windows 11 24H2", Sys.WindowsDescription());
                    key.SetValue("CurrentBuildNumber", "19045");
                    key.SetValue("DisplayVersion", "22H2");
                    Assert.Equal("Windows 10 Pro 22H2", Sys.WindowsDescription());
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows NT", false);
            }
        }
    }
}
