// Stand-in for the drag-and-drop part of the maker's IOSystem library (IODragDrop, IODragData, the
// IODrag*Stream payloads, IODragFileDescriptor(Data), IODragGlobalMemoryHandle, IODragDropProtected),
// written from their callers in src/. Mono's DataObject cannot hand out COM media (GetData with a
// FORMATETC throws) and the clipboard gives back a new DataObject, so the payloads stay managed:
// IODragData stores each one in a process-wide handle table and puts the handle, as a string, under
// its format. IODragDrop.GetData reads that string and gives the handle back in the STGMEDIUM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace IOSystem
{
    /// <summary>A "FileContents" payload: its size, and reads at any position.</summary>
    internal interface IODragStreamSource
    {
        long Size { get; }
        bool Read(IntPtr Destination, ulong Position, uint Length);
    }

    /// <summary>A multi-format data object (clipboard or drag).</summary>
    public class IODragData : DataObject
    {
        private static readonly Dictionary<IntPtr, object> MyHandleTable = new Dictionary<IntPtr, object>();
        private static long MyLastHandle;
        private readonly List<IntPtr> MyHandleList = new List<IntPtr>();
        private readonly Dictionary<int, IntPtr> MyContents = new Dictionary<int, IntPtr>();

        public IODragData(uint Capacity)
        {
        }

        private IntPtr Register(object Item)
        {
            IntPtr Handle = new IntPtr(++MyLastHandle);
            MyHandleTable[Handle] = Item;
            MyHandleList.Add(Handle);
            return Handle;
        }

        /// <summary>The payload behind a handle; fails like a COM read when it was released.</summary>
        internal static object Find(IntPtr Handle)
        {
            object Item;
            if (!MyHandleTable.TryGetValue(Handle, out Item)) throw new ExternalException("The data is no longer available.");
            return Item;
        }

        /// <summary>Lindex is the descriptor slot of a "FileContents" item, else -1.</summary>
        public void AddItem(string Format, int Lindex, object Item)
        {
            IODragGlobalMemoryHandle Owner = Item as IODragGlobalMemoryHandle;
            if (Owner != null)
            {
                SetData(Format, Owner.Handle.ToInt64().ToString());
            }
            else if (Format == "FileContents")
            {
                if (MyContents.Count == 0) SetData(Format, Register(this).ToInt64().ToString());
                MyContents[Lindex] = Register(Item);
            }
            else
            {
                SetData(Format, Register(Item).ToInt64().ToString());
            }
        }

        internal IntPtr GetContents(int Lindex)
        {
            IntPtr Handle;
            if (!MyContents.TryGetValue(Lindex, out Handle)) throw new ExternalException("No FileContents at index " + Lindex + ".");
            return Handle;
        }

        /// <summary>Gives up the payloads: later reads of this data fail.</summary>
        public void ReleaseAll()
        {
            foreach (IntPtr Handle in MyHandleList) MyHandleTable.Remove(Handle);
            MyHandleList.Clear();
            MyContents.Clear();
        }
    }

    /// <summary>The owner marker under "TDProtectHandle": a window handle, stored as its value.</summary>
    public class IODragGlobalMemoryHandle
    {
        internal IntPtr Handle { get; private set; }

        public IODragGlobalMemoryHandle(IntPtr Handle)
        {
            this.Handle = Handle;
        }
    }

    /// <summary>File contents from unmanaged memory (a row's IOFileMemory).</summary>
    public class IODragMemoryStream : IODragStreamSource
    {
        private readonly IntPtr MyMemory;

        /// <summary>The owner (a row): held so that the memory is not finalized while the data lives.</summary>
        private readonly object MyTag;

        public long Size { get; private set; }

        public IODragMemoryStream(IntPtr Memory, long Size, object Tag)
        {
            MyMemory = Memory;
            MyTag = Tag;
            this.Size = Size;
        }

        public unsafe bool Read(IntPtr Destination, ulong Position, uint Length)
        {
            if (Position + Length > (ulong)Size) return false;
            Buffer.MemoryCopy((byte*)MyMemory + Position, (void*)Destination, Length, Length);
            return true;
        }
    }

    /// <summary>File contents at a logical offset of the archive registered with IODragDropProtected.</summary>
    public class IODragProtectedStream : IODragStreamSource
    {
        private readonly ulong MyOffset;

        public long Size { get; private set; }

        public IODragProtectedStream(ulong Offset, long Size, object Tag)
        {
            MyOffset = Offset;
            this.Size = Size;
        }

        public bool Read(IntPtr Destination, ulong Position, uint Length)
        {
            IOFileProtected Archive = IODragDropProtected.Item;
            if (Archive == null || Position + Length > (ulong)Size) return false;
            return Archive.LoadMemoryThreadSave(Destination, Length, MyOffset + Position) == IOFileProtectedError.None;
        }
    }

    /// <summary>File contents from a disk file.</summary>
    public class IODragFileStream : IODragStreamSource
    {
        private readonly string MyPath;

        public IODragFileStream(string Path, object Tag)
        {
            MyPath = Path;
        }

        public long Size
        {
            get { return File.Exists(MyPath) ? new FileInfo(MyPath).Length : 0; }
        }

        public bool Read(IntPtr Destination, ulong Position, uint Length)
        {
            byte[] Buffer = new byte[Length];
            try
            {
                using (FileStream Stream = new FileStream(MyPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    Stream.Position = (long)Position;
                    int Done = 0;
                    int Count;
                    while (Done < Buffer.Length && (Count = Stream.Read(Buffer, Done, Buffer.Length - Done)) > 0) Done += Count;
                    if (Done != Buffer.Length) return false;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            Marshal.Copy(Buffer, 0, Destination, Buffer.Length);
            return true;
        }
    }

    /// <summary>One entry of a "FileGroupDescriptorW": a relative path with "\" and its attributes.</summary>
    public class IODragFileDescriptorData
    {
        public IODragFileDescriptorFlag Flag { get; internal set; }

        public string Name { get; internal set; }

        /// <summary>File attributes; 16 = folder.</summary>
        public uint Attributes { get; internal set; }
    }

    /// <summary>Builds the "FileGroupDescriptorW" list.</summary>
    public class IODragFileDescriptor
    {
        internal readonly List<IODragFileDescriptorData> Items;

        public IODragFileDescriptor(uint Count)
        {
            Items = new List<IODragFileDescriptorData>((int)Count);
        }

        /// <summary>The slot the next AddFile or AddFolder fills.</summary>
        public uint Index
        {
            get { return (uint)Items.Count; }
        }

        private void Add(string Name, uint Attributes)
        {
            IODragFileDescriptorData Data = new IODragFileDescriptorData();
            Data.Flag = IODragFileDescriptorFlag.ATTRIBUTES;
            Data.Name = Name;
            Data.Attributes = Attributes;
            Items.Add(Data);
        }

        public void AddFile(string Name)
        {
            Add(Name, 0x80);
        }

        public void AddFolder(string Name)
        {
            Add(Name, 0x10);
        }

        /// <summary>Ends writing (the list is complete).</summary>
        public void Unlocked()
        {
        }
    }

    /// <summary>The archive that IODragProtectedStream payloads read from.</summary>
    public static class IODragDropProtected
    {
        internal static IOFileProtected Item { get; private set; }

        public static void SetItem(IOFileProtected Item)
        {
            IODragDropProtected.Item = Item;
        }

        public static void ReleaseItem()
        {
            Item = null;
        }
    }

    public static class IODragDrop
    {
        public static int GetFormatID(string Format)
        {
            return DataFormats.GetFormat(Format).Id;
        }

        /// <summary>
        /// Stands in for the COM IDataObject.GetData of IODragData (clipboard or drag): the medium
        /// carries the handle of the managed payload of Format (for "FileContents", of slot lindex).
        /// </summary>
        public static void GetData(System.Runtime.InteropServices.ComTypes.IDataObject DataObject, ref FORMATETC Format, out STGMEDIUM Medium)
        {
            string Name = DataFormats.GetFormat((ushort)Format.cfFormat).Name;
            long Value;
            if (!long.TryParse(((System.Windows.Forms.IDataObject)DataObject).GetData(Name) as string, out Value)) throw new ExternalException("No " + Name + " data.");
            IntPtr Handle = new IntPtr(Value);
            if (Name == "FileContents") Handle = ((IODragData)IODragData.Find(Handle)).GetContents(Format.lindex);
            IODragData.Find(Handle);
            Medium = new STGMEDIUM();
            Medium.tymed = Format.tymed;
            Medium.unionmember = Handle;
        }

        public static IODragFileDescriptorData[] GetGlobalMemoryFileDescriptor(IntPtr Handle)
        {
            return ((IODragFileDescriptor)IODragData.Find(Handle)).Items.ToArray();
        }

        public static long GetStreamStateSLargeSize(IntPtr Stream)
        {
            return ((IODragStreamSource)IODragData.Find(Stream)).Size;
        }

        /// <summary>Copies Length bytes from Position of the stream to Position of Destination.</summary>
        public static bool CopyStreamToMemory(IntPtr Stream, IOFileMemory Destination, ulong Position, uint Length)
        {
            object Source;
            try
            {
                Source = IODragData.Find(Stream);
            }
            catch (ExternalException)
            {
                return false;
            }
            if (Position + Length > Destination.ULargeSize) return false;
            return ((IODragStreamSource)Source).Read(new IntPtr(Destination.Memory.ToInt64() + (long)Position), Position, Length);
        }

        /// <summary>
        /// A blocking drag from the active window (Control.DoDragDrop); returns after the drop.
        /// Cursor None is shown where the drop is refused, Normal elsewhere. Mono's DoDragDrop can
        /// return before a drop on this program's own window is handled, so that drop is waited for.
        /// </summary>
        public static IODragDropEffect Start(IODragData Data, IODragDropKey Key, IODragDropEffect Allowed, Cursor None, Cursor Normal)
        {
            Control Source = Form.ActiveForm ?? Application.OpenForms[0];
            GiveFeedbackEventHandler Feedback = (Sender, Args) =>
            {
                Args.UseDefaultCursors = false;
                Cursor.Current = Args.Effect == DragDropEffects.None ? None : Normal;
            };
            bool Dropped = false;
            DragEventHandler Drop = (Sender, Args) => Dropped = true;
            List<Control> Targets = new List<Control>();
            foreach (Form Window in Application.OpenForms) AddTargets(Window, Targets);
            foreach (Control Target in Targets) Target.DragDrop += Drop;
            Source.GiveFeedback += Feedback;
            DragDropEffects Effect = Source.DoDragDrop(Data, (DragDropEffects)Allowed);
            int Until = Environment.TickCount + 500;
            while (Effect != DragDropEffects.None && !Dropped && Environment.TickCount < Until)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
            Source.GiveFeedback -= Feedback;
            foreach (Control Target in Targets) Target.DragDrop -= Drop;
            return (IODragDropEffect)Effect;
        }

        private static void AddTargets(Control Parent, List<Control> Targets)
        {
            if (Parent.AllowDrop) Targets.Add(Parent);
            foreach (Control Child in Parent.Controls) AddTargets(Child, Targets);
        }
    }
}
