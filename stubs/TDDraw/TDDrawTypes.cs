// Stand-in for the maker's TDDraw library (not available): the enums and small types that the
// callers in src/ name, written from those callers.
using System;

namespace TDDraw
{
    /// <summary>How an image is drawn. Opaque is Copy, Normal or Draw; with alpha is TextOut, Alpha or DrawImage.</summary>
    public enum TDDrawMode
    {
        Copy = 0, Normal = 0, Draw = 0,
        TextOut = 1, Alpha = 1, DrawImage = 1,
        Zoom = 2
    }

    public enum TDDrawCompressMode
    {
        Normal = 0,
        High = 1
    }

    public enum TDDrawColor
    {
        Gray = 0,
        GreenLight = 1
    }

    public enum TDDrawColorStyle
    {
        Light = 0,
        Dark = 1
    }

    public enum TDDrawIconSize
    {
        Small = 0,
        Medium = 1,
        Big = 2
    }

    /// <summary>A rectangle with double coordinates.</summary>
    public struct RectangleD
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;

        public RectangleD(double X, double Y, double Width, double Height)
        {
            this.X = X;
            this.Y = Y;
            this.Width = Width;
            this.Height = Height;
        }
    }
}
