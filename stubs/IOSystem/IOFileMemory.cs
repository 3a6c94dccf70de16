// Stand-in for IOFileMemory of the maker's IOSystem library (not available), written from its
// callers in src/: a block of unmanaged memory (Marshal.AllocHGlobal) holding one file's bytes.
using System;
using System.Runtime.InteropServices;

namespace IOSystem
{
    public class IOFileMemory
    {
        private IntPtr MyMemory;
        private ulong MySize;

        public IOFileMemory(long Size) : this((ulong)Size)
        {
        }

        public IOFileMemory(ulong Size)
        {
            MySize = Size;
            try
            {
                // One byte at least, so an empty file still has a valid block.
                MyMemory = Marshal.AllocHGlobal(new IntPtr((long)Math.Max(1UL, Size)));
            }
            catch (OutOfMemoryException)
            {
                MyMemory = IntPtr.Zero;
            }
        }

        ~IOFileMemory()
        {
            Release();
        }

        public bool HasMemory { get { return MyMemory != IntPtr.Zero; } }

        /// <summary>The size does not fit the 32-bit USize.</summary>
        public bool HasULargeSize { get { return MySize > uint.MaxValue; } }

        public IntPtr Memory { get { return MyMemory; } }
        public uint USize { get { return (uint)MySize; } }
        public ulong ULargeSize { get { return MySize; } }
        public long SLargeSize { get { return (long)MySize; } }

        public IntPtr GetMemory(ulong Index)
        {
            return new IntPtr(MyMemory.ToInt64() + (long)Index);
        }

        public void Release()
        {
            if (MyMemory != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(MyMemory);
                MyMemory = IntPtr.Zero;
            }
        }
    }
}
