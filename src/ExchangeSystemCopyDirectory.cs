/*
 * Copies a directory tree out of a COM data object into the protected window's folders, one entry
 * per step. TDExchangeSystemCopyItem mirrors the tree: each node holds the source item and its
 * index in the file contents format, and directory nodes also hold their children.
 * TDExchangeSystemCopyDirectory walks that tree breadth first. Begin creates the top folder and
 * checks free memory, each Next picks the next entry, and Working creates that entry, queuing
 * subdirectories and streaming memory items in 64 KiB chunks over repeated calls. Clashes are
 * reported through Message, together with a follow-up exchange object that covers just the failing
 * entry.
 */
using System;
using System.Collections.Generic;
using TDDrawUser;
using IOSystem;

namespace TDFileProtected
{
    /// <summary>
    /// One node of the copy tree. ItemList is created only for Directory items and stays null for
    /// files and memory items, so GetMemorySize and the walk in Next must only be given directory
    /// nodes.
    /// </summary>
    public class TDExchangeSystemCopyItem
    {
        /// <summary>
        /// SourcePath, DestPath and Folder stay null until the node becomes a parent. Begin fills
        /// them for the root and Working fills them for each subdirectory; Next and Working then
        /// build child paths from them.
        /// </summary>
        public String SourcePath       { get; set; }
        public String DestPath         { get; set; }
        /// <summary>
        /// Sent as FORMATETC.lindex when this item's stream is requested from the data object.
        /// </summary>
        public Int32 FormatIndex       { get; set; }
        public TDProtectedFolderRow Folder { get; set; }

        public IOFileProtectedItem Item { get; set; }
        public List<TDExchangeSystemCopyItem> ItemList { get; set; }
        public TDExchangeSystemCopyItem(IOFileProtectedItem Item, Int32 FormatIndex)
        {
            this.Item = Item;
            this.FormatIndex = FormatIndex;
            if (Item.Type == IOFileProtectedItemType.Directory)
            {
                ItemList = new List<TDExchangeSystemCopyItem>();
            }
        }
    }
    public class TDExchangeSystemCopyDirectory : ITDExchangeSystem
    {
         public TDExchangeUpdate Message { get; set; }

         /// <summary>
         /// Taken from Begin and passed to every file creation in Working.
         /// </summary>
         Boolean MyOverrideFile;
         TDProtectedWindow MyWindow;

         /// <summary>
         /// Subdirectory nodes queued by Working. Next takes them in order through MyParentIndex
         /// once the current parent's children are done, which makes the walk breadth first.
         /// </summary>
         List<TDExchangeSystemCopyItem> MyParentList;
         /// <summary>
         /// The node whose children are being handed out, starting at the root; MyItemIndex is the
         /// position of the next child.
         /// </summary>
         TDExchangeSystemCopyItem MyParentItem;
         TDExchangeSystemCopyItem MyCopyItem;
         IOFileProtectedItem MyItem;

         Int32 MyItemIndex;
         Int32 MyParentIndex;
         /// <summary>
         /// Bytes counted for progress across the whole walk.
         /// </summary>
         Int64 MySize;

         /// <summary>
         /// Non-null only while a memory item is being streamed; Working uses it to choose between
         /// copying a chunk and handling the current entry.
         /// </summary>
         IOFileMemory MyMemory;
         IntPtr MyStream;
         /// <summary>
         /// Byte offset of the next chunk inside MyMemory.
         /// </summary>
         UInt64 MyPosition;

         System.Runtime.InteropServices.ComTypes.IDataObject MyDataObject;
         System.Runtime.InteropServices.ComTypes.FORMATETC MyFormat;
         Int16 MyFileContentsFormatID;
         String[] MyLanguage;

         public TDExchangeSystemCopyDirectory(TDExchangeSystemCopyItem Item, System.Runtime.InteropServices.ComTypes.IDataObject DataObject, Int16 FileContentsFormatID, TDProtectedWindow Window)
         {
             MyWindow = Window;
             MyDataObject             = DataObject;
             MyParentItem             = Item;
             MyFileContentsFormatID   = FileContentsFormatID;

             // The format is fixed here to the file contents format delivered as an IStream; only
             // lindex changes per item.
             MyFormat.cfFormat        = FileContentsFormatID;
             MyFormat.dwAspect        = System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT;
             MyFormat.tymed           = System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTREAM;
             MyParentList             = new List<TDExchangeSystemCopyItem>();
             MyLanguage               = TDProtectedLanguage.ExchangeWindowText;
         }
         /// <summary>
         /// Requests the current item's stream from the data object and arms Working to copy it
         /// into Memory. A missing or empty memory block, or a GetData call that throws, returns
         /// false and leaves the streaming fields as they were.
         /// </summary>
         private Boolean SetMemoryStream(IOFileMemory Memory)
         {
             if (Memory == null || !Memory.HasMemory)return false;

             System.Runtime.InteropServices.ComTypes.STGMEDIUM Medium = new System.Runtime.InteropServices.ComTypes.STGMEDIUM();
             // lindex selects which entry of the multi-file data the stream belongs to.
             MyFormat.lindex                                          = MyCopyItem.FormatIndex;
             try
             {
                 IODragDrop.GetData(MyDataObject, ref MyFormat, out Medium);
             }
             catch(Exception) { return false; }

             MyPosition = 0;
             MyMemory   = Memory;
             // With TYMED_ISTREAM the union member holds the IStream pointer.
             MyStream   = Medium.unionmember;
             return true;
         }
         /// <summary>
         /// Formats a byte count for messages: plain bytes below 1024, KB below 1048576, otherwise
         /// MB, each with one decimal place; for example, 1536 gives "1.5 KB" and 3145728 gives
         /// "3.0 MB".
         /// </summary>
         private String GetFileSize(Int64 ByteSize)
         {
             if (ByteSize < 1024)
             {
                 if (ByteSize == 0) return "0 Byte";
                 return ByteSize + " Bytes";
             }
             if (ByteSize < 1048576) return (((Double)ByteSize) / 1024.0).ToString("#,#.0") + " KB";
             return (((Double)ByteSize) / 1048576.0).ToString("#,#.0") + " MB";
         }
         /// <summary>
         /// Sums the sizes of all items below ParentItem, recursing into directories, and returns
         /// the total. Memory items are also added to MemorySize, because only they need free
         /// memory. Directory nodes add nothing themselves. Example: a root with a 10-byte file and
         /// a subdirectory holding a 20-byte memory item returns 30 and adds 20 to MemorySize.
         /// </summary>
         private Int64 GetMemorySize(TDExchangeSystemCopyItem ParentItem, ref Int64 MemorySize)
         {
             Int64 Size = 0;
             IOFileProtectedItem Item;

             foreach(TDExchangeSystemCopyItem Parent in ParentItem.ItemList)
             {
                 Item = Parent.Item;
                 switch (Item.Type)
                 {
                     case IOFileProtectedItemType.Directory: Size += GetMemorySize(Parent, ref MemorySize); break;
                     case IOFileProtectedItemType.File:      Size += Item.Size;                             break;
                     case IOFileProtectedItemType.Memory:    Size += Item.Size; MemorySize += Item.Size;    break;
                }
             }
             return Size;
         }

         /// <summary>
         /// A path is accepted only if nothing exists there yet and its parent is either empty,
         /// meaning the top level, or an existing directory.
         /// </summary>
         public Boolean CanChanged(String Path)
         {
             if (MyWindow.Exists(Path)) return false;

             String ParentPath = IODirectory.GetDirectoryName(Path);
             if (ParentPath == String.Empty) return true;

             if (MyWindow.IsDirectory(ParentPath)) return true;
             return false;
         }
         /// <summary>
         /// Creates the destination folder from the name and parent path of Item.Destination; a
         /// clash with a folder or a file fails with an error on Item. On success it checks that
         /// all memory items fit in free memory, publishes the total size for progress, and primes
         /// the root node so Next can start.
         /// </summary>
         public Boolean Begin(Boolean CombineDirectory, Boolean OverrideFile, Boolean MaxFreeSize, TDExchangeItem Item)
         {
             TDProtectedFolderRow Row;
             switch (MyWindow.CreateDirectory(CombineDirectory, IODirectory.GetName(Item.Destination), IODirectory.GetDirectoryName(Item.Destination), out Row))
             {
                 case TDExchangeSystemResult.ExitsAsFolder: Item.Error = IOSystemErrorType.FolderExists;   Item.Message = MyLanguage[27]; return false;
                 case TDExchangeSystemResult.ExitsAsFile:   Item.Error = IOSystemErrorType.FileNotCreated; Item.Message = MyLanguage[30]; return false;
                 default:
                     MyOverrideFile = OverrideFile;
                     Int64 MemorySize  = 0;
                     // Size becomes the progress total; only MemorySize is checked against free
                     // memory, and only when the tree holds memory items.
                     Int64 Size        = GetMemorySize(MyParentItem, ref MemorySize);

                     if (MemorySize > 0 && !IOMemory.IsMemoryAvailable((UInt64)MemorySize))
                     {
                         Item.Error   = IOSystemErrorType.FileNotCreated;
                         Item.Message = MyLanguage[33] + GetFileSize(MemorySize) + ".";
                         return false;
                     }
                     Message = new TDExchangeUpdateInfoMaxSize(IOSystemAction.CopyFolder, Item.Source, Size);

                     MyParentItem.SourcePath = Item.Source;
                     MyParentItem.DestPath   = Item.Destination;
                     MyParentItem.Folder     = Row;
                 return true;
             }
         }
         /// <summary>
         /// Hands out the next entry and returns true, or returns false once the root's children
         /// and every queued subdirectory are used up. When the current parent runs out, the loop
         /// switches to the next queued node and tries again, so empty subdirectories are passed
         /// over. Example: the root holds directory A and file f. Next gives A, Working queues A,
         /// Next gives f, and the third call switches to A and gives its first child, or returns
         /// false if A is empty.
         /// </summary>
         public Boolean Next()
         {
             Message = null;
             while (true)
             {
                 if (MyItemIndex < MyParentItem.ItemList.Count)
                 {
                     MyCopyItem    = MyParentItem.ItemList[MyItemIndex];
                     MyItem        = MyCopyItem.Item;
                     MyItemIndex++;

                     // Reports the entry's source path together with the bytes counted so far.
                     Message       = new TDExchangeUpdateInfoSize(IOSystemAction.CopyFolder, MyParentItem.SourcePath + IODirectory.DirectorySeparator + MyItem.Name, MySize);
                     return true;
                 }
                 // MyParentList grows during Working, so its count is read afresh on each pass of
                 // the loop.
                 if (MyParentIndex == MyParentList.Count) return false;

                 MyParentItem  = MyParentList[MyParentIndex];
                 MyParentIndex++;
                 MyItemIndex   = 0;
             }
         }
         /// <summary>
         /// Does the work for the entry chosen by Next. While a stream is armed, each call copies
         /// one chunk and returns true, and it returns false once the stream ends or fails.
         /// Otherwise it creates the entry: directories are queued for Next, files are created
         /// directly, and a memory item whose stream opens returns true so the following calls copy
         /// it. Every other path returns false.
         /// </summary>
         public Boolean Working()
         {
             Message = null;

             if (MyMemory != null)
             {
                 // A position equal to the size means the last chunk has been copied; clearing
                 // MyMemory ends streaming for this item.
                 if (MyPosition == MyMemory.ULargeSize)
                 {
                     MyMemory = null;
                     return false;
                 }

                 // Chunks are 65536 bytes, with the last one cut to what remains. For a
                 // 100000-byte item, the calls copy 65536 and then 34464 bytes, and the third call
                 // finds the end and returns false.
                 UInt32 Length  = 65536;
                 if (MyPosition + Length > MyMemory.ULargeSize)Length = (UInt32)(MyMemory.ULargeSize - MyPosition);
                 if (Length == 0)
                 {
                     MyMemory = null;
                     return false;
                 }

                 // A failed chunk is reported with a TDExchangeSystemError rather than a copy
                 // object, and streaming of this item stops.
                 if (!IODragDrop.CopyStreamToMemory(MyStream, MyMemory, MyPosition, Length))
                 {
                     Message  = new TDExchangeUpdateItem(new TDExchangeItem(false, false, false, new IOSystemError(true, IOSystemErrorType.FileNotCreated, IOSystemAction.CopyFolder, MyItem.Name, MyParentItem.SourcePath + IODirectory.DirectorySeparator + MyItem.Name, MyParentItem.DestPath + IODirectory.DirectorySeparator + MyItem.Name), MyLanguage[35], new TDExchangeSystemError()));
                     MyMemory = null;
                     return false;
                 }
                 MySize      += Length;
                 MyPosition  += Length;
                 Message      = new TDExchangeUpdateSize(false, MySize);
                 return true;
             }

             String Name       = MyItem.Name;
             String SourcePath = MyParentItem.SourcePath + IODirectory.DirectorySeparator + Name;
             String DestPath   = MyParentItem.DestPath   + IODirectory.DirectorySeparator + Name;
             TDProtectedFolderRow Folder;

             switch (MyItem.Type)
             {
                // The subdirectory is created inside the parent's folder row with CombineDirectory
                // set, so only an ExitsAsFile result is handled as a failure.
                case IOFileProtectedItemType.Directory:
                    Folder = null;
                    switch (MyWindow.CreateDirectory(true, Name, MyParentItem.Folder, out Folder))
                    {
                        // The follow-up object is a new directory copy rooted at this node, and
                        // the node is not queued, so its children are left out of the current
                        // walk.
                        case TDExchangeSystemResult.ExitsAsFile: Message = new TDExchangeUpdateItem(new TDExchangeItem(false, false, true, new IOSystemError(true, IOSystemErrorType.FileNotCreated, IOSystemAction.CopyFolder, Name, SourcePath, DestPath), MyLanguage[30], new TDExchangeSystemCopyDirectory(MyCopyItem, MyDataObject, MyFileContentsFormatID, MyWindow))); return false;
                        default:
                            // Storing the folder row and both paths lets this node act as a parent
                            // when Next reaches it.
                            MyCopyItem.Folder     = Folder;
                            MyCopyItem.SourcePath = SourcePath;
                            MyCopyItem.DestPath   = DestPath;
                            MyParentList.Add(MyCopyItem);
                        break;
                    }
                break;
                case IOFileProtectedItemType.File:
                    // A clash is reported with a single-item copy object. Either way the item's
                    // size is added afterwards, so progress still moves forward.
                    switch (MyWindow.CreateFile(MyOverrideFile, Name, MyItem.Path, MyParentItem.DestPath, MyItem.Size, MyParentItem.Folder))
                    {
                        case TDExchangeSystemResult.ExitsAsFolder: Message = new TDExchangeUpdateItem(new TDExchangeItem(true, false, true, new IOSystemError(false, IOSystemErrorType.FileIsReadOnly, IOSystemAction.CopyFolder, Name, MyItem.Path, DestPath), MyLanguage[31], new TDExchangeSystemCopyFile(MyCopyItem, MyDataObject, MyFormat, MyWindow))); break;
                        case TDExchangeSystemResult.ExitsAsFile:   Message = new TDExchangeUpdateItem(new TDExchangeItem(true, false, true, new IOSystemError(false, IOSystemErrorType.FileExists, IOSystemAction.CopyFolder, Name, MyItem.Path, DestPath), MyLanguage[29], new TDExchangeSystemCopyFile(MyCopyItem, MyDataObject, MyFormat, MyWindow))); break;
                    }
                    MySize += MyItem.Size;
                break;
                case IOFileProtectedItemType.Memory:

                    TDProtectedFileRow File;
                    switch (MyWindow.CreateFileMemory(MyOverrideFile, Name, MyParentItem.DestPath, MyItem.Size, MyParentItem.Folder, out File))
                    {
                        // Only a newly created row starts streaming. A true return makes the
                        // following Working calls copy the chunks; a stream that cannot be had is
                        // reported.
                        case TDExchangeSystemResult.Nothing:
                            if (SetMemoryStream(File.Memory)) return true;
                            Message = new TDExchangeUpdateItem(new TDExchangeItem(false, false, false, new IOSystemError(true, IOSystemErrorType.FileNotCreated, IOSystemAction.CopyFolder, Name, SourcePath, DestPath), MyLanguage[35], new TDExchangeSystemError())); break;
                        // The follow-up object receives MyFormat, and its own SetMemoryStream sets
                        // lindex from this node's FormatIndex. Memory items that clash add nothing
                        // to MySize.
                        case TDExchangeSystemResult.ExitsAsFolder: Message = new TDExchangeUpdateItem(new TDExchangeItem(true, false, true, new IOSystemError(false, IOSystemErrorType.FileIsReadOnly, IOSystemAction.CopyFolder, Name, SourcePath, DestPath), MyLanguage[31], new TDExchangeSystemCopyFile(MyCopyItem, MyDataObject, MyFormat, MyWindow))); break;
                        case TDExchangeSystemResult.ExitsAsFile:   Message = new TDExchangeUpdateItem(new TDExchangeItem(true, false, true, new IOSystemError(false, IOSystemErrorType.FileExists, IOSystemAction.CopyFolder, Name, SourcePath, DestPath), MyLanguage[29], new TDExchangeSystemCopyFile(MyCopyItem, MyDataObject, MyFormat, MyWindow))); break;
                    }
                break;             
              }
            return false;
         }
    }
}
