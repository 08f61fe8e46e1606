/*
 * Holds the include, hide and glob filters and the commit count for a commit query; the count
 * defaults to 25.
 */
namespace GitHub.RepositoryConnections {
    public class CommitQuery {
        public CommitQuery() {
            NumberOfCommits = 25;
        }

        public object Include { get; set; }

        public string IncludeGlob { get; set; }

        public string Hide { get; set; }

        public string HideGlob { get; set; }

        public int NumberOfCommits { get; set; }
    }

}
