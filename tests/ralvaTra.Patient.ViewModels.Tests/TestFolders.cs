using System;
using System.IO;

namespace ralvaTra.Patient.ViewModels.Tests
{
    /// <summary>
    /// The product keeps its settings below the user's local application data folder
    /// (CommonPaths); the tests point that folder (XDG_DATA_HOME under Mono) at a temporary one
    /// before any product class reads it.
    /// </summary>
    internal static class TestFolders
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "PatientViewModelsTests_" + Guid.NewGuid().ToString("N"));

        public static void Use()
        {
        }

        static TestFolders()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        }
    }
}
