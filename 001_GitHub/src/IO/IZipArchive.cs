/*
 * Extracts an archive into a directory, reporting integer progress through a callback.
 */
namespace GitHub.IO {
    using System;

    public interface IZipArchive {
        void ExtractToDirectory(string archivePath, string destinationDirectory, Action<int> onProgress);
    }
}
