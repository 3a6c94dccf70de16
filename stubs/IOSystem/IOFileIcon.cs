// Stand-in for IOFileIcon of the maker's IOSystem library (not available), written from its
// callers in src/. Icons, cursors and animated cursors are decoded for real (System.Drawing);
// this plain stand-in extracts no icons from programs: OpenExeSource always answers "can't open".
using System;
using System.Drawing;
using TDDraw;
using TDMedia;

namespace IOSystem
{
    public class IOFileIcon
    {
        private TDFrames MyFrames;
        private TDDrawImage MyImage;

        /// <summary>Wanted icon size; Width and Height after an open.</summary>
        public Size Size { get; set; }
        public int Width { get { return Size.Width; } }
        public int Height { get { return Size.Height; } }

        public bool OpenExeSource(IntPtr Memory, ulong Size)
        {
            return false;
        }

        public bool OpenExeSource(string Path)
        {
            return false;
        }

        public bool OpenIconSource(IntPtr Memory, ulong Size)
        {
            return Open(TDFrames.Load(Memory, (long)Size));
        }

        public bool OpenIconSource(string Path)
        {
            return Open(TDFrames.Load(Path));
        }

        public bool OpenAniSource(IntPtr Memory, ulong Size)
        {
            return Open(TDFrames.Load(Memory, (long)Size));
        }

        public bool OpenAniSource(string Path)
        {
            return Open(TDFrames.Load(Path));
        }

        /// <summary>Keeps the smallest frame that covers the wanted size (or the largest there is).</summary>
        private bool Open(byte[] Data)
        {
            Release();
            MyFrames = TDFrames.Open(Data, 0);
            if (MyFrames == null) return false;
            if (MyFrames.Kind != TDPictureKind.Icon && MyFrames.Kind != TDPictureKind.Cursor && MyFrames.Kind != TDPictureKind.Ani)
            {
                Release();
                return false;
            }
            int Best = 0;
            for (int i = 1; i < MyFrames.Count; i++)
            {
                Size Frame = MyFrames.GetSize(i), Kept = MyFrames.GetSize(Best);
                bool Covers = Frame.Width >= Size.Width && Frame.Height >= Size.Height;
                bool KeptCovers = Kept.Width >= Size.Width && Kept.Height >= Size.Height;
                if (Covers ? (!KeptCovers || Frame.Width < Kept.Width) : (!KeptCovers && Frame.Width > Kept.Width)) Best = i;
            }
            MyImage = MyFrames.GetFrame(Best);
            return true;
        }

        /// <summary>The icon scaled to fit the buffer, centred, alpha kept.</summary>
        public void MakeImage(IntPtr Memory, int Width, int Height)
        {
            if (MyImage == null) return;
            float Scale = Math.Min((float)Width / MyImage.Width, (float)Height / MyImage.Height);
            float W = MyImage.Width * Scale, H = MyImage.Height * Scale;
            using (Bitmap Source = MyImage.CreateBitmap())
            {
                TDDrawSurface.Draw(Memory, Width, Height, new RectangleF((Width - W) / 2, (Height - H) / 2, W, H), null, Source, new RectangleF(0, 0, MyImage.Width, MyImage.Height), false, true);
            }
        }

        public void Release()
        {
            if (MyFrames != null) MyFrames.Release();
            MyFrames = null;
            MyImage = null;
        }
    }
}
