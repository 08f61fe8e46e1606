/*
 * Contract with a single parameterless Cleanup operation.
 */
namespace GitHub.IO {
    public interface ICleanupService {
        void Cleanup();
    }
}
