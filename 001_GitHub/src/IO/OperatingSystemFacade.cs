/*
 * MEF-exported IOperatingSystem whose environment reads System.Environment directly on every
 * property access, without caching.
 */
namespace GitHub.IO {
    using System.ComponentModel.Composition;

    [Export(typeof(IOperatingSystem))]
    public class OperatingSystemFacade : IOperatingSystem {
        public IEnvironment Environment { get; } = new EnvironmentFacade();
    }

    public class EnvironmentFacade : IEnvironment {
        public bool Is64BitOperatingSystem {
            get { return System.Environment.Is64BitOperatingSystem; }
        }
    }
}
