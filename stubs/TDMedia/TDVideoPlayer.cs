// Stand-in for TDVideoPlayer of the maker's TDMedia library (not available), written from its
// callers in src/ (TDProtectedPlayerThread). PLAIN STAND-IN: no video decoder or sound output is
// available here. It takes the size and length from the file's own header (AVI, WAV, MP3), gives
// blank (black) frames of that size, advances the position by a Stopwatch clock and plays no
// sound; other formats answer "can't open".
using System;
using System.Diagnostics;
using System.Drawing;

namespace TDMedia
{
    public class TDVideoPlayer : TDMediaSource
    {
        private readonly Stopwatch MyClock = new Stopwatch();
        private long MyBase;
        private long MyFrame = -1;

        public bool Repeat { get; set; }
        /// <summary>Kept only: no sound is played.</summary>
        public double Volume { get; set; }
        public TDPlayerState State { get; private set; }
        public Size Size { get { return new Size(MyHeader.Width, MyHeader.Height); } }

        internal override bool Open(TDMediaHeader Header)
        {
            MyBase = 0;
            MyFrame = -1;
            return base.Open(Header);
        }

        /// <summary>Stops the clock; the header values stay readable.</summary>
        public override void Release()
        {
            base.Release();
            MyClock.Reset();
            State = TDPlayerState.Stop;
        }

        public void Play()
        {
            if (!MyOpen || State == TDPlayerState.Play) return;
            if (MyBase >= Duration) MyBase = 0;
            MyClock.Restart();
            State = TDPlayerState.Play;
        }

        public void Pause()
        {
            if (State != TDPlayerState.Play) return;
            MyBase = Position;
            MyClock.Reset();
            State = TDPlayerState.Pause;
        }

        public void Stop()
        {
            MyBase = 0;
            MyFrame = -1;
            MyClock.Reset();
            State = TDPlayerState.Stop;
        }

        /// <summary>Time reached by the clock in ticks; setting it seeks (clamped).</summary>
        public long Position
        {
            get { return (State == TDPlayerState.Play) ? Math.Min(MyBase + MyClock.Elapsed.Ticks, Duration) : MyBase; }
            set
            {
                MyBase = Math.Max(0, Math.Min(value, Duration));
                MyFrame = -1;
                if (State == TDPlayerState.Play) MyClock.Restart();
            }
        }

        /// <summary>Seek while dragging: the same as Position here.</summary>
        public long VideoPosition
        {
            set { Position = value; }
        }

        /// <summary>
        /// Video: Success when the clock reached a new frame (also once after a seek while paused).
        /// Sound only: AudioOnly while playing. Ended once at the end, or wraps to 0 with Repeat.
        /// </summary>
        public TDFrameState MakeFrame()
        {
            if (!MyOpen || State == TDPlayerState.Stop) return TDFrameState.Idle;
            long Time = Position;
            if (State == TDPlayerState.Play && Time >= Duration)
            {
                if (!Repeat)
                {
                    MyBase = Duration;
                    MyClock.Reset();
                    State = TDPlayerState.Stop;
                    return TDFrameState.Ended;
                }
                MyBase = 0;
                MyFrame = -1;
                MyClock.Restart();
                Time = 0;
            }
            if (!HasVideo) return (State == TDPlayerState.Play) ? TDFrameState.AudioOnly : TDFrameState.Idle;
            long Frame = Math.Min(Time / MyHeader.FrameTicks, Math.Max(0, Duration - 1) / MyHeader.FrameTicks);
            if (Frame == MyFrame) return TDFrameState.Idle;
            MyFrame = Frame;
            return TDFrameState.Success;
        }

        /// <summary>Draws the current (blank) frame: black in the destination rectangle.</summary>
        public bool MakeFrameImage(IntPtr Memory, int Width, int Height, RectangleF Rect, RectangleF SourceRect)
        {
            if (!HasVideo) return false;
            TDMediaHeader.FillRect(Memory, Width, Height, Rect, 0xFF000000);
            return true;
        }
    }
}
