// Stand-in for TDMainDialogControl of the maker's TDDrawUser library (not available), written from
// its callers in src/: the frame of a dialog window, a strip with the help field above the client
// control. The window's own title bar stays.
using System;
using System.Drawing;
using System.Windows.Forms;
using TDDraw;

namespace TDDrawUser
{
    public class TDMainDialogControl : TDDrawControl
    {
        public delegate void CloseHandle();
        public delegate void ClickHandle(bool Down, TDWindowFieldType FieldType);
        public event CloseHandle CloseEvent;
        public event ClickHandle ClickEvent;

        private readonly TDFieldStrip MyStrip = new TDFieldStrip();
        private TDDrawControl MyClientControl;

        /// <summary>
        /// The meaning of the flags is not visible from the callers. The help field stands for both
        /// help fields of the maker's frame (ClientIcon and Help, GAPS B16): a click raises
        /// ClickEvent for each.
        /// </summary>
        public TDMainDialogControl(bool Flag1, bool Flag2, bool Flag3, bool Flag4, bool Flag5, bool Flag6)
        {
            SetStyle(ControlStyles.Selectable, false);
            BackColor = SystemColors.Control;
            MyStrip.AddField(TDWindowFieldType.Help, TDDrawControlLanguage.FieldHelp, TDDrawControlLanguage.FieldHelpTip);
            MyStrip.Click = (Down, Item) =>
            {
                if (ClickEvent == null) return;
                ClickEvent(Down, TDWindowFieldType.Help);
                ClickEvent(Down, TDWindowFieldType.ClientIcon);
            };
            Controls.Add(MyStrip);
        }

        /// <summary>The window follows the caller's minimum and maximum sizes; nothing to do here.</summary>
        public bool UseSizableRight { get; set; }

        public int ClientHeight { get; set; }

        /// <summary>The size the frame adds to the client control.</summary>
        public Size BorderSize
        {
            get { return new Size(0, MyStrip.Height); }
        }

        public TDDrawControl ClientControl
        {
            set
            {
                if (MyClientControl != null) Controls.Remove(MyClientControl);
                MyClientControl = value;
                Controls.Add(value);
                PerformLayout();
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            MyStrip.SetBounds(0, 0, Width, MyStrip.Height);
            if (MyClientControl != null) MyClientControl.SetBounds(0, MyStrip.Height, Width, Math.Max(0, Height - MyStrip.Height));
        }

        protected internal override void OnWindowClosing(FormClosingEventArgs e)
        {
            if (CloseEvent != null) CloseEvent();
        }
    }
}
