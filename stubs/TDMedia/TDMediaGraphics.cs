// Stand-in for TDMediaGraphics and TDMemoryPointer of the maker's TDMedia library (not
// available), written from their callers in src/; also the common part of the frame players and
// the picture decoder they share (System.Drawing, with GIF and icon structures parsed by hand).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using TDDraw;

namespace TDMedia
{
    public static class TDMediaGraphics
    {
        /// <summary>Nothing to set up: System.Drawing needs no start-up.</summary>
        public static void StartUp()
        {
        }
    }

    /// <summary>A memory block (address and size).</summary>
    public class TDMemoryPointer
    {
        public IntPtr Memory { get; private set; }
        public long Size { get; private set; }

        public TDMemoryPointer(IntPtr Memory, long Size)
        {
            this.Memory = Memory;
            this.Size = Size;
        }
    }

    internal enum TDPictureKind
    {
        None, Gif, Icon, Cursor, Ani, Picture, Program
    }

    /// <summary>
    /// The frames of a picture: GIF frames composed on demand (libgdiplus gives the frames
    /// uncomposed and only the first delay, so the blocks are parsed here), icon and cursor
    /// entries, animated cursor steps, or a single still picture.
    /// </summary>
    internal sealed class TDFrames
    {
        public TDPictureKind Kind;
        public int Count;
        public Size MaxSize;
        private Size[] MySizes;
        private int[] MyDelays;
        private TDDrawImage[] MyImages;
        private Image MyGif;
        /// <summary>libgdiplus files a GIF without a loop extension under Page, not Time.</summary>
        private FrameDimension MyGifDimension;
        private Rectangle[] MyRects;
        private int[] MyDispose;
        private TDDrawImage MyCanvas;
        private TDDrawImage MyBackup;
        private int MyCanvasIndex = -1;

        public static TDPictureKind Sniff(byte[] Data)
        {
            if (Text(Data, 0, "GIF8")) return TDPictureKind.Gif;
            if (Data.Length >= 6 && (Data[4] | Data[5]) != 0 && Text(Data, 0, "\0\0\u0001\0")) return TDPictureKind.Icon;
            if (Data.Length >= 6 && (Data[4] | Data[5]) != 0 && Text(Data, 0, "\0\0\u0002\0")) return TDPictureKind.Cursor;
            if (Text(Data, 0, "RIFF") && Text(Data, 8, "ACON")) return TDPictureKind.Ani;
            if (Text(Data, 0, "MZ")) return TDPictureKind.Program;
            if (Text(Data, 0, "BM") || Text(Data, 0, "\u0089PNG") || Text(Data, 0, "\u00FF\u00D8\u00FF") || Text(Data, 0, "II*\0") || Text(Data, 0, "MM\0*")) return TDPictureKind.Picture;
            return TDPictureKind.None;
        }

        internal static bool Text(byte[] Data, int Offset, string Value)
        {
            if (Offset + Value.Length > Data.Length) return false;
            for (int i = 0; i < Value.Length; i++) if (Data[Offset + i] != Value[i]) return false;
            return true;
        }

        /// <summary>The first bytes (up to 64) of a memory block or a file; null when it can't be read.</summary>
        public static byte[] ReadHeader(IntPtr Memory, long Size)
        {
            if (Memory == IntPtr.Zero || Size <= 0) return null;
            byte[] Header = new byte[Math.Min(64, Size)];
            Marshal.Copy(Memory, Header, 0, Header.Length);
            return Header;
        }

        public static byte[] ReadHeader(string Path)
        {
            return Read(Path, 64);
        }

        private static byte[] Read(string Path, long MaxSize)
        {
            try
            {
                using (FileStream Stream = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (Stream.Length > int.MaxValue) return null;
                    byte[] Data = new byte[Math.Min(MaxSize, Stream.Length)];
                    int Done = 0, Step;
                    while (Done < Data.Length && (Step = Stream.Read(Data, Done, Data.Length - Done)) > 0) Done += Step;
                    return Data;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool IsPicture(byte[] Header)
        {
            TDPictureKind Kind = (Header == null) ? TDPictureKind.None : Sniff(Header);
            return Kind != TDPictureKind.None && Kind != TDPictureKind.Program;
        }

        /// <summary>The bytes of a memory block or a file, or null when its header is no known picture.</summary>
        public static byte[] Load(IntPtr Memory, long Size)
        {
            if (!IsPicture(ReadHeader(Memory, Size)) || Size > int.MaxValue) return null;
            byte[] Data = new byte[Size];
            Marshal.Copy(Memory, Data, 0, (int)Size);
            return Data;
        }

        public static byte[] Load(string Path)
        {
            return IsPicture(ReadHeader(Path)) ? Read(Path, int.MaxValue) : null;
        }

        /// <summary>Decodes the frames (at most MaxCount of icon and cursor frames when MaxCount > 0); null when nothing can be decoded.</summary>
        public static TDFrames Open(byte[] Data, int MaxCount)
        {
            if (Data == null) return null;
            TDFrames Frames = new TDFrames();
            try
            {
                Frames.Kind = Sniff(Data);
                switch (Frames.Kind)
                {
                    case TDPictureKind.Gif:
                        Frames.OpenGif(Data);
                        break;
                    case TDPictureKind.Icon:
                    case TDPictureKind.Cursor:
                        Frames.MyImages = DecodeIcon(Data, 0, Data.Length, MaxCount);
                        break;
                    case TDPictureKind.Ani:
                        Frames.OpenAni(Data, MaxCount);
                        break;
                    case TDPictureKind.Picture:
                        Frames.MyImages = new TDDrawImage[] { Decode(Data, 0, Data.Length) };
                        break;
                }
                if (Frames.MyImages != null)
                {
                    Frames.Count = Frames.MyImages.Length;
                    Frames.MySizes = new Size[Frames.Count];
                    for (int i = 0; i < Frames.Count; i++) Frames.MySizes[i] = Frames.MyImages[i].Size;
                }
                if (Frames.Count < 1) throw new InvalidDataException();
                foreach (Size Size in Frames.MySizes) Frames.MaxSize = new Size(Math.Max(Frames.MaxSize.Width, Size.Width), Math.Max(Frames.MaxSize.Height, Size.Height));
                if (Frames.MaxSize.Width < 1 || Frames.MaxSize.Height < 1) throw new InvalidDataException();
                return Frames;
            }
            catch (Exception)
            {
                Frames.Release();
                return null;
            }
        }

        private static TDDrawImage Decode(byte[] Data, int Offset, int Length)
        {
            using (MemoryStream Stream = new MemoryStream(Data, Offset, Length))
            using (Image Picture = Image.FromStream(Stream))
            {
                return TDDrawImage.FromImage(Picture);
            }
        }

        /// <summary>
        /// Each entry of an ICONDIR on its own: PNG entries directly, the others as a one-entry
        /// icon file of type 1 (libgdiplus refuses cursors). Entries that fail are left out.
        /// </summary>
        private static TDDrawImage[] DecodeIcon(byte[] Data, int Offset, int Length, int MaxCount)
        {
            int Count = BitConverter.ToUInt16(Data, Offset + 4);
            List<TDDrawImage> Images = new List<TDDrawImage>();
            for (int i = 0; i < Count && (MaxCount <= 0 || Images.Count < MaxCount); i++)
            {
                int Entry = Offset + 6 + 16 * i;
                int Size = BitConverter.ToInt32(Data, Entry + 8), Start = Offset + BitConverter.ToInt32(Data, Entry + 12);
                if (Size <= 0 || Start < Offset || Start + Size > Offset + Length) continue;
                try
                {
                    if (Data[Start] == 0x89)
                    {
                        Images.Add(Decode(Data, Start, Size));
                        continue;
                    }
                    byte[] One = new byte[22 + Size];
                    One[2] = 1;
                    One[4] = 1;
                    Array.Copy(Data, Entry, One, 6, 16);
                    BitConverter.GetBytes(22).CopyTo(One, 18);
                    Array.Copy(Data, Start, One, 22, Size);
                    Images.Add(Decode(One, 0, One.Length));
                }
                catch (Exception)
                {
                }
            }
            return Images.ToArray();
        }

        /// <summary>RIFF ACON: anih (frame and step count, default rate in 1/60 s), optional rate and seq, LIST fram of icon files.</summary>
        private void OpenAni(byte[] Data, int MaxCount)
        {
            int Steps = 0, Rate = 10;
            int[] Rates = null, Sequence = null;
            List<TDDrawImage> Icons = new List<TDDrawImage>();
            int Position = 12;
            while (Position + 8 <= Data.Length)
            {
                int Size = BitConverter.ToInt32(Data, Position + 4), Start = Position + 8;
                if (Size < 0 || Start + Size > Data.Length) break;
                if (Text(Data, Position, "anih") && Size >= 36)
                {
                    Steps = BitConverter.ToInt32(Data, Start + 8);
                    Rate = Math.Max(1, BitConverter.ToInt32(Data, Start + 28));
                }
                else if (Text(Data, Position, "rate") || Text(Data, Position, "seq "))
                {
                    int[] Values = new int[Size / 4];
                    for (int i = 0; i < Values.Length; i++) Values[i] = BitConverter.ToInt32(Data, Start + 4 * i);
                    if (Data[Position] == 'r') Rates = Values; else Sequence = Values;
                }
                else if (Text(Data, Position, "LIST") && Text(Data, Start, "fram"))
                {
                    Position = Start + 4;
                    continue;
                }
                else if (Text(Data, Position, "icon"))
                {
                    TDDrawImage[] Icon = DecodeIcon(Data, Start, Size, 1);
                    Icons.Add(Icon.Length > 0 ? Icon[0] : null);
                }
                Position = Start + Size + (Size & 1);
            }
            if (Steps < 1 || Sequence == null) Steps = Icons.Count;
            if (MaxCount > 0) Steps = Math.Min(Steps, MaxCount);
            List<TDDrawImage> Images = new List<TDDrawImage>();
            List<int> Delays = new List<int>();
            for (int i = 0; i < Steps; i++)
            {
                int Index = (Sequence != null && i < Sequence.Length) ? Sequence[i] : i;
                if (Index < 0 || Index >= Icons.Count || Icons[Index] == null) continue;
                Images.Add(Icons[Index]);
                Delays.Add(Math.Max(1, (Rates != null && i < Rates.Length) ? Rates[i] : Rate) * 1000 / 60);
            }
            foreach (TDDrawImage Icon in Icons) if (Icon != null && !Images.Contains(Icon)) Icon.Release();
            MyImages = Images.ToArray();
            MyDelays = Delays.ToArray();
        }

        /// <summary>Reads frame rectangles, disposal methods and delays from the GIF blocks.</summary>
        private void OpenGif(byte[] Data)
        {
            MyGif = Image.FromStream(new MemoryStream(Data));
            MyGifDimension = new FrameDimension(MyGif.FrameDimensionsList[0]);
            int Frames = 1;
            try
            {
                Frames = MyGif.GetFrameCount(MyGifDimension);
            }
            catch (Exception)
            {
            }
            List<Rectangle> Rects = new List<Rectangle>();
            List<int> Delays = new List<int>();
            List<int> Dispose = new List<int>();
            int Position = 13, Delay = 0, Disposal = 0;
            if ((Data[10] & 0x80) != 0) Position += 3 << ((Data[10] & 7) + 1);
            while (Position + 1 < Data.Length && Rects.Count < Frames)
            {
                byte Block = Data[Position++];
                if (Block == 0x21)
                {
                    byte Label = Data[Position++];
                    if (Label == 0xF9 && Position + 4 < Data.Length && Data[Position] >= 4)
                    {
                        Disposal = (Data[Position + 1] >> 2) & 7;
                        Delay = Data[Position + 2] | (Data[Position + 3] << 8);
                    }
                    Position = SkipBlocks(Data, Position);
                }
                else if (Block == 0x2C && Position + 9 < Data.Length)
                {
                    Rects.Add(new Rectangle(BitConverter.ToUInt16(Data, Position), BitConverter.ToUInt16(Data, Position + 2), BitConverter.ToUInt16(Data, Position + 4), BitConverter.ToUInt16(Data, Position + 6)));
                    byte Flags = Data[Position + 8];
                    Position += 9;
                    if ((Flags & 0x80) != 0) Position += 3 << ((Flags & 7) + 1);
                    Position = SkipBlocks(Data, Position + 1);
                    // Browsers show delays under 20 ms as 100 ms.
                    Delays.Add(Delay < 2 ? 100 : Delay * 10);
                    Dispose.Add(Disposal);
                    Delay = 0;
                    Disposal = 0;
                }
                else break;
            }
            Count = Math.Max(1, Math.Min(Frames, Rects.Count));
            MySizes = new Size[Count];
            MyRects = new Rectangle[Count];
            MyDelays = new int[Count];
            MyDispose = new int[Count];
            for (int i = 0; i < Count; i++)
            {
                MySizes[i] = MyGif.Size;
                MyRects[i] = i < Rects.Count ? Rects[i] : new Rectangle(Point.Empty, MyGif.Size);
                MyDelays[i] = i < Delays.Count ? Delays[i] : 100;
                MyDispose[i] = i < Dispose.Count ? Dispose[i] : 0;
            }
            MyCanvas = new TDDrawImage(MyGif.Width, MyGif.Height, true);
        }

        private static int SkipBlocks(byte[] Data, int Position)
        {
            while (Position < Data.Length && Data[Position] != 0) Position += Data[Position] + 1;
            return Position + 1;
        }

        public Size GetSize(int Index)
        {
            return MySizes[Math.Max(0, Math.Min(Count - 1, Index))];
        }

        /// <summary>Display time of a frame in milliseconds (still pictures and icons: one second).</summary>
        public int GetDelay(int Index)
        {
            return (MyDelays != null && Index >= 0 && Index < MyDelays.Length) ? MyDelays[Index] : 1000;
        }

        /// <summary>The frame as it is shown (GIF: composed over the frames before it).</summary>
        public TDDrawImage GetFrame(int Index)
        {
            Index = Math.Max(0, Math.Min(Count - 1, Index));
            if (MyGif == null) return MyImages[Index];
            if (Index < MyCanvasIndex)
            {
                MyCanvas.ClearMemory();
                MyCanvasIndex = -1;
            }
            while (MyCanvasIndex < Index)
            {
                if (MyCanvasIndex >= 0)
                {
                    if (MyDispose[MyCanvasIndex] == 2) TDDrawSurface.Fill(MyCanvas.Memory, MyCanvas.Width, MyCanvas.Height, MyRects[MyCanvasIndex], 0);
                    if (MyDispose[MyCanvasIndex] == 3 && MyBackup != null) Copy(MyBackup, MyCanvas);
                }
                int Next = ++MyCanvasIndex;
                if (MyDispose[Next] == 3)
                {
                    if (MyBackup == null) MyBackup = new TDDrawImage(MyCanvas.Width, MyCanvas.Height);
                    Copy(MyCanvas, MyBackup);
                }
                if (Count > 1) MyGif.SelectActiveFrame(MyGifDimension, Next);
                TDDrawSurface.Draw(MyCanvas.Memory, MyCanvas.Width, MyCanvas.Height, MyRects[Next], null, MyGif, MyRects[Next], true, false);
            }
            return MyCanvas;
        }

        private static void Copy(TDDrawImage From, TDDrawImage To)
        {
            unsafe
            {
                Buffer.MemoryCopy((void*)From.Memory, (void*)To.Memory, To.SLargeByteSize, From.SLargeByteSize);
            }
        }

        public void Release()
        {
            if (MyImages != null) foreach (TDDrawImage Image in MyImages) if (Image != null) Image.Release();
            if (MyGif != null) MyGif.Dispose();
            if (MyCanvas != null) MyCanvas.Release();
            if (MyBackup != null) MyBackup.Release();
            MyImages = null;
            MyGif = null;
            MyCanvas = null;
            MyBackup = null;
        }
    }

    /// <summary>
    /// Common part of the frame players: transport, a clock paced by the frames' own delays, and
    /// drawing the current frame into a caller's buffer.
    /// </summary>
    public abstract class TDFramePlayer
    {
        internal TDFrames MyFrames;
        private int MyCount;
        private Size MySize;
        private int MyPosition;
        private bool MyRedraw;
        private bool MyEnded;
        private long MyDue;
        private readonly Stopwatch MyClock = Stopwatch.StartNew();

        internal TDFramePlayer()
        {
        }

        public int FrameCount { get { return MyCount; } }
        public int Width { get { return Size.Width; } }
        public int Height { get { return Size.Height; } }
        public virtual Size Size { get { return MySize; } }
        public bool Repeat { get; set; }
        public uint BackColor { get; set; }
        public TDPlayerState State { get; private set; }

        /// <summary>Current frame; setting it seeks, and the next MakeFrame returns Success once.</summary>
        public long FramePosition
        {
            get { return MyPosition; }
            set
            {
                MyPosition = (int)Math.Max(0, Math.Min(MyCount - 1, value));
                MyRedraw = true;
                MyEnded = false;
                MyDue = MyClock.ElapsedMilliseconds + Delay();
            }
        }

        internal bool Open(byte[] Data)
        {
            Release();
            MyFrames = TDFrames.Open(Data, 0);
            if (MyFrames == null) return false;
            MyCount = MyFrames.Count;
            MySize = MyFrames.MaxSize;
            MyPosition = 0;
            MyRedraw = false;
            MyEnded = false;
            State = TDPlayerState.Stop;
            return true;
        }

        private int Delay()
        {
            return MyFrames == null ? 1000 : MyFrames.GetDelay(MyPosition);
        }

        public void Play()
        {
            if (MyFrames == null) return;
            if (MyEnded)
            {
                MyEnded = false;
                MyPosition = 0;
                MyRedraw = true;
            }
            if (State != TDPlayerState.Play) MyDue = MyClock.ElapsedMilliseconds + Delay();
            State = TDPlayerState.Play;
        }

        public void Pause()
        {
            if (State == TDPlayerState.Play) State = TDPlayerState.Pause;
        }

        public void Stop()
        {
            State = TDPlayerState.Stop;
            MyEnded = false;
            if (MyPosition != 0)
            {
                MyPosition = 0;
                MyRedraw = true;
            }
        }

        /// <summary>Waits up to Milliseconds; true when a frame is due (or a seek wants a redraw).</summary>
        public bool WaitForFrame(int Milliseconds)
        {
            if (MyFrames != null && MyRedraw) return true;
            if (MyFrames == null || State != TDPlayerState.Play)
            {
                Thread.Sleep(Milliseconds);
                return false;
            }
            long Wait = MyDue - MyClock.ElapsedMilliseconds;
            if (Wait > Milliseconds)
            {
                Thread.Sleep(Milliseconds);
                return false;
            }
            if (Wait > 0) Thread.Sleep((int)Wait);
            return true;
        }

        /// <summary>Success when a new frame is current, Ended once at the end without Repeat, else Idle.</summary>
        public TDFrameState MakeFrame()
        {
            if (MyFrames == null) return TDFrameState.Idle;
            if (MyRedraw)
            {
                MyRedraw = false;
                return TDFrameState.Success;
            }
            long Now = MyClock.ElapsedMilliseconds;
            if (State != TDPlayerState.Play || Now < MyDue) return TDFrameState.Idle;
            if (MyPosition + 1 >= MyCount)
            {
                if (!Repeat)
                {
                    State = TDPlayerState.Stop;
                    MyEnded = true;
                    return TDFrameState.Ended;
                }
                MyPosition = 0;
            }
            else MyPosition++;
            MyDue += Delay();
            if (MyDue < Now) MyDue = Now + Delay();
            return TDFrameState.Success;
        }

        /// <summary>The current frame at its own size into a buffer of that size.</summary>
        public void MakeImage(IntPtr Memory, int Width, int Height)
        {
            if (MyFrames == null) return;
            TDDrawImage Frame = MyFrames.GetFrame(MyPosition);
            TDDrawSurface.Fill(Memory, Width, Height, new Rectangle(0, 0, Width, Height), 0);
            using (Bitmap Source = Frame.CreateBitmap())
            {
                TDDrawSurface.Draw(Memory, Width, Height, new RectangleF(0, 0, Frame.Width, Frame.Height), null, Source, new RectangleF(0, 0, Frame.Width, Frame.Height), false, false);
            }
        }

        /// <summary>
        /// Draws the Source window of the current frame (in the coordinates of Size) into Dest of
        /// the buffer over BackColor; false when nothing is open.
        /// </summary>
        public bool MakeFrameImageQuality(IntPtr Memory, int Width, int Height, RectangleF Dest, RectangleF Source)
        {
            if (MyFrames == null) return false;
            TDDrawImage Frame = MyFrames.GetFrame(MyPosition);
            Size Logical = Size;
            float ScaleX = (float)Frame.Width / Math.Max(1, Logical.Width), ScaleY = (float)Frame.Height / Math.Max(1, Logical.Height);
            TDDrawSurface.Fill(Memory, Width, Height, Rectangle.Round(Dest), BackColor);
            using (Bitmap From = Frame.CreateBitmap())
            {
                TDDrawSurface.Draw(Memory, Width, Height, Dest, null, From, new RectangleF(Source.X * ScaleX, Source.Y * ScaleY, Source.Width * ScaleX, Source.Height * ScaleY), true, true);
            }
            return true;
        }

        /// <summary>Closes the source; harmless when nothing is open. Sizes and counts stay readable.</summary>
        public void Release()
        {
            if (MyFrames != null) MyFrames.Release();
            MyFrames = null;
            State = TDPlayerState.Stop;
            MyRedraw = false;
        }
    }
}
