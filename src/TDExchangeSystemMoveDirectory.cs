/*
 * Moves the contents of one protected folder into a newly created folder, one child per Working
 * call. Begin creates the target folder and pairs it with the source in a
 * TDExchangeSystemMoveItem. Next works through lists of children: first the source folder's
 * children, then those of each subfolder that Working queued, skipping empty ones. Working either
 * moves a file to the new parent or creates a matching subfolder and queues the pair. Clashes are
 * reported with a move object that covers just that entry.
 */
using System;
using System.Collections.Generic;
using TDDrawUser;
using IOSystem;

namespace TDFileProtected
{
    public class TDExchangeSystemMoveDirectory: ITDExchangeSystem
    {
        public TDExchangeUpdate Message { get; set; }

        bool MyOverrideFile;

        /// <summary>
        /// The source and target folder pair whose children are being moved.
        /// </summary>
        TDExchangeSystemMoveItem MyItem;
        /// <summary>
        /// Subfolder pairs queued by Working; MyIndex is the next one Next will load.
        /// </summary>
        List<TDExchangeSystemMoveItem> MyItemList;
        int MyIndex;
        /// <summary>
        /// Snapshot of the current folder's children, copied from its dictionary, with MyMoveIndex
        /// pointing at the next child to move.
        /// </summary>
        List<ITDProtectedItem> MyMoveList;
        int MyMoveIndex;
        TDProtectedWindow MyWindow;
        TDProtectedFolderRow MyFolderItem;
        String[] MyLanguage;

        public TDExchangeSystemMoveDirectory(TDProtectedFolderRow FolderItem, TDProtectedWindow Window)
        {
            MyWindow     = Window;
            MyFolderItem = FolderItem;
            MyItemList   = new List<TDExchangeSystemMoveItem>();
            MyMoveList   = new List<ITDProtectedItem>();
            MyLanguage   = TDProtectedLanguage.ExchangeWindowText;
        }
        public Boolean CanChanged(String Path)
        {
            if (MyWindow.Exists(Path)) return false;

            String ParentPath = IODirectory.GetDirectoryName(Path);
            if (ParentPath == String.Empty) return true;

            if (MyWindow.IsDirectory(ParentPath)) return true;
            return false;
        }
        /// <summary>
        /// Creates the target folder from Item.Destination; a clash with an existing folder or a
        /// file fails with an error on Item. On success it deselects the source folder and loads
        /// its direct children as the first move list.
        /// </summary>
        public Boolean Begin(Boolean CombineDirectory, Boolean OverrideFile, Boolean MaxFreeSize, TDExchangeItem Item)
        {
            TDProtectedFolderRow Row;
            TDExchangeSystemResult Result = MyWindow.CreateDirectory(CombineDirectory, IODirectory.GetName(Item.Destination), IODirectory.GetDirectoryName(Item.Destination), out Row);

            switch (Result)
            {
                case TDExchangeSystemResult.ExitsAsFolder: Item.Error = IOSystemErrorType.FolderExists;   Item.Message = MyLanguage[27]; return false;
                case TDExchangeSystemResult.ExitsAsFile:   Item.Error = IOSystemErrorType.FileNotCreated; Item.Message = MyLanguage[30]; return false;
                default:
                    MyFolderItem.Selected = false;
                    MyOverrideFile        = OverrideFile;
                    MyItem = new TDExchangeSystemMoveItem(MyFolderItem, Item.Source, Row, Item.Destination);
                    MyMoveList.AddRange(MyFolderItem.ItemDictionary.Values);
                return true;
            }
        }
        /// <summary>
        /// Returns true while the current move list still has a child for Working. When the list is
        /// used up, queued subfolder pairs are loaded in order, skipping any without children. Once
        /// none are left, MyMoveList is set to null and false is returned, so Next must not be
        /// called again after that.
        /// </summary>
        public Boolean Next()
        {
            Message = null;
            if (MyMoveList.Count == MyMoveIndex)
            {
                MyMoveIndex = 0;
                do
                {
                    if (MyItemList.Count == MyIndex)
                    {
                        MyMoveList = null;
                        return false;
                    }
                    MyItem = MyItemList[MyIndex];
                    MyIndex++;
                }
                while (MyItem.OldItem.ItemDictionary.Count == 0);

                // The list is refilled from the dictionary, so Working steps through a copy and
                // not the dictionary itself.
                MyMoveList.Clear();
                MyMoveList.AddRange(MyItem.OldItem.ItemDictionary.Values);
                Message = new TDExchangeUpdateInfo(IOSystemAction.CopyFolder, MyItem.SourcePath);
            }
            return true;
        }
        /// <summary>
        /// Moves the child at MyMoveIndex and always returns false, so each true from Next covers
        /// exactly one Working call.
        /// </summary>
        public Boolean Working()
        {
            Message = null;
            ITDProtectedItem Item = MyMoveList[MyMoveIndex];
            MyMoveIndex++;

            if (Item.IsFile)
            {
                TDProtectedFileRow Row = (TDProtectedFileRow)Item;
                String Name = Row.Name;

                // The file row moves from the old parent folder to the new one; a clash is
                // reported with a single-file move object for that row.
                TDExchangeSystemResult Result = MyWindow.MoveFile(MyOverrideFile, Row, Name, MyItem.SourcePath, MyItem.DestPath, MyItem.OldItem, MyItem.NewItem);
                switch (Result)
                {
                    case TDExchangeSystemResult.ExitsAsFile:   Message = new TDExchangeUpdateItem(new TDExchangeItem(true, false, true, new IOSystemError(false, IOSystemErrorType.FileExists, IOSystemAction.CopyFolder, Name, MyItem.SourcePath + IODirectory.DirectorySeparator + Name, MyItem.DestPath + IODirectory.DirectorySeparator + Name), MyLanguage[29], new TDExchangeSystemMoveFile(Row, MyItem.SourcePath, MyItem.OldItem, MyWindow))); return false;
                    case TDExchangeSystemResult.ExitsAsFolder: Message = new TDExchangeUpdateItem(new TDExchangeItem(true, false, true, new IOSystemError(false, IOSystemErrorType.FileNotCreated, IOSystemAction.CopyFolder, Name, MyItem.SourcePath + IODirectory.DirectorySeparator + Name, MyItem.DestPath + IODirectory.DirectorySeparator + Name), MyLanguage[31], new TDExchangeSystemMoveFile(Row, MyItem.SourcePath, MyItem.OldItem, MyWindow))); return false;
                }
            }
            else
            {
                TDProtectedFolderRow OldRow = (TDProtectedFolderRow)Item;
                String Name                 = OldRow.Name;

                TDProtectedFolderRow NewRow;
                // Subfolders are created under the new parent with CombineDirectory set, so only a
                // clash with a file fails; the subfolder then becomes a separate move object and
                // is not queued.
                TDExchangeSystemResult Result = MyWindow.CreateDirectory(true, Name, MyItem.NewItem, out NewRow);
                switch (Result)
                {
                    case TDExchangeSystemResult.ExitsAsFile:
                        String DestPath = MyItem.DestPath + IODirectory.DirectorySeparator + Name;
                        String SourcePath = MyItem.SourcePath + IODirectory.DirectorySeparator + Name;
                        Message = new TDExchangeUpdateItem(new TDExchangeItem(false, false, true, new IOSystemError(true, IOSystemErrorType.FileNotCreated, IOSystemAction.CopyFolder, Name, SourcePath, DestPath), MyLanguage[30], new TDExchangeSystemMoveDirectory(OldRow, MyWindow))); return false;

                    // The pair is queued so that Next later moves its children; both paths are
                    // extended by the folder name.
                    default: MyItemList.Add(new TDExchangeSystemMoveItem(OldRow, MyItem.SourcePath + IODirectory.DirectorySeparator + Name, NewRow, MyItem.DestPath + IODirectory.DirectorySeparator + Name)); break;
                }
            }
            return false;
        }
    }
}
