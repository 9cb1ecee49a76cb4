/*
 * The data that Junk.Catalog builds and Junk.Process fills: a cleanup category with its roots, one
 * root to walk or file to check, and the totals of one run. JunkCategory tells the window when its
 * selection or measured size changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Sweepwise
{
    public class JunkCategory : INotifyPropertyChanged
    {
        private bool selected, scanned;
        private long bytes;
        private int files;

        public JunkCategory()
        {
            Roots = new List<JunkRoot>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Note { get; set; }
        public int MinAgeHours { get; set; }
        public bool NeedsAdmin { get; set; }
        public bool Available { get; set; }
        public bool IsRecycleBin { get; set; }
        public bool Caution { get; set; }
        public List<JunkRoot> Roots { get; set; }

        public long Bytes
        {
            get { return bytes; }
            set { bytes = value; Changed("Bytes"); Changed("Size"); }
        }

        /// <summary>
        /// Bytes as the window shows it.
        /// </summary>
        public string Size
        {
            get { return Sys.FormatBytes(bytes); }
        }

        public int Files
        {
            get { return files; }
            set { files = value; Changed("Files"); }
        }

        public bool Scanned
        {
            get { return scanned; }
            set { scanned = value; Changed("Scanned"); }
        }

        public bool Selected
        {
            get { return selected; }
            set { selected = value; Changed("Selected"); }
        }

        private void Changed(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }

    public class JunkRoot
    {
        public JunkRoot()
        {
            Pattern = "*";
            Recursive = true;
        }

        public string Path { get; set; }
        public string RequireSegment { get; set; }
        public bool NeedsAdmin { get; set; }
        public bool IsFile { get; set; }
        public string Pattern { get; set; }
        public bool Recursive { get; set; }
    }

    public class CleanStats
    {
        public long Bytes { get; set; }
        public int Files { get; set; }
        public int Skipped { get; set; }
    }
}
