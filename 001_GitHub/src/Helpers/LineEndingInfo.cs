/*
 * Counts CRLF, lone LF and lone CR in a string. It reports the most frequent kind, or Unsure when
 * none occur, and sets NeedsRepair when more than one kind appears.
 */
namespace GitHub.Helpers {
    using System.Collections.Generic;
    using System.Linq;

    public class LineEndingInfo {
        public LineEndingType HeuristicType { get; private set; }

        public bool NeedsRepair { get; private set; }

        public static LineEndingInfo GuessLineEndingTypeForBuffer(string text) {
            var counts = new Dictionary<LineEndingType, int> {
                { LineEndingType.Windows, 0 },
                { LineEndingType.Posix, 0 },
                { LineEndingType.MacOS9, 0 }
            };

            for (var i = 0; i < text.Length; i++) {
                // CRLF is checked first and the index skips the LF, so the pair counts once as
                // Windows rather than also as Posix and MacOS9.
                if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n') {
                    counts[LineEndingType.Windows]++;
                    i++;
                } else if (text[i] == '\n') {
                    counts[LineEndingType.Posix]++;
                } else if (text[i] == '\r') {
                    counts[LineEndingType.MacOS9]++;
                }
            }

            // Example: "one\ntwo\nthree\r\n" gives Posix 2 and Windows 1, so Posix with
            // NeedsRepair true.
            var found = counts.Where(x => x.Value > 0).OrderByDescending(x => x.Value).ToList();
            return new LineEndingInfo {
                HeuristicType = found.Count == 0 ? LineEndingType.Unsure : found[0].Key,
                NeedsRepair = found.Count > 1
            };
        }
    }
}
