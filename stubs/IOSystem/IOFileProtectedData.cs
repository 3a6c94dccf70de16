// Stand-in for IOFileProtectedData, IOFileProtectedItem and IOFileProtected.GetProtectedItems of the
// maker's IOSystem library (not available), written from their callers in src/: the "TDProtectItem"
// item list of a copy or drag, kept as managed objects (see IODragData).
using System;
using System.Collections.Generic;

namespace IOSystem
{
    /// <summary>One entry of a copied or dragged item list.</summary>
    public class IOFileProtectedItem
    {
        /// <summary>IOFileProtectedItemType: 0 folder, 1 file with a disk path, 2 file without one.</summary>
        public int Type { get; set; }

        /// <summary>Position of the parent among the folders of the list; -1 = top level.</summary>
        public int Index { get; internal set; }

        public string Name { get; private set; }

        public string Path { get; internal set; }

        public long Size { get; set; }

        public IOFileProtectedItem(string Name)
        {
            this.Name = Name;
            Index = -1;
        }
    }

    /// <summary>Builds the item list carried under "TDProtectItem".</summary>
    public class IOFileProtectedData
    {
        internal readonly List<IOFileProtectedItem> Items = new List<IOFileProtectedItem>();

        private void Add(string Name, int Type, string Path, int ParentIndex, long Size)
        {
            IOFileProtectedItem Item = new IOFileProtectedItem(Name);
            Item.Type = Type;
            Item.Path = Path;
            Item.Index = ParentIndex;
            Item.Size = Size;
            Items.Add(Item);
        }

        public void AddFolder(string Name, int ParentIndex)
        {
            Add(Name, IOFileProtectedItemType.Directory, null, ParentIndex, 0);
        }

        public void AddFileVirtual(string Name, int ParentIndex, long Size)
        {
            Add(Name, IOFileProtectedItemType.Memory, null, ParentIndex, Size);
        }

        public void AddFilePath(string Name, string DiskPath, int ParentIndex, long Size)
        {
            Add(Name, IOFileProtectedItemType.File, DiskPath, ParentIndex, Size);
        }

        /// <summary>Ends writing (the list is complete).</summary>
        public void Unlocked()
        {
        }
    }

    public partial class IOFileProtected
    {
        /// <summary>The item list behind a handle given out by IODragDrop.GetData for "TDProtectItem".</summary>
        public static IOFileProtectedItem[] GetProtectedItems(IntPtr Handle)
        {
            return ((IOFileProtectedData)IODragData.Find(Handle)).Items.ToArray();
        }
    }
}
