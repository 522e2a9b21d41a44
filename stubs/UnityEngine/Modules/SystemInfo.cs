// Stand-in for UnityEngine.SystemInfo: what .NET can tell of this machine, no graphics device; not Unity's code.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();

        public static string processorType =>
            Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER")
            ?? (File.Exists("/proc/cpuinfo") ? File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"))?.Split(':', 2)[1].Trim() : null)
            ?? RuntimeInformation.ProcessArchitecture.ToString();

        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        public static string graphicsDeviceName => "Stand-in (no graphics device)";
    }
}
