using System;
using System.IO;
using Xunit;

// The tests share environment variables, the registry and the stand-ins' folders, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sweepwise.Tests
{
    /// <summary>
    /// A fresh folder for one test class's test, deleted afterwards. LocalApplicationData (through
    /// XDG_DATA_HOME) and the stand-ins' folders point into it.
    /// </summary>
    public class Scratch : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "sweepwise-" + Guid.NewGuid().ToString("N"));

        public Scratch()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir);
            Environment.SetEnvironmentVariable("POWERSHELL_STUB_HOME", Dir);
            Environment.SetEnvironmentVariable("POWERCFG_STUB_HOME", Dir);
        }

        public string Write(string name, string text)
        {
            string path = Path.Combine(Dir, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        public virtual void Dispose()
        {
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        }
    }
}
