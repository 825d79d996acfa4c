// Stand-in for Alphaleonis.Win32.Vss.OperatingSystemInfo: only OSVersionName, the name of the running OS.
using System;

namespace Alphaleonis.Win32.Vss
{
    public static class OperatingSystemInfo
    {
        public static string OSVersionName
        {
            get { return Environment.OSVersion.VersionString; }
        }
    }
}
