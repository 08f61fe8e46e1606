/*
 * Line-ending kinds, with Unsure for text that has no line break.
 */
namespace GitHub.Helpers {
    public enum LineEndingType {
        MacOS9,
        Posix,
        Windows,
        Unsure
    }
}
