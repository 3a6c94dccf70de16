// Stand-in for TDDrawImage of the maker's TDDraw library (not available), written from its
// callers in src/: a 32-bit ARGB pixel buffer (stride Width*4, top-down, byte order of
// Format32bppArgb) in unmanaged memory, so a Bitmap can wrap it.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace TDDraw
{
    public class TDDrawImage
    {
        private IntPtr MyMemory;
        private int MyWidth;
        private int MyHeight;

        public IntPtr Memory { get { return MyMemory; } }
        public int Width { get { return MyWidth; } }
        public int Height { get { return MyHeight; } }
        public Size Size { get { return new Size(MyWidth, MyHeight); } }
        public long SLargeByteSize { get { return (long)MyWidth * MyHeight * 4; } }
        /// <summary>Set while a viewer shows this buffer; the viewer clears it when it lets go.</summary>
        public bool Lock { get; set; }

        public TDDrawImage(int Width, int Height)
        {
            SetSize(Width, Height);
        }

        public TDDrawImage(int Width, int Height, bool Transparent)
        {
            SetSize(Width, Height);
            ClearMemory();
        }

        public TDDrawImage(int Width, int Height, uint BackColor)
        {
            SetSize(Width, Height);
            Fill(BackColor);
        }

        /// <summary>A copy of Source scaled to Width x Height.</summary>
        public TDDrawImage(TDDrawImage Source, int Width, int Height)
        {
            SetSize(Width, Height);
            ClearMemory();
            if (Source == null || Source.MyMemory == IntPtr.Zero) return;
            using (Bitmap Target = CreateBitmap())
            using (Bitmap From = Source.CreateBitmap())
            using (Graphics G = Graphics.FromImage(Target))
            {
                G.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                G.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                G.DrawImage(From, new Rectangle(0, 0, Width, Height), 0, 0, Source.Width, Source.Height, GraphicsUnit.Pixel);
                G.Flush();
                WriteBack(Target);
            }
        }

        /// <summary>Wraps this buffer in a Bitmap; the caller disposes it and uses it on one thread.</summary>
        internal Bitmap CreateBitmap()
        {
            return new Bitmap(Math.Max(1, MyWidth), Math.Max(1, MyHeight), MyWidth * 4, PixelFormat.Format32bppArgb, MyMemory);
        }

        /// <summary>A new buffer holding a copy of a System.Drawing image.</summary>
        internal static TDDrawImage FromImage(Image Source)
        {
            TDDrawImage Image = new TDDrawImage(Source.Width, Source.Height, true);
            using (Bitmap Target = Image.CreateBitmap())
            using (Graphics G = Graphics.FromImage(Target))
            {
                G.DrawImage(Source, new Rectangle(0, 0, Source.Width, Source.Height));
                G.Flush();
                WriteBack(Target);
            }
            return Image;
        }

        /// <summary>
        /// libgdiplus (Mono) draws into its own premultiplied copy of a wrapped ARGB buffer and
        /// writes it back to the buffer only when the bits are locked: call after drawing into
        /// a CreateBitmap() wrapper.
        /// </summary>
        internal static void WriteBack(Bitmap Target)
        {
            Target.UnlockBits(Target.LockBits(new Rectangle(0, 0, Target.Width, Target.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
        }

        private static TDDrawImage Decode(Stream Source, ref int Width, ref int Height)
        {
            try
            {
                using (Image Picture = Image.FromStream(Source))
                {
                    Width = Picture.Width;
                    Height = Picture.Height;
                    return FromImage(Picture);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static TDDrawImage FromMemoryPicturePaint(bool Reduce, IntPtr Memory, long Size, ref int Width, ref int Height)
        {
            if (Memory == IntPtr.Zero || Size <= 0) return null;
            unsafe
            {
                using (UnmanagedMemoryStream Stream = new UnmanagedMemoryStream((byte*)Memory, Size))
                {
                    return Decode(Stream, ref Width, ref Height);
                }
            }
        }

        public static TDDrawImage FromMemoryPicturePaint(bool Reduce, IntPtr Memory, long Size)
        {
            int Width = 0, Height = 0;
            return FromMemoryPicturePaint(Reduce, Memory, Size, ref Width, ref Height);
        }

        public static TDDrawImage FromFilePicturePaint(bool Reduce, string Path, ref int Width, ref int Height)
        {
            try
            {
                using (FileStream Stream = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return Decode(Stream, ref Width, ref Height);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static TDDrawImage FromFilePicturePaint(bool Reduce, string Path)
        {
            int Width = 0, Height = 0;
            return FromFilePicturePaint(Reduce, Path, ref Width, ref Height);
        }

        /// <summary>Copy when every pixel is opaque, TextOut when the picture has alpha.</summary>
        public TDDrawMode GetDrawMode()
        {
            long Count = (long)MyWidth * MyHeight;
            unsafe
            {
                uint* Pixel = (uint*)MyMemory;
                for (long i = 0; i < Count; i++)
                {
                    if ((Pixel[i] >> 24) != 0xFF) return TDDrawMode.TextOut;
                }
            }
            return TDDrawMode.Copy;
        }

        /// <summary>Resizes the buffer; the content is not kept.</summary>
        public void SetSize(int Width, int Height)
        {
            if (Width < 0) Width = 0;
            if (Height < 0) Height = 0;
            if (MyMemory != IntPtr.Zero && Width == MyWidth && Height == MyHeight) return;
            Release();
            MyWidth = Width;
            MyHeight = Height;
            MyMemory = Marshal.AllocHGlobal((IntPtr)Math.Max(4L, (long)Width * Height * 4));
        }

        public void ClearMemory()
        {
            Fill(0);
        }

        internal void Fill(uint Color)
        {
            long Count = (long)MyWidth * MyHeight;
            unsafe
            {
                uint* Pixel = (uint*)MyMemory;
                for (long i = 0; i < Count; i++) Pixel[i] = Color;
            }
        }

        /// <summary>Shifts the pixels by (dx, dy), positive to the right and down; the uncovered strip keeps old pixels.</summary>
        public void Remove(int dx, int dy)
        {
            int Width = MyWidth, Height = MyHeight;
            if (Math.Abs(dx) >= Width || Math.Abs(dy) >= Height) return;
            int RowBytes = (Width - Math.Abs(dx)) * 4;
            unsafe
            {
                byte* Base = (byte*)MyMemory;
                int Stride = Width * 4;
                int YFrom = dy > 0 ? Height - 1 : 0, YTo = dy > 0 ? dy - 1 : Height + dy, YStep = dy > 0 ? -1 : 1;
                for (int y = YFrom; y != YTo; y += YStep)
                {
                    int SourceY = y - dy;
                    byte* Dest = Base + y * Stride + Math.Max(dx, 0) * 4;
                    byte* Source = Base + SourceY * Stride + Math.Max(-dx, 0) * 4;
                    Buffer.MemoryCopy(Source, Dest, RowBytes, RowBytes);
                }
            }
        }

        public void Release()
        {
            if (MyMemory != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(MyMemory);
                MyMemory = IntPtr.Zero;
            }
            MyWidth = 0;
            MyHeight = 0;
        }
    }
}
