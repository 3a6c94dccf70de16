// Stand-in for TDWindowUser and its device of the maker's TDDrawUser library (not available),
// written from their callers in src/: a Form that shows one main control. Mono has no clipboard
// viewer, so the device watches the clipboard's formats with a timer.
using System;
using System.Drawing;
using System.Windows.Forms;
using TDDraw;

namespace TDDrawUser
{
    public class TDWindowUser : Form
    {
        public TDWindowDevice Device { get; private set; }

        /// <summary>Closing hides the window, so the same instance can be shown again.</summary>
        public bool KeepAlive { get; set; }

        public TDWindowUser(string Title)
        {
            Text = Title;
            StartPosition = FormStartPosition.CenterScreen;
            Device = new TDWindowDevice(this);
        }

        protected override void OnShown(EventArgs e)
        {
            // Mono keeps the result of the last showing: each showing starts with none, so leaving
            // a modal window without its OK path (Escape, a close request) answers Cancel.
            DialogResult = DialogResult.None;
            base.OnShown(e);
            if (Device.MainControl != null) Device.MainControl.OnWindowShown();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (Device.MainControl != null) Device.MainControl.OnWindowClosing(e);
            if (!e.Cancel && KeepAlive && !Modal && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>Escape closes a modal window (a cancel).</summary>
        protected override bool ProcessDialogKey(Keys KeyData)
        {
            if (KeyData != Keys.Escape || !Modal) return base.ProcessDialogKey(KeyData);
            Close();
            return true;
        }

        internal Size WindowSize(Size ClientSize)
        {
            return SizeFromClientSize(ClientSize);
        }

        private static Rectangle WorkingArea
        {
            get { return Screen.PrimaryScreen.WorkingArea; }
        }

        /// <summary>The screen less the padding, at least Minimum.</summary>
        public static Size GetReferenceWindowSize(Padding Padding, Size Minimum)
        {
            return new Size(Math.Max(Minimum.Width, WorkingArea.Width - Padding.Horizontal), Math.Max(Minimum.Height, WorkingArea.Height - Padding.Vertical));
        }

        /// <summary>Size clamped to the screen less Margin on each side, at least Minimum.</summary>
        public static Size GetReferenceWindowSize(Size Size, Size Minimum, int Margin)
        {
            return new Size(Math.Max(Minimum.Width, Math.Min(Size.Width, WorkingArea.Width - 2 * Margin)), Math.Max(Minimum.Height, Math.Min(Size.Height, WorkingArea.Height - 2 * Margin)));
        }

        public static Size GetReferenceWindowSize(Size Size, Size Minimum)
        {
            return GetReferenceWindowSize(Size, Minimum, 0);
        }
    }

    /// <summary>The device of a TDWindowUser: its main control, sizes, cursor and modal lock.</summary>
    public class TDWindowDevice
    {
        private static event Action ClipboardChanged;
        private readonly TDWindowUser MyWindow;
        private TDDrawControl MyMainControl;
        private Timer MyClipboardTimer;
        private string MyClipboardFormats;
        private bool MyUseModal;

        internal TDWindowDevice(TDWindowUser Window)
        {
            MyWindow = Window;
        }

        public TDDrawControl MainControl
        {
            get { return MyMainControl; }
            set
            {
                if (MyMainControl != null) MyWindow.Controls.Remove(MyMainControl);
                MyMainControl = value;
                if (value == null) return;
                value.Dock = DockStyle.Fill;
                MyWindow.Controls.Add(value);
            }
        }

        public Size MinimumSize
        {
            set { MyWindow.MinimumSize = MyWindow.WindowSize(value); }
        }

        public Size MaximumSize
        {
            set { MyWindow.MaximumSize = MyWindow.WindowSize(value); }
        }

        /// <summary>The window keeps its plain frame: the shape is not applied.</summary>
        public Region Region { get; set; }

        public bool UseDeviceNotify { get; set; }

        /// <summary>Clipboard changes then reach OnClipboardChanged of the window's panels.</summary>
        public bool UseClipboardViewer
        {
            get { return MyClipboardTimer != null; }
            set
            {
                if (value == UseClipboardViewer) return;
                if (value)
                {
                    MyClipboardTimer = new Timer();
                    MyClipboardTimer.Interval = 700;
                    MyClipboardTimer.Tick += (Sender, Args) => CheckClipboard();
                    MyClipboardTimer.Start();
                    ClipboardChanged += NotifyClipboardChanged;
                }
                else
                {
                    MyClipboardTimer.Dispose();
                    MyClipboardTimer = null;
                    ClipboardChanged -= NotifyClipboardChanged;
                }
            }
        }

        /// <summary>Tells every watching window that this program changed the clipboard.</summary>
        internal static void RaiseClipboardChanged()
        {
            Action Handler = ClipboardChanged;
            if (Handler != null) Handler();
        }

        private void CheckClipboard()
        {
            if (!MyWindow.Visible) return;
            string Formats;
            try
            {
                IDataObject Data = Clipboard.GetDataObject();
                Formats = Data == null ? "" : string.Join(",", Data.GetFormats());
            }
            catch (Exception)
            {
                Formats = "";
            }
            if (Formats == MyClipboardFormats) return;
            MyClipboardFormats = Formats;
            NotifyClipboardChanged();
        }

        private void NotifyClipboardChanged()
        {
            Notify(MyWindow);
        }

        private static void Notify(Control Parent)
        {
            foreach (Control Child in Parent.Controls)
            {
                TDPanelControl Panel = Child as TDPanelControl;
                if (Panel != null) Panel.RaiseClipboardChanged();
                Notify(Child);
            }
        }

        /// <summary>Locks the window's controls while an exchange runs.</summary>
        public bool UseModal
        {
            get { return MyUseModal; }
            set
            {
                MyUseModal = value;
                if (MyMainControl != null) MyMainControl.Enabled = !value;
            }
        }

        public Cursor Cursor
        {
            set { MyWindow.Cursor = value; }
        }

        public IntPtr Handle
        {
            get { return MyWindow.Handle; }
        }

        public int Width
        {
            get { return MyWindow.ClientSize.Width; }
        }

        public int Height
        {
            get { return MyWindow.ClientSize.Height; }
        }

        public void ResizeWindow(int X, int Y, int Width, int Height)
        {
            MyWindow.ClientSize = new Size(Width, Height);
            if (X != 0 || Y != 0) MyWindow.Location = new Point(X, Y);
        }

        public void CloseWindow()
        {
            MyWindow.Close();
        }

        /// <summary>Puts the normal cursor back after a wait.</summary>
        public void UpdateMouseMove()
        {
            MyWindow.Cursor = Cursors.Default;
        }

        public void SetDialogResult(DialogResult Result)
        {
            MyWindow.DialogResult = Result;
        }
    }
}
