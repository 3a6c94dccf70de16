/*
 * Moves one file row from its old parent folder into the folder named by the destination path, in
 * a single step. Begin looks up that folder, moves the file there and records any clash on Item.
 * It always returns false, and Next and Working have nothing to do.
 */
using System;
using TDDrawUser;
using IOSystem;

namespace TDFileProtected
{
    public class TDExchangeSystemMoveFile : ITDExchangeSystem
    {
         public TDExchangeUpdate Message { get; set; }

         TDProtectedFolderRow MyOldParent;

         String MySourcePath;
         TDProtectedFileRow MyFileItem;
         TDProtectedWindow MyWindow;
         String[] MyLanguage;

        public TDExchangeSystemMoveFile(TDProtectedFileRow FileItem, String SourcePath, TDProtectedFolderRow OldParent, TDProtectedWindow Window)
        {
            MyFileItem    = FileItem;
            MySourcePath  = SourcePath;
            MyOldParent   = OldParent;
            MyWindow      = Window;
            MyLanguage    = TDProtectedLanguage.ExchangeWindowText;
        }
        /// <summary>
        /// A path without a parent is refused, because the file must end up inside an existing
        /// directory.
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
            String ParentPath         = IODirectory.GetDirectoryName(Item.Destination);
            // A missing destination folder fails before any move, with language entry 32.
            TDProtectedFolderRow Row = (TDProtectedFolderRow)MyWindow.GetProtectedItem(ParentPath);
            if (Row == null)
            {
                Item.Error     = IOSystemErrorType.FileNotCreated;
                Item.Message   = TDProtectedLanguage.ExchangeWindowText[32];
                return false;
            }

            // The name is taken from the destination, so the file can get a new name as it moves.
            String Name = IOFile.GetFileName(Item.Destination);
            TDExchangeSystemResult Result = MyWindow.MoveFile(OverrideFile, MyFileItem, Name, MySourcePath, ParentPath, MyOldParent, Row);

            switch (Result)
            {
                case TDExchangeSystemResult.ExitsAsFile:   Item.Error = IOSystemErrorType.FileExists; Item.Message = MyLanguage[29]; return false;
                case TDExchangeSystemResult.ExitsAsFolder: Item.Error = IOSystemErrorType.FolderExists; Item.Message = MyLanguage[31]; return false;
            }
            return false;
        }
        public Boolean Next()
        {
            return false;
        }
        public Boolean Working()
        {
            return false;
        }
    }
}
