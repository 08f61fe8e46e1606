/*
 * Integration tests for the git-lfs manager resolved through MEF from the real assemblies. They
 * cover first extraction and repeat extraction, a corrupted package archive, and cleanup of other
 * version directories. Each test gets its own data folder.
 */
using GitHub.IO;
using GitHub.PortableGit.Helpers;
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Xunit;

namespace GitHub.Tests
{
    public class GitLfsManagerTests
    {
        readonly CompositionContainer container;
        readonly IGitLfsManager manager;

        public GitLfsManagerTests()
        {
            // On Unix, .NET resolves LocalApplicationData from XDG_DATA_HOME, so a fresh temporary
            // folder per test instance gives an empty destination root. xUnit builds a new
            // instance for each test.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(IZipArchive).Assembly),
                new AssemblyCatalog(typeof(GitLfsManager).Assembly)));
            manager = container.GetExportedValue<IGitLfsManager>();
        }

        int[] Extract()
        {
            // Collects every percentage synchronously; an error in the sequence is rethrown here.
            return manager.ExtractGitLfsIfNeeded().ToEnumerable().Select(x => x.Percentage).ToArray();
        }

        [Fact]
        public void ExtractsThePackageOnceIntoItsDestination()
        {
            Assert.False(manager.IsExtracted());

            Assert.Equal(100, Extract().Last());
            Assert.True(manager.IsExtracted());
            var canary = Path.Combine(manager.GetGitLfsDestinationDirectory(), "git-lfs.exe");
            Assert.Equal("git-lfs stand-in\n", File.ReadAllText(canary));

            // After the file is overwritten, a second extraction reports only 100 and leaves the
            // file untouched.
            File.WriteAllText(canary, "kept");
            Assert.Equal(new[] { 100 }, Extract());
            Assert.Equal("kept", File.ReadAllText(canary));
        }

        [Fact]
        public void BrokenPackageYieldsZeroProgressAndStaysUnextracted()
        {
            // The package beside the test binaries is overwritten with non-archive text and
            // restored in finally, so other tests see the real archive.
            var package = Path.Combine(AppContext.BaseDirectory, "lfs-amd64.7z");
            var original = File.ReadAllBytes(package);
            File.WriteAllText(package, "not an archive");
            try
            {
                Assert.Equal(new[] { 0 }, Extract());
                Assert.False(manager.IsExtracted());
            }
            finally
            {
                File.WriteAllBytes(package, original);
            }
        }

        [Fact]
        public void CleanupRemovesOtherVersionsAndKeepsTheCurrentOne()
        {
            var current = manager.GetGitLfsDestinationDirectory();
            var older = Path.Combine(Path.GetDirectoryName(current), "lfs-amd64_1.2.0");
            Directory.CreateDirectory(current);
            Directory.CreateDirectory(older);

            // The older directory shares the parent and the name_ prefix, so Cleanup deletes it.
            container.GetExportedValue<ICleanupService>().Cleanup();

            Assert.True(Directory.Exists(current));
            Assert.False(Directory.Exists(older));
        }
    }
}
