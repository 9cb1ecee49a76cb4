/*
 * What Sweepwise remembers between runs: the history of changes (oldest first), the bytes freed
 * over its lifetime, and the values that Tweaks replaced so that it can put them back. One XML file
 * per user under LocalApplicationData\Sweepwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Sweepwise
{
    public class State
    {
        public State()
        {
            History = new List<HistoryEntry>();
            Kept = new List<KeptValue>();
        }

        public List<HistoryEntry> History { get; set; }
        public long TotalFreed { get; set; }

        /// <summary>
        /// One entry per tweak that is switched on: the value it replaced.
        /// </summary>
        public List<KeptValue> Kept { get; set; }

        /// <summary>
        /// Set for demo mode, where nothing is written.
        /// </summary>
        [XmlIgnore]
        public bool DoNotSave { get; set; }

        private static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sweepwise", "state.xml"); }
        }

        /// <summary>
        /// A missing file or one that won't read gives a new, empty state.
        /// </summary>
        public static State Load()
        {
            try
            {
                using (FileStream stream = File.OpenRead(FilePath))
                    return (State)new XmlSerializer(typeof(State)).Deserialize(stream);
            }
            catch
            {
                return new State();
            }
        }

        public void Save()
        {
            if (DoNotSave) return;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (FileStream stream = File.Create(FilePath))
                new XmlSerializer(typeof(State)).Serialize(stream, this);
        }
    }

    public class HistoryEntry
    {
        /// <summary>
        /// UTC, in the round-trip ("o") format.
        /// </summary>
        public string Time { get; set; }
        public string Text { get; set; }
    }

    public class KeptValue
    {
        public string Id { get; set; }

        /// <summary>
        /// Null where there was no value before.
        /// </summary>
        public string Value { get; set; }
    }
}
