// Stand-in for IOFileProtectedMemory of the maker's IOSystem library (not available), written from
// its callers in src/: the scratch buffer in which record headers of the archive are written and
// read, with a cursor. Numbers are little-endian; names are 1 byte per char (Latin-1) or UTF-16.
using System;
using System.Runtime.InteropServices;

namespace IOSystem
{
    public class IOFileProtectedMemory
    {
        private uint MyIndex;

        public IntPtr Memory { get; private set; }
        /// <summary>Bytes written, or the bytes to read after Reset(Index, Size).</summary>
        public uint Size { get; private set; }
        /// <summary>Capacity.</summary>
        public uint MemorySize { get; private set; }
        /// <summary>NoData after a read past Size.</summary>
        public IOFileProtectedError Error { get; private set; }

        public IOFileProtectedMemory(uint Size, uint MemorySize)
        {
            Memory = Marshal.AllocHGlobal((int)MemorySize);
            this.Size = Size;
            this.MemorySize = MemorySize;
        }

        ~IOFileProtectedMemory()
        {
            Marshal.FreeHGlobal(Memory);
        }

        /// <summary>Stored byte length of a name: 1 byte per char when every char is Latin-1 (IsChar), else 2.</summary>
        public static uint GetStringLength(string Name, ref bool IsChar)
        {
            IsChar = true;
            foreach (char Char in Name)
            {
                IsChar &= Char <= 0xFF;
            }
            return (uint)Name.Length * (IsChar ? 1u : 2u);
        }

        /// <summary>Write mode: empty, cursor at 0.</summary>
        public void Reset()
        {
            Reset(0, 0);
        }

        /// <summary>Read mode: cursor at Index, Size bytes to read.</summary>
        public void Reset(uint Index, uint Size)
        {
            MyIndex = Index;
            this.Size = Size;
            Error = IOFileProtectedError.None;
        }

        private IntPtr Put(uint Count)
        {
            IntPtr Result = Memory + (int)MyIndex;
            MyIndex += Count;
            Size = Math.Max(Size, MyIndex);
            return Result;
        }

        private IntPtr Take(uint Count)
        {
            if (MyIndex + Count > Size)
            {
                Error = IOFileProtectedError.NoData;
                return IntPtr.Zero;
            }
            MyIndex += Count;
            return Memory + (int)(MyIndex - Count);
        }

        public void SetByte(byte Value) { Marshal.WriteByte(Put(1), Value); }
        public void SetSByte(sbyte Value) { Marshal.WriteByte(Put(1), (byte)Value); }
        public void SetUInt16(ushort Value) { Marshal.WriteInt16(Put(2), (short)Value); }
        public void SetSInt32(int Value) { Marshal.WriteInt32(Put(4), Value); }
        public void SetUInt32(uint Value) { Marshal.WriteInt32(Put(4), (int)Value); }
        public void SetUInt64(ulong Value) { Marshal.WriteInt64(Put(8), (long)Value); }

        public void SetStringChar(string Value)
        {
            IntPtr Target = Put((uint)Value.Length);
            for (int Index = 0; Index < Value.Length; Index++)
            {
                Marshal.WriteByte(Target, Index, (byte)Value[Index]);
            }
        }

        public void SetStringUnicode(string Value)
        {
            Marshal.Copy(Value.ToCharArray(), 0, Put((uint)Value.Length * 2), Value.Length);
        }

        public byte GetByte() { IntPtr P = Take(1); return P == IntPtr.Zero ? (byte)0 : Marshal.ReadByte(P); }
        public sbyte GetSByte() { IntPtr P = Take(1); return P == IntPtr.Zero ? (sbyte)0 : (sbyte)Marshal.ReadByte(P); }
        public ushort GetUInt16() { IntPtr P = Take(2); return P == IntPtr.Zero ? (ushort)0 : (ushort)Marshal.ReadInt16(P); }
        public int GetSInt32() { IntPtr P = Take(4); return P == IntPtr.Zero ? 0 : Marshal.ReadInt32(P); }
        public uint GetUInt32() { IntPtr P = Take(4); return P == IntPtr.Zero ? 0u : (uint)Marshal.ReadInt32(P); }
        public ulong GetUInt64() { IntPtr P = Take(8); return P == IntPtr.Zero ? 0UL : (ulong)Marshal.ReadInt64(P); }

        public string GetStringChar(uint ByteCount)
        {
            IntPtr Source = Take(ByteCount);
            if (Source == IntPtr.Zero)
            {
                return "";
            }
            char[] Chars = new char[ByteCount];
            for (int Index = 0; Index < Chars.Length; Index++)
            {
                Chars[Index] = (char)Marshal.ReadByte(Source, Index);
            }
            return new string(Chars);
        }

        public string GetStringUnicode(uint ByteCount)
        {
            IntPtr Source = Take(ByteCount);
            return Source == IntPtr.Zero ? "" : Marshal.PtrToStringUni(Source, (int)ByteCount / 2);
        }
    }
}
