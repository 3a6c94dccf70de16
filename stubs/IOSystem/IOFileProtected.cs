// Stand-in for IOFileProtected of the maker's IOSystem library (not available), written from its
// callers in src/: the protected archive (".pdata"). The format is this stand-in's own:
// - One logical byte stream cut into parts of FileMaxSize bytes: "X.pdata", "X.pdata.002", ...
//   Bytes [0, HeaderCount) hold the header, then come the caller's records.
// - Header (256 bytes): "PDAT" (4 random bytes without the file identifier), 16-byte salt, the
//   fields (see SaveHeader), a 16-byte check (SHA-256 of the bytes before it). Without the
//   identifier all after the salt is encrypted under SHA-256(salt): no fixed bytes show, yet the
//   header can be checked without the password.
// - Password: state = SHA-256(salt | UTF-8 password), then CodeMaxCount rounds state =
//   SHA-256(state); the header keeps the count and a verifier (hash of the final state).
// - Tables: AES-CTR key stream under SHA-256(final state [| file key]). Content: AES-256-CTR,
//   key = SHA-256(value table | page table), counter = logical offset / 16.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace IOSystem
{
    public partial class IOFileProtected
    {
        public const byte VersionCurrect = 1;
        public const long HeaderMaxSize = 256;
        public const uint CodeMaxCountLimit = uint.MaxValue;

        private const int BodyIndex = 20;
        private const int CheckIndex = 240;
        private byte[] MySalt;
        private byte[] MyState;
        private byte[] MyVerifier;
        private uint MyCodeDone;
        private uint MyFileKey;
        private bool MyUseFileKey;
        private byte[] MyCodeArray;
        private uint MyValueDone;
        private uint MyPageDone;
        private byte[] MyKey;
        private ulong MyPosition;
        private List<FileStream> MyWriteParts;
        private FileStream[] MyParts;

        public Random Random { get; } = new Random();
        public string FilePath { get; private set; }
        public IOFileProtectedHandle FileHandle { get; private set; }
        /// <summary>Bytes per part file.</summary>
        public ulong FileMaxSize { get; private set; }
        public byte[] ValueMemory { get; private set; }
        public byte[] ValuePageMemory { get; private set; }
        public uint ValueMemorySize { get; private set; }
        public uint ValuePageMemorySize { get; private set; }
        /// <summary>Password rounds of the archive.</summary>
        public uint CodeMaxCount { get; private set; }
        public bool HasHeaderPass { get; private set; }
        /// <summary>Logical offset of the first record.</summary>
        public ulong HeaderCount { get { return (ulong)HeaderMaxSize; } }
        /// <summary>Logical end offset of the records.</summary>
        public ulong MemorySize { get; private set; }

        private static byte[] Hash(params IEnumerable<byte>[] Parts)
        {
            using (SHA256 Sha = SHA256.Create())
            {
                return Sha.ComputeHash(Parts.SelectMany(Part => Part).ToArray());
            }
        }

        /// <summary>Content key of an archive from its value and page tables.</summary>
        public static byte[] GetKey(byte[] ValueMemory, byte[] ValuePageMemory)
        {
            return Hash(ValueMemory, ValuePageMemory);
        }

        /// <summary>XORs Buffer[Index, Index+Count) with the AES-CTR key stream at logical Offset.</summary>
        private static void Transform(byte[] Key, ulong Offset, byte[] Buffer, int Index, int Count)
        {
            if (Count == 0)
            {
                return;
            }
            byte[] Stream = new byte[((int)(Offset % 16) + Count + 15) / 16 * 16];
            for (int Block = 0; Block < Stream.Length; Block += 16)
            {
                BitConverter.GetBytes(Offset / 16 + (ulong)Block / 16).CopyTo(Stream, Block);
            }
            using (Aes Cipher = Aes.Create())
            {
                Cipher.Mode = CipherMode.ECB;
                Cipher.Padding = PaddingMode.None;
                Cipher.CreateEncryptor(Key, new byte[16]).TransformBlock(Stream, 0, Stream.Length, Stream, 0);
            }
            for (int Byte = 0; Byte < Count; Byte++)
            {
                Buffer[Index + Byte] ^= Stream[(int)(Offset % 16) + Byte];
            }
        }

        private static string GetPartPath(string FilePath, int Part)
        {
            return Part == 0 ? FilePath : FilePath + "." + (Part + 1).ToString("000");
        }

        /// <summary>
        /// Reads Count bytes at logical Offset from the parts of the archive FilePath into
        /// Buffer[Index...] and decrypts them with Key. Parts holds the part streams, a null entry is
        /// opened on first use; reads on one Parts array are serialised, so threads can share it.
        /// Used by LoadMemory, LoadMemoryThreadSave and TDProtectedStream.
        /// </summary>
        public static bool LoadParts(string FilePath, ulong FileMaxSize, byte[] Key, FileStream[] Parts, ulong Offset, byte[] Buffer, int Index, int Count)
        {
            try
            {
                lock (Parts)
                {
                    for (int Done = 0, Read = 0; Done < Count; Done += Read)
                    {
                        ulong Position = Offset + (ulong)Done;
                        int Part = (int)(Position / FileMaxSize);
                        if (Parts[Part] == null)
                        {
                            Parts[Part] = new FileStream(GetPartPath(FilePath, Part), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                        }
                        Parts[Part].Position = (long)(Position % FileMaxSize);
                        Read = Parts[Part].Read(Buffer, Index + Done, (int)Math.Min((ulong)(Count - Done), FileMaxSize - Position % FileMaxSize));
                        if (Read <= 0)
                        {
                            return false;
                        }
                    }
                }
                Transform(Key, Offset, Buffer, Index, Count);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool IsHeader(byte[] Header)
        {
            return Hash(Header.Take(CheckIndex)).Take(16).SequenceEqual(Header.Skip(CheckIndex));
        }

        /// <summary>Encrypts or decrypts the part of a header without the file identifier.</summary>
        private static void HideHeader(byte[] Header)
        {
            Transform(Hash(Header.Skip(4).Take(16)), BodyIndex, Header, BodyIndex, (int)HeaderMaxSize - BodyIndex);
        }

        /// <summary>Reads and checks the header in part 1: NotFound, NotVaild or None.</summary>
        private static IOFileProtectedError ReadHeader(string FilePath, byte[] Header, out bool HasFileId)
        {
            HasFileId = false;
            try
            {
                using (FileStream Stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    if (Stream.Read(Header, 0, Header.Length) != Header.Length)
                    {
                        return IOFileProtectedError.NotVaild;
                    }
                }
            }
            catch (Exception)
            {
                return IOFileProtectedError.NotFound;
            }
            HasFileId = Encoding.ASCII.GetString(Header, 0, 4) == "PDAT" && IsHeader(Header);
            if (!HasFileId)
            {
                HideHeader(Header);
            }
            return HasFileId || IsHeader(Header) ? IOFileProtectedError.None : IOFileProtectedError.NotVaild;
        }

        private void ReadFields(byte[] Header)
        {
            MySalt = Header.Skip(4).Take(16).ToArray();
            HasHeaderPass = (Header[21] & 1) != 0;
            MyUseFileKey = (Header[21] & 2) != 0;
            MyFileKey = BitConverter.ToUInt32(Header, 22);
            CodeMaxCount = BitConverter.ToUInt32(Header, 26);
            MyVerifier = Header.Skip(30).Take(16).ToArray();
            ValueMemorySize = BitConverter.ToUInt32(Header, 46);
            ValuePageMemorySize = BitConverter.ToUInt32(Header, 50);
            FileMaxSize = BitConverter.ToUInt64(Header, 54);
            MemorySize = BitConverter.ToUInt64(Header, 62);
        }

        /// <summary>
        /// Reads the header without the password. HasPassword: a password was set; HasFileId: the
        /// "PDAT" identifier is present; LastOffset: end of the records.
        /// </summary>
        public static IOFileProtectedError CheckedArchiveFile(ref string FilePath, ref bool HasPassword, ref bool HasFileId, ref uint FileKey, ref byte Version, ref byte Flag, ref ulong LastOffset)
        {
            byte[] Header = new byte[HeaderMaxSize];
            IOFileProtectedError Result = ReadHeader(FilePath, Header, out HasFileId);
            IOFileProtected Archive = new IOFileProtected();
            Archive.ReadFields(Header);
            HasPassword = Archive.HasHeaderPass;
            FileKey = Archive.MyFileKey;
            Version = Header[BodyIndex];
            Flag = Header[21];
            LastOffset = Archive.MemorySize;
            return Result;
        }

        private static byte[] GetVerifier(byte[] State)
        {
            return Hash(Encoding.ASCII.GetBytes("TDVerify"), State).Take(16).ToArray();
        }

        private static byte[] Rounds(byte[] State, uint Count)
        {
            using (SHA256 Sha = SHA256.Create())
            {
                for (uint Round = 0; Round < Count; Round++)
                {
                    State = Sha.ComputeHash(State);
                }
            }
            return State;
        }

        /// <summary>Password rounds this machine does in Milliseconds (at least 256).</summary>
        public uint GenericCodeMaxCount(long Milliseconds)
        {
            Stopwatch Watch = Stopwatch.StartNew();
            uint Count = 0;
            for (byte[] State = new byte[32]; Count == 0 || Watch.ElapsedMilliseconds < Milliseconds; Count += 256)
            {
                State = Rounds(State, 256);
            }
            return Count;
        }

        /// <summary>Save: new salt and file key, start state of the password rounds.</summary>
        public void GenericHeaderMemory(string Password)
        {
            byte[] Bytes = new byte[20];
            using (RandomNumberGenerator Generator = RandomNumberGenerator.Create())
            {
                Generator.GetBytes(Bytes);
            }
            MySalt = Bytes.Take(16).ToArray();
            MyFileKey = BitConverter.ToUInt32(Bytes, 16);
            MyState = Hash(MySalt, Encoding.UTF8.GetBytes(Password ?? ""));
            MyCodeDone = 0;
        }

        /// <summary>Save: Count more password rounds.</summary>
        public void GenericCodeValue(uint Count)
        {
            MyState = Rounds(MyState, Count);
            MyCodeDone += Count;
        }

        /// <summary>Load: up to Count more rounds; Exit once all rounds are done and the verifier matches.</summary>
        public IOFileProtectedError GetCodeValue(uint Count)
        {
            GenericCodeValue(Math.Min(Count, CodeMaxCount - MyCodeDone));
            return MyCodeDone == CodeMaxCount && GetVerifier(MyState).SequenceEqual(MyVerifier) ? IOFileProtectedError.Exit : IOFileProtectedError.None;
        }

        /// <summary>Save: table key from the final password state (and the file key if used).</summary>
        public void GenericCodeArray(bool UseFileKey)
        {
            MyUseFileKey = UseFileKey;
            MyCodeArray = Hash(MyState, UseFileKey ? BitConverter.GetBytes(MyFileKey) : new byte[0]);
        }

        public void GenericValueMemory(uint ValueCount, uint PageCount)
        {
            ValueMemorySize = ValueCount;
            ValuePageMemorySize = PageCount;
            ValueMemory = new byte[ValueCount];
            ValuePageMemory = new byte[PageCount];
            MyValueDone = 0;
            MyPageDone = 0;
        }

        /// <summary>Load: allocates the tables from the header and derives their key.</summary>
        public IOFileProtectedError GetValueMemory()
        {
            GenericCodeArray(MyUseFileKey);
            GenericValueMemory(ValueMemorySize, ValuePageMemorySize);
            return IOFileProtectedError.None;
        }

        /// <summary>Fills the next Count bytes of a table (the page table sits at key stream offset 2^40).</summary>
        private void FillTable(byte[] Table, ref uint Done, uint Count, ulong Offset)
        {
            Count = Math.Min(Count, (uint)Table.Length - Done);
            Transform(MyCodeArray, Offset + Done, Table, (int)Done, (int)Count);
            Done += Count;
        }

        public void GenericValueCode(uint Count)
        {
            FillTable(ValueMemory, ref MyValueDone, Count, 0);
        }

        public void GenericValuePageCode(uint Count)
        {
            FillTable(ValuePageMemory, ref MyPageDone, Count, 1UL << 40);
        }

        public void GetValueCode(uint Count)
        {
            GenericValueCode(Count);
        }

        public void GetValuePageCode(uint Count)
        {
            GenericValuePageCode(Count);
        }

        /// <summary>
        /// Creates part 1 as a temporary file "X.pdata.tmp" (the archive being read may be the
        /// target) with the header area reserved; SaveHeader renames the parts over the targets.
        /// </summary>
        public IOFileProtectedError CreateFileAlways(string FilePath, ulong FileMaxSize)
        {
            if (MyState == null)
            {
                return IOFileProtectedError.ProtectedNoHeaderMemory;
            }
            this.FilePath = FilePath;
            this.FileMaxSize = Math.Max(FileMaxSize, HeaderCount);
            FileHandle = new IOFileProtectedHandle(FilePath);
            MyWriteParts = new List<FileStream>();
            MyPosition = HeaderCount;
            if (WriteAt(0, new byte[HeaderMaxSize]))
            {
                return IOFileProtectedError.None;
            }
            DeleteFiles();
            return IOFileProtectedError.FileNoCreate;
        }

        private bool WriteAt(ulong Offset, byte[] Buffer)
        {
            try
            {
                for (int Done = 0, Length = 0; Done < Buffer.Length; Done += Length)
                {
                    ulong Position = Offset + (ulong)Done;
                    int Part = (int)(Position / FileMaxSize);
                    while (MyWriteParts.Count <= Part)
                    {
                        MyWriteParts.Add(new FileStream(GetPartPath(FilePath, MyWriteParts.Count) + ".tmp", FileMode.Create, FileAccess.Write, FileShare.None, 1));
                    }
                    Length = (int)Math.Min((ulong)(Buffer.Length - Done), FileMaxSize - Position % FileMaxSize);
                    MyWriteParts[Part].Position = (long)(Position % FileMaxSize);
                    MyWriteParts[Part].Write(Buffer, Done, Length);
                }
                return true;
            }
            catch (Exception Error)
            {
                IOVolume.SetLastError(Error);
                return false;
            }
        }

        /// <summary>Encrypts Count bytes at Memory and appends them to the records.</summary>
        public IOFileProtectedError SaveMemory(IntPtr Memory, uint Count)
        {
            if (MyWriteParts == null)
            {
                return IOFileProtectedError.ProtectedNoFileHandle;
            }
            MyKey = MyKey ?? GetKey(ValueMemory, ValuePageMemory);
            byte[] Buffer = new byte[Count];
            Marshal.Copy(Memory, Buffer, 0, (int)Count);
            Transform(MyKey, MyPosition, Buffer, 0, (int)Count);
            if (!WriteAt(MyPosition, Buffer))
            {
                return IOFileProtectedError.FileNoWrite;
            }
            MyPosition += Count;
            return IOFileProtectedError.None;
        }

        public IOFileProtectedError SaveMemory(IntPtr Memory, ulong Index, uint Count)
        {
            return SaveMemory(new IntPtr(Memory.ToInt64() + (long)Index), Count);
        }

        /// <summary>
        /// Writes the header, renames the temporary parts over the targets and deletes the parts of
        /// an older, longer archive. Header fields (little-endian): [20] version, [21] flags (1 =
        /// password, 2 = file key in the table key), [22] file key, [26] rounds, [30] verifier (16),
        /// [46] value count, [50] page count, [54] FileMaxSize, [62] end offset.
        /// </summary>
        public IOFileProtectedError SaveHeader(bool UseFileKey, byte Version, string Password)
        {
            if (MyWriteParts == null)
            {
                return IOFileProtectedError.ProtectedNoFileHandle;
            }
            byte[] Header = new byte[HeaderMaxSize];
            Random.NextBytes(Header);
            Encoding.ASCII.GetBytes(UseFileKey ? "PDAT" : "").CopyTo(Header, 0);
            MySalt.CopyTo(Header, 4);
            Array.Clear(Header, BodyIndex, CheckIndex - BodyIndex);
            Header[BodyIndex] = Version;
            Header[21] = (byte)((string.IsNullOrEmpty(Password) ? 0 : 1) | (MyUseFileKey ? 2 : 0));
            BitConverter.GetBytes(MyFileKey).CopyTo(Header, 22);
            BitConverter.GetBytes(MyCodeDone).CopyTo(Header, 26);
            GetVerifier(MyState).CopyTo(Header, 30);
            BitConverter.GetBytes(ValueMemorySize).CopyTo(Header, 46);
            BitConverter.GetBytes(ValuePageMemorySize).CopyTo(Header, 50);
            BitConverter.GetBytes(FileMaxSize).CopyTo(Header, 54);
            BitConverter.GetBytes(MyPosition).CopyTo(Header, 62);
            Array.Copy(Hash(Header.Take(CheckIndex)), 0, Header, CheckIndex, 16);
            if (!UseFileKey)
            {
                HideHeader(Header);
            }
            try
            {
                if (!WriteAt(0, Header))
                {
                    return IOFileProtectedError.FileNoWrite;
                }
                MyWriteParts.ForEach(Part => Part.Dispose());
                for (int Part = 0; Part < MyWriteParts.Count || File.Exists(GetPartPath(FilePath, Part)); Part++)
                {
                    File.Delete(GetPartPath(FilePath, Part));
                    if (Part < MyWriteParts.Count)
                    {
                        File.Move(GetPartPath(FilePath, Part) + ".tmp", GetPartPath(FilePath, Part));
                    }
                }
                MyWriteParts = null;
                MemorySize = MyPosition;
                return IOFileProtectedError.None;
            }
            catch (Exception Error)
            {
                IOVolume.SetLastError(Error);
                return IOFileProtectedError.FileNoWrite;
            }
        }

        /// <summary>Deletes the temporary parts of a failed save.</summary>
        public void DeleteFiles()
        {
            for (int Part = 0; MyWriteParts != null && Part < MyWriteParts.Count; Part++)
            {
                MyWriteParts[Part].Dispose();
                File.Delete(GetPartPath(FilePath, Part) + ".tmp");
            }
            MyWriteParts = null;
        }

        /// <summary>Reads and checks the header and starts the password rounds.</summary>
        public IOFileProtectedError OpenFile(string FilePath, string Password)
        {
            this.FilePath = FilePath;
            FileHandle = new IOFileProtectedHandle(FilePath);
            byte[] Header = new byte[HeaderMaxSize];
            bool HasFileId;
            switch (ReadHeader(FilePath, Header, out HasFileId))
            {
                case IOFileProtectedError.NotFound:
                    return IOFileProtectedError.NoFile;
                case IOFileProtectedError.NotVaild:
                    return IOFileProtectedError.NoData;
            }
            ReadFields(Header);
            MyState = Hash(MySalt, Encoding.UTF8.GetBytes(Password ?? ""));
            MyCodeDone = 0;
            return Header[BodyIndex] > VersionCurrect ? IOFileProtectedError.ErrorValuesNoCompareWithFile : IOFileProtectedError.None;
        }

        /// <summary>Opens every part for reading; the handles stay valid if a save replaces the files.</summary>
        public IOFileProtectedError OpenFiles()
        {
            FileStream[] Parts = new FileStream[(MemorySize - 1) / FileMaxSize + 1];
            MyKey = GetKey(ValueMemory, ValuePageMemory);
            for (int Part = 0; Part < Parts.Length; Part++)
            {
                if (!LoadParts(FilePath, FileMaxSize, MyKey, Parts, (ulong)Part * FileMaxSize, new byte[1], 0, 1))
                {
                    return IOFileProtectedError.NoFile;
                }
            }
            MyParts = Parts;
            return IOFileProtectedError.None;
        }

        /// <summary>Reads and decrypts Size bytes at logical Offset into Memory.</summary>
        public IOFileProtectedError LoadMemory(IntPtr Memory, uint Size, ulong Offset)
        {
            return LoadMemoryThreadSave(Memory, Size, Offset);
        }

        /// <summary>As LoadMemory; safe from several threads at once.</summary>
        public IOFileProtectedError LoadMemoryThreadSave(IntPtr Memory, uint Size, ulong Offset)
        {
            FileStream[] Parts = MyParts;
            if (Parts == null)
            {
                return IOFileProtectedError.ProtectedNoFileHandle;
            }
            byte[] Buffer = new byte[Math.Min(Size, 1u << 20)];
            for (ulong Done = 0; Done < Size; Done += (ulong)Buffer.Length)
            {
                int Count = (int)Math.Min(Size - Done, (uint)Buffer.Length);
                if (!LoadParts(FilePath, FileMaxSize, MyKey, Parts, Offset + Done, Buffer, 0, Count))
                {
                    return IOFileProtectedError.NoData;
                }
                Marshal.Copy(Buffer, 0, new IntPtr(Memory.ToInt64() + (long)Done), Count);
            }
            return IOFileProtectedError.None;
        }

        public void CloseFiles()
        {
            FileStream[] Parts = MyParts;
            MyParts = null;
            if (Parts != null)
            {
                lock (Parts)
                {
                    Array.ForEach(Parts, Part => Part.Dispose());
                }
            }
        }
    }
}
