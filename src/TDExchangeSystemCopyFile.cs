/*
 * Copies a single entry of the copy tree, for example one that clashed during a directory copy.
 * For an ordinary file, Begin does all the work: it creates the file at once and returns false.
 * For any other item type, Begin checks free memory, finds the destination folder, creates the
 * memory-backed file and opens the source stream from the data object. While that stream is open,
 * Next reports the full item size and each Working call copies one 64 KiB chunk until the stream
 * ends or fails.
 */
using System;
using TDDrawUser;
using IOSystem;

namespace TDFileProtected
{
    public class TDExchangeSystemCopyFile : ITDExchangeSystem
    {
         public TDExchangeUpdate Message { get; set; }

         TDProtectedWindow MyWindow;

         TDExchangeSystemCopyItem MyCopyItem;
         IOFileProtectedItem MyItem;
               
         /// <summary>
         /// Bytes copied so far by Working, starting at zero for this item.
         /// </summary>
         Int64 MySize;

         /// <summary>
         /// Set by SetMemoryStream and cleared when streaming ends; Next and Working act only while
         /// it is non-null.
         /// </summary>
         IOFileMemory MyMemory;
         IntPtr MyStream;
         UInt64 MyPosition;
         String MySourcePath;
         String MyDestPath;

         System.Runtime.InteropServices.ComTypes.IDataObject MyDataObject;
         System.Runtime.InteropServices.ComTypes.FORMATETC MyFormat;
         String[] MyLanguage;

         public TDExchangeSystemCopyFile(TDExchangeSystemCopyItem CopyItem, System.Runtime.InteropServices.ComTypes.IDataObject DataObject, System.Runtime.InteropServices.ComTypes.FORMATETC Format, TDProtectedWindow Window)
         {
             MyCopyItem   = CopyItem;
             MyItem       = CopyItem.Item;
             MyDataObject = DataObject;
             // FORMATETC is a struct, so this is a copy, and its lindex is changed only when the
             // stream is requested.
             MyFormat     = Format;
             MyWindow     = Window;
             MyLanguage   = TDProtectedLanguage.ExchangeWindowText;
         }

         /// <summary>
         /// Fetches the item's stream with its FormatIndex as lindex and arms Working. Returns
         /// false if the memory block is missing or empty, or if GetData throws.
         /// </summary>
         private Boolean SetMemoryStream(IOFileMemory Memory)
         {
             if (Memory == null || !Memory.HasMemory)return false;

             System.Runtime.InteropServices.ComTypes.STGMEDIUM Medium = new System.Runtime.InteropServices.ComTypes.STGMEDIUM();
             MyFormat.lindex                                          = MyCopyItem.FormatIndex;
             try
             {
                 IODragDrop.GetData(MyDataObject, ref MyFormat, out Medium);
             }
             catch(Exception) { return false; }

             MyPosition = 0;
             MyMemory   = Memory;
             MyStream   = Medium.unionmember;
             return true;
         }
         /// <summary>
         /// Formats the size shown in the not-enough-memory message; for example, 2621440 bytes
         /// give "2.5 MB".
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
         /// Unlike the directory copy, a path without a parent is refused, so the entry can only be
         /// placed inside an existing directory.
         /// </summary>
         public Boolean CanChanged(String Path)
         {
             if (MyWindow.Exists(Path)) return false;

             String ParentPath = IODirectory.GetDirectoryName(Path);
             if (ParentPath == String.Empty) return false;

             if (MyWindow.IsDirectory(ParentPath)) return true;
             return false;
         }
         public Boolean Begin(Boolean CombineDirectory, Boolean OverrideFile, Boolean MaxFreeSize, TDExchangeItem Item)
         {
             // Item.Destination is split into the parent folder path and the new name.
             String DestPath = IODirectory.GetDirectoryName(Item.Destination);
             String Name     = IOFile.GetFileName(Item.Destination);

             // An ordinary file is created in one step, so Begin returns false even on success and
             // leaves nothing for Next or Working; on a clash, Item carries the error.
             if (MyItem.Type == IOFileProtectedItemType.File)
             {
                 switch (MyWindow.CreateFile(OverrideFile, Name, MyItem.Path, DestPath, MyItem.Size))
                 {
                     case TDExchangeSystemResult.ExitsAsFolder: Item.Error = IOSystemErrorType.FileNotCreated; Item.Message = MyLanguage[31]; break;
                     case TDExchangeSystemResult.ExitsAsFile:   Item.Error = IOSystemErrorType.FileNotCreated; Item.Message = MyLanguage[29]; break;
                 }
                 return false;
             }
             else
             {
                 // Every other item type is handled as memory-backed and must fit in free memory
                 // before anything is created.
                 if (!IOMemory.IsMemoryAvailable((UInt64)MyItem.Size))
                 {
                     Item.Error   = IOSystemErrorType.FileNotCreated;
                     Item.Message = MyLanguage[34] +  GetFileSize(MyItem.Size) + ".";
                     return false;
                 }

                 // CreateFileMemory needs the destination folder row; a parent path with no
                 // protected item fails with language entry 32.
                 TDProtectedFolderRow Row = (TDProtectedFolderRow)MyWindow.GetProtectedItem(DestPath);
                 if (Row == null)
                 {
                     Item.Error     = IOSystemErrorType.FileNotCreated;
                     Item.Message   = TDProtectedLanguage.ExchangeWindowText[32];
                     return false;
                 }

                 TDProtectedFileRow File;
                 switch (MyWindow.CreateFileMemory(OverrideFile, Name, DestPath, MyItem.Size, Row, out File))
                 {
                     case TDExchangeSystemResult.Nothing:
                         // The paths are kept for the error that Working builds if a chunk copy
                         // fails.
                         MySourcePath = Item.Source;
                         MyDestPath   = Item.Destination;
                         if (SetMemoryStream(File.Memory)) return true;
                         Item.Error = IOSystemErrorType.FileNotCreated; Item.Message = MyLanguage[35]; break;

                     case TDExchangeSystemResult.ExitsAsFolder: Item.Error = IOSystemErrorType.FileNotCreated; Item.Message = MyLanguage[31]; break;
                     case TDExchangeSystemResult.ExitsAsFile:   Item.Error = IOSystemErrorType.FileNotCreated; Item.Message = MyLanguage[29]; break;
                 }
                 return false;
            }
         }
         /// <summary>
         /// Returns true with the full item size whenever a stream is open, including on repeated
         /// calls; after a plain file or a failure it returns false at once.
         /// </summary>
         public Boolean Next()
         {
             Message = null;
             if (MyMemory == null) return false;

             Message = new TDExchangeUpdateSize(true, MyItem.Size);
             return true;
         }
         /// <summary>
         /// Copies the next chunk of at most 65536 bytes from the stream into the memory block and
         /// reports the running total. It returns false at the end of the data or after a failed
         /// copy, and both cases clear MyMemory.
         /// </summary>
         public Boolean Working()
         {
             Message = null;
             if (MyMemory != null)
             {
                 if (MyPosition == MyMemory.ULargeSize)
                 {
                     MyMemory = null;
                     return false;
                 }

                 UInt32 Length  = 65536;
                 if (MyPosition + Length > MyMemory.ULargeSize)Length = (UInt32)(MyMemory.ULargeSize - MyPosition);
                 if (Length == 0)
                 {
                     MyMemory = null;
                     return false;
                 }

                 if (!IODragDrop.CopyStreamToMemory(MyStream, MyMemory, MyPosition, Length))
                 {
                     Message  = new TDExchangeUpdateItem(new TDExchangeItem(false, false, false,new IOSystemError(true, IOSystemErrorType.FileNotCreated, IOSystemAction.CopyFolder, MyItem.Name, MySourcePath, MyDestPath), MyLanguage[35], new TDExchangeSystemError()));
                     MyMemory = null;
                     return false;
                 }
                 MySize      += Length;
                 MyPosition  += Length;
                 Message      = new TDExchangeUpdateSize(false, MySize);
                 return true;
            }
            return false;
         }
    }
}
