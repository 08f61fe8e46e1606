/*
 * Unit tests for helpers. They cover SSHKeyInfo null checks, splitting NUL-terminated git
 * name-status and diff-stat output into field groups, and how HeuristicFileInformation classifies
 * blobs by encoding, line endings and binary markers.
 */
namespace GitHub.Tests {
    using System;
    using System.IO;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Text;
    using GitHub.Api;
    using GitHub.Extensions;
    using GitHub.Helpers;
    using Xunit;

    public class HelpersTests {
        /// <summary>
        /// Wraps raw bytes in a MemoryStream so each case controls the exact bytes, including
        /// preambles and zeros.
        /// </summary>
        static HeuristicFileInformation Classify(string path, byte[] content) {
            return HeuristicFileInformation.GetInformationForBlob(path, new MemoryStream(content));
        }

        [Fact]
        public void SSHKeyInfoRejectsNullDataOrName() {
            Assert.Equal("data", Assert.Throws<ArgumentNullException>(() => new SSHKeyInfo(null, "name")).ParamName);
            Assert.Equal("name", Assert.Throws<ArgumentNullException>(() => new SSHKeyInfo("data", null)).ParamName);
        }

        [Fact]
        public void NameStatusSplitsIntoCountThenPairs() {
            // The first field is the entry count; each status letter then pairs with its path.
            var result = Observable.Return("2\0M\0a.txt\0A\0sub/b.txt\0").SplitNameStatusOnFieldTerminators().ToEnumerable().ToList();

            Assert.Equal(new[] { new[] { "2" }, new[] { "M", "a.txt" }, new[] { "A", "sub/b.txt" } }, result.Select(x => x.ToArray()));
        }

        [Fact]
        public void DiffStatsSplitsEachFieldOnTabs() {
            // In C#, \0 is not an octal escape, so "\01" is NUL then '1'. Each NUL-terminated
            // field is then split into its tab-separated parts.
            var result = Observable.Return("2\01\t2\ta.txt\03\t0\tb.txt\0").SplitDiffStasOnFieldTerminators().ToEnumerable().ToList();

            Assert.Equal(new[] { new[] { "2" }, new[] { "1", "2", "a.txt" }, new[] { "3", "0", "b.txt" } }, result);
        }

        [Fact]
        public void ClassifiesTextByEncodingAndLineEndings() {
            var windows = Classify("a.txt", Encoding.UTF8.GetBytes("one\r\ntwo\r\n"));
            Assert.False(windows.IsBinaryFile);
            Assert.Equal(Encoding.UTF8, windows.TextEncoding);
            Assert.Equal(LineEndingType.Windows, windows.LineEndingType);
            Assert.False(windows.IsInconsistent);

            // Two LF endings outvote one CRLF, so Posix wins and the mix is inconsistent.
            var mixed = Classify("b.txt", Encoding.UTF8.GetBytes("one\ntwo\nthree\r\n"));
            Assert.Equal(LineEndingType.Posix, mixed.LineEndingType);
            Assert.True(mixed.IsInconsistent);

            // The UTF-16 little-endian preamble is matched before UTF-8 validation, and lone CRs
            // count as MacOS9.
            var utf16 = Classify("c.txt", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("one\rtwo\r")).ToArray());
            Assert.Equal(Encoding.Unicode, utf16.TextEncoding);
            Assert.Equal(LineEndingType.MacOS9, utf16.LineEndingType);

            // With no line break at all there is nothing to count, hence Unsure.
            Assert.Equal(LineEndingType.Unsure, Classify("d.txt", Encoding.UTF8.GetBytes("one line")).LineEndingType);
        }

        [Fact]
        public void ClassifiesBinaryByNulExtensionOrUnguessableEncoding() {
            Assert.True(Classify("nul.txt", new byte[] { 0x61, 0x00, 0x62 }).IsBinaryFile);
            // Extension matching ignores case, so .PNG is binary despite text content.
            Assert.True(Classify("image.PNG", Encoding.UTF8.GetBytes("looks like text\n")).IsBinaryFile);
            // 0x80 is invalid UTF-8 and the zero byte rules out the Latin-1 fallback, so no
            // encoding is guessed.
            var unguessable = Classify("blob.txt", new byte[] { 0x80, 0x00, 0x81 });
            Assert.True(unguessable.IsBinaryFile);
            Assert.Null(unguessable.TextEncoding);
        }
    }
}
