/*
 * Builds the list of cleanup categories, then measures or deletes their contents. Catalog turns
 * fixed folder locations and the browser profiles it finds into JunkCategory objects, each holding
 * JunkRoot entries, and marks which ones the given rights allow. Process takes one category and
 * either empties the Recycle Bin through Native or checks each root, sending it to CleanSingleFile
 * or Walk, which add sizes and counts into a fresh CleanStats. The same path runs with delete
 * false for a preview, so the preview totals match a real run except for files that fail to
 * delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sweepwise
{
    public static class Junk
    {
        private static JunkCategory Cat(string id, string name, string description)
        {
            return new JunkCategory { Id = id, Name = name, Description = description };
        }

        private static JunkRoot Root(string path, string segment)
        {
            return new JunkRoot { Path = path, RequireSegment = segment };
        }

        /// <summary>
        /// The admin flag only sets Available and Note on each category. Roots are added whether or
        /// not their folders exist, and Process skips missing ones later. Browser profiles are
        /// looked up when this runs, so profiles created afterward appear only after a new call.
        /// </summary>
        public static List<JunkCategory> Catalog(bool admin)
        {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var list = new List<JunkCategory>();

            // MinAgeHours 24 keeps anything written in the last day: at noon, a file last written
            // at nine that morning is newer than the cutoff of noon the day before, so it stays.
            JunkCategory c = Cat("temp", "Temporary files", "Files apps left behind in your temp folder. Only files older than a day are removed.");
            c.MinAgeHours = 24;
            c.Roots.Add(Root(Path.GetTempPath(), "Temp"));
            list.Add(c);

            c = Cat("wintemp", "Windows temporary files", "Temporary files that Windows and installers left in the system temp folder.");
            c.MinAgeHours = 24;
            c.NeedsAdmin = true;
            c.Roots.Add(Root(Path.Combine(windows, "Temp"), "Temp"));
            list.Add(c);

            c = Cat("update", "Windows Update leftovers", "Update files Windows has already installed. Windows downloads them again if it ever needs them.");
            c.MinAgeHours = 24;
            c.NeedsAdmin = true;
            c.Roots.Add(Root(Path.Combine(windows, "SoftwareDistribution\\Download"), "SoftwareDistribution"));
            list.Add(c);

            c = Cat("browser", "Browser caches", "Saved copies of web pages from Chrome, Edge, Brave and Firefox. History, passwords and logins are kept.");
            c.Note = "Close browsers first";
            AddChromium(c, Path.Combine(local, "Google\\Chrome\\User Data"));
            AddChromium(c, Path.Combine(local, "Microsoft\\Edge\\User Data"));
            AddChromium(c, Path.Combine(local, "BraveSoftware\\Brave-Browser\\User Data"));
            AddFirefox(c, Path.Combine(local, "Mozilla\\Firefox\\Profiles"));
            list.Add(c);

            // The category itself does not need admin, so it stays available. Its roots marked
            // NeedsAdmin are skipped in Process when Sys.Admin is false, so only the per-user
            // folders are cleaned.
            c = Cat("dumps", "Crash dumps and error reports", "Memory dumps and reports saved when apps or Windows crashed. Only useful for debugging.");
            c.Roots.Add(Root(Path.Combine(local, "CrashDumps"), "CrashDumps"));
            c.Roots.Add(Root(Path.Combine(local, "Microsoft\\Windows\\WER\\ReportArchive"), "WER"));
            c.Roots.Add(Root(Path.Combine(local, "Microsoft\\Windows\\WER\\ReportQueue"), "WER"));
            c.Roots.Add(new JunkRoot { Path = Path.Combine(common, "Microsoft\\Windows\\WER\\ReportArchive"), RequireSegment = "WER", NeedsAdmin = true });
            c.Roots.Add(new JunkRoot { Path = Path.Combine(common, "Microsoft\\Windows\\WER\\ReportQueue"), RequireSegment = "WER", NeedsAdmin = true });
            c.Roots.Add(new JunkRoot { Path = Path.Combine(windows, "Minidump"), RequireSegment = "Minidump", NeedsAdmin = true });
            // MEMORY.DMP is a single file, not a folder, so Process sends it to CleanSingleFile
            // instead of Walk.
            c.Roots.Add(new JunkRoot { Path = Path.Combine(windows, "MEMORY.DMP"), IsFile = true, NeedsAdmin = true });
            list.Add(c);

            c = Cat("thumbs", "Thumbnail cache", "Preview images File Explorer saved for pictures and videos. Windows rebuilds them when needed.");
            // A pattern with Recursive false limits this root to thumbcache files directly inside
            // the Explorer folder. Other files and subfolders there are left alone.
            c.Roots.Add(new JunkRoot
            {
                Path = Path.Combine(local, "Microsoft\\Windows\\Explorer"),
                RequireSegment = "Explorer",
                Pattern = "thumbcache_*.db",
                Recursive = false
            });
            list.Add(c);

            c = Cat("recycle", "Recycle Bin", "Files you deleted. Emptying the Recycle Bin removes them for good, so check it first.");
            c.IsRecycleBin = true;
            c.Caution = true;
            c.Note = "Check first";
            list.Add(c);

            foreach (JunkCategory item in list)
            {
                // A category that needs admin becomes unavailable without it, and this replaces
                // any Note set earlier.
                item.Available = !item.NeedsAdmin || admin;
                if (!item.Available) item.Note = "Needs admin";
            }
            return list;
        }

        /// <summary>
        /// Only folders named Default or Guest Profile, or starting with "Profile " followed by a
        /// space, count as profiles. Each profile gets three cache roots, and each root requires
        /// its own folder name as the segment. A missing or unreadable User Data folder adds
        /// nothing.
        /// </summary>
        private static void AddChromium(JunkCategory c, string userData)
        {
            if (!Directory.Exists(userData)) return;
            string[] dirs;
            try { dirs = Directory.GetDirectories(userData); }
            catch { return; }
            foreach (string dir in dirs)
            {
                string name = Path.GetFileName(dir);
                if (name == "Default" || name.StartsWith("Profile ") || name == "Guest Profile")
                {
                    string[] folders = { "Cache", "Code Cache", "GPUCache" };
                    foreach (string f in folders) c.Roots.Add(Root(Path.Combine(dir, f), f));
                }
            }
        }

        /// <summary>
        /// Every subfolder of Profiles is treated as a profile, and its cache2 folder is added as a
        /// root.
        /// </summary>
        private static void AddFirefox(JunkCategory c, string profiles)
        {
            if (!Directory.Exists(profiles)) return;
            string[] dirs;
            try { dirs = Directory.GetDirectories(profiles); }
            catch { return; }
            foreach (string dir in dirs)
                c.Roots.Add(Root(Path.Combine(dir, "cache2"), "cache2"));
        }

        /// <summary>
        /// An unavailable category returns empty stats. Each root is tried on its own, so an
        /// exception in one root adds one to Skipped and the remaining roots still run.
        /// </summary>
        public static CleanStats Process(JunkCategory c, bool delete)
        {
            var stats = new CleanStats();
            if (!c.Available) return stats;
            if (c.IsRecycleBin)
            {
                RecycleBin(stats, delete);
                return stats;
            }
            // Files last written after this cutoff are kept. With MinAgeHours at 0, the cutoff is
            // the current time.
            DateTime cutoff = DateTime.UtcNow.AddHours(-c.MinAgeHours);
            foreach (JunkRoot root in c.Roots)
            {
                if (root.NeedsAdmin && !Sys.Admin) continue;
                try
                {
                    if (root.IsFile)
                    {
                        CleanSingleFile(root.Path, cutoff, delete, stats);
                        continue;
                    }
                    if (!Directory.Exists(root.Path)) continue;
                    if (!Safety.IsSafeRoot(root.Path, root.RequireSegment)) continue;
                    Walk(root.Path, root.Pattern, root.Recursive, cutoff, delete, stats, 0);
                }
                catch { stats.Skipped++; }
            }
            return stats;
        }

        /// <summary>
        /// A file is counted only if it exists, ends in .dmp, passes Safety.IsSafeRoot and is older
        /// than the cutoff. The size is read before deleting. A failed delete adds to Skipped and
        /// leaves the totals unchanged.
        /// </summary>
        private static void CleanSingleFile(string path, DateTime cutoff, bool delete, CleanStats s)
        {
            if (!File.Exists(path)) return;
            if (!path.EndsWith(".dmp", StringComparison.OrdinalIgnoreCase)) return;
            if (!Safety.IsSafeRoot(path, null)) return;
            var fi = new FileInfo(path);
            if (fi.LastWriteTimeUtc > cutoff) return;
            long size = fi.Length;
            try
            {
                if (delete) fi.Delete();
                s.Bytes += size;
                s.Files += 1;
            }
            catch { s.Skipped++; }
        }

        private static void Walk(string dir, string pattern, bool recursive, DateTime cutoff, bool delete, CleanStats s, int depth)
        {
            // Recursion stops past depth 64, so anything deeper is left unvisited.
            if (depth > 64) return;
            string[] files;
            // A folder that can't be listed is treated as empty, so the walk continues instead of
            // failing.
            try { files = Directory.GetFiles(dir, pattern); }
            catch { files = new string[0]; }
            foreach (string file in files)
            {
                try
                {
                    var fi = new FileInfo(file);
                    // Linked files are never counted or deleted.
                    if ((fi.Attributes & FileAttributes.ReparsePoint) != 0) continue;
                    if (fi.LastWriteTimeUtc > cutoff) continue;
                    long size = fi.Length;
                    if (delete)
                    {
                        // The read-only flag is cleared first because deleting a read-only file
                        // throws.
                        if ((fi.Attributes & FileAttributes.ReadOnly) != 0)
                            fi.Attributes = fi.Attributes & ~FileAttributes.ReadOnly;
                        fi.Delete();
                    }
                    // A preview adds the same totals without deleting anything, so the preview and
                    // the real cleanup report alike.
                    s.Bytes += size;
                    s.Files += 1;
                }
                catch { s.Skipped++; }
            }
            if (!recursive) return;
            string[] subdirs;
            try { subdirs = Directory.GetDirectories(dir); }
            catch { subdirs = new string[0]; }
            foreach (string sub in subdirs)
            {
                try
                {
                    var di = new DirectoryInfo(sub);
                    // Linked folders are never entered, so the walk cannot follow a link out of
                    // the root.
                    if ((di.Attributes & FileAttributes.ReparsePoint) != 0) continue;
                    Walk(sub, pattern, true, cutoff, delete, s, depth + 1);
                    // A subfolder is removed only after its own walk, and only if it was created
                    // before the cutoff and is now empty. The non-recursive Delete fails if an
                    // entry appeared in the meantime. That error, like any other in this block, is
                    // ignored and does not add to Skipped.
                    if (delete && di.CreationTimeUtc <= cutoff && !Directory.EnumerateFileSystemEntries(sub).Any())
                        Directory.Delete(sub, false);
                }
                catch { }
            }
        }

        /// <summary>
        /// Totals come from Native.QueryRecycleBin, and stats stay at zero if that query fails or
        /// the bin is empty. A failed empty counts one skip and reports no bytes.
        /// </summary>
        private static void RecycleBin(CleanStats s, bool delete)
        {
            long size, count;
            if (!Native.QueryRecycleBin(out size, out count)) return;
            if (count == 0) return;
            if (delete && !Native.EmptyRecycleBin())
            {
                s.Skipped++;
                return;
            }
            s.Bytes = size;
            // The item count is capped at int.MaxValue before it is narrowed to int.
            s.Files = (int)Math.Min(count, int.MaxValue);
        }
    }
}
