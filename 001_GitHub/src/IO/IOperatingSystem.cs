/*
 * Abstraction exposing whether the operating system is 64-bit.
 */
namespace GitHub.IO {
    public interface IOperatingSystem {
        IEnvironment Environment { get; }
    }

    public interface IEnvironment {
        bool Is64BitOperatingSystem { get; }
    }
}
