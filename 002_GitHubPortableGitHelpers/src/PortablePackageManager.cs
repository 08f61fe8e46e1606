/*
 * Base for packages shipped as archives beside the executable and unpacked under the per-user
 * local application data folder. Subclasses supply the package name, the expected version and the
 * canary path. ExtractPackageIfNeeded checks the canary, extracts through IZipArchive and streams
 * ProgressResult values. Cleanup deletes the directories of other versions.
 */
using GitHub.IO;
using System;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace GitHub.PortableGit.Helpers
{
    public abstract class PortablePackageManager : ICleanupService
    {
        readonly IProgram program;
        readonly IZipArchive zipArchive;

        protected PortablePackageManager(IOperatingSystem operatingSystem, IProgram program, IZipArchive zipArchive)
        {
            OperatingSystem = operatingSystem;
            this.program = program;
            this.zipArchive = zipArchive;
        }

        protected IOperatingSystem OperatingSystem { get; private set; }

        protected abstract string GetPathToCanary(string rootDir);

        protected abstract string GetExpectedVersion();

        protected abstract string GetPackageName();

        protected bool IsPackageExtracted()
        {
            // The canary file, not the directory, marks success, and createIfNotExists is false so
            // the check creates no folders.
            return File.Exists(GetPathToCanary(GetPackageDestinationDirectory(createIfNotExists: false, useV1: true)));
        }

        protected IObservable<ProgressResult> ExtractPackageIfNeeded(string packageName, Action<string> onExtracting = null, Action<string> onExtracted = null, int tries = 1)
        {
            // Defer repeats the canary check on each subscription, so every retry first looks
            // whether an earlier attempt finished.
            return Observable.Defer(() =>
            {
                if (IsPackageExtracted())
                {
                    return Observable.Return(new ProgressResult(100));
                }

                return Observable.Create<ProgressResult>(observer =>
                {
                    var destination = GetPackageDestinationDirectory(createIfNotExists: true, useV1: true);
                    onExtracting?.Invoke(destination);
                    zipArchive.ExtractToDirectory(Path.Combine(program.ExecutingAssemblyDirectory, packageName), destination,
                        percentage => observer.OnNext(new ProgressResult(percentage)));
                    onExtracted?.Invoke(destination);
                    // The facade never reports 100 itself, so completion is signalled here.
                    observer.OnNext(new ProgressResult(100));
                    observer.OnCompleted();
                    return Disposable.Empty;
                });
            }).Retry(tries);
        }

        protected string GetPackageDestinationDirectory(bool createIfNotExists, bool useV1)
        {
            // DoNotVerify returns the path even when the folder does not exist yet.
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "GitHub");
            // Example: name P and version V give GitHub/P_V in the V1 layout, otherwise
            // GitHub/P/V.
            var directory = useV1
                ? Path.Combine(root, GetPackageName() + "_" + GetExpectedVersion())
                : Path.Combine(root, GetPackageName(), GetExpectedVersion());
            if (createIfNotExists)
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        public void Cleanup()
        {
            var current = GetPackageDestinationDirectory(createIfNotExists: false, useV1: true);
            var parent = Path.GetDirectoryName(current);
            if (!Directory.Exists(parent))
            {
                return;
            }

            // The pattern matches every P_* sibling. Comparison with current, built from the same
            // parent, keeps the expected version. The others are deleted recursively.
            foreach (var directory in Directory.GetDirectories(parent, GetPackageName() + "_*").Where(x => x != current))
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
