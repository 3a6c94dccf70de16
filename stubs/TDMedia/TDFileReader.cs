// Stand-in for TDFileReader of the maker's TDMedia library (not available), written from its
// callers in src/: tells the format from the first bytes of a file.
using System;

namespace TDMedia
{
    public class TDFileReader
    {
        /// <summary>The format found by the last OpenSource; Unknown for anything not listed (mp3 and mp4 too).</summary>
        public TDHeaderType HeaderType { get; private set; }

        public bool OpenSource(IntPtr Memory, ulong Size)
        {
            return Open(TDFrames.ReadHeader(Memory, (long)Size));
        }

        public bool OpenSource(string Path)
        {
            return Open(TDFrames.ReadHeader(Path));
        }

        private bool Open(byte[] Header)
        {
            HeaderType = (Header == null) ? TDHeaderType.Unknown : Sniff(Header);
            return Header != null;
        }

        private static TDHeaderType Sniff(byte[] H)
        {
            switch (TDFrames.Sniff(H))
            {
                case TDPictureKind.Gif: return TDHeaderType.Gif;
                case TDPictureKind.Icon: return TDHeaderType.Ico;
                case TDPictureKind.Cursor: return TDHeaderType.Cur;
                case TDPictureKind.Ani: return TDHeaderType.Cur;
            }
            if (TDFrames.Text(H, 0, "RIFF") && (TDFrames.Text(H, 8, "AVI ") || TDFrames.Text(H, 8, "WAVE"))) return TDHeaderType.RIFF;
            if (TDFrames.Text(H, 0, "\0\0\u0001\u00BA") || TDFrames.Text(H, 0, "\0\0\u0001\u00B3")) return TDHeaderType.Mpeg;
            if (TDFrames.Text(H, 0, "\u001A\u0045\u00DF\u00A3")) return TDHeaderType.Matroska;
            if (TDFrames.Text(H, 0, "\u0030\u0026\u00B2\u0075\u008E\u0066\u00CF\u0011")) return TDHeaderType.Wmv;
            if (TDFrames.Text(H, 0, "BM")) return TDHeaderType.Bmp;
            if (TDFrames.Text(H, 0, "\u0089PNG")) return TDHeaderType.Png;
            if (TDFrames.Text(H, 0, "%PDF")) return TDHeaderType.Pdf;
            if (TDFrames.Text(H, 0, "\u00D0\u00CF\u0011\u00E0")) return TDHeaderType.Doc;
            if (TDFrames.Text(H, 1, "WS") && (H[0] == 'F' || H[0] == 'C' || H[0] == 'Z')) return TDHeaderType.Swf;
            if (System.Text.Encoding.ASCII.GetString(H).Contains("<svg")) return TDHeaderType.Svg;
            return TDHeaderType.Unknown;
        }

        /// <summary>Nothing is kept open.</summary>
        public void Release()
        {
        }
    }
}
