using System;
using System.IO;
using Xunit;

// Every test that keeps files points the roaming folder at its own place, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalverel.Client_v1._0.Tests
{
    /// <summary>
    /// On Linux the roaming folder is $XDG_CONFIG_HOME, and it must exist. The program joins its
    /// paths with '\', so its files land beside that folder: both sit in a new folder that Dispose
    /// removes.
    /// </summary>
    public sealed class RoamingFolder : IDisposable
    {
        private readonly string parent = Directory.CreateTempSubdirectory("jalverel").FullName;

        public RoamingFolder()
        {
            Path = Directory.CreateDirectory(System.IO.Path.Combine(parent, "roaming")).FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path);
        }

        public string Path { get; }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Directory.Delete(parent, true);
        }
    }
}
