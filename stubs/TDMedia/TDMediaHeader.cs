// Internal helper of the TDMedia stand-ins (the maker's TDMedia library is not available),
// written for the callers in src/: reads what a file's own header says about it (AVI, WAV, MP3:
// size, frame rate, length) and its audio tags (ID3v1, ID3v2, RIFF LIST/INFO). Nothing is
// decoded and nothing is guessed: a value the file does not state stays 0 or "".
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace TDMedia
{
    internal class TDMediaHeader
    {
        /// <summary>AVI with a video stream, MPEGAudio for WAV, MP3 or an AVI with sound only, Unknown for tags alone.</summary>
        public TDFileType FileType = TDFileType.Unknown;
        public bool HasVideo, HasAudio;
        public int Width, Height;
        /// <summary>Length in 100-ns ticks; FrameTicks is the length of one video frame.</summary>
        public long Duration, FrameTicks;
        public string Title = "", Artist = "", Album = "", Band = "", Genre = "", Year = "";
        /// <summary>Encoded cover picture (ID3v2 APIC/PIC), or null.</summary>
        public byte[] Picture;

        private bool MyTags;
        private bool MyTagFound;
        private string MyStreamType = "";
        private long MyMicroSecPerFrame, MyTotalFrames, MyByteRate, MyDataSize = -1;

        private static readonly string[] MyGenres = ("Blues|Classic Rock|Country|Dance|Disco|Funk|Grunge|Hip-Hop|Jazz|Metal|New Age|Oldies|Other|Pop|R&B|Rap|Reggae|Rock|Techno|Industrial|" +
            "Alternative|Ska|Death Metal|Pranks|Soundtrack|Euro-Techno|Ambient|Trip-Hop|Vocal|Jazz+Funk|Fusion|Trance|Classical|Instrumental|Acid|House|Game|Sound Clip|Gospel|Noise|" +
            "AlternRock|Bass|Soul|Punk|Space|Meditative|Instrumental Pop|Instrumental Rock|Ethnic|Gothic|Darkwave|Techno-Industrial|Electronic|Pop-Folk|Eurodance|Dream|Southern Rock|Comedy|Cult|Gangsta|" +
            "Top 40|Christian Rap|Pop/Funk|Jungle|Native American|Cabaret|New Wave|Psychadelic|Rave|Showtunes|Trailer|Lo-Fi|Tribal|Acid Punk|Acid Jazz|Polka|Retro|Musical|Rock & Roll|Hard Rock").Split('|');
        private static readonly int[] MyBitrate1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private static readonly int[] MyBitrate2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };

        /// <summary>Reads a file; null when it is none of the known kinds or cannot be read.</summary>
        public static TDMediaHeader Read(string Path, bool Tags)
        {
            try
            {
                using (FileStream Source = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return Read(Source, Tags);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static unsafe TDMediaHeader Read(IntPtr Memory, long Size, bool Tags)
        {
            if (Memory == IntPtr.Zero || Size <= 0) return null;
            using (UnmanagedMemoryStream Source = new UnmanagedMemoryStream((byte*)Memory, Size))
            {
                return Read(Source, Tags);
            }
        }

        public static TDMediaHeader Read(Stream Source, bool Tags)
        {
            try
            {
                TDMediaHeader Header = new TDMediaHeader();
                Header.MyTags = Tags;
                Source.Position = 0;
                byte[] Start = ReadBytes(Source, 12);
                if (Ascii(Start, 0, 4) == "RIFF")
                {
                    string Form = Ascii(Start, 8, 4);
                    if (Form != "AVI " && Form != "WAVE") return null;
                    Header.ReadRiff(Source, Math.Min(Source.Length, 8 + BitConverter.ToUInt32(Start, 4)), Form);
                    Header.SetRiff(Form == "AVI ");
                }
                else
                {
                    Header.ReadMpeg(Source, Start);
                }
                return (Header.FileType != TDFileType.Unknown || Header.MyTagFound) ? Header : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void SetRiff(bool Avi)
        {
            if (Avi && HasVideo)
            {
                if (FrameTicks <= 0 && MyMicroSecPerFrame > 0) FrameTicks = MyMicroSecPerFrame * 10;
                if (Duration <= 0 && FrameTicks > 0) Duration = MyTotalFrames * FrameTicks;
                if (Width > 0 && Height > 0 && FrameTicks > 0 && Duration > 0) FileType = TDFileType.AVI;
                return;
            }
            HasVideo = false;
            if (!Avi && MyByteRate > 0 && MyDataSize >= 0)
            {
                HasAudio = true;
                Duration = MyDataSize * 10000000L / MyByteRate;
            }
            if (HasAudio && Duration >= 0) FileType = TDFileType.MPEGAudio;
        }

        /// <summary>Walks RIFF chunks up to End; descends into the header and INFO lists, never into the media data.</summary>
        private void ReadRiff(Stream Source, long End, string List)
        {
            while (Source.Position + 8 <= End)
            {
                byte[] Head = ReadBytes(Source, 8);
                string Id = Ascii(Head, 0, 4);
                long Size = BitConverter.ToUInt32(Head, 4);
                long Next = Math.Min(Source.Position + Size + (Size & 1), End);
                if (Id == "LIST" && Size >= 4)
                {
                    string Type = Ascii(ReadBytes(Source, 4), 0, 4);
                    if (Type == "hdrl" || Type == "strl" || Type == "INFO") ReadRiff(Source, Next, Type);
                }
                else if (Id == "data")
                {
                    MyDataSize = Math.Min(Size, End - Source.Position);
                }
                else if (Size <= 65536)
                {
                    ReadChunk(Id, List, ReadBytes(Source, (int)Math.Min(Size, End - Source.Position)));
                }
                Source.Position = Next;
            }
        }

        private void ReadChunk(string Id, string List, byte[] Data)
        {
            if (List == "INFO")
            {
                if (!MyTags) return;
                string Text = Clean(Encoding.UTF8.GetString(Data));
                MyTagFound = true;
                if (Id == "INAM") Title = Text;
                else if (Id == "IART") Artist = Text;
                else if (Id == "IPRD") Album = Text;
                else if (Id == "IGNR") Genre = Text;
                else if (Id == "ICRD") Year = Text;
                return;
            }
            if (Id == "avih" && Data.Length >= 40)
            {
                MyMicroSecPerFrame = BitConverter.ToUInt32(Data, 0);
                MyTotalFrames = BitConverter.ToUInt32(Data, 16);
                if (Width == 0) Width = BitConverter.ToInt32(Data, 32);
                if (Height == 0) Height = Math.Abs(BitConverter.ToInt32(Data, 36));
            }
            else if (Id == "strh" && Data.Length >= 36)
            {
                MyStreamType = Ascii(Data, 0, 4);
                long Scale = BitConverter.ToUInt32(Data, 20), Rate = BitConverter.ToUInt32(Data, 24), Length = BitConverter.ToUInt32(Data, 32);
                if (Rate == 0) return;
                if (MyStreamType == "vids" && !HasVideo)
                {
                    HasVideo = true;
                    FrameTicks = Scale * 10000000L / Rate;
                    Duration = Length * FrameTicks;
                }
                else if (MyStreamType == "auds")
                {
                    HasAudio = true;
                    if (!HasVideo) Duration = Length * Scale * 10000000L / Rate;
                }
            }
            else if (Id == "strf" && MyStreamType == "vids" && Data.Length >= 12 && BitConverter.ToInt32(Data, 4) > 0)
            {
                // BITMAPINFOHEADER: the stream's own size wins over the main header.
                Width = BitConverter.ToInt32(Data, 4);
                Height = Math.Abs(BitConverter.ToInt32(Data, 8));
            }
            else if (Id == "fmt " && List == "WAVE" && Data.Length >= 12)
            {
                MyByteRate = BitConverter.ToUInt32(Data, 8);
            }
        }

        /// <summary>ID3v2 at the start, then two matching MPEG audio layer III frame headers; ID3v1 at the end.</summary>
        private void ReadMpeg(Stream Source, byte[] Start)
        {
            long Offset = 0;
            if (Ascii(Start, 0, 3) == "ID3")
            {
                long Size = ((Start[6] & 0x7F) << 21) | ((Start[7] & 0x7F) << 14) | ((Start[8] & 0x7F) << 7) | (Start[9] & 0x7F);
                Offset = 10 + Size + (((Start[5] & 0x10) != 0) ? 10 : 0);
                MyTagFound = true;
                if (MyTags)
                {
                    Source.Position = 10;
                    ReadId3(Start[3], Start[5], ReadBytes(Source, (int)Size));
                }
            }
            long End = Source.Length;
            if (End >= 128)
            {
                Source.Position = End - 128;
                byte[] Tag = ReadBytes(Source, 128);
                if (Ascii(Tag, 0, 3) == "TAG")
                {
                    End -= 128;
                    MyTagFound = true;
                    if (MyTags) ReadId3v1(Tag);
                }
            }
            // Look for the first frame a short way in (some files pad after the tag).
            Source.Position = Offset;
            byte[] Data = ReadBytes(Source, 4096 + 200);
            for (int Scan = 0; Scan + 4 <= Data.Length && Scan < 4096; Scan++)
            {
                int Length, Samples, SampleRate, Bitrate, Side;
                if (!FrameHeader(Data, Scan, out Length, out Samples, out SampleRate, out Bitrate, out Side)) continue;
                int N2, S2, R2, B2, D2;
                Source.Position = Offset + Scan + Length;
                byte[] Next = ReadBytes(Source, 4);
                if (!FrameHeader(Next, 0, out N2, out S2, out R2, out B2, out D2) || R2 != SampleRate) continue;
                // Xing/Info after the side information, or VBRI 32 bytes after the header, give the frame count.
                long Frames = 0;
                int Xing = Scan + 4 + Side;
                string XingId = Ascii(Data, Xing, 4);
                if ((XingId == "Xing" || XingId == "Info") && (Data[Xing + 7] & 1) != 0) Frames = BigEndian(Data, Xing + 8, 4);
                else if (Ascii(Data, Scan + 36, 4) == "VBRI") Frames = BigEndian(Data, Scan + 50, 4);
                if (Frames > 0) Duration = Frames * Samples * 10000000L / SampleRate;
                else Duration = (End - Offset - Scan) * 8 * 10000L / Bitrate;
                HasAudio = true;
                FileType = TDFileType.MPEGAudio;
                return;
            }
        }

        private static bool FrameHeader(byte[] Data, int Index, out int Length, out int Samples, out int SampleRate, out int Bitrate, out int Side)
        {
            Length = Samples = SampleRate = Bitrate = Side = 0;
            if (Data.Length < Index + 4 || Data[Index] != 0xFF || (Data[Index + 1] & 0xE0) != 0xE0) return false;
            int Version = (Data[Index + 1] >> 3) & 3, Layer = (Data[Index + 1] >> 1) & 3;
            int BitrateIndex = Data[Index + 2] >> 4, RateIndex = (Data[Index + 2] >> 2) & 3;
            if (Version == 1 || Layer != 1 || BitrateIndex == 0 || BitrateIndex == 15 || RateIndex == 3) return false;
            bool Mpeg1 = Version == 3, Mono = (Data[Index + 3] >> 6) == 3;
            SampleRate = new[] { 44100, 48000, 32000 }[RateIndex] >> (Mpeg1 ? 0 : (Version == 2 ? 1 : 2));
            Bitrate = (Mpeg1 ? MyBitrate1 : MyBitrate2)[BitrateIndex];
            Samples = Mpeg1 ? 1152 : 576;
            Length = (Samples / 8) * Bitrate * 1000 / SampleRate + ((Data[Index + 2] >> 1) & 1);
            Side = Mpeg1 ? (Mono ? 17 : 32) : (Mono ? 9 : 17);
            return true;
        }

        private void ReadId3v1(byte[] Tag)
        {
            Encoding Latin = Encoding.GetEncoding(28591);
            if (Title == "") Title = Clean(Latin.GetString(Tag, 3, 30));
            if (Artist == "") Artist = Clean(Latin.GetString(Tag, 33, 30));
            if (Album == "") Album = Clean(Latin.GetString(Tag, 63, 30));
            if (Year == "") Year = Clean(Latin.GetString(Tag, 93, 4));
            if (Genre == "" && Tag[127] < MyGenres.Length) Genre = MyGenres[Tag[127]];
        }

        /// <summary>Frames of an ID3v2.2/2.3/2.4 tag (body without the 10-byte header).</summary>
        private void ReadId3(int Version, int Flags, byte[] Tag)
        {
            if (Version < 4 && (Flags & 0x80) != 0) Tag = Unsync(Tag, 0, Tag.Length);
            int Index = 0, IdLength = (Version == 2) ? 3 : 4, HeadLength = (Version == 2) ? 6 : 10;
            if (Version > 2 && (Flags & 0x40) != 0) Index = (Version == 3) ? 4 + (int)BigEndian(Tag, 0, 4) : (int)SyncSafe(Tag, 0);
            while (Index + HeadLength <= Tag.Length && Tag[Index] != 0)
            {
                string Id = Ascii(Tag, Index, IdLength);
                long Size = (Version == 2) ? BigEndian(Tag, Index + 3, 3) : (Version == 4) ? SyncSafe(Tag, Index + 4) : BigEndian(Tag, Index + 4, 4);
                int Start = Index + HeadLength;
                if (Size < 0 || Start + Size > Tag.Length) break;
                Index = Start + (int)Size;
                int FormatFlags = (Version == 2) ? 0 : Tag[Start - 1];
                if ((Version == 3 && (FormatFlags & 0xC0) != 0) || (Version == 4 && (FormatFlags & 0x0C) != 0)) continue;
                byte[] Data = new byte[Size];
                Array.Copy(Tag, Start, Data, 0, Size);
                if (Version == 4 && (FormatFlags & 0x01) != 0 && Data.Length >= 4) Data = Sub(Data, 4);
                if (Version == 4 && (FormatFlags & 0x02) != 0) Data = Unsync(Data, 0, Data.Length);
                ReadFrame(Id, Data);
            }
        }

        private void ReadFrame(string Id, byte[] Data)
        {
            if (Data.Length < 2) return;
            if (Id == "APIC" || Id == "PIC")
            {
                // encoding, MIME (PIC: 3-byte format), picture type, description, picture bytes.
                int Index = (Id == "PIC") ? 4 : Array.IndexOf(Data, (byte)0, 1) + 1;
                if (Index <= 0 || Index >= Data.Length) return;
                int Type = Data[Index];
                Index = SkipText(Data, Data[0], Index + 1);
                if (Index >= Data.Length) return;
                if (Picture == null || Type == 3) Picture = Sub(Data, Index);
                return;
            }
            if (Id[0] != 'T') return;
            string Text = Clean(Decode(Data, Data[0], 1, Data.Length - 1));
            switch (Id)
            {
                case "TIT2": case "TT2": Title = Text; break;
                case "TPE1": case "TP1": Artist = Text; break;
                case "TALB": case "TAL": Album = Text; break;
                case "TPE2": case "TP2": Band = Text; break;
                case "TYER": case "TDRC": case "TYE": Year = Text; break;
                case "TCON": case "TCO": Genre = GenreName(Text); break;
            }
        }

        /// <summary>"(17)", "17" or "(17)Rock" become the ID3v1 genre name; other text stays.</summary>
        private static string GenreName(string Text)
        {
            string Number = Text;
            if (Text.StartsWith("(") && Text.IndexOf(')') > 0)
            {
                if (Text.IndexOf(')') < Text.Length - 1) return Text.Substring(Text.IndexOf(')') + 1).Trim();
                Number = Text.Substring(1, Text.IndexOf(')') - 1);
            }
            int Index;
            if (int.TryParse(Number, out Index) && Index >= 0 && Index < MyGenres.Length) return MyGenres[Index];
            if (Number == "RX") return "Remix";
            if (Number == "CR") return "Cover";
            return Text;
        }

        private static string Decode(byte[] Data, int Encoding, int Index, int Count)
        {
            if (Count <= 0) return "";
            switch (Encoding)
            {
                case 1:
                    // UTF-16 with a byte order mark (FF FE little, FE FF big endian).
                    bool Big = Count >= 2 && Data[Index] == 0xFE && Data[Index + 1] == 0xFF;
                    return (Big ? System.Text.Encoding.BigEndianUnicode : System.Text.Encoding.Unicode).GetString(Data, Index, Count).Replace("\uFEFF", "");
                case 2: return System.Text.Encoding.BigEndianUnicode.GetString(Data, Index, Count);
                case 3: return System.Text.Encoding.UTF8.GetString(Data, Index, Count);
                default: return System.Text.Encoding.GetEncoding(28591).GetString(Data, Index, Count);
            }
        }

        /// <summary>Index after a zero-terminated text (two zero bytes, aligned, for UTF-16).</summary>
        private static int SkipText(byte[] Data, int Encoding, int Index)
        {
            bool Wide = Encoding == 1 || Encoding == 2;
            while (Index < Data.Length)
            {
                if (!Wide && Data[Index] == 0) return Index + 1;
                if (Wide && Index + 1 < Data.Length && Data[Index] == 0 && Data[Index + 1] == 0) return Index + 2;
                Index += Wide ? 2 : 1;
            }
            return Index;
        }

        /// <summary>The first of several zero-separated values, trimmed; never null.</summary>
        private static string Clean(string Text)
        {
            int Zero = Text.IndexOf('\0');
            return ((Zero >= 0) ? Text.Substring(0, Zero) : Text).Trim();
        }

        private static byte[] Unsync(byte[] Data, int Index, int Count)
        {
            MemoryStream Result = new MemoryStream(Count);
            for (int Scan = Index; Scan < Index + Count; Scan++)
            {
                Result.WriteByte(Data[Scan]);
                if (Data[Scan] == 0xFF && Scan + 1 < Index + Count && Data[Scan + 1] == 0) Scan++;
            }
            return Result.ToArray();
        }

        private static byte[] Sub(byte[] Data, int Index)
        {
            byte[] Result = new byte[Data.Length - Index];
            Array.Copy(Data, Index, Result, 0, Result.Length);
            return Result;
        }

        private static long SyncSafe(byte[] Data, int Index)
        {
            return ((Data[Index] & 0x7F) << 21) | ((Data[Index + 1] & 0x7F) << 14) | ((Data[Index + 2] & 0x7F) << 7) | (Data[Index + 3] & 0x7F);
        }

        private static long BigEndian(byte[] Data, int Index, int Count)
        {
            long Value = 0;
            for (int Scan = 0; Scan < Count; Scan++) Value = (Value << 8) | Data[Index + Scan];
            return Value;
        }

        private static string Ascii(byte[] Data, int Index, int Count)
        {
            return (Index + Count <= Data.Length) ? Encoding.ASCII.GetString(Data, Index, Count) : "";
        }

        /// <summary>Up to Count bytes (fewer at the end of the source).</summary>
        private static byte[] ReadBytes(Stream Source, int Count)
        {
            byte[] Data = new byte[Math.Max(0, Count)];
            int Done = 0, Part;
            while (Done < Data.Length && (Part = Source.Read(Data, Done, Data.Length - Done)) > 0) Done += Part;
            if (Done < Data.Length) Array.Resize(ref Data, Done);
            return Data;
        }

        /// <summary>Fills the part of Rect inside a Width x Height 32-bit buffer with one colour.</summary>
        public static unsafe void FillRect(IntPtr Memory, int Width, int Height, RectangleF Rect, uint Color)
        {
            if (Memory == IntPtr.Zero) return;
            int Left = Math.Max(0, (int)Math.Floor(Rect.Left)), Top = Math.Max(0, (int)Math.Floor(Rect.Top));
            int Right = Math.Min(Width, (int)Math.Ceiling(Rect.Right)), Bottom = Math.Min(Height, (int)Math.Ceiling(Rect.Bottom));
            for (int Y = Top; Y < Bottom; Y++)
            {
                uint* Line = (uint*)Memory + (long)Y * Width;
                for (int X = Left; X < Right; X++) Line[X] = Color;
            }
        }

        /// <summary>Draws SourceRect of one 32-bit buffer scaled into Rect of another; Copy replaces, otherwise blends by alpha.</summary>
        public static void DrawImage(IntPtr Memory, int Width, int Height, RectangleF Rect, IntPtr Source, int SourceWidth, int SourceHeight, RectangleF SourceRect, bool Copy)
        {
            if (Memory == IntPtr.Zero || Source == IntPtr.Zero || Width <= 0 || Height <= 0 || SourceWidth <= 0 || SourceHeight <= 0) return;
            using (Bitmap Target = new Bitmap(Width, Height, Width * 4, PixelFormat.Format32bppArgb, Memory))
            using (Bitmap From = new Bitmap(SourceWidth, SourceHeight, SourceWidth * 4, PixelFormat.Format32bppArgb, Source))
            using (Graphics G = Graphics.FromImage(Target))
            using (ImageAttributes Attributes = new ImageAttributes())
            {
                Attributes.SetWrapMode(WrapMode.TileFlipXY);
                G.CompositingMode = Copy ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
                G.InterpolationMode = InterpolationMode.HighQualityBicubic;
                G.PixelOffsetMode = PixelOffsetMode.HighQuality;
                G.DrawImage(From, new[] { Rect.Location, new PointF(Rect.Right, Rect.Top), new PointF(Rect.Left, Rect.Bottom) }, SourceRect, GraphicsUnit.Pixel, Attributes);
                G.Flush();
                TDDraw.TDDrawImage.WriteBack(Target);
            }
        }
    }

    /// <summary>
    /// The common part of the video stand-ins: the file's own header, read from a path, from
    /// memory or through a stream (the project's TDProtectedStream).
    /// </summary>
    public abstract class TDMediaSource
    {
        internal TDMediaHeader MyHeader = new TDMediaHeader();
        internal bool MyOpen;

        internal TDMediaSource()
        {
        }

        public TDFileType FileType { get { return MyHeader.FileType; } }
        public bool HasVideo { get { return MyHeader.HasVideo; } }
        public int Width { get { return MyHeader.Width; } }
        public int Height { get { return MyHeader.Height; } }
        public long Duration { get { return MyHeader.Duration; } }

        public bool OpenSource(string Path)
        {
            return Open(TDMediaHeader.Read(Path, false));
        }

        public bool OpenSource(IntPtr Memory, long Size)
        {
            return Open(TDMediaHeader.Read(Memory, Size, false));
        }

        /// <summary>Reads the header through the stream, then closes it (the callers never do).</summary>
        public bool OpenSource(Stream Source)
        {
            if (Source == null) return false;
            using (Source)
            {
                return Open(TDMediaHeader.Read(Source, false));
            }
        }

        /// <summary>Takes a header that was read; false when it is none of the known kinds.</summary>
        internal virtual bool Open(TDMediaHeader Header)
        {
            Release();
            if (Header == null || Header.FileType == TDFileType.Unknown) return false;
            MyHeader = Header;
            MyOpen = true;
            return true;
        }

        public virtual void Release()
        {
            MyOpen = false;
        }
    }
}
