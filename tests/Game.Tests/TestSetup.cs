using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// The game keeps its profile under PERSISTENT_DATA_PATH: in-process tests get a fresh folder before any game code runs.
    /// </summary>
    internal static class TestSetup
    {
        /// <summary>
        /// Runs at assembly load, before any game code.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            // A new folder for every run, so no earlier profile is read.
            var path = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", path);
        }
    }
}
