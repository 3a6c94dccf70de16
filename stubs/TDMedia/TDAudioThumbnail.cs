// Stand-in for TDAudioThumbnail of the maker's TDMedia library (not available), written from its
// callers in src/ (TDProtectedPlayerThread, TDProtectedThumbnailThread): audio tags (ID3v1,
// ID3v2, RIFF LIST/INFO) and the ID3v2 cover picture, decoded through System.Drawing. Everything
// is copied at open, so the source may be freed afterwards.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using TDDraw;

namespace TDMedia
{
    public class TDAudioThumbnail
    {
        private TDMediaHeader MyHeader = new TDMediaHeader();

        public TDAudioThumbnail()
        {
        }

        /// <summary>Both callers want tags and picture; the two flags change nothing here.</summary>
        public TDAudioThumbnail(bool ReadImage, bool ReadText)
        {
        }

        /// <summary>Never null; "" when the file has no such tag.</summary>
        public string Title { get { return MyHeader.Title; } }
        public string Artist { get { return MyHeader.Artist; } }
        public string Album { get { return MyHeader.Album; } }
        public string Band { get { return MyHeader.Band; } }
        public string Genre { get { return MyHeader.Genre; } }
        /// <summary>"" when shorter than four characters.</summary>
        public string Year { get { return (MyHeader.Year.Length < 4) ? "" : MyHeader.Year; } }
        /// <summary>The cover picture, or null.</summary>
        public TDDrawImage Image { get; private set; }

        public bool OpenSource(string Path)
        {
            return Open(TDMediaHeader.Read(Path, true));
        }

        public bool OpenSource(IntPtr Memory, ulong Size)
        {
            return Open(TDMediaHeader.Read(Memory, (long)Size, true));
        }

        /// <summary>True for WAV, MP3 or AVI sound, or a file with audio tags.</summary>
        private unsafe bool Open(TDMediaHeader Header)
        {
            Release();
            MyHeader = Header ?? new TDMediaHeader();
            if (Header == null) return false;
            if (Header.Picture != null)
            {
                try
                {
                    using (MemoryStream Source = new MemoryStream(Header.Picture))
                    using (Bitmap Picture = new Bitmap(Source))
                    {
                        // Copied through LockBits: drawing into a wrapped buffer does not reach it under Mono.
                        Rectangle Rect = new Rectangle(0, 0, Picture.Width, Picture.Height);
                        BitmapData Data = Picture.LockBits(Rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                        Image = new TDDrawImage(Rect.Width, Rect.Height);
                        for (int Y = 0; Y < Rect.Height; Y++)
                        {
                            Buffer.MemoryCopy((void*)(Data.Scan0 + Y * Data.Stride), (void*)(Image.Memory + Y * Rect.Width * 4), Rect.Width * 4, Rect.Width * 4);
                        }
                        Picture.UnlockBits(Data);
                    }
                }
                catch (Exception)
                {
                    Image = null;
                }
                Header.Picture = null;
            }
            return true;
        }

        /// <summary>Draws SourceRect of the cover scaled into Rect.</summary>
        public bool MakeImageQuality(IntPtr Memory, int Width, int Height, RectangleF Rect, RectangleF SourceRect)
        {
            TDDrawImage Cover = Image;
            if (Cover == null) return false;
            TDMediaHeader.DrawImage(Memory, Width, Height, Rect, Cover.Memory, Cover.Width, Cover.Height, SourceRect, true);
            return true;
        }

        /// <summary>Frees the cover; the tags stay readable.</summary>
        public void Release()
        {
            if (Image != null)
            {
                Image.Release();
                Image = null;
            }
        }
    }
}
