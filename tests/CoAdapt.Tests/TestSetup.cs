using System;
using System.IO;
using Xunit;

// The engine stand-in is one global world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoAdapt.Tests
{
    /// <summary>Points the game's saved data at a folder of the test run's own.</summary>
    public static class TestSetup
    {
        /// <summary>
        /// One folder per test run, named with a new Guid, so runs never share or inherit saved
        /// data.
        /// </summary>
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "coadapt-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// A module initializer runs before any other code of this assembly, so every test starts
        /// with the variable already pointing at the run's folder.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable(UnityEngine.Application.PERSISTENT_DATA_PATH_VARIABLE, DataPath);
        }
    }

    /// <summary>A test class whose every test keeps the game's saved data in a new folder of its own.</summary>
    public abstract class OwnDataFolderTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the value before
        /// the constructor replaces it.
        /// </summary>
        private readonly string _previousDataPath = Environment.GetEnvironmentVariable(UnityEngine.Application.PERSISTENT_DATA_PATH_VARIABLE);

        protected OwnDataFolderTests()
        {
            // Each test instance gets a fresh subfolder under the run's folder.
            Environment.SetEnvironmentVariable(UnityEngine.Application.PERSISTENT_DATA_PATH_VARIABLE, Path.Combine(TestSetup.DataPath, Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Puts back the value seen before this test, for the tests that run after it.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable(UnityEngine.Application.PERSISTENT_DATA_PATH_VARIABLE, _previousDataPath);
    }
}
