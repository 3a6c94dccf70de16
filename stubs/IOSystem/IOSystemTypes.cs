// Stand-in for the maker's IOSystem library (not available): the enums and small types that the
// callers in src/ name, written from those callers.
using System;

namespace IOSystem
{
    /// <summary>Result of the archive calls. Success and "not found" have several names in the callers.</summary>
    public enum IOFileProtectedError
    {
        None = 0, Nothing = 0, OK = 0, Success = 0,
        Exit = 1,
        NotFound = 2, NoFile = 2,
        NotVaild = 3,
        NoData = 4,
        NoAccess = 5,
        ErrorValuesNoCompareWithFile = 6,
        ProtectedNoFileHandle = 7,
        ProtectedNoHeaderMemory = 8,
        FileNoCreate = 9,
        FileNoWrite = 10, ErrorWriteFile = 10,
        Error = 11
    }

    /// <summary>What a disk path is. "Directory" is Folder in one caller and Directory in another.</summary>
    public enum IOSystemType
    {
        None = 0,
        Volume = 1,
        Folder = 2, Directory = 2,
        File = 3,
        FileFound = 4,
        FileNew = 5
    }

    public enum IOSystemAction
    {
        CalcSize = 0,
        Create = 1,
        CopyFolder = 2,
        Shredder = 3
    }

    public enum IOSystemErrorType
    {
        None = 0,
        Error = 1,
        FileExists = 2,
        FolderExists = 3,
        FileNotCreated = 4,
        FileIsReadOnly = 5,
        AccessDenied = 6,
        NoAccessable = 7,
        Fatal = 8
    }

    /// <summary>An error or name conflict found while an exchange walks its items.</summary>
    public class IOSystemError
    {
        public bool IsDirectory { get; private set; }
        public IOSystemErrorType ErrorType { get; private set; }
        public IOSystemAction Action { get; private set; }
        public string Name { get; private set; }
        public string Source { get; private set; }
        public string Destination { get; private set; }

        public IOSystemError(bool IsDirectory, IOSystemErrorType ErrorType, IOSystemAction Action, string Name, string Source, string Destination)
        {
            this.IsDirectory = IsDirectory;
            this.ErrorType = ErrorType;
            this.Action = Action;
            this.Name = Name;
            this.Source = Source;
            this.Destination = Destination;
        }
    }

    /// <summary>Kinds of IOFileProtectedItem.Type (an int, since callers use both forms).</summary>
    public static class IOFileProtectedItemType
    {
        public const int Directory = 0;
        public const int File = 1;
        public const int Memory = 2;
    }

    [Flags]
    public enum IODragFileDescriptorFlag
    {
        None = 0,
        ATTRIBUTES = 0x4,
        FILESIZE = 0x40
    }

    public enum IODragDropKey
    {
        None = 0,
        Copy = 1,
        Move = 2
    }

    [Flags]
    public enum IODragDropEffect
    {
        None = 0,
        Copy = 1,
        Move = 2
    }
}
