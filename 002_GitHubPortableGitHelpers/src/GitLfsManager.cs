/*
 * Supplies the git-lfs details (canary file, expected version, package name) that the
 * PortablePackageManager base class uses to check for and extract the bundled package. The public
 * methods wrap the base-class helpers. MEF exports one shared instance under both IGitLfsManager
 * and ICleanupService.
 */
using GitHub.Helpers;
using GitHub.IO;
using NLog;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reactive.Linq;

namespace GitHub.PortableGit.Helpers
{
    /// <summary>
    /// Manager for git-lfs
    /// </summary>
    [Export(typeof(IGitLfsManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICleanupService))]
    public class GitLfsManager : PortablePackageManager, IGitLfsManager
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        [ImportingConstructor]
        public GitLfsManager(IOperatingSystem operatingSystem, IProgram program, IZipArchive zipArchive)
            : base(operatingSystem, program, zipArchive)
        {
        }

        protected override string GetPathToCanary(string rootDir)
        {
            // Path.Combine throws on a null argument, so a fixed placeholder directory is used
            // when no root is given.
            return Path.Combine(rootDir ?? @"C:\__NOTHERE", "git-lfs.exe");
        }

        protected override string GetExpectedVersion()
        {
            return "1.3.1";
        }

        protected override string GetPackageName()
        {
            // This checks the bitness of the operating system, not of the process, so a 32-bit
            // process on 64-bit Windows still gets "lfs-amd64".
            return OperatingSystem.Environment.Is64BitOperatingSystem ? "lfs-amd64" : "lfs-x86";
        }

        /// <summary>
        /// Check if git-lfs has been unpacked already
        /// </summary>
        public bool IsExtracted()
        {
            return IsPackageExtracted();
        }

        /// <summary>
        /// Return an observable which contains the progress of unpacking git-lfs if its needed
        /// </summary>
        public IObservable<ProgressResult> ExtractGitLfsIfNeeded()
        {
            // Defer postpones computing the package name and starting the extraction until each
            // subscription.
            return Observable.Defer(() =>
            {
                var packageName = GetPackageName() + ".7z";

                return ExtractPackageIfNeeded(packageName, null, null, 3)
                    .Catch<ProgressResult, Exception>(ex =>
                    {
                        log.Error("Failed to extract git-lfs", ex);

                        // failed to extract git-lfs
                        return Observable.Return(new ProgressResult(0));
                    });
            });
        }

        /// <summary>
        /// Get the directory git-lfs should be extracted to
        /// </summary>
        public string GetGitLfsDestinationDirectory()
        {
            // The directory is only computed here and is not created.
            return GetPackageDestinationDirectory(createIfNotExists: false, useV1: true);
        }
    }
}
