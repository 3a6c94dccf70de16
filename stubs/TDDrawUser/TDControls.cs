// Stand-in for the simple controls of the maker's TDDrawUser library (not available), written from
// their callers in src/: line panel, group frame, button, label, check box, separator line,
// colour strip, password field, drag cursors and the format row. Plainly drawn in system colours.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TDDraw;

namespace TDDrawUser
{
    /// <summary>Drawing helpers shared by the controls of this library.</summary>
    internal static class TDPaint
    {
        internal static Size TextSize(string Text)
        {
            return TextRenderer.MeasureText(string.IsNullOrEmpty(Text) ? " " : Text, Control.DefaultFont);
        }

        internal static void Text(Graphics G, string Text, Rectangle Bounds, Color Color, TextFormatFlags Flags)
        {
            TextRenderer.DrawText(G, Text, Control.DefaultFont, Bounds, Color, Flags | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }

        /// <summary>A button face: a frame, lighter on hover, darker when pressed or selected.</summary>
        internal static void Face(Graphics G, Rectangle Bounds, bool Hover, bool Pressed, bool Enabled)
        {
            Color Back = Pressed ? SystemColors.ControlDark : Hover && Enabled ? SystemColors.ControlLightLight : SystemColors.ControlLight;
            using (SolidBrush Brush = new SolidBrush(Back)) G.FillRectangle(Brush, Bounds);
            G.DrawRectangle(Enabled ? SystemPens.ControlDarkDark : SystemPens.ControlDark, Bounds.X, Bounds.Y, Bounds.Width - 1, Bounds.Height - 1);
        }

        /// <summary>Draws cell Index of a symbol strip whose cells are CellSize wide; faded when disabled.</summary>
        internal static void Symbol(Graphics G, TDDrawImage Strip, Size CellSize, int Index, Rectangle Bounds, bool Enabled, Color Back)
        {
            Rectangle Dest = new Rectangle(Bounds.X + (Bounds.Width - CellSize.Width) / 2, Bounds.Y + (Bounds.Height - CellSize.Height) / 2, CellSize.Width, CellSize.Height);
            TDDrawControl.DrawImage(G, Strip, Dest, new Rectangle(Index * CellSize.Width, 0, CellSize.Width, CellSize.Height));
            if (Enabled) return;
            using (SolidBrush Brush = new SolidBrush(Color.FromArgb(150, Back))) G.FillRectangle(Brush, Dest);
        }

        internal static void Focus(Graphics G, Rectangle Bounds)
        {
            Bounds.Inflate(-3, -3);
            ControlPaint.DrawFocusRectangle(G, Bounds);
        }
    }

    /// <summary>Base of the clickable controls: hover, press, and a click by mouse, Space or Enter.</summary>
    public abstract class TDClickControl : TDDrawControl
    {
        internal bool MyHover;
        internal bool MyPressed;

        internal TDClickControl()
        {
        }

        public int Index { get; set; }

        internal abstract void OnClickItem();

        internal virtual bool HitItem(Point Location)
        {
            return true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool Hover = HitItem(e.Location);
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
            if (e.Button != MouseButtons.Left || !HitItem(e.Location)) return;
            MyPressed = true;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!MyPressed) return;
            MyPressed = false;
            // A click may open a dialog that takes the mouse away without a MouseLeave.
            MyHover = false;
            Invalidate();
            if (ClientRectangle.Contains(e.Location) && HitItem(e.Location)) OnClickItem();
        }

        protected override bool IsInputKey(Keys KeyData)
        {
            return KeyData == Keys.Enter || base.IsInputKey(KeyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Enter) OnClickItem();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }
    }

    /// <summary>A row of controls placed left to right; a control added with UseSize takes the rest of the width.</summary>
    public class TDPanelLineControl : TDDrawControl
    {
        private readonly List<TDDrawControl> MyList = new List<TDDrawControl>();
        private readonly List<Point> MyPlace = new List<Point>(); // X = distance before, Y = width
        private TDDrawControl MySizeControl;

        public TDPanelLineControl()
        {
            SetStyle(ControlStyles.Selectable, false);
        }

        public void AddControl(bool UseSize, int DistanceX, TDDrawControl Control, int Width)
        {
            MyList.Add(Control);
            MyPlace.Add(new Point(DistanceX, Width));
            if (UseSize) MySizeControl = Control;
            Size = new Size(this.Width + DistanceX + Width, Math.Max(Height, Control.Height));
            Controls.Add(Control);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (ClientSize.Width == 0) return;
            int Sum = 0;
            foreach (Point Place in MyPlace) Sum += Place.X + Place.Y;
            int X = 0;
            for (int i = 0; i < MyList.Count; i++)
            {
                X += MyPlace[i].X;
                int W = MyList[i] == MySizeControl ? Math.Max(0, ClientSize.Width - Sum + MyPlace[i].Y) : MyPlace[i].Y;
                MyList[i].SetBounds(X, (ClientSize.Height - MyList[i].Height) / 2, W, MyList[i].Height);
                X += W;
            }
        }
    }

    /// <summary>A frame with a caption band; a click on the caption raises ClickEvent (help).</summary>
    public class TDGroupControl : TDClickControl
    {
        public delegate void ClickHandler(TDGroupControl Sender);
        public event ClickHandler ClickEvent;

        private readonly int MyTextIndent;
        private readonly int MyCaptionHeight;
        private readonly Color MyCaptionColor;
        private Color MyTextColor = SystemColors.ControlText;

        public TDGroupControl(bool Visible, int TextIndent, string Text, string TipText, TDDrawColorStyle Style, TDDrawColor Color)
        {
            SetStyle(ControlStyles.Selectable, false);
            this.Text = Text;
            MyTextIndent = TextIndent;
            Size TextSize = TDPaint.TextSize(Text);
            MyCaptionHeight = TextSize.Height + TDGlobalSetting.ZoomInt32(8);
            MyCaptionColor = Color == TDDrawColor.GreenLight ? System.Drawing.Color.FromArgb(0xE4, 0xF2, 0xDC) : SystemColors.ControlLight;
            if (Style == TDDrawColorStyle.Dark) MyCaptionColor = ControlPaint.Dark(MyCaptionColor, 0.05f);
            int Border = TDGlobalSetting.ZoomInt32Min(1);
            BorderPadding = new Padding(Border);
            Size = new Size(TextIndent * 2 + TextSize.Width, MyCaptionHeight + Border);
            if (!string.IsNullOrEmpty(TipText)) this.TipText = TipText;
        }

        public Padding BorderPadding { get; private set; }

        public uint TextColor
        {
            set { MyTextColor = Color.FromArgb((int)value); Invalidate(); }
        }

        internal override bool HitItem(Point Location)
        {
            return Location.Y < MyCaptionHeight;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor = MyHover ? Cursors.Hand : Cursors.Default;
        }

        internal override void OnClickItem()
        {
            if (ClickEvent != null) ClickEvent(this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle Caption = new Rectangle(0, 0, Width, MyCaptionHeight);
            using (SolidBrush Brush = new SolidBrush(MyHover ? ControlPaint.Light(MyCaptionColor) : MyCaptionColor)) e.Graphics.FillRectangle(Brush, Caption);
            Caption.X += MyTextIndent;
            Caption.Width -= MyTextIndent;
            TDPaint.Text(e.Graphics, Text, Caption, MyTextColor, TextFormatFlags.Left);
            using (Pen Frame = new Pen(SystemColors.ControlDark, BorderPadding.Left)) e.Graphics.DrawRectangle(Frame, BorderPadding.Left / 2, BorderPadding.Left / 2, Width - BorderPadding.Left, Height - BorderPadding.Left);
        }
    }

    /// <summary>A push button showing a symbol cell or a text.</summary>
    public class TDButtonControl : TDClickControl
    {
        public delegate void ClickHandler(TDButtonControl Sender);
        public event ClickHandler ClickEvent;

        private readonly TDDrawImage MyImage;
        private readonly Size MyImageSize;
        private readonly int MySymbolIndex;

        /// <summary>An image button showing cell SymbolIndex of the strip.</summary>
        public TDButtonControl(bool Visible, TDDrawImage Image, Size ImageSize, int SymbolIndex)
        {
            MyImage = Image;
            MyImageSize = ImageSize;
            MySymbolIndex = SymbolIndex;
            int Pad = TDGlobalSetting.ZoomInt32(4);
            Size = new Size(ImageSize.Width + 2 * Pad, ImageSize.Height + 2 * Pad);
        }

        /// <summary>A text button with Padding pixels left and right of the text.</summary>
        public TDButtonControl(bool Visible, string Text, int Padding)
        {
            this.Text = Text;
            Size TextSize = TDPaint.TextSize(Text);
            Size = new Size(TextSize.Width + 2 * TDGlobalSetting.ZoomInt32(Padding), TextSize.Height + TDGlobalSetting.ZoomInt32(12));
        }

        internal override void OnClickItem()
        {
            if (Enabled && ClickEvent != null) ClickEvent(this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TDPaint.Face(e.Graphics, ClientRectangle, MyHover, MyPressed, Enabled);
            if (MyImage != null) TDPaint.Symbol(e.Graphics, MyImage, MyImageSize, MySymbolIndex, ClientRectangle, Enabled, SystemColors.ControlLight);
            else TDPaint.Text(e.Graphics, Text, ClientRectangle, Enabled ? SystemColors.ControlText : SystemColors.GrayText, TextFormatFlags.HorizontalCenter);
            if (Focused) TDPaint.Focus(e.Graphics, ClientRectangle);
        }
    }

    /// <summary>A check box with its text; a click or Space toggles it and raises ChangedEvent.</summary>
    public class TDCheckedControl : TDClickControl
    {
        public delegate void ChangedHandler(TDCheckedControl Sender, bool Checked);
        public event ChangedHandler ChangedEvent;

        private bool MyChecked;
        private readonly int MyBox;

        public TDCheckedControl(bool Visible, bool Checked, TDControlStyle Style, string Text, string TipText)
        {
            MyChecked = Checked;
            this.Text = Text;
            MyBox = TDGlobalSetting.ZoomInt32(13);
            Size TextSize = TDPaint.TextSize(Text);
            Size = new Size(MyBox + TDGlobalSetting.ZoomInt32(10) + TextSize.Width, Math.Max(MyBox, TextSize.Height) + TDGlobalSetting.ZoomInt32(6));
            if (!string.IsNullOrEmpty(TipText)) this.TipText = TipText;
        }

        public bool Checked
        {
            get { return MyChecked; }
            set { MyChecked = value; Invalidate(); }
        }

        internal override void OnClickItem()
        {
            if (!Enabled) return;
            Checked = !MyChecked;
            if (ChangedEvent != null) ChangedEvent(this, MyChecked);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle Box = new Rectangle(TDGlobalSetting.ZoomInt32(2), (Height - MyBox) / 2, MyBox, MyBox);
            e.Graphics.FillRectangle(Enabled ? (MyHover ? SystemBrushes.ControlLightLight : SystemBrushes.Window) : SystemBrushes.Control, Box);
            if (MyChecked) ControlPaint.DrawMenuGlyph(e.Graphics, Box, MenuGlyph.Checkmark, Enabled ? SystemColors.ControlText : SystemColors.GrayText, Color.Transparent);
            e.Graphics.DrawRectangle(Enabled ? SystemPens.ControlDarkDark : SystemPens.ControlDark, Box);
            Rectangle TextBounds = new Rectangle(Box.Right + TDGlobalSetting.ZoomInt32(6), 0, Width - Box.Right, Height);
            TDPaint.Text(e.Graphics, Text, TextBounds, Enabled ? SystemColors.ControlText : SystemColors.GrayText, TextFormatFlags.Left);
            if (Focused) TDPaint.Focus(e.Graphics, ClientRectangle);
        }
    }

    /// <summary>A one-line text, sized to its sample text.</summary>
    public class TDLabelControl : TDDrawControl
    {
        private Color MyTextColor = SystemColors.ControlText;

        public TDLabelControl(bool Visible, TDControlStyle Style, string SampleText, string TipText)
        {
            SetStyle(ControlStyles.Selectable, false);
            Text = SampleText;
            Size TextSize = TDPaint.TextSize(SampleText);
            Size = new Size(TextSize.Width + TDGlobalSetting.ZoomInt32(4), TextSize.Height + TDGlobalSetting.ZoomInt32(Style == TDControlStyle.Text ? 8 : 2));
            if (!string.IsNullOrEmpty(TipText)) this.TipText = TipText;
        }

        public uint TextColor
        {
            set { MyTextColor = Color.FromArgb((int)value); Invalidate(); }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TDPaint.Text(e.Graphics, Text, ClientRectangle, Enabled ? MyTextColor : SystemColors.GrayText, TextFormatFlags.Left);
        }
    }

    /// <summary>A horizontal separator line of the given thickness.</summary>
    public class TDLineControl : TDDrawControl
    {
        private readonly TDControlStyle MyStyle;

        public TDLineControl(bool Visible, bool Flag, int Thickness, TDControlStyle Style, string TipText)
        {
            SetStyle(ControlStyles.Selectable, false);
            MyStyle = Style;
            Height = Thickness;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(MyStyle == TDControlStyle.Dark ? SystemColors.ControlDark : SystemColors.ControlDarkDark);
        }
    }

    /// <summary>A bar of coloured segments on a scale, with a legend line per segment; a left click raises UpdateEvent.</summary>
    public class TDColorStripControl : TDDrawControl
    {
        public delegate void UpdateHandler();
        public event UpdateHandler UpdateEvent;

        private class Item
        {
            public string Text;
            public long From;
            public long To;
            public int Layer;
            public Color Color;
            public string Tip;
        }

        private readonly List<Item> MyList = new List<Item>();
        private readonly long MyScaleMax;
        private string MyTip;
        private int MyHoverIndex = -1;

        public TDColorStripControl(long ScaleMax)
        {
            SetStyle(ControlStyles.Selectable, false);
            MyScaleMax = Math.Max(1, ScaleMax);
        }

        public new string TipText
        {
            set { MyTip = value; base.TipText = value; }
        }

        private int BarHeight { get { return TDGlobalSetting.ZoomInt32(14); } }
        private int LineHeight { get { return TDPaint.TextSize("0").Height + TDGlobalSetting.ZoomInt32(2); } }

        public void AddItem(string Text, long From, long To, int Layer, uint Color, string TipText)
        {
            MyList.Add(new Item { Text = Text, From = From, To = To, Layer = Layer, Color = System.Drawing.Color.FromArgb((int)Color), Tip = TipText });
        }

        public void SetItem(int Index, string Text, long From, long To)
        {
            MyList[Index].Text = Text;
            MyList[Index].From = From;
            MyList[Index].To = To;
            Invalidate();
        }

        /// <summary>Sizes the control to the bar and its legend and repaints.</summary>
        public void UpdateList()
        {
            Height = BarHeight + TDGlobalSetting.ZoomInt32(4) + MyList.Count * LineHeight;
            Invalidate();
        }

        private int X(long Value)
        {
            return (int)((Width - 1) * (double)Math.Max(0, Math.Min(MyScaleMax, Value)) / MyScaleMax);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle Bar = new Rectangle(0, 0, Width - 1, BarHeight);
            e.Graphics.FillRectangle(SystemBrushes.Window, Bar);
            for (int Layer = 0; Layer <= 2; Layer++)
            {
                foreach (Item Item in MyList)
                {
                    if (Item.Layer != Layer) continue;
                    using (SolidBrush Brush = new SolidBrush(Item.Color)) e.Graphics.FillRectangle(Brush, X(Item.From), Layer * 2, Math.Max(1, X(Item.To) - X(Item.From)), BarHeight - Layer * 4);
                }
            }
            e.Graphics.DrawRectangle(SystemPens.ControlDark, Bar);
            int Y = BarHeight + TDGlobalSetting.ZoomInt32(4);
            int Square = LineHeight - TDGlobalSetting.ZoomInt32(6);
            foreach (Item Item in MyList)
            {
                using (SolidBrush Brush = new SolidBrush(Item.Color)) e.Graphics.FillRectangle(Brush, 0, Y + (LineHeight - Square) / 2, Square, Square);
                TDPaint.Text(e.Graphics, Item.Text, new Rectangle(Square + TDGlobalSetting.ZoomInt32(4), Y, Width, LineHeight), SystemColors.ControlText, TextFormatFlags.Left);
                Y += LineHeight;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int Index = e.Y < BarHeight + TDGlobalSetting.ZoomInt32(4) ? -1 : (e.Y - BarHeight - TDGlobalSetting.ZoomInt32(4)) / LineHeight;
            if (Index >= MyList.Count) Index = -1;
            if (Index == MyHoverIndex) return;
            MyHoverIndex = Index;
            base.TipText = Index < 0 ? MyTip : MyList[Index].Tip;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left) return;
            if (UpdateEvent != null) UpdateEvent();
            Invalidate();
        }
    }

    /// <summary>A password box with a confirm button; the button or Enter raises ExitClick.</summary>
    public class TDPasswordControl : TDDrawControl
    {
        public delegate void ExitClickHandler(string PassString);
        public event ExitClickHandler ExitClick;

        private readonly TDLabelControl MyLabel;
        private readonly TextBox MyTextBox;
        private readonly TDButtonControl MyButton;

        public TDPasswordControl()
        {
            SetStyle(ControlStyles.Selectable, false);
            string[] Text = TDDrawControlLanguage.ControlText;
            MyLabel = new TDLabelControl(true, TDControlStyle.Text, Text[TDDrawControlLanguage.PasswordLabel], null);
            MyTextBox = new TextBox();
            MyTextBox.PasswordChar = '*';
            MyTextBox.KeyDown += TextBox_KeyDown;
            MyButton = new TDButtonControl(true, Text[TDDrawControlLanguage.ButtonOK], 15);
            MyButton.ClickEvent += Button_ClickEvent;
            Controls.Add(MyTextBox);
            Controls.Add(MyButton);
            Controls.Add(MyLabel);
            int Pad = TDGlobalSetting.ZoomInt32(10);
            MinimumSize = new Size(TDGlobalSetting.ZoomInt32(340), 2 * Pad + MyLabel.Height + Math.Max(MyTextBox.Height, MyButton.Height));
        }

        public void SetPassString(string PassString)
        {
            MyTextBox.Text = PassString ?? string.Empty;
            MyTextBox.SelectAll();
            MyTextBox.Select();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (Width == 0) return;
            int Pad = TDGlobalSetting.ZoomInt32(10);
            MyLabel.SetBounds(Pad, Pad, Width - 2 * Pad, MyLabel.Height);
            int Y = Pad + MyLabel.Height;
            MyButton.Location = new Point(Width - Pad - MyButton.Width, Y);
            MyTextBox.SetBounds(Pad, Y + (MyButton.Height - MyTextBox.Height) / 2, Math.Max(0, MyButton.Left - 2 * Pad), MyTextBox.Height);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible) MyTextBox.Select();
        }

        private void Exit()
        {
            if (ExitClick != null) ExitClick(MyTextBox.Text);
        }

        private void TextBox_KeyDown(object Sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;
            e.SuppressKeyPress = true;
            Exit();
        }

        private void Button_ClickEvent(TDButtonControl Sender)
        {
            Exit();
        }
    }

    /// <summary>The drag cursors: the system hand cursor while a drop is possible, the no-drop cursor otherwise.</summary>
    public static class TDSymbolCursors
    {
        public static Cursor FolderSingle { get { return Cursors.Hand; } }
        public static Cursor FolderMulti { get { return Cursors.Hand; } }
        public static Cursor FolderSingleNone { get { return Cursors.No; } }
        public static Cursor FolderMultiNone { get { return Cursors.No; } }
        public static Cursor FileSingle { get { return Cursors.Hand; } }
        public static Cursor FileMulti { get { return Cursors.Hand; } }
        public static Cursor FileSingleNone { get { return Cursors.No; } }
        public static Cursor FileMultiNone { get { return Cursors.No; } }
    }

    /// <summary>A list row: a key and its text cells.</summary>
    public class TDRowItem
    {
        public TDRowItem(string Key)
        {
            this.Key = Key;
            TextList = new List<string>();
        }

        public string Key { get; private set; }
        public List<string> TextList { get; private set; }

        public void AddRowSelectableText(string Text)
        {
            TextList.Add(Text);
        }
    }
}
