/*
 * Gives one test a fresh temporary home folder with an empty Documents/SyncData folder and deletes
 * the whole folder on Dispose. Parallel test runs are switched off for the assembly, because HOME
 * is set for the whole process.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelriTix.Mobile.Tests
{
    /// <summary>
    /// a fresh home folder for one test: its Documents/SyncData and its settings file
    /// </summary>
    public class Sandbox : IDisposable
    {
        public Sandbox()
        {
            Home = Directory.CreateTempSubdirectory("telritix-").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            // Clearing XDG_DATA_HOME makes data-folder lookups fall back on the new HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Directory.CreateDirectory(SyncData);
        }

        public string Home     { get; }
        public string SyncData => Path.Combine(Home, "Documents", "SyncData");

        public void Write(string fileName, string json) => File.WriteAllText(Path.Combine(SyncData, fileName), json);

        /// <summary>
        /// Deletes recursively, taking every file a test wrote with it.
        /// </summary>
        public virtual void Dispose() => Directory.Delete(Home, true);
    }
}
