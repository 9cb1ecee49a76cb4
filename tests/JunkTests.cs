using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Sweepwise.Tests
{
    public class JunkTests : Scratch
    {
        public JunkTests()
        {
            Sys.Admin = false;
        }

        private static string Make(string path, int bytes, int ageHours)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[bytes]);
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddHours(-ageHours));
            return path;
        }

        private static JunkCategory Category(string id)
        {
            return Junk.Catalog(false).Single(c => c.Id == id);
        }

        // Catalog's temp root is this user's temp folder; the test gives it a folder of its own.
        [Fact]
        public void TempFilesAreMeasuredThenCleanedAlike()
        {
            JunkCategory c = Category("temp");
            Assert.Equal(Path.GetTempPath(), c.Roots.Single().Path);
            string temp = c.Roots[0].Path = Path.Combine(Dir, "Temp");
            string oldFile = Make(Path.Combine(temp, "old.log"), 100, 48);
            Make(Path.Combine(temp, "deep", "old.tmp"), 50, 30);
            string readOnly = Make(Path.Combine(temp, "locked.tmp"), 25, 72);
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);
            string young = Make(Path.Combine(temp, "young.tmp"), 7, 2);
            string youngDir = Path.Combine(temp, "young-empty");
            Directory.CreateDirectory(youngDir);

            CleanStats preview = Junk.Process(c, false);
            Assert.Equal(175, preview.Bytes);
            Assert.Equal(3, preview.Files);
            Assert.True(File.Exists(oldFile));

            CleanStats clean = Junk.Process(c, true);
            Assert.Equal(preview.Bytes, clean.Bytes);
            Assert.Equal(preview.Files, clean.Files);
            Assert.False(File.Exists(oldFile));
            Assert.False(File.Exists(readOnly));
            Assert.True(File.Exists(young));
            Assert.True(Directory.Exists(youngDir));
            Assert.Equal(0, Junk.Process(c, false).Files);
        }

        [Fact]
        public void SafetyRefusesRootsOutsideItsRules()
        {
            string dumps = Path.Combine(Dir, "CrashDumps") + Path.DirectorySeparatorChar;
            Assert.True(Safety.IsSafeRoot(dumps, "crashdumps"));
            Assert.True(Safety.IsSafeRoot(dumps, null));
            Assert.False(Safety.IsSafeRoot(dumps, "Minidump"));
            Assert.False(Safety.IsSafeRoot(Path.Combine("Windows", "Temp"), "Temp"));
            Assert.False(Safety.IsSafeRoot(Path.Combine(Dir, "..", "Temp"), "Temp"));
            Assert.False(Safety.IsSafeRoot(Path.GetPathRoot(Dir), null));
        }

        [Fact]
        public void AdminRootIsSkippedWithoutAdmin()
        {
            string reports = Path.Combine(Dir, "WER");
            Make(Path.Combine(reports, "report.wer"), 40, 1);
            var c = new JunkCategory { Available = true };
            c.Roots.Add(new JunkRoot { Path = reports, RequireSegment = "WER", NeedsAdmin = true });
            try
            {
                Assert.Equal(0, Junk.Process(c, false).Bytes);
                Sys.Admin = true;
                Assert.Equal(40, Junk.Process(c, false).Bytes);
            }
            finally
            {
                Sys.Admin = false;
            }
        }

        [Fact]
        public void ThumbnailRootTakesOnlyThumbcacheFilesAtItsTop()
        {
            string explorer = Path.Combine(Dir, "Microsoft\\Windows\\Explorer");
            string cache = Make(Path.Combine(explorer, "thumbcache_256.db"), 30, 1);
            string other = Make(Path.Combine(explorer, "iconcache_256.db"), 20, 1);
            string deeper = Make(Path.Combine(explorer, "sub", "thumbcache_32.db"), 10, 1);

            CleanStats stats = Junk.Process(Category("thumbs"), true);
            Assert.Equal(30, stats.Bytes);
            Assert.False(File.Exists(cache));
            Assert.True(File.Exists(other));
            Assert.True(File.Exists(deeper));
        }

        [Fact]
        public void RecycleBinIsMeasuredAndEmptiedThroughTheShell()
        {
            JunkCategory bin = Category("recycle");
            Assert.Equal(0, Junk.Process(bin, false).Files);

            Make(Path.Combine(Dir, "Trash", "files", "photo.jpg"), 300, 1);
            Make(Path.Combine(Dir, "Trash", "files", "old project", "notes.txt"), 200, 1);
            Make(Path.Combine(Dir, "Trash", "info", "photo.jpg.trashinfo"), 60, 1);
            CleanStats preview = Junk.Process(bin, false);
            Assert.Equal(500, preview.Bytes);
            Assert.Equal(2, preview.Files);

            CleanStats emptied = Junk.Process(bin, true);
            Assert.Equal(500, emptied.Bytes);
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Dir, "Trash", "files")));
            CleanStats after = Junk.Process(bin, false);
            Assert.Equal(0, after.Bytes);
            Assert.Equal(0, after.Files);
        }
    }
}
