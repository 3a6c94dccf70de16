// Stand-in for IOMemory and IOTime of the maker's IOSystem library (not available), written from
// their callers in src/: the machine's memory figures (Linux: /proc/meminfo) and a millisecond clock.
using System;
using System.Diagnostics;
using System.IO;

namespace IOSystem
{
    public static class IOMemory
    {
        /// <summary>RAM total (MemTotal), in bytes.</summary>
        public static long TotalPhyscialMemory { get { return GetValue("MemTotal:"); } }

        /// <summary>RAM available to programs (MemAvailable), in bytes.</summary>
        public static long AvailPhyscialMemory { get { return GetValue("MemAvailable:"); } }

        /// <summary>RAM not used at all (MemFree), in bytes.</summary>
        public static long UnusedPhyscialMemory { get { return GetValue("MemFree:"); } }

        /// <summary>True when Size bytes fit into the available RAM.</summary>
        public static bool IsMemoryAvailable(ulong Size)
        {
            return Size <= (ulong)AvailPhyscialMemory;
        }

        private static long GetValue(string Name)
        {
            foreach (string Line in File.ReadLines("/proc/meminfo"))
            {
                if (Line.StartsWith(Name))
                {
                    return long.Parse(Line.Substring(Name.Length).Trim().Split(' ')[0]) * 1024;
                }
            }
            return 0;
        }
    }

    public static class IOTime
    {
        private static readonly Stopwatch MyWatch = Stopwatch.StartNew();

        /// <summary>Monotonic milliseconds since the program started.</summary>
        public static long MilliTicks { get { return MyWatch.ElapsedMilliseconds; } }
    }
}
