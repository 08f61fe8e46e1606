/*
 * Command-line demo in two steps. It first analyses the HEAD commit's tree in the repository named
 * by the first argument, or the current directory, printing totals, the guessed line ending and
 * the mismatched or non-UTF-8 files. It then composes a MEF container, extracts git-lfs if needed
 * while printing each progress value, and reports whether it is extracted and where.
 */
using GitHub.Helpers;
using GitHub.IO;
using GitHub.PortableGit.Helpers;
using LibGit2Sharp;
using System;
using System.ComponentModel.Composition.Hosting;
using System.Reactive.Linq;

namespace GitHub.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var repository = new Repository(args.Length > 0 ? args[0] : "."))
            {
                // false requests the full analysis; true tallies only the first fifteen text
                // files.
                var analysis = repository.Head.Tip.Tree.AnalyzeRepository(false);
                Console.WriteLine("Files examined: {0}", analysis.TotalFilesExamined);
                Console.WriteLine("Line endings: {0}", analysis.LineEndingType);
                Console.WriteLine("Inconsistent: {0}", analysis.IsInconsistent);
                foreach (var file in analysis.BadLineEndingFiles)
                {
                    Console.WriteLine("  mismatched {0}: {1}", file.Key, file.Value);
                }
                foreach (var file in analysis.BadEncodingFiles)
                {
                    Console.WriteLine("  not UTF-8 {0}: {1}", file.Key, file.Value);
                }
            }

            // Both assemblies are needed: one holds the IO facades, the other GitLfsManager.
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(IZipArchive).Assembly), new AssemblyCatalog(typeof(GitLfsManager).Assembly));
            var gitLfs = new CompositionContainer(catalog).GetExportedValue<IGitLfsManager>();
            // ToEnumerable blocks between items, so extraction runs synchronously inside this
            // loop.
            foreach (var progress in gitLfs.ExtractGitLfsIfNeeded().ToEnumerable())
            {
                Console.WriteLine("git-lfs progress: {0}%", progress.Percentage);
            }
            Console.WriteLine("git-lfs extracted: {0}", gitLfs.IsExtracted());
            Console.WriteLine("git-lfs directory: {0}", gitLfs.GetGitLfsDestinationDirectory());
        }
    }
}
