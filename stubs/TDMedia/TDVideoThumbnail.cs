// Stand-in for TDVideoThumbnail of the maker's TDMedia library (not available), written from its
// callers in src/ (TDProtectedThumbnailThread.MakeVideo). PLAIN STAND-IN: no video decoder is
// available here. Size, length and streams come from the file's own header (AVI, WAV, MP3); a
// sample is a blank (black) frame at the frame time reached; other formats answer "can't open".
using System;
using System.Drawing;

namespace TDMedia
{
    public class TDVideoThumbnail : TDMediaSource
    {
        /// <summary>True for sound; an MP3 cover picture is not video.</summary>
        public bool HasAudio { get { return MyHeader.HasAudio; } }
        /// <summary>Kept only: there is no decoder to limit.</summary>
        public int MaxSampleCount { get; set; }
        /// <summary>Time of the last sample (start of its frame).</summary>
        public long Position { get; private set; }

        internal override bool Open(TDMediaHeader Header)
        {
            Position = 0;
            return base.Open(Header);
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
