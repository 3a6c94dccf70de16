// Stand-in for TDAnimateThumbnail and TDAnimatePlayer of the maker's TDMedia library (not
// available), written from their callers in src/: GIF frames (and still pictures as one frame)
// decoded through System.Drawing and composed with their own delays and disposal methods.
using System;
using System.Drawing;
using TDDraw;

namespace TDMedia
{
    /// <summary>Frames of a GIF-like animation for thumbnail grids.</summary>
    public class TDAnimateThumbnail
    {
        private TDFrames MyFrames;
        private int MyIndex;

        public uint BackColor { get; set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int FrameCount { get; private set; }

        public bool OpenSource(IntPtr Memory, long Size)
        {
            return Open(TDFrames.Load(Memory, Size));
        }

        public bool OpenSource(string Path)
        {
            return Open(TDFrames.Load(Path));
        }

        private bool Open(byte[] Data)
        {
            Release();
            MyFrames = TDFrames.Open(Data, 0);
            if (MyFrames == null) return false;
            Width = MyFrames.MaxSize.Width;
            Height = MyFrames.MaxSize.Height;
            FrameCount = MyFrames.Count;
            MyIndex = 0;
            return true;
        }

        /// <summary>Draws the first frame.</summary>
        public void MakeImageQuality(IntPtr Memory, int Width, int Height, RectangleF Dest, RectangleF Source)
        {
            MyIndex = 0;
            MakeFrameImageQuality(Memory, Width, Height, Dest, Source);
        }

        /// <summary>Makes frame Index the current one (composed over the frames before it).</summary>
        public void MakeFrame(int Index)
        {
            MyIndex = Index;
        }

        public void MakeFrameImageQuality(IntPtr Memory, int Width, int Height, RectangleF Dest, RectangleF Source)
        {
            if (MyFrames == null) return;
            TDDrawSurface.Fill(Memory, Width, Height, Rectangle.Round(Dest), BackColor);
            using (Bitmap Frame = MyFrames.GetFrame(MyIndex).CreateBitmap())
            {
                TDDrawSurface.Draw(Memory, Width, Height, Dest, null, Frame, Source, true, true);
            }
        }

        public void Release()
        {
            if (MyFrames != null) MyFrames.Release();
            MyFrames = null;
        }
    }

    /// <summary>Plays a GIF-like animation frame by frame.</summary>
    public class TDAnimatePlayer : TDFramePlayer
    {
        public bool OpenSource(IntPtr Memory, long Size)
        {
            return Open(TDFrames.Load(Memory, Size));
        }

        public bool OpenSource(string Path)
        {
            return Open(TDFrames.Load(Path));
        }
    }
}
