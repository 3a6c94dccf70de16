// Stand-in for IOFile, IODirectory, IOVolume and IOFind of the maker's IOSystem library (not
// available), written from their callers in src/. Archive paths use '\' (IODirectory.DirectorySeparator);
// the name functions split on both '\' and '/', so they serve archive paths and Linux disk paths.
using System;
using System.Collections.Generic;
using System.IO;

namespace IOSystem
{
    public static class IOFile
    {
        internal static readonly char[] Separators = { '\\', '/' };

        /// <summary>Longest file name allowed.</summary>
        public static int MaxFileLength { get { return 255; } }

        public static bool Exists(string Path)
        {
            return File.Exists(Path);
        }

        public static long GetFileSize(string Path)
        {
            return new FileInfo(Path).Length;
        }

        /// <summary>Last component of an archive or disk path.</summary>
        public static string GetFileName(string Path)
        {
            return Path.Substring(Path.LastIndexOfAny(Separators) + 1);
        }

        public static string GetNameWithoutExtension(string Path)
        {
            string Name = GetFileName(Path);
            int Index = Name.LastIndexOf('.');
            return Index < 0 ? Name : Name.Substring(0, Index);
        }

        /// <summary>".ext" with the dot, or "".</summary>
        public static string GetExtension(string Path)
        {
            string Name = GetFileName(Path);
            int Index = Name.LastIndexOf('.');
            return Index < 0 ? "" : Name.Substring(Index);
        }

        public static string GetFileNameExtension(string Path)
        {
            return GetExtension(Path);
        }
    }

    public static class IODirectory
    {
        /// <summary>Separator of archive-internal paths.</summary>
        public const string DirectorySeparator = "\\";

        public static bool Exists(string Path)
        {
            return Directory.Exists(Path);
        }

        /// <summary>Folder for a directory (on Linux "/" and mount points too), File for a file, else None.</summary>
        public static IOSystemType GetSystemType(string Path)
        {
            if (Directory.Exists(Path))
            {
                return IOSystemType.Folder;
            }
            return File.Exists(Path) ? IOSystemType.File : IOSystemType.None;
        }

        /// <summary>Last component of a folder path; a trailing separator is ignored.</summary>
        public static string GetName(string Path)
        {
            string Name = IOFile.GetFileName(Path.TrimEnd(IOFile.Separators));
            return Name.Length == 0 ? Path : Name;
        }

        /// <summary>Parent path; "" for a one-level name.</summary>
        public static string GetDirectoryName(string Path)
        {
            int Index = Path.LastIndexOfAny(IOFile.Separators);
            return Index < 0 ? "" : Path.Substring(0, Index == 0 ? 1 : Index);
        }
    }

    public static class IOVolume
    {
        /// <summary>The last write of an archive or disk file failed because the disk was full.</summary>
        public static bool IsLastErrorDiskFull { get; private set; }

        /// <summary>Display name of a volume root (GetSystemType never reports volumes on Linux).</summary>
        public static string GetName(string Path)
        {
            return Path;
        }

        /// <summary>Remembers whether a write error was a full disk (ERROR_DISK_FULL, ERROR_HANDLE_DISK_FULL; Mono maps ENOSPC to them).</summary>
        internal static void SetLastError(Exception Error)
        {
            int Code = Error.HResult & 0xFFFF;
            IsLastErrorDiskFull = Code == 112 || Code == 39;
        }
    }

    /// <summary>Walks the entries of one disk folder (not recursive); symbolic links to folders are left out.</summary>
    public class IOFind
    {
        private IEnumerator<FileSystemInfo> MyEnumerator;
        private string MyPath;

        public IOFind(bool Recursive, string Path)
        {
            MyPath = Path;
        }

        public bool IsDirectory { get; private set; }
        public string Name { get; private set; }
        public string Path { get; private set; }
        public long Size { get; private set; }

        /// <summary>Moves to the next entry; false at the end.</summary>
        public bool Next()
        {
            try
            {
                MyEnumerator = MyEnumerator ?? new DirectoryInfo(MyPath).EnumerateFileSystemInfos().GetEnumerator();
                while (MyEnumerator.MoveNext())
                {
                    FileSystemInfo Item = MyEnumerator.Current;
                    IsDirectory = (Item.Attributes & FileAttributes.Directory) != 0;
                    if (IsDirectory && (Item.Attributes & FileAttributes.ReparsePoint) != 0)
                    {
                        continue;
                    }
                    Name = Item.Name;
                    Path = Item.FullName;
                    Size = IsDirectory ? 0 : ((FileInfo)Item).Length;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public void Release()
        {
            if (MyEnumerator != null)
            {
                MyEnumerator.Dispose();
                MyEnumerator = null;
            }
        }
    }
}
