// Stand-in for TDVideoPlayer of the maker's TDMedia library (not available), written from its
// callers in src/ (TDProtectedPlayerThread). PLAIN STAND-IN: no video decoder or sound output is
// available here. It takes the size and length from the file's own header (AVI, WAV, MP3), gives
// blank (black) frames of that size, advances the position by a Stopwatch clock and plays no
// sound; other formats answer "can't open".
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace TDMedia
{
    public class TDVideoPlayer
    {
        private TDMediaHeader MyHeader = new TDMediaHeader();
        private readonly Stopwatch MyClock = new Stopwatch();
        private long MyBase;
        private long MyFrame = -1;
        private bool MyOpen;

        public bool Repeat { get; set; }
        /// <summary>Kept only: no sound is played.</summary>
        public double Volume { get; set; }
        public TDPlayerState State { get; private set; }
        /// <summary>AVI for video, MPEGAudio for sound only.</summary>
        public TDFileType FileType { get { return MyHeader.FileType; } }
        public bool HasVideo { get { return MyHeader.HasVideo; } }
        public int Width { get { return MyHeader.Width; } }
        public int Height { get { return MyHeader.Height; } }
        public Size Size { get { return new Size(MyHeader.Width, MyHeader.Height); } }
        public long Duration { get { return MyHeader.Duration; } }

        public bool OpenSource(string Path)
        {
            return Open(TDMediaHeader.Read(Path, false));
        }

        public bool OpenSource(IntPtr Memory, long Size)
        {
            return Open(TDMediaHeader.Read(Memory, Size, false));
        }

        /// <summary>Reads the header through the stream, then closes it (the callers never do).</summary>
        public bool OpenSource(Stream Source)
        {
            if (Source == null) return false;
            using (Source)
            {
                return Open(TDMediaHeader.Read(Source, false));
            }
        }

        private bool Open(TDMediaHeader Header)
        {
            Release();
            if (Header == null || Header.FileType == TDFileType.Unknown) return false;
            MyHeader = Header;
            MyBase = 0;
            MyFrame = -1;
            MyOpen = true;
            return true;
        }

        /// <summary>Stops the clock; the header values stay readable.</summary>
        public void Release()
        {
            MyOpen = false;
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
