// Stand-in for TDPanelControl of the maker's TDDrawUser library (not available), written from its
// callers in src/: a drawn panel that places its child controls by position, stretch or anchor.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TDDraw;

namespace TDDrawUser
{
    public class TDPanelControl : TDDrawControl
    {
        private class LayoutItem
        {
            public TDDrawControl Control;
            public TDHorizontalAlignment Left = TDHorizontalAlignment.Left;
            public TDVerticalAlignment Top = TDVerticalAlignment.Top;
            public TDHorizontalAlignment Right = TDHorizontalAlignment.None;
            public TDVerticalAlignment Bottom = TDVerticalAlignment.None;
            public Padding Margin;
            public Size Size;
        }

        private readonly List<LayoutItem> MyLayoutList = new List<LayoutItem>();

        public TDPanelControl()
        {
            BackColor = SystemColors.Control;
        }

        /// <summary>A panel whose children are placed inside the given padding.</summary>
        public TDPanelControl(bool UseBorder, bool UseBackground, Padding Padding) : this()
        {
            this.Padding = Padding;
        }

        /// <summary>The window device of the window that shows this panel.</summary>
        protected TDWindowDevice MyDevice
        {
            get
            {
                TDWindowUser Window = FindForm() as TDWindowUser;
                return Window == null ? null : Window.Device;
            }
        }

        private void Add(LayoutItem Item)
        {
            MyLayoutList.Add(Item);
            Controls.Add(Item.Control);
            PerformLayout();
        }

        /// <summary>The child fills the panel, less the four margins.</summary>
        public void AddControl(bool Visible, int Left, int Top, int Right, int Bottom, TDDrawControl Control)
        {
            Add(new LayoutItem { Control = Control, Right = TDHorizontalAlignment.Right, Bottom = TDVerticalAlignment.Bottom, Margin = new Padding(Left, Top, Right, Bottom) });
        }

        /// <summary>The child sits at Location and stretches to the right edge less RightPadding.</summary>
        public void AddControl(bool Visible, int RightPadding, TDDrawControl Control, Point Location, int Height)
        {
            Add(new LayoutItem { Control = Control, Right = TDHorizontalAlignment.Right, Margin = new Padding(Location.X, Location.Y, RightPadding, 0), Size = new Size(0, Height) });
        }

        /// <summary>The child sits at Location with a fixed size.</summary>
        public void AddControl(bool Visible, TDDrawControl Control, Point Location, Size Size)
        {
            Add(new LayoutItem { Control = Control, Margin = new Padding(Location.X, Location.Y, 0, 0), Size = Size });
        }

        /// <summary>The child's left and top follow the first pair of alignments, its right and bottom the second (None keeps the size).</summary>
        public void AddControl(bool Visible, TDHorizontalAlignment Left, TDVerticalAlignment Top, TDHorizontalAlignment Right, TDVerticalAlignment Bottom, int LeftValue, int TopValue, int RightValue, int BottomValue, TDDrawControl Control, Size Size)
        {
            Add(new LayoutItem { Control = Control, Left = Left, Top = Top, Right = Right, Bottom = Bottom, Margin = new Padding(LeftValue, TopValue, RightValue, BottomValue), Size = Size });
        }

        /// <summary>The child is placed by one alignment pair; Middle counts X from the horizontal centre.</summary>
        public void AddControl(bool Visible, TDHorizontalAlignment Horizontal, TDVerticalAlignment Vertical, int X, int Y, TDDrawControl Control, Size Size)
        {
            Add(new LayoutItem { Control = Control, Left = Horizontal, Top = Vertical, Margin = new Padding(X, Y, 0, 0), Size = Size });
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // A panel not sized yet leaves its children at their own sizes (callers read them).
            if (Width == 0 || Height == 0) return;
            Rectangle Area = new Rectangle(Padding.Left, Padding.Top, Math.Max(0, Width - Padding.Horizontal), Math.Max(0, Height - Padding.Vertical));
            foreach (LayoutItem Item in MyLayoutList)
            {
                int X, Y;
                switch (Item.Left)
                {
                    case TDHorizontalAlignment.Middle: X = Area.Left + Area.Width / 2 + Item.Margin.Left; break;
                    case TDHorizontalAlignment.Right: X = Area.Right - Item.Margin.Left - Item.Size.Width; break;
                    default: X = Area.Left + Item.Margin.Left; break;
                }
                switch (Item.Top)
                {
                    case TDVerticalAlignment.Center: Y = Area.Top + Area.Height / 2 + Item.Margin.Top; break;
                    case TDVerticalAlignment.Bottom: Y = Area.Bottom - Item.Margin.Top - Item.Size.Height; break;
                    default: Y = Area.Top + Item.Margin.Top; break;
                }
                int W = Item.Right == TDHorizontalAlignment.Right ? Area.Right - Item.Margin.Right - X : Item.Size.Width;
                int H = Item.Bottom == TDVerticalAlignment.Bottom ? Area.Bottom - Item.Margin.Bottom - Y : Item.Size.Height;
                Item.Control.SetBounds(X, Y, Math.Max(0, W), Math.Max(0, H));
            }
        }

        public override void DrawControl()
        {
            PerformLayout();
            base.DrawControl();
        }

        public int GetTextWidth(Font Font, string Text)
        {
            return TextRenderer.MeasureText(Text, Font).Width;
        }

        /// <summary>Called when the system clipboard changes, while the window watches it.</summary>
        protected virtual void OnClipboardChanged()
        {
        }

        internal void RaiseClipboardChanged()
        {
            OnClipboardChanged();
        }
    }
}
