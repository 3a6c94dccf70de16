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
            switch (TDFrames.Sniff(H, H.Length))
            {
                case TDPictureKind.Gif: return TDHeaderType.Gif;
                case TDPictureKind.Icon: return TDHeaderType.Ico;
                case TDPictureKind.Cursor: return TDHeaderType.Cur;
                case TDPictureKind.Ani: return TDHeaderType.Cur;
            }
            if (TDFrames.Text(H, 0, "RIFF") && (TDFrames.Text(H, 8, "AVI ") || TDFrames.Text(H, 8, "WAVE"))) return TDHeaderType.RIFF;
            if (H.Length >= 4 && H[0] == 0 && H[1] == 0 && H[2] == 1 && (H[3] == 0xBA || H[3] == 0xB3)) return TDHeaderType.Mpeg;
            if (H.Length >= 4 && H[0] == 0x1A && H[1] == 0x45 && H[2] == 0xDF && H[3] == 0xA3) return TDHeaderType.Matroska;
            if (H.Length >= 8 && H[0] == 0x30 && H[1] == 0x26 && H[2] == 0xB2 && H[3] == 0x75 && H[4] == 0x8E && H[5] == 0x66 && H[6] == 0xCF && H[7] == 0x11) return TDHeaderType.Wmv;
            if (TDFrames.Text(H, 0, "BM")) return TDHeaderType.Bmp;
            if (H.Length >= 4 && H[0] == 0x89 && TDFrames.Text(H, 1, "PNG")) return TDHeaderType.Png;
            if (TDFrames.Text(H, 0, "%PDF")) return TDHeaderType.Pdf;
            if (H.Length >= 4 && H[0] == 0xD0 && H[1] == 0xCF && H[2] == 0x11 && H[3] == 0xE0) return TDHeaderType.Doc;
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
