/*
 * Contract for checking, extracting and locating the git-lfs package.
 */
using GitHub.IO;
using System;

namespace GitHub.PortableGit.Helpers
{
    public interface IGitLfsManager
    {
        bool IsExtracted();

        IObservable<ProgressResult> ExtractGitLfsIfNeeded();

        string GetGitLfsDestinationDirectory();
    }
}
