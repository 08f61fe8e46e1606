/*
 * MEF-exported extractor that opens any archive SharpCompress recognises and writes each file
 * entry with full paths, overwriting existing files. Directory entries are skipped.
 */
namespace GitHub.IO {
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using SharpCompress.Archives;
    using SharpCompress.Common;

    [Export(typeof(IZipArchive))]
    public class ZipArchiveFacade : IZipArchive {
        public void ExtractToDirectory(string archivePath, string destinationDirectory, Action<int> onProgress) {
            using (var archive = ArchiveFactory.Open(archivePath)) {
                var entries = archive.Entries.Where(x => !x.IsDirectory).ToList();
                for (var i = 0; i < entries.Count; i++) {
                    // Progress is reported before each entry, so four files give 0, 25, 50 and 75,
                    // never 100. An archive with no files reports nothing.
                    onProgress(100 * i / entries.Count);
                    entries[i].WriteToDirectory(destinationDirectory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                }
            }
        }
    }
}
