// Stand-in for TDPictureAnimationPlayer of the maker's TDMedia library (not available), written
// from its callers in src/. PLAIN STAND-IN: no decoder for the maker's picture animations (.tda),
// Flash (.swf) or APNG playback is available here, so OpenSource always answers "can't open" and
// the other members are inert.
using System;
using System.Drawing;

namespace TDMedia
{
    public class TDPictureAnimationPlayer
    {
        public TDPictureAnimationPlayer()
        {
        }

        /// <summary>The flag's meaning is not visible in the callers (called with false).</summary>
        public TDPictureAnimationPlayer(bool Value)
        {
        }

        public uint BackColor { get; set; }
        public bool Repeat { get; set; }
        public double Volume { get; set; }
        public TDPlayerState State { get { return TDPlayerState.Stop; } }
        public long Position { get { return 0; } set { } }
        public long Duration { get { return 0; } }
        public int Width { get { return 0; } }
        public int Height { get { return 0; } }
        public Size Size { get { return Size.Empty; } }
        public bool HasAlpha { get { return false; } }

        public bool OpenSource(TDMemoryPointer Source)
        {
            return false;
        }

        public bool OpenSource(string Path)
        {
            return false;
        }

        public void Release()
        {
        }

        public void Play()
        {
        }

        public void Pause()
        {
        }

        public void Stop()
        {
        }

        public TDFrameState MakeFrame()
        {
            return TDFrameState.Idle;
        }

        public bool MakeFrameImage(IntPtr Memory, int Width, int Height, RectangleF Rect, RectangleF SourceRect)
        {
            return false;
        }

        public bool MakeFrameImageAlpha(IntPtr Memory, int Width, int Height, RectangleF Rect, RectangleF SourceRect)
        {
            return false;
        }
    }
}
