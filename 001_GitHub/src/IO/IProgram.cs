/*
 * Abstraction for the directory the running program's binaries live in.
 */
namespace GitHub.IO {
    public interface IProgram {
        string ExecutingAssemblyDirectory { get; }
    }
}
