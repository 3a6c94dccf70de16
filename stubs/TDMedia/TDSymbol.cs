// Stand-in for TDSymbolThumbnail, TDSymbolPlayer, TDIconPlayer and TDSymbolImages of the maker's
// TDMedia library (not available), written from their callers in src/. Icons, cursors (ICO/CUR
// entries), animated cursors (ANI steps) and still pictures are decoded for real through
// System.Drawing. Programs (exe/dll) are recognised, but no icons or version texts are read from
// them here: they open with no frames and no texts.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using TDDraw;

namespace TDMedia
{
    /// <summary>Frames of icons, cursors and pictures for thumbnails; frame 0 is never drawn, frames are 1..Count-1.</summary>
    public class TDSymbolThumbnail
    {
        public const int FileDescription = 0;
        public const int ProductName = 1;
        public const int ProductVersion = 2;
        public const int LegalCopyright = 3;

        private TDFrames MyFrames;

        /// <summary>Most frames to read, frame 0 included; -1 = all.</summary>
        public int MaxCount { get; set; }
        public TDFileType FileType { get; private set; }
        public int Count { get; private set; }
        /// <summary>Version texts of a program: always null here (not read by this stand-in).</summary>
        public string[] ResourceTextArray { get { return null; } }

        public TDSymbolThumbnail()
        {
            MaxCount = -1;
        }

        public bool OpenSource(IntPtr Memory, ulong Size, string Extension)
        {
            return Open(TDFrames.ReadHeader(Memory, (long)Size), () => TDFrames.Load(Memory, (long)Size));
        }

        public bool OpenSource(string Path)
        {
            return Open(TDFrames.ReadHeader(Path), () => TDFrames.Load(Path));
        }

        private bool Open(byte[] Header, Func<byte[]> Load)
        {
            Release();
            if (Header == null) return false;
            TDPictureKind Kind = TDFrames.Sniff(Header);
            if (Kind == TDPictureKind.Program)
            {
                FileType = TDFileType.Resource;
                return true;
            }
            MyFrames = TDFrames.Open(Load(), MaxCount > 1 ? MaxCount - 1 : 0);
            if (MyFrames == null) return false;
            Count = (MaxCount > 1 ? Math.Min(MyFrames.Count, MaxCount - 1) : MyFrames.Count) + 1;
            FileType = (Count == 2) ? TDFileType.IconFormat : (Kind == TDPictureKind.Cursor || Kind == TDPictureKind.Ani) ? TDFileType.Cursor : TDFileType.Icon;
            return true;
        }

        public Size GetFrameSize(int Index)
        {
            return MyFrames == null ? Size.Empty : MyFrames.GetSize(Index - 1);
        }

        /// <summary>Draws the Source window of frame Index over the pixels in Dest (alpha kept).</summary>
        public void MakeFrameImageQuality(IntPtr Memory, int Width, int Height, int Index, RectangleF Dest, RectangleF Source)
        {
            if (MyFrames == null) return;
            using (Bitmap Frame = MyFrames.GetFrame(Index - 1).CreateBitmap())
            {
                TDDrawSurface.Draw(Memory, Width, Height, Dest, null, Frame, Source, true, true);
            }
        }

        public void Release()
        {
            if (MyFrames != null) MyFrames.Release();
            MyFrames = null;
            Count = 0;
        }
    }

    /// <summary>Plays the frames of an icon, cursor or animated cursor; each frame has its own size.</summary>
    public class TDSymbolPlayer : TDFramePlayer
    {
        private Size[] MySizes = new Size[0];

        /// <summary>Icon, or SymbolBinary for cursors and animated cursors.</summary>
        public TDFileType FileType { get; private set; }

        /// <summary>Size of the current frame.</summary>
        public override Size Size { get { return GetFrameSize((int)FramePosition); } }

        public bool OpenSource(IntPtr Memory, ulong Size)
        {
            return OpenSymbol(TDFrames.Load(Memory, (long)Size));
        }

        public bool OpenSource(string Path)
        {
            return OpenSymbol(TDFrames.Load(Path));
        }

        private bool OpenSymbol(byte[] Data)
        {
            if (!Open(Data)) return false;
            MySizes = new Size[FrameCount];
            for (int i = 0; i < FrameCount; i++) MySizes[i] = MyFrames.GetSize(i);
            FileType = (MyFrames.Kind == TDPictureKind.Cursor || MyFrames.Kind == TDPictureKind.Ani) ? TDFileType.SymbolBinary : TDFileType.Icon;
            return true;
        }

        public Size GetFrameSize(int Index)
        {
            return MySizes.Length == 0 ? Size.Empty : MySizes[Math.Max(0, Math.Min(MySizes.Length - 1, Index))];
        }

        /// <summary>Size of the current frame (the bool is always true in the callers).</summary>
        public Size GetFrameSize(bool Current)
        {
            return GetFrameSize((int)FramePosition);
        }
    }

    /// <summary>Plays an icon's frames as one sequence, each frame shown at the size of the largest.</summary>
    public class TDIconPlayer : TDFramePlayer
    {
        public bool OpenSource(IntPtr Memory, ulong Size)
        {
            return Open(TDFrames.Load(Memory, (long)Size));
        }

        public bool OpenSource(string Path)
        {
            return Open(TDFrames.Load(Path));
        }

        /// <summary>The only sequence (0), or -1 when nothing is open.</summary>
        public int GetSequenceIndexMaxSize()
        {
            return MyFrames == null ? -1 : 0;
        }

        public void SetSequenceIndex(int Index)
        {
        }
    }

    /// <summary>Shared symbols; read by several threads at once, never changed after they are made.</summary>
    public static class TDSymbolImages
    {
        private static readonly TDDrawImage MyStopLarge = MakeStop(48);

        /// <summary>A "stop" symbol (red disc, white bar), 48 x 48 with alpha.</summary>
        public static TDDrawImage StopLarge { get { return MyStopLarge; } }

        private static TDDrawImage MakeStop(int Size)
        {
            TDDrawImage Image = new TDDrawImage(Size, Size, true);
            using (Bitmap Target = Image.CreateBitmap())
            using (Graphics G = Graphics.FromImage(Target))
            using (SolidBrush Red = new SolidBrush(Color.FromArgb(220, 40, 40)))
            {
                G.SmoothingMode = SmoothingMode.AntiAlias;
                G.FillEllipse(Red, 1, 1, Size - 2, Size - 2);
                G.FillRectangle(Brushes.White, Size / 5, Size * 2 / 5, Size * 3 / 5, Size / 5);
                G.Flush();
                TDDrawImage.WriteBack(Target);
            }
            return Image;
        }
    }
}
