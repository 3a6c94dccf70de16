// Stand-in for TDMainFrameControl, TDMainToolItem, the info arguments and TDMainInfoWindow of the
// maker's TDDrawUser library (not available), written from their callers in src/: the main frame
// with a toolbar (symbol and text buttons, toggles, separators) and the program image on top, two
// panes with a movable splitter, and a status strip with the help and shred fields at the bottom.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TDDraw;

namespace TDDrawUser
{
    /// <summary>A toolbar entry: a symbol button, a text, or a separator.</summary>
    public class TDMainToolItem
    {
        internal int Kind; // 0 symbol button, 1 text, 2 separator
        internal bool Toggle;
        internal int ID;
        internal int Symbol;
        internal string Text;
        internal string Tip;
        internal Color Color;
        internal Rectangle Bounds;
        internal Control Owner;
        private bool MySelect;
        private bool MyEnabled;

        /// <summary>The pressed state of a toggle button.</summary>
        public bool Select
        {
            get { return MySelect; }
            set { MySelect = value; if (Owner != null) Owner.Invalidate(); }
        }

        public bool Enabled
        {
            get { return MyEnabled; }
            set { MyEnabled = value; if (Owner != null) Owner.Invalidate(); }
        }
    }

    /// <summary>Program name and file types shown by TDMainInfoWindow.</summary>
    public class TDMainInfoArgs
    {
        internal string ProgramName;
        internal string ProgramID;
        internal readonly List<string> FileExtensions = new List<string>();

        public void AddProgramInfo(string Name, string ID)
        {
            ProgramName = Name;
            ProgramID = ID;
        }

        public void AddFileExtension(string Name, string Extension, string Description)
        {
            FileExtensions.Add(Extension + "   " + Name + " - " + Description);
        }
    }

    public static class TDMainInfoWindow
    {
        public static void ShowDialog(TDMainInfoArgs Args)
        {
            string[] Text = TDDrawControlLanguage.ControlText;
            StringBuilder Message = new StringBuilder();
            Message.AppendLine(Args.ProgramName).AppendLine("{" + Args.ProgramID + "}").AppendLine().AppendLine(Text[TDDrawControlLanguage.InfoFileTypes]);
            foreach (string Line in Args.FileExtensions) Message.AppendLine(Line);
            TDTextWindow.Show(Text[TDDrawControlLanguage.TitleInfo], Message.ToString().TrimEnd(), DialogResult.OK);
        }
    }

    /// <summary>A strip of fields (toolbar, status strip, dialog help strip) that draws them and reports clicks.</summary>
    internal class TDFieldStrip : TDDrawControl
    {
        internal readonly List<TDMainToolItem> Items = new List<TDMainToolItem>();
        internal TDDrawImage Image;
        internal Size ImageSize;
        internal TDDrawImage MainImage;
        internal Size MainImageSize;
        internal Action<bool, TDMainToolItem> Click;
        private TDMainToolItem MyHover;
        private TDMainToolItem MyPressed;

        internal TDFieldStrip()
        {
            SetStyle(ControlStyles.Selectable, false);
        }

        internal TDMainToolItem Add(TDMainToolItem Item)
        {
            Item.Owner = this;
            Items.Add(Item);
            return Item;
        }

        /// <summary>Adds a frame field, a text button whose ID is its field type.</summary>
        internal void AddField(TDWindowFieldType Type, int TextIndex, int TipIndex)
        {
            string[] Text = TDDrawControlLanguage.ControlText;
            Add(new TDMainToolItem { Kind = 1, ID = (int)Type, Text = Text[TextIndex], Tip = Text[TipIndex], Color = SystemColors.ControlText, Enabled = true });
            Height = TDPaint.TextSize("?").Height + TDGlobalSetting.ZoomInt32(14);
        }

        /// <summary>Places the items from the left and returns the width they need.</summary>
        internal int UpdateWidth()
        {
            int Pad = TDGlobalSetting.ZoomInt32(4);
            int X = Pad;
            foreach (TDMainToolItem Item in Items)
            {
                int W = Item.Kind == 0 ? ImageSize.Width + 2 * Pad : Item.Kind == 2 ? 3 * Pad : TDPaint.TextSize(Item.Text).Width + 3 * Pad;
                Item.Bounds = new Rectangle(X, Pad, W, Math.Max(0, Height - 2 * Pad));
                X += W + Pad / 2;
            }
            Invalidate();
            return X + Pad + (MainImage == null ? 0 : MainImageSize.Width + 2 * Pad);
        }

        private bool Clickable(TDMainToolItem Item)
        {
            return Item != null && Item.Kind != 2 && Item.Enabled && Enabled;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateWidth();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(SystemBrushes.ControlLight, ClientRectangle);
            foreach (TDMainToolItem Item in Items)
            {
                Rectangle R = Item.Bounds;
                if (Item.Kind == 2)
                {
                    e.Graphics.DrawLine(SystemPens.ControlDark, R.X + R.Width / 2, R.Top + 2, R.X + R.Width / 2, R.Bottom - 2);
                }
                else if (Item.Kind == 0)
                {
                    TDPaint.Face(e.Graphics, R, Item == MyHover && Clickable(Item), Item.Select || (Item == MyPressed && Item == MyHover), Item.Enabled && Enabled);
                    TDPaint.Symbol(e.Graphics, Image, ImageSize, Item.Symbol, R, Item.Enabled && Enabled, SystemColors.ControlLight);
                }
                else
                {
                    if (Item.Enabled) TDPaint.Face(e.Graphics, R, Item == MyHover && Clickable(Item), Item == MyPressed && Item == MyHover, Enabled);
                    TDPaint.Text(e.Graphics, Item.Text, R, Item.Color, TextFormatFlags.HorizontalCenter);
                }
            }
            if (MainImage == null) return;
            int Pad = TDGlobalSetting.ZoomInt32(4);
            double Zoom = Math.Min(1, (double)(Height - 2 * Pad) / Math.Max(1, MainImageSize.Height));
            Size S = new Size((int)(MainImageSize.Width * Zoom), (int)(MainImageSize.Height * Zoom));
            TDDrawControl.DrawImage(e.Graphics, MainImage, new Rectangle(Width - Pad - S.Width, (Height - S.Height) / 2, S.Width, S.Height), new Rectangle(Point.Empty, MainImage.Size));
        }

        private TDMainToolItem Hit(Point Location)
        {
            foreach (TDMainToolItem Item in Items) if (Item.Bounds.Contains(Location)) return Item;
            return null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            TDMainToolItem Item = Hit(e.Location);
            if (Item == MyHover) return;
            MyHover = Item;
            TipText = Item == null ? null : Item.Tip;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            MyHover = null;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            TDMainToolItem Item = Hit(e.Location);
            if (e.Button != MouseButtons.Left || !Clickable(Item)) return;
            MyPressed = Item;
            Invalidate();
            Click(true, Item);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            TDMainToolItem Item = MyPressed;
            MyPressed = null;
            Invalidate();
            if (Item == null || !Item.Bounds.Contains(e.Location) || !Clickable(Item)) return;
            if (Item.Toggle) Item.Select = !Item.Select;
            Click(false, Item);
            MyHover = null;
        }
    }

    public class TDMainFrameControl : TDDrawControl
    {
        public delegate void CloseHandle();
        public delegate void ClickHandle(bool Down, TDWindowFieldType FieldType);
        public delegate void ToolClickHandle(bool Down, TDMainToolItem Item, int ID);
        public delegate void OpenHandle();
        public event CloseHandle CloseEvent;
        public event ClickHandle ClickEvent;
        public event ToolClickHandle ToolClickEvent;
        public event OpenHandle OpenEvent;

        private readonly TDFieldStrip MyToolBar = new TDFieldStrip();
        private readonly TDFieldStrip MyStatusBar = new TDFieldStrip();
        private readonly TDMainInfoArgs MyInfoArgs = new TDMainInfoArgs();
        private TDDrawControl MySpliterControl;
        private TDDrawControl MyMainControl;
        private double MySpliterFactor = 0.2;
        private double MySpliterFactorLast = 0.2;
        private Rectangle MySpliter;
        private int MyDragOffset = -1;
        private int MyToolWidth;

        /// <summary>The meaning of the flags and the width is not visible from the callers; the frame does not use them.</summary>
        public TDMainFrameControl(bool Flag1, bool Flag2, bool Flag3, bool Flag4, int Value)
        {
            SetStyle(ControlStyles.Selectable, false);
            BackColor = SystemColors.Control;
            MyToolBar.Click = (Down, Item) => { if (ToolClickEvent != null) ToolClickEvent(Down, Item, Item.ID); };
            MyStatusBar.Click = StatusBar_Click;
            MyStatusBar.AddField(TDWindowFieldType.HStatus2, TDDrawControlLanguage.FieldHelp, TDDrawControlLanguage.FieldHelpTip);
            MyStatusBar.AddField(TDWindowFieldType.HStatus5, TDDrawControlLanguage.FieldShred, TDDrawControlLanguage.FieldShredTip);
            MyToolBar.ImageSize = TDGlobalSetting.ZoomSize(20, 20);
            Controls.Add(MyToolBar);
            Controls.Add(MyStatusBar);
            TipText = TDDrawControlLanguage.ControlText[TDDrawControlLanguage.SpliterTip];
        }

        public bool UseButtonApply { get; set; }

        public TDDrawImage MainImage
        {
            set { MyToolBar.MainImage = value; MyToolBar.MainImageSize = value == null ? Size.Empty : value.Size; }
        }

        /// <summary>Zoom: the program image is scaled to fit the toolbar height.</summary>
        public TDDrawMode MainImageMode { get; set; }

        public TDMainInfoArgs InfoArgs
        {
            get { return MyInfoArgs; }
        }

        public TDDrawImage ToolImage
        {
            set { MyToolBar.Image = value; }
        }

        public Size ToolImageSize
        {
            set { MyToolBar.ImageSize = value; UpdateToolWidth(); }
        }

        /// <summary>Set by a ClickEvent or CloseEvent handler: the next closing of the window is held back once.</summary>
        public bool CancelClose { get; set; }

        public TDMainToolItem AddToolImageButton(bool Enabled, bool Toggle, int ID, int SymbolIndex, string TipText)
        {
            return MyToolBar.Add(new TDMainToolItem { Kind = 0, Enabled = Enabled, Toggle = Toggle, ID = ID, Symbol = SymbolIndex, Tip = TipText });
        }

        public TDMainToolItem AddToolTextButton(bool Enabled, bool Toggle, int ID, string Text, uint Color, string TipText)
        {
            return MyToolBar.Add(new TDMainToolItem { Kind = 1, Enabled = Enabled, Toggle = Toggle, ID = ID, Text = Text, Color = System.Drawing.Color.FromArgb((int)Color), Tip = TipText });
        }

        public void AddToolEmpty()
        {
            MyToolBar.Add(new TDMainToolItem { Kind = 2 });
        }

        public void UpdateToolText(TDMainToolItem Item, string Text)
        {
            Item.Text = Text;
        }

        public void UpdateToolWidth()
        {
            MyToolBar.Height = MyToolBar.ImageSize.Height + TDGlobalSetting.ZoomInt32(16);
            MyToolWidth = MyToolBar.UpdateWidth();
            PerformLayout();
        }

        /// <summary>Repaints the toolbar.</summary>
        public void UpdateToolClip()
        {
            MyToolBar.Invalidate();
        }

        /// <summary>The left pane.</summary>
        public TDDrawControl SpliterControl
        {
            set { SetPane(ref MySpliterControl, value); }
        }

        /// <summary>The right pane.</summary>
        public TDDrawControl MainControl
        {
            set { SetPane(ref MyMainControl, value); }
        }

        private void SetPane(ref TDDrawControl Pane, TDDrawControl Value)
        {
            if (Pane != null) Controls.Remove(Pane);
            Pane = Value;
            if (Value != null) Controls.Add(Value);
            PerformLayout();
        }

        /// <summary>The left pane's share of the width, 0 to 1.</summary>
        public double SpliterFactor
        {
            get { return MySpliterFactor; }
            set { MySpliterFactor = Math.Max(0, Math.Min(1, value)); PerformLayout(); }
        }

        /// <summary>The share the left pane gets back when it is shown again after hiding it.</summary>
        public double SpliterFactorLast
        {
            get { return MySpliterFactorLast; }
            set { MySpliterFactorLast = Math.Max(0, Math.Min(1, value)); }
        }

        public new Size MinimumSize
        {
            get { return new Size(Math.Max(MyToolWidth, TDGlobalSetting.ZoomInt32(500)), MyToolBar.Height + MyStatusBar.Height + TDGlobalSetting.ZoomInt32(250)); }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            MyToolBar.SetBounds(0, 0, Width, MyToolBar.Height);
            MyStatusBar.SetBounds(0, Height - MyStatusBar.Height, Width, MyStatusBar.Height);
            int SpliterWidth = TDGlobalSetting.ZoomInt32(6);
            int Free = Math.Max(0, Width - SpliterWidth);
            int Left = (int)Math.Round(Free * MySpliterFactor);
            int Top = MyToolBar.Height;
            int PaneHeight = Math.Max(0, MyStatusBar.Top - Top);
            MySpliter = new Rectangle(Left, Top, SpliterWidth, PaneHeight);
            if (MySpliterControl != null) MySpliterControl.SetBounds(0, Top, Left, PaneHeight);
            if (MyMainControl != null) MyMainControl.SetBounds(MySpliter.Right, Top, Free - Left, PaneHeight);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int X = MySpliter.X + MySpliter.Width / 2;
            for (int Y = MySpliter.Y + MySpliter.Height / 2 - 12; Y <= MySpliter.Y + MySpliter.Height / 2 + 12; Y += 6) e.Graphics.FillRectangle(SystemBrushes.ControlDark, X - 1, Y, 2, 2);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && MySpliter.Contains(e.Location)) MyDragOffset = e.X - MySpliter.X;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor = MyDragOffset >= 0 || MySpliter.Contains(e.Location) ? Cursors.VSplit : Cursors.Default;
            if (MyDragOffset < 0) return;
            int Free = Math.Max(1, Width - MySpliter.Width);
            SpliterFactor = (double)(e.X - MyDragOffset) / Free;
            Update();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (MyDragOffset >= 0 && MySpliterFactor > 0) MySpliterFactorLast = MySpliterFactor;
            MyDragOffset = -1;
        }

        /// <summary>A double click on the splitter hides the left pane, or shows it again at its last width.</summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (!MySpliter.Contains(e.Location)) return;
            if (MySpliterFactor > 0)
            {
                MySpliterFactorLast = MySpliterFactor;
                SpliterFactor = 0;
            }
            else
            {
                SpliterFactor = MySpliterFactorLast > 0 ? MySpliterFactorLast : 0.2;
            }
        }

        /// <summary>HStatus2 is the help field; HStatus5 (shred the temporary folder) closes the window after its handler, unless the handler set CancelClose.</summary>
        private void StatusBar_Click(bool Down, TDMainToolItem Item)
        {
            if (ClickEvent != null) ClickEvent(Down, (TDWindowFieldType)Item.ID);
            if (Down || Item.ID != (int)TDWindowFieldType.HStatus5) return;
            Form Window = FindForm();
            if (Window != null) Window.Close();
        }

        protected internal override void OnWindowClosing(FormClosingEventArgs e)
        {
            if (CancelClose)
            {
                CancelClose = false;
                e.Cancel = true;
                return;
            }
            if (CloseEvent != null) CloseEvent();
        }

        protected internal override void OnWindowShown()
        {
            if (OpenEvent != null) OpenEvent();
        }
    }
}
