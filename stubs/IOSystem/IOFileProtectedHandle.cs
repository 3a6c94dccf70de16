// Stand-in for IOFileProtectedHandle of the maker's IOSystem library (not available), written from
// its callers in src/: a plain disk file, read when saving into the archive, written when a stored
// file is extracted.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace IOSystem
{
    public class IOFileProtectedHandle
    {
        private FileStream MyStream;
        private byte[] MyBuffer;

        public IOFileProtectedHandle(string FilePath)
        {
            this.FilePath = FilePath;
        }

        public string FilePath { get; private set; }
        /// <summary>Size taken at Open or Create.</summary>
        public ulong Size { get; private set; }

        public ulong Position
        {
            get { return (ulong)MyStream.Position; }
            set { MyStream.Position = (long)value; }
        }

        /// <summary>Opens an existing file for reading; false when it cannot be opened.</summary>
        public bool Open()
        {
            try
            {
                MyStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                Size = (ulong)MyStream.Length;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Creates (overwrites) the file with Size bytes reserved.</summary>
        public bool Create(ulong Size)
        {
            try
            {
                MyStream = new FileStream(FilePath, FileMode.Create, FileAccess.ReadWrite);
                MyStream.SetLength((long)Size);
                this.Size = Size;
                return true;
            }
            catch (Exception Error)
            {
                IOVolume.SetLastError(Error);
                Close();
                return false;
            }
        }

        /// <summary>Reads up to Max bytes into Memory + Index, never past Size; Count gets the bytes read.</summary>
        public bool Read(IntPtr Memory, uint Index, uint Max, ref uint Count)
        {
            try
            {
                Count = (uint)Math.Min(Max, Size - Position);
                if (MyBuffer == null || MyBuffer.Length < Count)
                {
                    MyBuffer = new byte[Count];
                }
                for (int Done = 0; Done < Count; )
                {
                    int Read = MyStream.Read(MyBuffer, Done, (int)Count - Done);
                    if (Read <= 0)
                    {
                        return false;
                    }
                    Done += Read;
                }
                Marshal.Copy(MyBuffer, 0, Memory + (int)Index, (int)Count);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Write(IntPtr Memory, uint Count)
        {
            try
            {
                byte[] Buffer = new byte[Math.Min(Count, 1u << 20)];
                for (uint Done = 0; Done < Count; )
                {
                    int Length = (int)Math.Min(Count - Done, (uint)Buffer.Length);
                    Marshal.Copy(new IntPtr(Memory.ToInt64() + Done), Buffer, 0, Length);
                    MyStream.Write(Buffer, 0, Length);
                    Done += (uint)Length;
                }
                MyStream.Flush();
                return true;
            }
            catch (Exception Error)
            {
                IOVolume.SetLastError(Error);
                return false;
            }
        }

        public void Close()
        {
            if (MyStream != null)
            {
                MyStream.Dispose();
                MyStream = null;
            }
        }
    }
}
