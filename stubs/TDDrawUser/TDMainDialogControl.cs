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

        private TDDrawControl MyClientControl;
        private bool MyHover;
        private bool MyPressed;

        public TDMainDialogControl(bool UseHelp, bool B, bool C, bool D, bool E, bool F)
        {
            SetStyle(ControlStyles.Selectable, false);
            BackColor = SystemColors.Control;
            TipText = TDDrawControlLanguage.ControlText[TDDrawControlLanguage.FieldHelpTip];
        }

        /// <summary>The window is sized by the caller's minimum and maximum sizes; nothing to do here.</summary>
        public bool UseSizableRight { get; set; }

        public int ClientHeight { get; set; }

        private int StripHeight
        {
            get { return TDPaint.TextSize("?").Height + TDGlobalSetting.ZoomInt32(10); }
        }

        /// <summary>The size the frame adds around the client control.</summary>
        public Size BorderSize
        {
            get { return new Size(0, StripHeight); }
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

        private Rectangle HelpField
        {
            get
            {
                int W = TDPaint.TextSize(TDDrawControlLanguage.ControlText[TDDrawControlLanguage.FieldHelp]).Width + TDGlobalSetting.ZoomInt32(16);
                int M = TDGlobalSetting.ZoomInt32(3);
                return new Rectangle(Width - W - M, M, W, StripHeight - 2 * M);
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (MyClientControl != null) MyClientControl.SetBounds(0, StripHeight, Width, Math.Max(0, Height - StripHeight));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(SystemBrushes.ControlLight, 0, 0, Width, StripHeight);
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, StripHeight - 1, Width, StripHeight - 1);
            TDPaint.Face(e.Graphics, HelpField, MyHover, MyPressed, true);
            TDPaint.Text(e.Graphics, TDDrawControlLanguage.ControlText[TDDrawControlLanguage.FieldHelp], HelpField, SystemColors.ControlText, TextFormatFlags.HorizontalCenter);
        }

        /// <summary>The help field stands for both help fields of the maker's frame (ClientIcon and Help): a click raises ClickEvent for each.</summary>
        private void RaiseClick(bool Down)
        {
            if (ClickEvent == null) return;
            ClickEvent(Down, TDWindowFieldType.Help);
            ClickEvent(Down, TDWindowFieldType.ClientIcon);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool Hover = HelpField.Contains(e.Location);
            if (Hover == MyHover) return;
            MyHover = Hover;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            MyHover = false;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left || !HelpField.Contains(e.Location)) return;
            MyPressed = true;
            Invalidate();
            RaiseClick(true);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!MyPressed) return;
            MyPressed = false;
            Invalidate();
            if (HelpField.Contains(e.Location)) RaiseClick(false);
        }

        protected internal override void OnWindowClosing(FormClosingEventArgs e)
        {
            if (CloseEvent != null) CloseEvent();
        }
    }
}
