/*
 * Tests for the tree walker and repository analysis. A real repository committed with LibGit2Sharp
 * checks path listing and aggregate results. In-memory path and stream pairs check serialization,
 * the fifteen-file limit of fast mode, a 4-to-3 line-ending split, non-UTF-8 reporting and an
 * all-binary tree.
 */
namespace GitHub.Tests {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using GitHub.Helpers;
    using LibGit2Sharp;
    using Xunit;

    public class TreeWalkerTests {
        /// <summary>
        /// Takes alternating path and content arguments. Latin-1 turns each char into one byte, so
        /// a non-ASCII char becomes a byte that is not valid UTF-8.
        /// </summary>
        static IEnumerable<Tuple<string, Stream>> Files(params string[] pathsAndContents) {
            for (var i = 0; i < pathsAndContents.Length; i += 2) {
                yield return Tuple.Create(pathsAndContents[i], (Stream)new MemoryStream(Encoding.Latin1.GetBytes(pathsAndContents[i + 1])));
            }
        }

        /// <summary>
        /// Example: Repeat(3, "posix", "a\n") gives posix0, a\n, posix1, a\n, posix2, a\n.
        /// </summary>
        static string[] Repeat(int count, string path, string content) {
            return Enumerable.Range(0, count).SelectMany(i => new[] { path + i, content }).ToArray();
        }

        [Fact]
        public void AnalyzesEveryFileOfAGitTree() {
            var root = Directory.CreateTempSubdirectory().FullName;
            Repository.Init(root);
            using (var repo = new Repository(root)) {
                Directory.CreateDirectory(Path.Combine(root, "sub"));
                File.WriteAllText(Path.Combine(root, "a.txt"), "a\n");
                File.WriteAllText(Path.Combine(root, "sub", "b.txt"), "b\n");
                File.WriteAllText(Path.Combine(root, "sub", "win.txt"), "c\r\n");
                // The png is skipped by the analysis, leaving three examined files.
                File.WriteAllBytes(Path.Combine(root, "image.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x00 });
                Commands.Stage(repo, "*");
                var signature = new Signature("test", "test@example.com", DateTimeOffset.Now);
                var tree = repo.Commit("files", signature, signature).Tree;

                // Paths come back relative with forward slashes, and entries in subdirectories are
                // included.
                Assert.Equal(new[] { "a.txt", "image.png", "sub/b.txt", "sub/win.txt" }, tree.WalkAllFiles().Select(x => x.Item1));

                var result = tree.AnalyzeRepository(false);
                Assert.Equal(3, result.TotalFilesExamined);
                // Two LF files against one CRLF file make Posix the answer, with sub/win.txt as
                // the single mismatch.
                Assert.Equal(LineEndingType.Posix, result.LineEndingType);
                Assert.True(result.IsInconsistent);
                Assert.Equal(new Dictionary<string, LineEndingType> { { "sub/win.txt", LineEndingType.Windows } }, result.BadLineEndingFiles);
                Assert.Empty(result.BadEncodingFiles);
            }
        }

        [Fact]
        public void TreeAnalysisRoundTripsThroughDataContractSerializer() {
            var analysis = TreeWalkerMixin.AnalyzeRepository(Files("a.txt", "a\n", "b.txt", "b\n", "win.txt", "c\r\n"), false);
            var serializer = new DataContractSerializer(typeof(HeuristicTreeInformation));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, analysis);
            stream.Position = 0;

            var copy = (HeuristicTreeInformation)serializer.ReadObject(stream);

            // Encodings are compared by WebName rather than by instance.
            Assert.Equal(Encoding.UTF8.WebName, copy.TextEncoding.WebName);
            Assert.Equal(LineEndingType.Posix, copy.LineEndingType);
            Assert.True(copy.IsInconsistent);
            Assert.Equal(analysis.BadLineEndingFiles, copy.BadLineEndingFiles);
        }

        [Fact]
        public void FastAnalysisTalliesOnlyTheFirstFifteenTextFiles() {
            // Fifteen LF files precede one CRLF file, and fast mode stops before the CRLF one, so
            // nothing looks inconsistent.
            var files = Repeat(15, "posix", "a\n").Concat(new[] { "windows", "b\r\n" }).ToArray();

            var fast = TreeWalkerMixin.AnalyzeRepository(Files(files), true);

            Assert.Equal(15, fast.TotalFilesExamined);
            Assert.False(fast.IsInconsistent);
            Assert.Empty(fast.BadLineEndingFiles);
        }

        [Fact]
        public void CloseRunnerUpMakesTheGuessPosix() {
            // Four CRLF files (win0 to win3) against three LF files (posix0 to posix2).
            var result = TreeWalkerMixin.AnalyzeRepository(Files(Repeat(4, "win", "a\r\n").Concat(Repeat(3, "posix", "a\n")).ToArray()), false);

            Assert.Equal(LineEndingType.Posix, result.LineEndingType);
            Assert.Equal(3, result.BadLineEndingFiles.Count);
        }

        [Fact]
        public void ListsNonUtf8FilesAndCallsATreeWithoutTextBinary() {
            var result = TreeWalkerMixin.AnalyzeRepository(Files("utf8.txt", "plain\n", "latin.txt", "caf\u00e9\n"), false);
            // latin.txt falls back to Latin-1, reported by its WebName; utf8.txt passes strict
            // UTF-8 and is not listed.
            Assert.Equal(new Dictionary<string, string> { { "latin.txt", "iso-8859-1" } }, result.BadEncodingFiles);

            // Both files are binary, one by its zero content and one by its .zip extension, so the
            // whole tree counts as binary.
            Assert.True(TreeWalkerMixin.AnalyzeRepository(Files("a.bin", "\0\0", "b.zip", "zip"), false).IsBinaryFile);
        }
    }
}
