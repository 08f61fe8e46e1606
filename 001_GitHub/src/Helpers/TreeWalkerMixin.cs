/*
 * Estimates, from the first bytes of each file, whether repository files are binary and which text
 * encoding and line endings they use, then summarises a whole tree. WalkAllFiles flattens a
 * LibGit2Sharp tree into path and blob pairs. The tree overload of AnalyzeRepository opens each
 * blob's content stream as that sequence is consumed. The stream overload classifies each file
 * with GetInformationForBlob, tallies the line-ending types of the text files, and reports the
 * majority type, the files that differ from it and the files not in UTF-8.
 */
namespace GitHub.Helpers {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Runtime.Serialization;

    using LibGit2Sharp;
    using NLog;
    using System.Diagnostics.CodeAnalysis;

    [DataContract]
    public class HeuristicFileInformation {
        [DataMember]
        public string RelativePath { get; protected set; }

        [DataMember]
        public bool IsBinaryFile { get; protected set; }

        [DataMember]
        public LineEndingType LineEndingType { get; protected set; }

        [DataMember]
        public bool IsInconsistent { get; protected set; }

        [IgnoreDataMember]
        public Encoding TextEncoding { get; protected set; }

        /// <summary>
        /// Carries TextEncoding through serialization: the getter gives the encoding's web name,
        /// and the setter looks that name up case-insensitively among the installed encodings,
        /// throwing if none matches.
        /// </summary>
        [DataMember]
        public string TextEncodingAsString {
            get {
                return TextEncoding == null ? null : TextEncoding.WebName;
            }
            protected set {
                TextEncoding = value == null ? null :
                    Encoding.GetEncodings()
                        .First(x => String.Equals(x.Name, value, StringComparison.OrdinalIgnoreCase)).GetEncoding();
            }
        }

        public HeuristicFileInformation(string relativePath, bool isBinaryFile, Encoding textEncoding = null, LineEndingType lineEndingType = LineEndingType.Unsure, bool isInconsistent = false) {
            RelativePath = relativePath;
            IsBinaryFile = isBinaryFile;
            TextEncoding = textEncoding;
            LineEndingType = lineEndingType;
            IsInconsistent = isInconsistent;
        }

        public static HeuristicFileInformation GetInformationForBlob(string relativePath, Stream content) {
            // Only one Read call of up to 2048 bytes is made, so a stream may hand back fewer
            // bytes than it holds; the copy trims the buffer to the count actually read, for
            // example 300 bytes for a 300-byte file.
            var byteData = new byte[2048];
            var amtRead = content.Read(byteData, 0, 2048);
            var buffer = new byte[amtRead];
            Array.ConstrainedCopy(byteData, 0, buffer, 0, amtRead);

            Encoding encoding;
            // An exception from the guess counts the same as no encoding, and both make the file
            // count as binary.
            try {
                encoding = CoreUtility.GuessEncodingForBytes(buffer);
            } catch (Exception) {
                encoding = null;
            }

            if (encoding == null) {
                return new HeuristicFileInformation(relativePath, true);
            }

            var asText = encoding.GetString(buffer);
            // Even when an encoding was found, a known binary extension or the text heuristic on
            // the decoded sample marks the file as binary.
            var isBinary = CoreUtility.IsKnownBinaryExtention(Path.GetExtension(relativePath)) || CoreUtility.IsFileBinaryHeuristic(asText);
            if (isBinary) {
                return new HeuristicFileInformation(relativePath, true);
            }

            var lineEndings = LineEndingInfo.GuessLineEndingTypeForBuffer(asText);
            return new HeuristicFileInformation(relativePath, false, encoding, lineEndings.HeuristicType, lineEndings.NeedsRepair);
        }
    }

    [DataContract]
    public class HeuristicTreeInformation : HeuristicFileInformation {
        [DataMember]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "We'll fix this as we need to make changes.")]
        public Dictionary<string, LineEndingType> BadLineEndingFiles { get; protected set; }

        [IgnoreDataMember]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "We'll fix this as we need to make changes.")]
        public Dictionary<string, string> BadEncodingFiles { get; protected set; }

        [IgnoreDataMember]
        public int TotalFilesExamined { get; protected set; }

        public HeuristicTreeInformation(
            string relativePath, bool isBinaryFile,
            Encoding textEncoding = null, LineEndingType lineEndingType = LineEndingType.Unsure, bool isInconsistent = false,
            int totalFiles = 0, 
            Dictionary<string, LineEndingType> badLineEndingFiles = null,
            Dictionary<string, string> badEncodingFiles = null)
            : base(relativePath, isBinaryFile, textEncoding, lineEndingType, isInconsistent) {

            // Null arguments are replaced with empty dictionaries, so these properties are never
            // null after construction.
            BadLineEndingFiles = badLineEndingFiles ?? new Dictionary<string, LineEndingType>();
            BadEncodingFiles = badEncodingFiles ?? new Dictionary<string, string>();

            TotalFilesExamined = totalFiles;
        }
    }

    public static class TreeWalkerMixin {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Lazily yields the blobs directly in this tree before recursing into each subtree,
        /// building paths with CombinePath, e.g. src/a.cs for blob a.cs under subtree src; entries
        /// of other target types are skipped.
        /// </summary>
        public static IEnumerable<Tuple<string, Blob>> WalkAllFiles(this Tree tree, string rootPrefix = "") {
            var files = tree
                .Where(x => x.TargetType == TreeEntryTargetType.Blob)
                .Select(x => new Tuple<string, Blob>(CombinePath(rootPrefix, x.Name), (Blob)x.Target));

            var dirs = tree
                .Where(x => x.TargetType == TreeEntryTargetType.Tree)
                .SelectMany(x => WalkAllFiles((Tree)x.Target, CombinePath(rootPrefix, x.Name)));

            return files.Concat(dirs);
        }

        /// <summary>
        /// Every blob's content stream is opened lazily as the files are enumerated, and disposed
        /// once the analysis is done.
        /// </summary>
        public static HeuristicTreeInformation AnalyzeRepository(this Tree tree, bool fastAnalysis) {
            // The walk is lazy, so streams are collected as they open; the inner overload's
            // ToArray consumes everything before it returns, so the disposal afterwards reaches
            // every opened stream, including the one opened just before a fast analysis stops.
            var streams = new List<Stream>();
            var result = AnalyzeRepository(tree.WalkAllFiles().Select(x => {
                var stream = x.Item2.GetContentStream();
                streams.Add(stream);
                return Tuple.Create(x.Item1, stream);
            }), fastAnalysis);
            streams.ForEach(x => x.Dispose());
            return result;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not Urgent. We can fix when we need to change this method.")]
        public static HeuristicTreeInformation AnalyzeRepository(IEnumerable<Tuple<string, Stream>> allFiles, bool fastAnalysis) {
            // Every line-ending type starts at zero, so the indexers in Do always find their key
            // and the ranking below always has a second entry.
            var lineEndingMap = new Dictionary<LineEndingType, int> { 
                { LineEndingType.MacOS9, 0 },
                { LineEndingType.Posix, 0 },
                { LineEndingType.Windows, 0 },
                { LineEndingType.Unsure, 0 }
            };

            var lineEndingFiles = new Dictionary<LineEndingType, List<string>> { 
                { LineEndingType.MacOS9, new List<string>() },
                { LineEndingType.Posix, new List<string>() },
                { LineEndingType.Windows, new List<string>() },
                { LineEndingType.Unsure, new List<string>() }
            };
            var fileCount = 0;

            // Binary files are filtered out before TakeWhile, so in fast mode only text files
            // count toward the 15-file limit; the 16th text file is still opened and classified
            // before TakeWhile stops. ToArray forces the whole lazy chain.
            var stats = allFiles.Select(x => HeuristicFileInformation.GetInformationForBlob(x.Item1, x.Item2))
                .Where(x => !x.IsBinaryFile)
                .TakeWhile(a => {
                    if (fastAnalysis) {
                        return (++fileCount) <= 15;
                    }

                    return true;
                })
                .Do(x => {
                    lineEndingMap[x.LineEndingType]++;
                    lineEndingFiles[x.LineEndingType].Add(x.RelativePath);
                })
                .ToArray();

            // With no text file at all, the tree is reported as binary with no path.
            if (stats.Length == 0) {
                return new HeuristicTreeInformation(null, true);
            }

            // A non-zero second place means at least two line-ending types occur, with Unsure
            // counted as one of them.
            var firstPlace = lineEndingMap.OrderByDescending(x => x.Value).First();
            var secondPlace = lineEndingMap.OrderByDescending(x => x.Value).Skip(1).First();

            var hasMismatch = false;
            var bestGuess = firstPlace.Key;
            var lineEndingFilesToFix = default(Dictionary<string, LineEndingType>);
            if (secondPlace.Value != 0) {
                hasMismatch = true;
                log.Warn("Repo is inconsistent. Files not matching {0}:", firstPlace.Key);
                // Maps each file that does not use the majority type to its own type; ToDictionary
                // throws if a path appears twice.
                lineEndingFilesToFix = lineEndingFiles
                    .Where(x => x.Key != firstPlace.Key)
                    .SelectMany(x => x.Value.Select(y => new { EndingType = x.Key, RelativePath = y }))
                    .Do(x => log.Warn("{0} - {1}", x.RelativePath, x.EndingType))
                    .ToDictionary(k => k.RelativePath, k => k.EndingType);

                // firstPlace.Value is non-zero because stats is non-empty. Example: 8 Posix and 6
                // Windows files give 0.75, above 0.7, so Posix is chosen; 10 Windows and 3 Posix
                // files give 0.3, so Windows stays.
                var percentageMisMatch = (double)secondPlace.Value / firstPlace.Value;
                if (percentageMisMatch > 0.7) {
                    bestGuess = LineEndingType.Posix;
                }
            }

            // Text files always carry a non-null encoding from GetInformationForBlob; those whose
            // EncodingName differs from UTF-8's are mapped to their web name.
            var encodingFilesToFix = stats.Where(x => x.TextEncoding.EncodingName != Encoding.UTF8.EncodingName).ToDictionary(k => k.RelativePath, k => k.TextEncodingAsString);
            // lineEndingFilesToFix is still null when there is no mismatch, and the constructor
            // turns it into an empty dictionary.
            return new HeuristicTreeInformation(null, false, Encoding.UTF8, bestGuess, hasMismatch, stats.Length, lineEndingFilesToFix, encodingFilesToFix);
        }

        /// <summary>
        /// A null or empty left side returns the right side unchanged, so top-level entries keep
        /// their bare names.
        /// </summary>
        static string CombinePath(string lhs, string rhs) {
            if (String.IsNullOrEmpty(lhs)) {
                return rhs;
            }

            return Path.Combine(lhs, rhs);
        }
    }
}
