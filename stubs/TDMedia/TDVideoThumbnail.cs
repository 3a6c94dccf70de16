// Stand-in for TDVideoThumbnail of the maker's TDMedia library (not available), written from its
// callers in src/ (TDProtectedThumbnailThread.MakeVideo). PLAIN STAND-IN: no video decoder is
// available here. Size, length and streams come from the file's own header (AVI, WAV, MP3); a
// sample is a blank (black) frame at the frame time reached; other formats answer "can't open".
using System;
using System.Drawing;
using System.IO;

namespace TDMedia
{
    public class TDVideoThumbnail
    {
        private TDMediaHeader MyHeader = new TDMediaHeader();
        private bool MyOpen;

        public bool HasVideo { get { return MyHeader.HasVideo; } }
        /// <summary>True for sound; an MP3 cover picture is not video.</summary>
        public bool HasAudio { get { return MyHeader.HasAudio; } }
        public long Duration { get { return MyHeader.Duration; } }
        public int Width { get { return MyHeader.Width; } }
        public int Height { get { return MyHeader.Height; } }
        public TDFileType FileType { get { return MyHeader.FileType; } }
        /// <summary>Kept only: there is no decoder to limit.</summary>
        public int MaxSampleCount { get; set; }
        /// <summary>Time of the last sample (start of its frame).</summary>
        public long Position { get; private set; }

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

        private bool Open(TDMediaHeader Header)
        {
            Release();
            if (Header == null || Header.FileType == TDFileType.Unknown) return false;
            MyHeader = Header;
            Position = 0;
            MyOpen = true;
            return true;
        }

        public void Release()
        {
            MyOpen = false;
        }

        /// <summary>Seeks to the frame at Time (clamped to the last frame).</summary>
        public bool MakeSample(long Time)
        {
            if (!MyOpen || !HasVideo) return false;
            long Frame = Math.Max(0, Math.Min(Time, Duration - 1)) / MyHeader.FrameTicks;
            Position = Frame * MyHeader.FrameTicks;
            return true;
        }

        /// <summary>Draws the sampled (blank) frame: black in the cell.</summary>
        public bool MakeFrameImage(IntPtr Memory, int Width, int Height, RectangleF Rect, RectangleF SourceRect)
        {
            if (!MyOpen || !HasVideo) return false;
            TDMediaHeader.FillRect(Memory, Width, Height, Rect, 0xFF000000);
            return true;
        }

        /// <summary>Draws the error symbol centred in the cell, shrunk to fit.</summary>
        public void MakeFrameImageError(IntPtr Symbol, int SymbolWidth, int SymbolHeight, IntPtr Memory, int Width, int Height, RectangleF Rect)
        {
            if (SymbolWidth <= 0 || SymbolHeight <= 0) return;
            float Scale = Math.Min(1f, Math.Min(Rect.Width / SymbolWidth, Rect.Height / SymbolHeight));
            float W = SymbolWidth * Scale, H = SymbolHeight * Scale;
            RectangleF Target = new RectangleF(Rect.X + (Rect.Width - W) / 2, Rect.Y + (Rect.Height - H) / 2, W, H);
            TDMediaHeader.DrawImage(Memory, Width, Height, Target, Symbol, SymbolWidth, SymbolHeight, new RectangleF(0, 0, SymbolWidth, SymbolHeight), false);
        }
    }
}
