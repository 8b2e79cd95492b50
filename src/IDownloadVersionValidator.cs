/*
 * Contract that accepts or rejects the version a download requires.
 */
using System;

namespace Downloads
{
    public interface IDownloadVersionValidator
    {
        bool ValidateVersion(Version downloadRequiredVersion);
    }
}
