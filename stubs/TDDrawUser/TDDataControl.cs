// Stand-in for TDDataControl, TDDataRowItem and TDDataItem of the maker's TDDrawUser library (not
// available), written from their callers in src/: a drawn tree of rows made of cells (the folder
// view), with selection, in-place renaming, row drag and drop, a scroll bar and a side panel.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TDDraw;

namespace TDDrawUser
{
    internal enum TDDataItemKind { Plain, Expand, Symbol, Text, Hover }

    /// <summary>One cell of a row.</summary>
    public class TDDataItem
    {
        internal TDDataItemKind Kind;
        internal int Width;
        internal int Symbol;
        internal string Text;
        internal byte ColorIndex;
        internal string Tip;
        internal int TextWidth = -1;
    }

    /// <summary>A row of the tree; its children are in RowList (null = none).</summary>
    public class TDDataRowItem
    {
        public TDDataRowItem Parent { get; set; }
        public List<TDDataRowItem> RowList { get; set; }
        public bool Expanded { get; set; }
        /// <summary>Only a flag: the control's RowSelectList changes on clicks and UpdateSelectList.</summary>
        public bool Selected { get; set; }
        public List<TDDataItem> DataList { internal get; set; }

        private void Add(TDDataItemKind Kind, int Width, int Symbol, string Text, byte ColorIndex, string Tip)
        {
            DataList.Add(new TDDataItem { Kind = Kind, Width = Width, Symbol = Symbol, Text = Text, ColorIndex = ColorIndex, Tip = Tip });
        }

        /// <summary>The drag handle at the start of the row.</summary>
        public void AddMoveSelectableRowIndex(int Width)
        {
            Add(TDDataItemKind.Plain, Width, 0, null, 0, null);
        }

        public void AddMultiSelectableRowIndex(int Width)
        {
            Add(TDDataItemKind.Plain, Width, 0, null, 0, null);
        }

        public void AddSelectableBorderLeftRowIndexButtonImageIndex(int Symbol, int Width)
        {
            Add(TDDataItemKind.Symbol, Width, Symbol, null, 0, null);
        }

        public void AddSelectableBorderRightRowIndexButtonText(string Text, byte ColorIndex)
        {
            Add(TDDataItemKind.Text, 0, 0, Text, ColorIndex, null);
        }

        /// <summary>A button shown while the mouse is over the row; a click on it raises ClickEvent.</summary>
        public void AddBorderNoLeftRowIndexButtonImageHoverIndex(int Symbol, int Width, string Tip)
        {
            Add(TDDataItemKind.Hover, Width, Symbol, null, 0, Tip);
        }

        public void AddEmpty(int Width)
        {
            Add(TDDataItemKind.Plain, Width, 0, null, 0, null);
        }

        /// <summary>The cell becomes the expand/collapse arrow.</summary>
        public void SetExpandableImage(int Index, int Width)
        {
            DataList[Index] = new TDDataItem { Kind = TDDataItemKind.Expand, Width = Width };
        }

        public void SetSelectableRowIndex(int Index, int Width)
        {
            DataList[Index] = new TDDataItem { Kind = TDDataItemKind.Plain, Width = Width };
        }

        public void SetEmpty(int Index, int Width)
        {
            DataList[Index] = new TDDataItem { Kind = TDDataItemKind.Plain, Width = Width };
        }

        /// <summary>The text colour of a cell, an index into the control's FrontColorArray.</summary>
        public void SetFrontColor(int Index, byte ColorIndex)
        {
            DataList[Index].ColorIndex = ColorIndex;
        }
    }

    /// <summary>The tree control: root rows, and the children of expanded rows below them.</summary>
    public class TDDataControl : TDDrawControl
    {
        public delegate void ClickHandler(bool Down, MouseButtons Button, int RowIndex, TDDataRowItem RowItem, int ItemIndex, TDDataItem Item);
        public delegate void MultiHandler(bool Down, MouseButtons Button, int Count);
        public delegate void EditHandler(object Value, ref bool Error, int RowIndex, TDDataRowItem RowItem, int ItemIndex, TDDataItem Item);
        public delegate void EditEndHandler(object Value, int RowIndex, TDDataRowItem RowItem, int ItemIndex, TDDataItem Item);
        public delegate void DragHandler(int RowIndex, TDDataRowItem RowItem, int ItemIndex, TDDataItem Item, DragEventArgs Args);
        public delegate void MoveHandler(bool Down, MouseButtons Button, int RowIndex, TDDataRowItem RowItem, TDDataRowItem OverItem);

        public event ClickHandler ExpandedEvent;
        public event ClickHandler ReducedEvent;
        public event ClickHandler SelectEvent;
        public event ClickHandler ClickEvent;
        public event MultiHandler MultiSelectEvent;
        public event EditHandler EditEvent;
        public event EditEndHandler EditEndEvent;
        public event DragHandler DragEnterEvent;
        public event DragHandler DragOverEvent;
        public event DragHandler DragDropEvent;
        public event MoveHandler MoveEvent;

        /// <summary>What the pressed mouse button started; decides what its release raises.</summary>
        private enum PressKind { None, Select, Multi, Expand, Reduce, Click, Clear }

        private const uint SelectFillColor = 0xffcce8ff;
        private const uint SelectBorderColor = 0xff99d1ff;
        private const uint HoverFillColor = 0xffe5f3ff;
        private const uint SymbolColor = 0xff707070;

        private readonly List<TDDataRowItem> MyRootList = new List<TDDataRowItem>();
        private readonly List<TDDataRowItem> MyViewList = new List<TDDataRowItem>();
        private readonly List<TDDataRowItem> MySelectList = new List<TDDataRowItem>();
        private readonly VScrollBar MyScrollBar = new VScrollBar();
        private readonly Dictionary<int, bool> MyBlankSymbols = new Dictionary<int, bool>();
        private TDDrawImage MyImageStrip;
        private TDPanelControl MyPanel;
        private Rectangle MyArea;
        private int MyScrollY;
        private TDDataRowItem MyHoverRow;
        private int MyHoverCell = -1;
        private TDDataRowItem MyAnchorRow;
        private TDDataRowItem MyPressRow;
        private int MyPressCell;
        private PressKind MyPress;
        private bool MyPressChanged;
        private Point MyPressPoint;
        private TextBox MyEditBox;
        private TDDataRowItem MyEditRow;
        private int MyEditCell;
        private TDValueArgs MyEditArgs;

        public TDDataControl(Padding Padding)
        {
            this.Padding = Padding;
            AllowDrop = true;
            BackColor = Color.White;
            MyScrollBar.Visible = false;
            MyScrollBar.ValueChanged += delegate { ScrollTo(MyScrollBar.Value); };
            Controls.Add(MyScrollBar);
        }

        /// <summary>Ctrl+click unselects a selected row.</summary>
        public bool UseMultiUnselected { get; set; }
        public Size ImageStripSize { get; set; }
        public uint BorderColor { get; set; }
        public uint[] FrontColorArray { get; set; }
        public uint[] BackColorArray { get; set; }
        public Size PanelSize { get; set; }

        /// <summary>The symbols: one cell of ImageStripSize per symbol index, side by side.</summary>
        public TDDrawImage ImageStrip
        {
            get { return MyImageStrip; }
            set
            {
                MyImageStrip = value;
                MyBlankSymbols.Clear();
            }
        }

        /// <summary>The side panel, docked at the bottom (tall control) or right; null hides it.</summary>
        public TDPanelControl Panel
        {
            get { return MyPanel; }
            set
            {
                if (MyPanel == value) return;
                if (MyPanel != null) Controls.Remove(MyPanel);
                MyPanel = value;
                if (MyPanel != null) Controls.Add(MyPanel);
                UpdateList();
            }
        }

        public List<TDDataRowItem> RowSelectList { get { return MySelectList; } }
        public int RowSelectCount { get { return MySelectList.Count; } }
        public int RowCount { get { return MyViewList.Count; } }
        public TDDataRowItem RowSingleSelectItem { get { return MySelectList.Count == 1 ? MySelectList[0] : null; } }
        public TDDataRowItem RowFirstSelectItem { get { return MySelectList.Count > 0 ? MySelectList[0] : null; } }

        private int RowHeight
        {
            get { return Math.Max(ImageStripSize.Height, Font.Height) + TDGlobalSetting.ZoomInt32(6); }
        }

        /// <summary>The panel is shown by the Panel property (the program's toolbar toggles it): no button of its own.</summary>
        public void CreatePanelButton(TDButtonColor Color)
        {
        }

        public void AddRowItem(TDDataRowItem RowItem)
        {
            MyRootList.Add(RowItem);
            UpdateList();
        }

        /// <summary>Inserts a root row before another root row.</summary>
        public void InsertBeforeRowItem(TDDataRowItem Before, TDDataRowItem RowItem)
        {
            MyRootList.Insert(MyRootList.IndexOf(Before), RowItem);
            UpdateList();
        }

        /// <summary>Shows a child that the caller already put into Parent.RowList.</summary>
        public void InsertRowItem(TDDataRowItem Parent, TDDataRowItem RowItem)
        {
            UpdateList();
        }

        /// <summary>Rows are measured when drawn; nothing to do ahead.</summary>
        public void UpdateRowWidth(TDDataRowItem RowItem)
        {
        }

        /// <summary>Removes a row from the view and from its parent's RowList; RowSelectList is left for UpdateSelectList.</summary>
        public void RemoveRowItem(bool Update, TDDataRowItem RowItem, TDDataRowItem Parent)
        {
            if (Parent == null) MyRootList.Remove(RowItem);
            else Parent.RowList.Remove(RowItem);
            UpdateList();
        }

        /// <summary>Replaces the root rows (a list of any row type).</summary>
        public void UpdateItemList<T>(List<T> RootList) where T : TDDataRowItem
        {
            MyRootList.Clear();
            foreach (T Row in RootList) MyRootList.Add(Row);
            UpdateList();
        }

        public void ClearList()
        {
            EndEdit(false);
            MyRootList.Clear();
            MySelectList.Clear();
            MyAnchorRow = MyHoverRow = MyPressRow = null;
            MyPress = PressKind.None;
            UpdateList();
        }

        public void UpdateItemText(TDDataRowItem RowItem, int ItemIndex, string Text)
        {
            RowItem.DataList[ItemIndex].Text = Text;
            RowItem.DataList[ItemIndex].TextWidth = -1;
            Invalidate();
        }

        /// <summary>Unselects the rows (and their descendants) hidden by collapsing.</summary>
        public void RemoveSelected(List<TDDataRowItem> RowList)
        {
            foreach (TDDataRowItem Row in RowList)
            {
                Row.Selected = false;
                MySelectList.Remove(Row);
                if (Row.RowList != null) RemoveSelected(Row.RowList);
            }
        }

        /// <summary>Rebuilds RowSelectList from the shown rows whose Selected flag is set.</summary>
        public void UpdateSelectList()
        {
            MySelectList.Clear();
            foreach (TDDataRowItem Row in MyViewList)
            {
                if (Row.Selected) MySelectList.Add(Row);
            }
            Invalidate();
        }

        public void ClearHover()
        {
            MyHoverRow = null;
            MyHoverCell = -1;
            Invalidate();
        }

        /// <summary>Takes the hover from the current mouse position.</summary>
        public void UpdateMouse()
        {
            SetHover(PointToClient(Cursor.Position));
        }

        /// <summary>Rebuilds the shown rows from the roots and the expanded rows, then the scroll bar.</summary>
        public void UpdateList()
        {
            MyViewList.Clear();
            AddView(MyRootList);
            if (MyHoverRow != null && !MyViewList.Contains(MyHoverRow)) ClearHover();
            if (MyAnchorRow != null && !MyViewList.Contains(MyAnchorRow)) MyAnchorRow = null;
            UpdateLayout();
            PlaceEditor();
            Invalidate();
        }

        private void AddView(List<TDDataRowItem> RowList)
        {
            foreach (TDDataRowItem Row in RowList)
            {
                MyViewList.Add(Row);
                if (Row.Expanded && Row.RowList != null) AddView(Row.RowList);
            }
        }

        /// <summary>Expands the row's ancestors and scrolls until the row is fully shown, placed by Alignment.</summary>
        public void VisibleRow(TDDataRowItem RowItem, TDVerticalAlignment Alignment)
        {
            for (TDDataRowItem Parent = RowItem.Parent; Parent != null; Parent = Parent.Parent)
            {
                Parent.Expanded = true;
            }
            UpdateList();
            int Top = MyViewList.IndexOf(RowItem) * RowHeight;
            if (Top < MyScrollY || Top + RowHeight > MyScrollY + MyArea.Height)
            {
                if (Alignment == TDVerticalAlignment.Center) ScrollTo(Top - (MyArea.Height - RowHeight) / 2);
                else if (Alignment == TDVerticalAlignment.Bottom) ScrollTo(Top + RowHeight - MyArea.Height);
                else ScrollTo(Top);
            }
        }

        /// <summary>Opens a text box over a cell; EditEvent checks every value, Enter commits, Escape cancels.</summary>
        public void OpenItemEdit(TDDataRowItem RowItem, int ItemIndex, TDValueArgs Args)
        {
            EndEdit(false);
            if (!MyViewList.Contains(RowItem)) return;
            if (MyEditBox == null)
            {
                MyEditBox = new TextBox();
                MyEditBox.BorderStyle = BorderStyle.FixedSingle;
                MyEditBox.TextChanged += EditBox_TextChanged;
                MyEditBox.KeyDown += EditBox_KeyDown;
                MyEditBox.Leave += delegate { EndEdit(!EditError(MyEditBox.Text)); };
                Controls.Add(MyEditBox);
            }
            MyEditRow = RowItem;
            MyEditCell = ItemIndex;
            MyEditArgs = Args;
            MyEditBox.Font = Font;
            MyEditBox.MaxLength = Args.MaxLength > 0 ? Args.MaxLength : 32767;
            MyEditBox.Text = Args.Text ?? "";
            PlaceEditor();
            MyEditBox.Visible = true;
            MyEditBox.BringToFront();
            MyEditBox.Focus();
            MyEditBox.SelectAll();
        }

        private void EditBox_TextChanged(object Sender, EventArgs e)
        {
            if (MyEditRow == null) return;
            string Text = MyEditBox.Text;
            string Clean = Text;
            foreach (char Forbidden in MyEditArgs.ForbiddenChars ?? "") Clean = Clean.Replace(Forbidden.ToString(), "");
            if (Clean != Text)
            {
                int Caret = Math.Max(0, MyEditBox.SelectionStart - (Text.Length - Clean.Length));
                MyEditBox.Text = Clean;
                MyEditBox.SelectionStart = Caret;
                return;
            }
            MyEditBox.BackColor = EditError(Text) ? Color.FromArgb(255, 255, 210, 210) : SystemColors.Window;
        }

        private void EditBox_KeyDown(object Sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                if (EditError(MyEditBox.Text)) return;
                EndEdit(true);
                Focus();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                EndEdit(false);
                Focus();
            }
        }

        /// <summary>True when the value is refused: empty though not allowed, or refused by EditEvent.</summary>
        private bool EditError(string Value)
        {
            if (MyEditRow == null) return false;
            bool Error = Value.Length == 0 && !MyEditArgs.AllowEmpty;
            if (!Error && EditEvent != null) EditEvent(Value, ref Error, MyViewList.IndexOf(MyEditRow), MyEditRow, MyEditCell, MyEditRow.DataList[MyEditCell]);
            return Error;
        }

        /// <summary>Closes the editor; with Commit, raises EditEndEvent with the text.</summary>
        private void EndEdit(bool Commit)
        {
            if (MyEditRow == null) return;
            TDDataRowItem Row = MyEditRow;
            MyEditRow = null;
            string Value = MyEditBox.Text;
            MyEditBox.Visible = false;
            if (Commit && EditEndEvent != null) EditEndEvent(Value, MyViewList.IndexOf(Row), Row, MyEditCell, Row.DataList[MyEditCell]);
            Invalidate();
        }

        private void PlaceEditor()
        {
            if (MyEditRow == null) return;
            int Index = MyViewList.IndexOf(MyEditRow);
            if (Index < 0)
            {
                EndEdit(false);
                return;
            }
            Rectangle Cell = GetCellRectangle(MyEditRow, Index, MyEditCell);
            int Height = MyEditBox.PreferredHeight;
            int Right = Math.Max(Cell.Right, Math.Min(MyArea.Right, Cell.Left + TDGlobalSetting.ZoomInt32(160)));
            MyEditBox.SetBounds(Cell.Left, Cell.Top + (Cell.Height - Height) / 2, Right - Cell.Left, Height);
        }

        // ---- layout and scrolling ----

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            UpdateLayout();
        }

        /// <summary>Places the panel and the scroll bar and computes the row area.</summary>
        private void UpdateLayout()
        {
            Rectangle Client = ClientRectangle;
            if (MyPanel != null)
            {
                if (Client.Height > Client.Width)
                {
                    int Height = Math.Min(PanelSize.Height, Client.Height);
                    MyPanel.SetBounds(0, Client.Bottom - Height, Client.Width, Height);
                    Client.Height -= Height;
                }
                else
                {
                    int Width = Math.Min(PanelSize.Width, Client.Width);
                    MyPanel.SetBounds(Client.Right - Width, 0, Width, Client.Height);
                    Client.Width -= Width;
                }
            }
            int Content = MyViewList.Count * RowHeight;
            Rectangle Area = new Rectangle(Client.Left + Padding.Left, Client.Top + Padding.Top, Client.Width - Padding.Horizontal, Client.Height - Padding.Vertical);
            bool Scroll = Content > Area.Height && Area.Height > 0;
            if (Scroll)
            {
                int Width = SystemInformation.VerticalScrollBarWidth;
                MyScrollBar.SetBounds(Client.Right - Width, Client.Top, Width, Client.Height);
                Area.Width = Client.Width - Width - Padding.Left;
                MyScrollBar.Maximum = Content - 1;
                MyScrollBar.LargeChange = Math.Max(1, Area.Height);
                MyScrollBar.SmallChange = RowHeight;
            }
            MyScrollBar.Visible = Scroll;
            MyArea = new Rectangle(Area.X, Area.Y, Math.Max(0, Area.Width), Math.Max(0, Area.Height));
            ScrollTo(MyScrollY);
        }

        private void ScrollTo(int Y)
        {
            Y = Math.Max(0, Math.Min(Y, MyViewList.Count * RowHeight - MyArea.Height));
            if (MyScrollBar.Visible && MyScrollBar.Value != Y) MyScrollBar.Value = Y;
            if (Y == MyScrollY) return;
            MyScrollY = Y;
            PlaceEditor();
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            ScrollTo(MyScrollY - e.Delta / 120 * 3 * RowHeight);
            SetHover(e.Location);
        }

        // ---- hit testing ----

        /// <summary>The row index at a point (-1 = empty space) and the cell index (-1 = right of the cells).</summary>
        private int HitTest(Point Point, out int Cell)
        {
            Cell = -1;
            if (!MyArea.Contains(Point)) return -1;
            int Index = (Point.Y - MyArea.Top + MyScrollY) / RowHeight;
            if (Index >= MyViewList.Count) return -1;
            List<TDDataItem> Cells = MyViewList[Index].DataList;
            int X = MyArea.Left;
            for (int i = 0; i < Cells.Count; i++)
            {
                X += GetCellWidth(Cells[i]);
                if (Point.X < X)
                {
                    Cell = i;
                    break;
                }
            }
            return Index;
        }

        private int GetCellWidth(TDDataItem Item)
        {
            if (Item.Kind != TDDataItemKind.Text) return Item.Width;
            if (Item.TextWidth < 0) Item.TextWidth = TextRenderer.MeasureText(Item.Text ?? "", Font).Width;
            return Item.TextWidth + TDGlobalSetting.ZoomInt32(8);
        }

        private Rectangle GetCellRectangle(TDDataRowItem Row, int Index, int Cell)
        {
            int X = MyArea.Left;
            for (int i = 0; i < Cell; i++) X += GetCellWidth(Row.DataList[i]);
            return new Rectangle(X, MyArea.Top + Index * RowHeight - MyScrollY, GetCellWidth(Row.DataList[Cell]), RowHeight);
        }

        private TDDataItem CellAt(int Index, int Cell)
        {
            return Index < 0 || Cell < 0 ? null : MyViewList[Index].DataList[Cell];
        }

        private void SetHover(Point Point)
        {
            int Cell;
            int Index = HitTest(Point, out Cell);
            TDDataRowItem Row = Index < 0 ? null : MyViewList[Index];
            if (Row == MyHoverRow && Cell == MyHoverCell) return;
            MyHoverRow = Row;
            MyHoverCell = Cell;
            TDDataItem Item = CellAt(Index, Cell);
            string Tip = Item != null && Item.Kind == TDDataItemKind.Hover ? Item.Tip : null;
            if (Tip != TipText) TipText = Tip;
            Invalidate();
        }

        // ---- mouse: selection, expand, click, drag start ----

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (MyEditRow != null) EndEdit(!EditError(MyEditBox.Text));
            Focus();
            int Cell;
            int Index = HitTest(e.Location, out Cell);
            TDDataItem Item = CellAt(Index, Cell);
            MyPressPoint = e.Location;
            MyPressCell = Cell;
            MyPressChanged = false;
            MyPressRow = Index < 0 ? null : MyViewList[Index];
            if (MyPressRow == null)
            {
                MyPress = PressKind.None;
                if (MySelectList.Count == 0) return;
                foreach (TDDataRowItem Row in MySelectList) Row.Selected = false;
                MySelectList.Clear();
                MyPress = PressKind.Clear;
                if (MultiSelectEvent != null) MultiSelectEvent(true, e.Button, 0);
            }
            else if (Item != null && Item.Kind == TDDataItemKind.Expand)
            {
                MyPressRow.Expanded = !MyPressRow.Expanded;
                MyPress = MyPressRow.Expanded ? PressKind.Expand : PressKind.Reduce;
                UpdateList();
                RaiseClick(MyPress == PressKind.Expand ? ExpandedEvent : ReducedEvent, true, e.Button, Index, Cell);
            }
            else if (Item != null && Item.Kind == TDDataItemKind.Hover)
            {
                MyPress = PressKind.Click;
                RaiseClick(ClickEvent, true, e.Button, Index, Cell);
            }
            else if ((ModifierKeys & Keys.Shift) != 0 && MyAnchorRow != null)
            {
                if ((ModifierKeys & Keys.Control) == 0) ClearSelection();
                int From = MyViewList.IndexOf(MyAnchorRow);
                for (int i = Math.Min(From, Index); i <= Math.Max(From, Index); i++) Select(MyViewList[i]);
                MyPress = PressKind.Multi;
                if (MultiSelectEvent != null) MultiSelectEvent(true, e.Button, MySelectList.Count);
            }
            else if ((ModifierKeys & Keys.Control) != 0)
            {
                if (!MyPressRow.Selected) Select(MyPressRow);
                else if (UseMultiUnselected)
                {
                    MyPressRow.Selected = false;
                    MySelectList.Remove(MyPressRow);
                }
                MyAnchorRow = MyPressRow;
                MyPress = PressKind.Multi;
                if (MultiSelectEvent != null) MultiSelectEvent(true, e.Button, MySelectList.Count);
            }
            else
            {
                // A press on a selected row keeps a multi-selection for a drag; the release reduces it.
                MyAnchorRow = MyPressRow;
                MyPress = PressKind.Select;
                if (!MyPressRow.Selected)
                {
                    ClearSelection();
                    Select(MyPressRow);
                    MyPressChanged = true;
                }
                RaiseClick(SelectEvent, true, e.Button, Index, Cell);
            }
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            SetHover(e.Location);
            if ((MyPress != PressKind.Select && MyPress != PressKind.Multi) || e.Button != MouseButtons.Left || !MyPressRow.Selected) return;
            Size Drag = SystemInformation.DragSize;
            if (Math.Abs(e.X - MyPressPoint.X) < Drag.Width && Math.Abs(e.Y - MyPressPoint.Y) < Drag.Height) return;
            // The handler runs the whole (blocking) drag; the release is consumed by it.
            TDDataRowItem Row = MyPressRow;
            int Index = MyViewList.IndexOf(Row);
            MyPress = PressKind.None;
            if (MoveEvent != null)
            {
                MoveEvent(true, MouseButtons.Left, Index, Row, null);
                MoveEvent(false, MouseButtons.Left, Index, Row, null);
            }
            UpdateMouse();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            PressKind Press = MyPress;
            MyPress = PressKind.None;
            int Index = MyPressRow == null ? -1 : MyViewList.IndexOf(MyPressRow);
            switch (Press)
            {
                case PressKind.Clear:
                case PressKind.Multi:
                    if (MultiSelectEvent != null) MultiSelectEvent(false, e.Button, MySelectList.Count);
                    break;
                case PressKind.Expand:
                    RaiseClick(ExpandedEvent, false, e.Button, Index, MyPressCell);
                    break;
                case PressKind.Reduce:
                    RaiseClick(ReducedEvent, false, e.Button, Index, MyPressCell);
                    break;
                case PressKind.Click:
                    int Cell;
                    if (HitTest(e.Location, out Cell) == Index && Cell == MyPressCell) RaiseClick(ClickEvent, false, e.Button, Index, Cell);
                    break;
                case PressKind.Select:
                    if (MySelectList.Count > 1 && Index >= 0)
                    {
                        ClearSelection();
                        Select(MyPressRow);
                        MyPressChanged = true;
                    }
                    if (MyPressChanged && Index >= 0) RaiseClick(SelectEvent, false, e.Button, Index, MyPressCell);
                    break;
            }
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            ClearHover();
        }

        private void RaiseClick(ClickHandler Handler, bool Down, MouseButtons Button, int Index, int Cell)
        {
            if (Handler != null && Index >= 0) Handler(Down, Button, Index, MyViewList[Index], Cell, CellAt(Index, Cell));
        }

        private void Select(TDDataRowItem Row)
        {
            if (Row.Selected && MySelectList.Contains(Row)) return;
            Row.Selected = true;
            MySelectList.Add(Row);
        }

        private void ClearSelection()
        {
            foreach (TDDataRowItem Row in MySelectList) Row.Selected = false;
            MySelectList.Clear();
        }

        // ---- drop target: the row under the mouse, or null over empty space ----

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            RaiseDrag(DragEnterEvent, e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // Near the top or bottom edge the rows scroll, so every row can be reached.
            int Y = PointToClient(new Point(e.X, e.Y)).Y;
            if (Y < MyArea.Top + RowHeight / 2) ScrollTo(MyScrollY - RowHeight / 2);
            else if (Y > MyArea.Bottom - RowHeight / 2) ScrollTo(MyScrollY + RowHeight / 2);
            RaiseDrag(DragOverEvent, e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            RaiseDrag(DragDropEvent, e);
            ClearHover();
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            ClearHover();
        }

        private void RaiseDrag(DragHandler Handler, DragEventArgs e)
        {
            Point Point = PointToClient(new Point(e.X, e.Y));
            SetHover(Point);
            int Cell;
            int Index = HitTest(Point, out Cell);
            if (Handler != null) Handler(Index, Index < 0 ? null : MyViewList[Index], Cell, CellAt(Index, Cell), e);
        }

        // ---- drawing ----

        private static Color ToColor(uint Value)
        {
            return Color.FromArgb(unchecked((int)Value));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics G = e.Graphics;
            G.Clear(BackColorArray != null && BackColorArray.Length > 1 ? ToColor(BackColorArray[1]) : BackColor);
            G.SetClip(MyArea);
            int Height = RowHeight;
            for (int Index = MyScrollY / Height; Index < MyViewList.Count; Index++)
            {
                int Y = MyArea.Top + Index * Height - MyScrollY;
                if (Y >= MyArea.Bottom) break;
                DrawRow(G, MyViewList[Index], Y, Height);
            }
            G.ResetClip();
        }

        private void DrawRow(Graphics G, TDDataRowItem Row, int Y, int Height)
        {
            List<TDDataItem> Cells = Row.DataList;
            bool Hover = Row == MyHoverRow;
            int[] Left = new int[Cells.Count + 1];
            Left[0] = MyArea.Left;
            int ButtonLeft = -1, ButtonRight = -1;
            for (int i = 0; i < Cells.Count; i++)
            {
                Left[i + 1] = Left[i] + GetCellWidth(Cells[i]);
                TDDataItemKind Kind = Cells[i].Kind;
                if (Kind == TDDataItemKind.Symbol || Kind == TDDataItemKind.Text || Kind == TDDataItemKind.Hover)
                {
                    if (ButtonLeft < 0) ButtonLeft = Left[i];
                    ButtonRight = Left[i + 1];
                }
            }
            if (ButtonLeft >= 0)
            {
                Rectangle Button = new Rectangle(ButtonLeft, Y + 1, ButtonRight - ButtonLeft - 1, Height - 3);
                if (Row.Selected || Hover)
                {
                    using (SolidBrush Brush = new SolidBrush(ToColor(Row.Selected ? SelectFillColor : HoverFillColor))) G.FillRectangle(Brush, Button);
                }
                using (Pen Pen = new Pen(ToColor(Row.Selected ? SelectBorderColor : BorderColor))) G.DrawRectangle(Pen, Button);
            }
            for (int i = 0; i < Cells.Count; i++)
            {
                TDDataItem Item = Cells[i];
                Rectangle Cell = new Rectangle(Left[i], Y, Left[i + 1] - Left[i], Height);
                switch (Item.Kind)
                {
                    case TDDataItemKind.Expand:
                        DrawArrow(G, Cell, Row.Expanded);
                        break;
                    case TDDataItemKind.Symbol:
                        DrawSymbol(G, Cell, Item.Symbol, false);
                        break;
                    case TDDataItemKind.Hover:
                        if (Hover) DrawSymbol(G, Cell, Item.Symbol, true);
                        break;
                    case TDDataItemKind.Text:
                        Color Front = FrontColorArray != null && Item.ColorIndex < FrontColorArray.Length ? ToColor(FrontColorArray[Item.ColorIndex]) : ForeColor;
                        TextRenderer.DrawText(G, Item.Text, Font, Cell, Front, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
                        break;
                    default:
                        if (i == 0 && (Hover || Row.Selected)) DrawGrip(G, Cell);
                        break;
                }
            }
        }

        /// <summary>Two columns of dots: the handle by which selected rows are dragged.</summary>
        private static void DrawGrip(Graphics G, Rectangle Cell)
        {
            int Dot = Math.Max(2, Cell.Height / 13);
            int X = Cell.Left + Cell.Width / 2 - Dot - 1;
            using (SolidBrush Brush = new SolidBrush(ToColor(0xffb0b0b0)))
            {
                for (int Row = -1; Row <= 1; Row++)
                {
                    int Y = Cell.Top + Cell.Height / 2 + Row * Dot * 2 - Dot / 2;
                    G.FillRectangle(Brush, X, Y, Dot, Dot);
                    G.FillRectangle(Brush, X + Dot * 2, Y, Dot, Dot);
                }
            }
        }

        private static void DrawArrow(Graphics G, Rectangle Cell, bool Expanded)
        {
            int S = Math.Max(3, Math.Min(Cell.Width, Cell.Height) / 5);
            int X = Cell.Left + Cell.Width / 2, Y = Cell.Top + Cell.Height / 2;
            Point[] Points = Expanded
                ? new[] { new Point(X - S, Y - S / 2), new Point(X + S, Y - S / 2), new Point(X, Y + S) }
                : new[] { new Point(X - S / 2, Y - S), new Point(X + S, Y), new Point(X - S / 2, Y + S) };
            G.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush Brush = new SolidBrush(ToColor(SymbolColor))) G.FillPolygon(Brush, Points);
            G.SmoothingMode = SmoothingMode.Default;
        }

        /// <summary>Draws a strip symbol centred in the cell; a blank strip cell gets a drawn folder or pencil.</summary>
        private void DrawSymbol(Graphics G, Rectangle Cell, int Symbol, bool Pencil)
        {
            Size Size = ImageStripSize;
            Rectangle Dest = new Rectangle(Cell.Left + (Cell.Width - Size.Width) / 2, Cell.Top + (Cell.Height - Size.Height) / 2, Size.Width, Size.Height);
            if (!IsBlankSymbol(Symbol))
            {
                DrawImage(G, MyImageStrip, Dest, new Rectangle(Symbol * Size.Width, 0, Size.Width, Size.Height));
                return;
            }
            int U = Math.Max(1, Size.Width / 10);
            G.SmoothingMode = SmoothingMode.AntiAlias;
            if (Pencil)
            {
                using (Pen Pen = new Pen(ToColor(SymbolColor), U * 2.5f))
                {
                    G.DrawLine(Pen, Dest.Left + U * 4, Dest.Bottom - U * 4, Dest.Right - U * 3, Dest.Top + U * 3);
                }
                using (SolidBrush Brush = new SolidBrush(ToColor(SymbolColor)))
                {
                    G.FillPolygon(Brush, new[] { new Point(Dest.Left + U * 2, Dest.Bottom - U * 2), new Point(Dest.Left + U * 5, Dest.Bottom - U * 3), new Point(Dest.Left + U * 3, Dest.Bottom - U * 5) });
                }
            }
            else
            {
                Rectangle Body = new Rectangle(Dest.Left + U, Dest.Top + U * 4, Dest.Width - U * 2, Dest.Height - U * 6);
                Point[] Tab = { new Point(Body.Left, Body.Top), new Point(Body.Left, Body.Top - U * 2), new Point(Body.Left + U * 6, Body.Top - U * 2), new Point(Body.Left + U * 8, Body.Top) };
                using (SolidBrush Brush = new SolidBrush(ToColor(0xfff4c55c)))
                using (Pen Pen = new Pen(ToColor(0xffc08a20)))
                {
                    G.FillPolygon(Brush, Tab);
                    G.DrawPolygon(Pen, Tab);
                    G.FillRectangle(Brush, Body);
                    G.DrawRectangle(Pen, Body);
                }
            }
            G.SmoothingMode = SmoothingMode.Default;
        }

        /// <summary>True when the strip has no such cell or the cell holds one colour only.</summary>
        private bool IsBlankSymbol(int Symbol)
        {
            bool Blank;
            if (MyBlankSymbols.TryGetValue(Symbol, out Blank)) return Blank;
            Size Size = ImageStripSize;
            Blank = true;
            if (MyImageStrip != null && MyImageStrip.Memory != IntPtr.Zero && (Symbol + 1) * Size.Width <= MyImageStrip.Width && Size.Height <= MyImageStrip.Height)
            {
                int First = Marshal.ReadInt32(MyImageStrip.Memory, Symbol * Size.Width * 4);
                for (int Y = 0; Y < Size.Height && Blank; Y++)
                {
                    for (int X = 0; X < Size.Width && Blank; X++)
                    {
                        Blank = Marshal.ReadInt32(MyImageStrip.Memory, (Y * MyImageStrip.Width + Symbol * Size.Width + X) * 4) == First;
                    }
                }
            }
            MyBlankSymbols[Symbol] = Blank;
            return Blank;
        }
    }
}
