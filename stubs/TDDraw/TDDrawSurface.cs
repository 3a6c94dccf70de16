// Stand-in for TDDrawSurface and TDCompressImage of the maker's TDDraw library (not available),
// written from their callers in src/. Scaling goes through System.Drawing; every call wraps the
// buffers in short-lived Bitmaps, so no GDI+ object over a buffer outlives the call or its thread.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace TDDraw
{
    /// <summary>Draws one TDDrawImage into another (the target), scaled.</summary>
    public class TDDrawSurface
    {
        private TDDrawImage MyTarget;

        public TDDrawSurface()
        {
        }

        public TDDrawSurface(TDDrawImage Target)
        {
            MyTarget = Target;
        }

        /// <summary>Sets the target; drawing is clipped to its bounds.</summary>
        public void SetClip(TDDrawImage Target)
        {
            MyTarget = Target;
        }

        /// <summary>Stretches the fractional source window into the target rectangle (pixels and alpha replaced).</summary>
        public void DrawImageStretchClip(bool Quality, int X, int Y, int Width, int Height, TDDrawImage Source, double SourceX, double SourceY, double SourceWidth, double SourceHeight)
        {
            Draw(MyTarget, new RectangleF(X, Y, Width, Height), null, Source, new RectangleF((float)SourceX, (float)SourceY, (float)SourceWidth, (float)SourceHeight), false, Quality);
        }

        /// <summary>Scales the source window onto the whole target, writing only the pixels inside (X, Y, Width, Height).</summary>
        public void DrawImageCompressRegion(TDDrawMode Mode, int X, int Y, int Width, int Height, TDDrawImage Source, int SourceX, int SourceY, int SourceWidth, int SourceHeight)
        {
            if (MyTarget == null) return;
            Draw(MyTarget, new RectangleF(0, 0, MyTarget.Width, MyTarget.Height), new Rectangle(X, Y, Width, Height), Source, new RectangleF(SourceX, SourceY, SourceWidth, SourceHeight), false, true);
        }

        /// <summary>The whole source, high quality, into the whole target; Alpha blends over the target.</summary>
        public void DrawImageQuality(TDDrawMode Mode, TDDrawImage Source)
        {
            if (MyTarget == null || Source == null) return;
            Draw(MyTarget, new RectangleF(0, 0, MyTarget.Width, MyTarget.Height), null, Source, new RectangleF(0, 0, Source.Width, Source.Height), Mode == TDDrawMode.Alpha, true);
        }

        private static void Draw(TDDrawImage Target, RectangleF Dest, Rectangle? Clip, TDDrawImage Source, RectangleF SourceRect, bool Blend, bool Quality)
        {
            if (Target == null || Source == null || Source.Memory == IntPtr.Zero || Source.Width < 1 || Source.Height < 1) return;
            using (Bitmap From = Source.CreateBitmap())
            {
                Draw(Target.Memory, Target.Width, Target.Height, Dest, Clip, From, SourceRect, Blend, Quality);
            }
        }

        /// <summary>
        /// Draws the SourceRect window of Source into Dest of a Width x Height buffer (32 bpp,
        /// stride Width*4) at Memory, clipped to the buffer and to Clip. Blend draws over the
        /// pixels; otherwise pixels and alpha are replaced.
        /// </summary>
        internal static void Draw(IntPtr Memory, int Width, int Height, RectangleF Dest, Rectangle? Clip, Image Source, RectangleF SourceRect, bool Blend, bool Quality)
        {
            if (Memory == IntPtr.Zero || Width < 1 || Height < 1 || Source == null) return;
            if (Dest.Width <= 0 || Dest.Height <= 0 || SourceRect.Width <= 0 || SourceRect.Height <= 0) return;
            // libgdiplus fades the outermost pixels of a scaled image towards transparent: the window
            // is grown by one source pixel where the source has more, and the growth clipped off.
            float ScaleX = Dest.Width / SourceRect.Width, ScaleY = Dest.Height / SourceRect.Height;
            RectangleF Grown = RectangleF.FromLTRB(Math.Max(0, SourceRect.Left - 1), Math.Max(0, SourceRect.Top - 1), Math.Min(Source.Width, SourceRect.Right + 1), Math.Min(Source.Height, SourceRect.Bottom + 1));
            if (Grown.Width <= 0 || Grown.Height <= 0) return;
            float Left = Dest.Left - (SourceRect.Left - Grown.Left) * ScaleX, Top = Dest.Top - (SourceRect.Top - Grown.Top) * ScaleY;
            PointF[] Points = { new PointF(Left, Top), new PointF(Left + Grown.Width * ScaleX, Top), new PointF(Left, Top + Grown.Height * ScaleY) };
            using (Bitmap Target = new Bitmap(Width, Height, Width * 4, PixelFormat.Format32bppArgb, Memory))
            using (Graphics G = Graphics.FromImage(Target))
            {
                G.CompositingMode = Blend ? CompositingMode.SourceOver : CompositingMode.SourceCopy;
                G.InterpolationMode = Quality ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;
                G.PixelOffsetMode = PixelOffsetMode.Half;
                G.SetClip(Dest);
                if (Clip.HasValue) G.IntersectClip(Clip.Value);
                G.DrawImage(Source, Points, Grown, GraphicsUnit.Pixel);
                G.Flush();
                TDDrawImage.WriteBack(Target);
            }
        }

        /// <summary>Fills Rect (clipped) of a Width x Height buffer with Color, replacing pixels and alpha.</summary>
        internal static void Fill(IntPtr Memory, int Width, int Height, Rectangle Rect, uint Color)
        {
            Rect.Intersect(new Rectangle(0, 0, Width, Height));
            if (Memory == IntPtr.Zero || Rect.Width <= 0 || Rect.Height <= 0) return;
            unsafe
            {
                for (int y = Rect.Top; y < Rect.Bottom; y++)
                {
                    uint* Pixel = (uint*)Memory + (long)y * Width + Rect.Left;
                    for (int x = 0; x < Rect.Width; x++) Pixel[x] = Color;
                }
            }
        }
    }

    /// <summary>Makes half-size copies of pictures (2x2 box average).</summary>
    public class TDCompressImage
    {
        /// <summary>A new image of half the width and height. TextOut keeps alpha (weighted by it); Copy gives an opaque copy.</summary>
        public TDDrawImage MakeImage(TDDrawMode Mode, TDDrawCompressMode CompressMode, TDDrawImage Source)
        {
            int Width = Math.Max(1, Source.Width / 2), Height = Math.Max(1, Source.Height / 2);
            TDDrawImage Image = new TDDrawImage(Width, Height);
            bool Alpha = Mode != TDDrawMode.Copy;
            int SourceWidth = Source.Width, SourceHeight = Source.Height;
            unsafe
            {
                byte* From = (byte*)Source.Memory;
                uint* To = (uint*)Image.Memory;
                for (int y = 0; y < Height; y++)
                {
                    int y0 = Math.Min(2 * y, SourceHeight - 1), y1 = Math.Min(2 * y + 1, SourceHeight - 1);
                    for (int x = 0; x < Width; x++)
                    {
                        int x0 = Math.Min(2 * x, SourceWidth - 1), x1 = Math.Min(2 * x + 1, SourceWidth - 1);
                        byte* P0 = From + ((long)y0 * SourceWidth + x0) * 4, P1 = From + ((long)y0 * SourceWidth + x1) * 4;
                        byte* P2 = From + ((long)y1 * SourceWidth + x0) * 4, P3 = From + ((long)y1 * SourceWidth + x1) * 4;
                        uint A, B, G, R;
                        if (Alpha)
                        {
                            A = (uint)(P0[3] + P1[3] + P2[3] + P3[3]);
                            if (A == 0)
                            {
                                To[(long)y * Width + x] = 0;
                                continue;
                            }
                            B = (uint)((P0[0] * P0[3] + P1[0] * P1[3] + P2[0] * P2[3] + P3[0] * P3[3] + A / 2) / A);
                            G = (uint)((P0[1] * P0[3] + P1[1] * P1[3] + P2[1] * P2[3] + P3[1] * P3[3] + A / 2) / A);
                            R = (uint)((P0[2] * P0[3] + P1[2] * P1[3] + P2[2] * P2[3] + P3[2] * P3[3] + A / 2) / A);
                            A = (A + 2) / 4;
                        }
                        else
                        {
                            B = (uint)(P0[0] + P1[0] + P2[0] + P3[0] + 2) / 4;
                            G = (uint)(P0[1] + P1[1] + P2[1] + P3[1] + 2) / 4;
                            R = (uint)(P0[2] + P1[2] + P2[2] + P3[2] + 2) / 4;
                            A = 255;
                        }
                        To[(long)y * Width + x] = (A << 24) | (R << 16) | (G << 8) | B;
                    }
                }
            }
            return Image;
        }

        /// <summary>This stand-in works on the calling thread and has no worker threads to stop.</summary>
        public void CloseThreads()
        {
        }
    }
}
