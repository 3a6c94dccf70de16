// Stand-in for TDDrawIconDictionary of the maker's TDDraw library (not available), written from
// its callers in src/. Linux has no shell file-type icons here: a plain generic icon is drawn
// per kind of file (a page with a coloured band, the extension written on it when there is
// room), once per extension.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace TDDraw
{
    public class TDDrawIconDictionary
    {
        private readonly TDDrawIconSize MyIconSize;
        private readonly Size MySize;
        private readonly Dictionary<string, TDDrawImage> MyImages = new Dictionary<string, TDDrawImage>();

        /// <summary>Kinds of files: extensions and the band colour.</summary>
        private static readonly string[][] MyKinds =
        {
            new[] { "FF3C9A3C", "bmp", "jpg", "jpeg", "png", "tif", "tiff", "gif", "emf", "wmf", "tdp", "tda" },
            new[] { "FF7A5AC8", "ico", "cur", "ani" },
            new[] { "FFE08A1E", "wav", "mp3", "wma", "ogg", "flac", "m4a" },
            new[] { "FFC83C3C", "avi", "wmv", "mp4", "mpeg", "mpg", "mkv", "mov" },
            new[] { "FF2D6BC8", "doc", "docx", "pdf", "txt", "rtf", "xls", "xlsx", "ppt", "pptx", "tdhr", "tdhw", "tdft", "tdct", "ppp", "ppc" },
            new[] { "FF606870", "exe", "dll", "pdata" },
        };

        public TDDrawIconDictionary(TDDrawIconSize IconSize, Size Size)
        {
            MyIconSize = IconSize;
            MySize = Size;
        }

        /// <summary>The icon (of the icon size) for an extension such as ".jpg" or "".</summary>
        public TDDrawImage GetImageFromFileExtension(string Extension)
        {
            string Key = (Extension ?? "").TrimStart('.').ToLowerInvariant();
            TDDrawImage Image;
            if (!MyImages.TryGetValue(Key, out Image))
            {
                Image = MakeIcon(Key);
                MyImages[Key] = Image;
            }
            return Image;
        }

        private TDDrawImage MakeIcon(string Key)
        {
            uint Band = 0xFFA0A8B0;
            foreach (string[] Kind in MyKinds) if (Array.IndexOf(Kind, Key, 1) > 0) Band = Convert.ToUInt32(Kind[0], 16);
            int W = Math.Max(8, MySize.Width), H = Math.Max(8, MySize.Height);
            TDDrawImage Image = new TDDrawImage(W, H, true);
            using (Bitmap Target = Image.CreateBitmap())
            using (Graphics G = Graphics.FromImage(Target))
            using (SolidBrush BandBrush = new SolidBrush(Color.FromArgb((int)Band)))
            using (Pen Line = new Pen(Color.FromArgb(255, 110, 115, 120), Math.Max(1, W / 24)))
            {
                G.SmoothingMode = SmoothingMode.AntiAlias;
                float Left = W * 0.15f, Right = W * 0.85f - 1, Top = H * 0.05f, Bottom = H * 0.95f - 1, Fold = W * 0.22f;
                PointF[] Page = { new PointF(Left, Top), new PointF(Right - Fold, Top), new PointF(Right, Top + Fold), new PointF(Right, Bottom), new PointF(Left, Bottom) };
                G.FillPolygon(Brushes.White, Page);
                G.FillRectangle(BandBrush, Left, H * 0.55f, Right - Left, H * 0.25f);
                G.DrawPolygon(Line, Page);
                G.DrawLines(Line, new[] { new PointF(Right - Fold, Top), new PointF(Right - Fold, Top + Fold), new PointF(Right, Top + Fold) });
                if (MyIconSize != TDDrawIconSize.Small && Key.Length > 0 && Key.Length <= 4)
                {
                    using (Font Font = new Font(FontFamily.GenericSansSerif, H * 0.16f, FontStyle.Bold, GraphicsUnit.Pixel))
                    using (StringFormat Format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    {
                        G.TextRenderingHint = TextRenderingHint.AntiAlias;
                        G.DrawString(Key.ToUpperInvariant(), Font, Brushes.White, new RectangleF(Left, H * 0.55f, Right - Left, H * 0.25f), Format);
                    }
                }
                G.Flush();
                TDDrawImage.WriteBack(Target);
            }
            return Image;
        }
    }
}
