// Stand-in for TDImageThumbnail of the maker's TDMedia library (not available), written from its
// callers in src/: still pictures decoded through System.Drawing; GIF and icon data is only
// recognised and handed to the animation and symbol paths.
using System;
using System.Drawing;
using TDDraw;

namespace TDMedia
{
    public class TDImageThumbnail
    {
        private TDFrames MyFrames;
        private TDDrawImage MyImage;

        public bool HasGIF { get; private set; }
        public bool HasICON { get; private set; }
        /// <summary>Stays readable after Release.</summary>
        public bool HasAlpha { get; private set; }
        /// <summary>Image (= Picture) for a decoded still picture.</summary>
        public TDFileType FileType { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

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
            HasGIF = false;
            HasICON = false;
            FileType = TDFileType.Unknown;
            if (Data == null) return false;
            switch (TDFrames.Sniff(Data))
            {
                case TDPictureKind.Gif:
                    HasGIF = true;
                    return true;
                case TDPictureKind.Icon:
                case TDPictureKind.Cursor:
                case TDPictureKind.Ani:
                    HasICON = true;
                    return true;
            }
            MyFrames = TDFrames.Open(Data, 1);
            if (MyFrames == null) return false;
            MyImage = MyFrames.GetFrame(0);
            Width = MyImage.Width;
            Height = MyImage.Height;
            HasAlpha = MyImage.GetDrawMode() != TDDrawMode.Copy;
            FileType = TDFileType.Image;
            return true;
        }

        /// <summary>The whole picture at its own size.</summary>
        public void MakeImage(IntPtr Memory, int Width, int Height)
        {
            if (MyImage == null) return;
            using (Bitmap Source = MyImage.CreateBitmap())
            {
                TDDrawSurface.Draw(Memory, Width, Height, new RectangleF(0, 0, MyImage.Width, MyImage.Height), null, Source, new RectangleF(0, 0, MyImage.Width, MyImage.Height), false, false);
            }
        }

        /// <summary>The whole picture scaled into the whole buffer, over its pixels; Quality above 7 = best interpolation.</summary>
        public void MakeImageQuality(float Scale, int Quality, IntPtr Memory, int Width, int Height)
        {
            if (MyImage == null) return;
            using (Bitmap Source = MyImage.CreateBitmap())
            {
                TDDrawSurface.Draw(Memory, Width, Height, new RectangleF(0, 0, Width, Height), null, Source, new RectangleF(0, 0, MyImage.Width, MyImage.Height), true, Quality > 7);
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
