/*
 * Holds an SSH key's data and name as values settable only inside the class; the constructor
 * rejects a null for either through Ensure.
 */
namespace GitHub.Api {
    using GitHub.Helpers;

    public class SSHKeyInfo {
        public SSHKeyInfo(string data, string name) {
            Ensure.ArgumentNotNull(data, "data");
            Ensure.ArgumentNotNull(name, "name");
            Data = data;
            Name = name;
        }

        public string Data {
            get;
            private set;
        }

        public string Name {
            get;
            private set;
        }
    }
}
