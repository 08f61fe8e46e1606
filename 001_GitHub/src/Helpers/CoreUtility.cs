/*
 * Static heuristics for classifying file content. GuessEncodingForBytes tries byte-order marks
 * first, then strict UTF-8 validation, then Latin-1 unless a zero byte is present. The other two
 * helpers flag binary files by a case-insensitive extension match or by a NUL character in already
 * decoded text.
 */
namespace GitHub.Helpers {
    using System;
    using System.Linq;
    using System.Text;

    public static class CoreUtility {
        /// <summary>
        /// Order matters: UTF-32 little-endian is tested before UTF-16 little-endian because its
        /// preamble begins with the UTF-16 one, and FirstOrDefault takes the first match.
        /// </summary>
        static readonly Encoding[] encodingsWithPreamble = {
            Encoding.UTF32, new UTF32Encoding(true, true), Encoding.UTF8, Encoding.Unicode, Encoding.BigEndianUnicode
        };

        static readonly string[] knownBinaryExtensions = {
            ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".ico", ".tif", ".tiff", ".psd",
            ".zip", ".7z", ".gz", ".tgz", ".bz2", ".xz", ".rar", ".tar", ".jar", ".nupkg",
            ".exe", ".dll", ".so", ".dylib", ".lib", ".a", ".o", ".obj", ".pdb", ".class", ".pyc",
            ".pdf", ".ttf", ".otf", ".woff", ".woff2", ".eot",
            ".mp3", ".mp4", ".wav", ".ogg", ".avi", ".mov", ".flac", ".webm"
        };

        public static Encoding GuessEncodingForBytes(byte[] bytes) {
            var withPreamble = encodingsWithPreamble.FirstOrDefault(x => bytes.AsSpan().StartsWith(x.GetPreamble()));
            if (withPreamble != null) {
                return withPreamble;
            }

            try {
                // An empty array matches no preamble and decodes cleanly, so it yields UTF-8.
                new UTF8Encoding(false, true).GetDecoder().GetCharCount(bytes, 0, bytes.Length, false);
                return Encoding.UTF8;
            } catch (DecoderFallbackException) {
                // Example: bytes 0x80, 0x00, 0x81 fail UTF-8 and contain a zero, so null (no
                // guess) is returned.
                return bytes.Contains((byte)0) ? null : Encoding.Latin1;
            }
        }

        public static bool IsKnownBinaryExtention(string extension) {
            return knownBinaryExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
        }

        public static bool IsFileBinaryHeuristic(string text) {
            return text.Contains('\0');
        }
    }
}
