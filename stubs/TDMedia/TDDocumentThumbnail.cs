// Stand-in for TDDocumentThumbnail of the maker's TDMedia library (not available), written from
// its callers in src/. PLAIN STAND-IN: no document renderer (PDF, Office, SVG) is available here.
// OpenSource only recognises a document by its first bytes; HasImage is always false, so the
// callers show their "no preview" state, and no page is drawn.
using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace TDMedia
{
    public class TDDocumentThumbnail
    {
        public TDFileType FileType { get; private set; }
        /// <summary>Always false: no page can be rendered.</summary>
        public bool HasImage { get { return false; } }
        public bool HasAlpha { get { return false; } }
        public int Width { get { return 0; } }
        public int Height { get { return 0; } }
        public Size Size { get { return Size.Empty; } }

        public bool OpenSource(string Path)
        {
            try
            {
                using (FileStream Source = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] Data = new byte[512];
                    return Open(Data, Source.Read(Data, 0, Data.Length));
                }
            }
            catch (Exception)
            {
                return Open(null, 0);
            }
        }

        public bool OpenSource(IntPtr Memory, long Size)
        {
            if (Memory == IntPtr.Zero || Size <= 0) return Open(null, 0);
            byte[] Data = new byte[Math.Min(512, Size)];
            System.Runtime.InteropServices.Marshal.Copy(Memory, Data, 0, Data.Length);
            return Open(Data, Data.Length);
        }

        /// <summary>PDF, OLE compound file (doc, xls, ppt) or SVG text.</summary>
        private bool Open(byte[] Data, int Count)
        {
            FileType = TDFileType.Unknown;
            if (Count < 4) return false;
            string Text = Encoding.ASCII.GetString(Data, 0, Count);
            if (!Text.StartsWith("%PDF") && !(Data[0] == 0xD0 && Data[1] == 0xCF && Data[2] == 0x11 && Data[3] == 0xE0) && !Text.Contains("<svg")) return false;
            FileType = TDFileType.Document;
            return true;
        }

        public void MakeImage(IntPtr Memory, int Width, int Height)
        {
        }

        public void MakeImage(IntPtr Memory, int Width, int Height, Rectangle Rect)
        {
        }

        public void MakeImageQuality(IntPtr Memory, int Width, int Height, Rectangle Rect)
        {
        }

        public void MakeImageQuality(float Scale, int Quality, IntPtr Memory, int Width, int Height)
        {
        }

        public void Release()
        {
        }
    }
}
