/*
 * Throws ArgumentNullException carrying the parameter name when a value is null.
 */
namespace GitHub.Helpers {
    using System;

    public static class Ensure {
        public static void ArgumentNotNull(object value, string name) {
            if (value == null) {
                throw new ArgumentNullException(name);
            }
        }
    }
}
