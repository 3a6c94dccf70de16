// Stand-in for IOFileProtected of the maker's IOSystem library (not available), written from its
// callers in src/: the protected archive (".pdata"). The format is this stand-in's own:
// - One logical byte stream, cut into parts of FileMaxSize bytes: "X.pdata", "X.pdata.002",
//   "X.pdata.003", ... Logical bytes [0, HeaderCount) hold the header, then the caller's records.
// - Header (256 bytes): "PDAT" (or 4 random bytes without the file identifier), 16-byte salt, the
//   fields (see SaveHeader), and a 16-byte check (SHA-256 of the bytes before it). Without the file
//   identifier everything after the salt is encrypted under SHA-256(salt): no fixed bytes show, but
//   the program can still check the header without the password.
// - Password: state = SHA-256(salt | UTF-8 password), then CodeMaxCount rounds state = SHA-256(state);
//   the header keeps the count and a hash of the final state (the verifier).
// - Value and page tables: AES-CTR key stream under SHA-256(final state [| file key]).
// - Content: AES-256-CTR, key = SHA-256(value table | page table), counter = logical offset / 16.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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

        private const int SaltIndex = 4;
        private const int BodyIndex = 20;
        private const int CheckIndex = 240;
        private const ulong PageOffset = 1UL << 40;
        private static readonly byte[] MyFileId = Encoding.ASCII.GetBytes("PDAT");

        private byte[] MySalt;
        private byte[] MyState;
        private byte[] MyVerifier;
        private uint MyCodeDone;
        private uint MyFileKey;
        private bool MyUseFileKey;
        private byte[] MyCodeArray;
        private byte[] MyValueMemory;
        private byte[] MyValuePageMemory;
        private uint MyValueDone;
        private uint MyPageDone;
        private byte[] MyKey;
        private ulong MyPosition;
        private List<FileStream> MyWriteParts;
        private FileStream[] MyParts;

        public Random Random { get; private set; }
        public string FilePath { get; private set; }
        public IOFileProtectedHandle FileHandle { get; private set; }
        /// <summary>Bytes per part file.</summary>
        public ulong FileMaxSize { get; private set; }
        public byte[] ValueMemory { get { return MyValueMemory; } }
        public byte[] ValuePageMemory { get { return MyValuePageMemory; } }
        public uint ValueMemorySize { get; private set; }
        public uint ValuePageMemorySize { get; private set; }
        /// <summary>Password rounds of the archive.</summary>
        public uint CodeMaxCount { get; private set; }
        public bool HasHeaderPass { get; private set; }
        /// <summary>Logical offset of the first record.</summary>
        public ulong HeaderCount { get { return (ulong)HeaderMaxSize; } }
        /// <summary>Logical end offset of the records.</summary>
        public ulong MemorySize { get; private set; }

        public IOFileProtected()
        {
            Random = new Random();
        }

        private static byte[] Hash(params byte[][] Parts)
        {
            using (SHA256 Sha = SHA256.Create())
            {
                foreach (byte[] Part in Parts)
                {
                    Sha.TransformBlock(Part, 0, Part.Length, null, 0);
                }
                Sha.TransformFinalBlock(new byte[0], 0, 0);
                return Sha.Hash;
            }
        }

        private static byte[] Slice(byte[] Source, int Index, int Count)
        {
            byte[] Result = new byte[Count];
            Array.Copy(Source, Index, Result, 0, Count);
            return Result;
        }

        /// <summary>Content key of an archive from its value and page tables.</summary>
        public static byte[] GetKey(byte[] ValueMemory, byte[] ValuePageMemory)
        {
            return Hash(ValueMemory, ValuePageMemory);
        }

        /// <summary>XORs Buffer[Index, Index+Count) with the AES-CTR key stream at logical Offset (counter block = Offset/16, little-endian).</summary>
        private static void Transform(byte[] Key, ulong Offset, byte[] Buffer, int Index, int Count)
        {
            if (Count == 0)
            {
                return;
            }
            int Skip = (int)(Offset % 16);
            byte[] Stream = new byte[(Skip + Count + 15) / 16 * 16];
            for (int Block = 0; Block < Stream.Length; Block += 16)
            {
                ulong Counter = Offset / 16 + (ulong)(Block / 16);
                for (int Byte = 0; Byte < 8; Byte++)
                {
                    Stream[Block + Byte] = (byte)(Counter >> (8 * Byte));
                }
            }
            using (Aes Cipher = Aes.Create())
            {
                Cipher.Mode = CipherMode.ECB;
                Cipher.Padding = PaddingMode.None;
                using (ICryptoTransform Encryptor = Cipher.CreateEncryptor(Key, new byte[16]))
                {
                    Encryptor.TransformBlock(Stream, 0, Stream.Length, Stream, 0);
                }
            }
            for (int Byte = 0; Byte < Count; Byte++)
            {
                Buffer[Index + Byte] ^= Stream[Skip + Byte];
            }
        }

        private static string GetPartPath(string FilePath, int Part)
        {
            return Part == 0 ? FilePath : FilePath + "." + (Part + 1).ToString("000");
        }

        /// <summary>
        /// Reads Count bytes at logical Offset from the parts of the archive FilePath into
        /// Buffer[Index...] and decrypts them with Key. Parts holds the part streams (a null entry is
        /// opened on first use); reads on one Parts array are serialised, so several threads can
        /// share it. Used by LoadMemory, LoadMemoryThreadSave and TDProtectedStream.
        /// </summary>
        public static bool LoadParts(string FilePath, ulong FileMaxSize, byte[] Key, FileStream[] Parts, ulong Offset, byte[] Buffer, int Index, int Count)
        {
            try
            {
                lock (Parts)
                {
                    for (int Done = 0; Done < Count; )
                    {
                        ulong Position = Offset + (ulong)Done;
                        int Part = (int)(Position / FileMaxSize);
                        if (Parts[Part] == null)
                        {
                            Parts[Part] = new FileStream(GetPartPath(FilePath, Part), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                        }
                        Parts[Part].Position = (long)(Position % FileMaxSize);
                        int Read = Parts[Part].Read(Buffer, Index + Done, (int)Math.Min((ulong)(Count - Done), FileMaxSize - Position % FileMaxSize));
                        if (Read <= 0)
                        {
                            return false;
                        }
                        Done += Read;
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

        private static bool IsEqual(byte[] Value, byte[] Target, int Index)
        {
            for (int Byte = 0; Byte < 16; Byte++)
            {
                if (Value[Byte] != Target[Index + Byte])
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsHeader(byte[] Header)
        {
            return IsEqual(Hash(Slice(Header, 0, CheckIndex)), Header, CheckIndex);
        }

        /// <summary>Encrypts or decrypts the part of a header without the file identifier.</summary>
        private static void HideHeader(byte[] Header)
        {
            Transform(Hash(Slice(Header, SaltIndex, 16)), BodyIndex, Header, BodyIndex, (int)HeaderMaxSize - BodyIndex);
        }

        /// <summary>Reads and checks the header of part 1: NotFound, NotVaild or None.</summary>
        private static IOFileProtectedError ReadHeader(string FilePath, out byte[] Header, out bool HasFileId)
        {
            Header = new byte[HeaderMaxSize];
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
                if (!IsHeader(Header))
                {
                    return IOFileProtectedError.NotVaild;
                }
            }
            return IOFileProtectedError.None;
        }

        private void ReadFields(byte[] Header)
        {
            MySalt = Slice(Header, SaltIndex, 16);
            HasHeaderPass = (Header[21] & 1) != 0;
            MyUseFileKey = (Header[21] & 2) != 0;
            MyFileKey = BitConverter.ToUInt32(Header, 22);
            CodeMaxCount = BitConverter.ToUInt32(Header, 26);
            MyVerifier = Slice(Header, 30, 16);
            ValueMemorySize = BitConverter.ToUInt32(Header, 62);
            ValuePageMemorySize = BitConverter.ToUInt32(Header, 66);
            FileMaxSize = BitConverter.ToUInt64(Header, 70);
            MemorySize = BitConverter.ToUInt64(Header, 78);
        }

        /// <summary>
        /// Reads the header without the password. HasPassword: a password was set; HasFileId: the
        /// "PDAT" identifier is present. LastOffset = end of the records.
        /// </summary>
        public static IOFileProtectedError CheckedArchiveFile(ref string FilePath, ref bool HasPassword, ref bool HasFileId, ref uint FileKey, ref byte Version, ref byte Flag, ref ulong LastOffset)
        {
            byte[] Header;
            IOFileProtectedError Result = ReadHeader(FilePath, out Header, out HasFileId);
            if (Result == IOFileProtectedError.None)
            {
                IOFileProtected Archive = new IOFileProtected();
                Archive.ReadFields(Header);
                HasPassword = Archive.HasHeaderPass;
                FileKey = Archive.MyFileKey;
                Version = Header[BodyIndex];
                Flag = Header[21];
                LastOffset = Archive.MemorySize;
            }
            return Result;
        }

        private static byte[] GetStartState(byte[] Salt, string Password)
        {
            return Hash(Salt, Encoding.UTF8.GetBytes(Password ?? ""));
        }

        private static byte[] GetVerifier(byte[] State)
        {
            return Hash(Encoding.ASCII.GetBytes("TDVerify"), State);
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

        /// <summary>Password rounds this machine does in Milliseconds (at least 1).</summary>
        public uint GenericCodeMaxCount(long Milliseconds)
        {
            byte[] State = new byte[32];
            uint Count = 0;
            Stopwatch Watch = Stopwatch.StartNew();
            do
            {
                State = Rounds(State, 256);
                Count += 256;
            }
            while (Watch.ElapsedMilliseconds < Milliseconds);
            return Count;
        }

        /// <summary>Save: new salt and file key, start state of the password rounds.</summary>
        public void GenericHeaderMemory(string Password)
        {
            MySalt = new byte[16];
            byte[] Key = new byte[4];
            using (RandomNumberGenerator Generator = RandomNumberGenerator.Create())
            {
                Generator.GetBytes(MySalt);
                Generator.GetBytes(Key);
            }
            MyFileKey = BitConverter.ToUInt32(Key, 0);
            MyState = GetStartState(MySalt, Password);
            MyCodeDone = 0;
        }

        /// <summary>Save: Count more password rounds.</summary>
        public void GenericCodeValue(uint Count)
        {
            MyState = Rounds(MyState, Count);
            MyCodeDone += Count;
        }

        /// <summary>Load: up to Count more rounds; Exit once the rounds are complete and the verifier matches.</summary>
        public IOFileProtectedError GetCodeValue(uint Count)
        {
            Count = Math.Min(Count, CodeMaxCount - MyCodeDone);
            GenericCodeValue(Count);
            return MyCodeDone == CodeMaxCount && IsEqual(GetVerifier(MyState), MyVerifier, 0) ? IOFileProtectedError.Exit : IOFileProtectedError.None;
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
            MyValueMemory = new byte[ValueCount];
            MyValuePageMemory = new byte[PageCount];
            MyValueDone = 0;
            MyPageDone = 0;
            MyKey = null;
        }

        /// <summary>Load: allocates the tables from the header and derives their key.</summary>
        public IOFileProtectedError GetValueMemory()
        {
            GenericCodeArray(MyUseFileKey);
            GenericValueMemory(ValueMemorySize, ValuePageMemorySize);
            return IOFileProtectedError.None;
        }

        private void FillTable(byte[] Table, ref uint Done, uint Count, ulong Offset)
        {
            Count = Math.Min(Count, (uint)Table.Length - Done);
            Transform(MyCodeArray, Offset + Done, Table, (int)Done, (int)Count);
            Done += Count;
        }

        public void GenericValueCode(uint Count)
        {
            FillTable(MyValueMemory, ref MyValueDone, Count, 0);
        }

        public void GenericValuePageCode(uint Count)
        {
            FillTable(MyValuePageMemory, ref MyPageDone, Count, PageOffset);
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
        /// Creates the first part as a temporary file ("X.pdata.tmp"; the archive being read may be
        /// the target) with the header area reserved. SaveHeader renames the parts over the targets.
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
                for (int Done = 0; Done < Buffer.Length; )
                {
                    ulong Position = Offset + (ulong)Done;
                    int Part = (int)(Position / FileMaxSize);
                    while (MyWriteParts.Count <= Part)
                    {
                        MyWriteParts.Add(new FileStream(GetPartPath(FilePath, MyWriteParts.Count) + ".tmp", FileMode.Create, FileAccess.Write, FileShare.None, 1));
                    }
                    int Length = (int)Math.Min((ulong)(Buffer.Length - Done), FileMaxSize - Position % FileMaxSize);
                    MyWriteParts[Part].Position = (long)(Position % FileMaxSize);
                    MyWriteParts[Part].Write(Buffer, Done, Length);
                    Done += Length;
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
            if (MyKey == null)
            {
                MyKey = GetKey(MyValueMemory, MyValuePageMemory);
            }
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

        private void CloseWriteParts()
        {
            for (int Part = 0; MyWriteParts != null && Part < MyWriteParts.Count; Part++)
            {
                MyWriteParts[Part].Dispose();
            }
        }

        /// <summary>
        /// Writes the header, then renames the temporary parts over the targets and deletes parts of
        /// an older, longer archive. Header fields (little-endian): [20] version, [21] flags (1 =
        /// password, 2 = file key in the table key), [22] file key, [26] rounds, [30] verifier (16),
        /// [62] value count, [66] page count, [70] FileMaxSize, [78] end offset.
        /// </summary>
        public IOFileProtectedError SaveHeader(bool UseFileKey, byte Version, string Password)
        {
            if (MyWriteParts == null)
            {
                return IOFileProtectedError.ProtectedNoFileHandle;
            }
            byte[] Header = new byte[HeaderMaxSize];
            Random.NextBytes(Header);
            Array.Clear(Header, BodyIndex, CheckIndex - BodyIndex);
            if (UseFileKey)
            {
                MyFileId.CopyTo(Header, 0);
            }
            MySalt.CopyTo(Header, SaltIndex);
            Header[BodyIndex] = Version;
            Header[21] = (byte)((string.IsNullOrEmpty(Password) ? 0 : 1) | (MyUseFileKey ? 2 : 0));
            BitConverter.GetBytes(MyFileKey).CopyTo(Header, 22);
            BitConverter.GetBytes(MyCodeDone).CopyTo(Header, 26);
            Array.Copy(GetVerifier(MyState), 0, Header, 30, 16);
            BitConverter.GetBytes(ValueMemorySize).CopyTo(Header, 62);
            BitConverter.GetBytes(ValuePageMemorySize).CopyTo(Header, 66);
            BitConverter.GetBytes(FileMaxSize).CopyTo(Header, 70);
            BitConverter.GetBytes(MyPosition).CopyTo(Header, 78);
            Array.Copy(Hash(Slice(Header, 0, CheckIndex)), 0, Header, CheckIndex, 16);
            if (!UseFileKey)
            {
                HideHeader(Header);
            }
            if (!WriteAt(0, Header))
            {
                return IOFileProtectedError.FileNoWrite;
            }
            try
            {
                CloseWriteParts();
                int Part = 0;
                for (; Part < MyWriteParts.Count || File.Exists(GetPartPath(FilePath, Part)); Part++)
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
            CloseWriteParts();
            for (int Part = 0; MyWriteParts != null && Part < MyWriteParts.Count; Part++)
            {
                File.Delete(GetPartPath(FilePath, Part) + ".tmp");
            }
            MyWriteParts = null;
        }

        /// <summary>Reads and checks the header and starts the password rounds.</summary>
        public IOFileProtectedError OpenFile(string FilePath, string Password)
        {
            this.FilePath = FilePath;
            FileHandle = new IOFileProtectedHandle(FilePath);
            byte[] Header;
            bool HasFileId;
            switch (ReadHeader(FilePath, out Header, out HasFileId))
            {
                case IOFileProtectedError.NotFound:
                    return IOFileProtectedError.NoFile;
                case IOFileProtectedError.NotVaild:
                    return IOFileProtectedError.NoData;
            }
            ReadFields(Header);
            if (Header[BodyIndex] > VersionCurrect)
            {
                return IOFileProtectedError.ErrorValuesNoCompareWithFile;
            }
            MyState = GetStartState(MySalt, Password);
            MyCodeDone = 0;
            return IOFileProtectedError.None;
        }

        /// <summary>Opens every part for reading; the handles stay valid even if a save replaces the files.</summary>
        public IOFileProtectedError OpenFiles()
        {
            FileStream[] Parts = new FileStream[(MemorySize - 1) / FileMaxSize + 1];
            MyKey = GetKey(MyValueMemory, MyValuePageMemory);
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

        /// <summary>As LoadMemory; safe from several threads at once (the part reads are serialised).</summary>
        public IOFileProtectedError LoadMemoryThreadSave(IntPtr Memory, uint Size, ulong Offset)
        {
            FileStream[] Parts = MyParts;
            if (Parts == null)
            {
                return IOFileProtectedError.ProtectedNoFileHandle;
            }
            byte[] Buffer = new byte[Math.Min(Size, 1u << 20)];
            for (uint Done = 0; Done < Size; )
            {
                int Count = (int)Math.Min(Size - Done, (uint)Buffer.Length);
                if (!LoadParts(FilePath, FileMaxSize, MyKey, Parts, Offset + Done, Buffer, 0, Count))
                {
                    return IOFileProtectedError.NoData;
                }
                Marshal.Copy(Buffer, 0, new IntPtr(Memory.ToInt64() + Done), Count);
                Done += (uint)Count;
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
                    foreach (FileStream Part in Parts)
                    {
                        Part.Dispose();
                    }
                }
            }
        }
    }
}
