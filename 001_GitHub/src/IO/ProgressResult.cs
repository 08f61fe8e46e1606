/*
 * Holds an integer percentage that is set once at construction.
 */
namespace GitHub.IO {
    public class ProgressResult {
        public ProgressResult(int percentage) {
            Percentage = percentage;
        }

        public int Percentage { get; private set; }
    }
}
