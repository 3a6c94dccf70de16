// Stand-in for TDDrawControl of the maker's TDDraw library (not available), written from its
// callers in src/: the base of every drawn control, a Windows Forms control that paints itself.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TDDraw
{
    public class TDDrawControl : Control
    {
        private static ToolTip MyToolTip;
        private string MyTipText;

        public TDDrawControl()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        /// <summary>The tool tip shown while the mouse rests on the control.</summary>
        public string TipText
        {
            get { return MyTipText; }
            set
            {
                MyTipText = value;
                if (MyToolTip == null) MyToolTip = new ToolTip();
                MyToolTip.SetToolTip(this, value);
            }
        }

        public virtual void DrawControl()
        {
            Invalidate(true);
        }

        public virtual void UpdatePaint(bool Update)
        {
            Invalidate(true);
            if (Update) this.Update();
        }

        /// <summary>Called by the window when it is about to close; set Cancel to keep it open.</summary>
        protected internal virtual void OnWindowClosing(FormClosingEventArgs e)
        {
        }

        /// <summary>Called by the window once it is shown.</summary>
        protected internal virtual void OnWindowShown()
        {
        }

        /// <summary>Draws a TDDrawImage (or a cell of an image strip) into a rectangle.</summary>
        internal static void DrawImage(Graphics Graphics, TDDrawImage Image, Rectangle Dest, Rectangle Source)
        {
            if (Image == null || Image.Memory == IntPtr.Zero || Image.Width == 0 || Image.Height == 0) return;
            using (Bitmap Picture = Image.CreateBitmap())
            {
                Graphics.DrawImage(Picture, Dest, Source, GraphicsUnit.Pixel);
            }
        }
    }
}
