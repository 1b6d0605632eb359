/*
 * Pairs an assembly version string with an integer format version, marked for serialization.
 */
using System;

namespace BrareRio
{
    [Serializable]
    struct VersionInfo
    {
        public string AssemblyVersionString;
        public int FormatVersion;
    }
}
