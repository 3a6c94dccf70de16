// Stand-in for TDImageGroupControl of the maker's TDDrawUser library (not available), written
// from its callers in src/: the file view. Groups of rows under a caption that expands and
// collapses, each shown as columns, a list or thumbnails, with a toolbar of buttons and sliders;
// selection (click, Ctrl, Shift, rubber band), in-place rename, drag of rows and drops; an inline
// preview on a row, a large player with a button bar, and a side panel docked at the right.
// Drawn with System.Drawing on the UI thread; pixel buffers are wrapped per draw call.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using TDDraw;

namespace TDDrawUser
{
    public class TDImageGroupControl : TDDrawControl
    {
        public delegate void MoveHandler(TDImageGroupAction Action, int MovePos, List<TDImageGroupRowItem> SelectRowList);
        public delegate void SortHandler(ref bool UserSort, int ColumnIndex, List<TDImageGroupRowItem> RowList);
        public delegate void EditItemHandler(TDImageGroupAction Action, object Value, ref bool Error, int GroupIndex, TDImageGroupItem GroupItem, int RowIndex, TDImageGroupRowItem RowItem, int TextIndex, TDImageGroupTextItem TextItem);
        public delegate void ItemHandler(bool Down, int GroupIndex, TDImageGroupItem GroupItem, int RowIndex, TDImageGroupRowItem RowItem);
        public delegate void SingleSelectHandler(bool Down, int GroupIndex, TDImageGroupItem GroupItem, int RowIndex, TDImageGroupRowItem RowItem, int Count);
        public delegate void MultiSelectHandler(TDImageGroupAction Action, int Count);
        public delegate void ToolSliderHandler(TDImageGroupAction Action, int GroupIndex, TDImageGroupItem GroupItem, int ToolIndex, TDImageGroupToolItem ToolItem);
        public delegate void ToolButtonHandler(bool Down, int GroupIndex, TDImageGroupItem GroupItem, int ToolIndex, TDImageGroupToolItem ToolItem);
        public delegate void PreviewHandler(bool Close, int GroupIndex, TDImageGroupItem GroupItem, int RowIndex, TDImageGroupRowItem RowItem, Size Size);
        public delegate void PlayerHandler(bool PreviewShow, bool Close, int GroupIndex, TDImageGroupItem GroupItem, int RowIndex, TDImageGroupRowItem RowItem);
        public delegate void PlayerResizeHandler(int GroupIndex, TDImageGroupItem GroupItem, int RowIndex, TDImageGroupRowItem RowItem, Size Size);
        public delegate void PlayerButtonHandler(bool Down, TDImageGroupHoverType ButtonType, object Value);
        public delegate void PlayerPositionHandler(TDImageGroupAction Action, long Value);
        public delegate void PlayerVolumeHandler(TDImageGroupAction Action, double Value);
        public delegate void PlayerZoomHandler(bool Zoom, Point Location);
        public delegate void PlayerLocationHandler(TDImageGroupAction Action, Point Location);
        public delegate void DragHandler(int GroupIndex, TDImageGroupItem GroupItem, int RowIndex, TDImageGroupRowItem RowItem, DragEventArgs Args);

        /// <summary>Selected rows dragged: Begin, Run (the handler runs the drag), End.</summary>
        public event MoveHandler MoveEvent;
        /// <summary>A sortable header clicked; the handler sorts RowList ascending and sets UserSort.</summary>
        public event SortHandler SortEvent;
        /// <summary>Rename: Begin (Value: a TDValueArgs to fill), Run (Value: the text; Error refuses it), End.</summary>
        public event EditItemHandler EditItemEvent;
        public event ItemHandler OpenItemEvent;
        public event ItemHandler ClickItemEvent;
        public event SingleSelectHandler SingleSelectEvent;
        public event MultiSelectHandler MultiSelectEvent;
        public event ToolSliderHandler ToolSliderEvent;
        public event ToolButtonHandler ToolButtonEvent;
        public event PreviewHandler PreviewEvent;
        public event PlayerHandler PlayerEvent;
        public event PlayerResizeHandler PlayerResizeEvent;
        public event PlayerButtonHandler PlayerButtonEvent;
        public event PlayerPositionHandler PlayerPositionEvent;
        public event PlayerVolumeHandler PlayerVolumeEvent;
        /// <summary>Mouse wheel over the picture (Zoom true = out), Location relative to the picture area.</summary>
        public event PlayerZoomHandler PlayerZoomEvent;
        /// <summary>The picture dragged, Location relative to the picture area.</summary>
        public event PlayerLocationHandler PlayerLocationEvent;
        public event DragHandler DragEnterEvent;
        public event DragHandler DragDropEvent;

        /// <summary>Where a shown group sits, in document coordinates (before scrolling).</summary>
        private class GroupBox
        {
            public TDImageGroupItem Group;
            public int Index;
            public Rectangle Caption, Tool, Header, Body;
            public Size Cell;
            public int PerLine;
            public int Bottom;
        }

        private enum HitType { None, Caption, ViewButton, ToolToggle, Tool, Header, HeaderEdge, Row, RowClick, RowPreview, RowOpen, PreviewClose, PreviewPlayer, PreviewView }

        private class Hit
        {
            public HitType Type;
            public GroupBox Box;
            public int Index = -1;
            public int TextIndex = -1;
        }

        private enum DragMode { None, Click, Band, Slider, ColumnSize, Seek, Pan, Volume }

        private enum Glyph { Close, Previous, SkipBackward, Play, Stop, SkipForward, Next, Repeat, Grid, Resize, Background, Speaker, Pause, Mute, Open, Enlarge, ArrowRight, ArrowDown, ArrowUp, Column, List, Tools, Size, Quality, Title }

        /// <summary>The player bar: seven buttons at the left, five and the volume at the right, the seek bar between.</summary>
        private enum PlayerButton { Close, Previous, SkipBackward, Pause, Stop, SkipForward, Next, Repeat, Strip, Resize, Background, Mute, Volume, Seek }

        private const long SkipTicks = 100000000;

        private readonly List<TDImageGroupItem> MyGroupList = new List<TDImageGroupItem>();
        private readonly List<TDImageGroupRowItem> MySelectList = new List<TDImageGroupRowItem>();
        private readonly List<GroupBox> MyBoxList = new List<GroupBox>();
        private readonly Dictionary<uint, SolidBrush> MyBrushes = new Dictionary<uint, SolidBrush>();
        private readonly StringFormat MyFormat = new StringFormat(StringFormatFlags.NoWrap);
        private readonly VScrollBar MyScrollBar = new VScrollBar();
        private readonly TextBox MyEditor = new TextBox();
        private readonly Timer MyEditTimer = new Timer();
        private readonly int MyPad, MyCaptionHeight, MyToolHeight, MyLineHeight, MyButtonSize, MyBarHeight, MyTimeWidth;

        private int MyDocHeight;
        private int MyScroll;
        private TDDrawImage MyToolImageStrip;
        private sbyte[] MyStripState;
        private TDPanelControl MyPanel;

        private Hit MyHover;
        private Hit MyDownHit;
        private Point MyDownPoint;
        private DragMode MyDrag;
        private int MyDragValue;
        private TDImageGroupRowItem MyAnchorRow;
        private bool MyWasSingleSelected;
        private Point MyBandStart;
        private Rectangle MyBand;
        private HashSet<TDImageGroupRowItem> MyBandBase;
        private DragDropEffects MyDragEffect;

        private TDImageGroupItem MyEditGroup;
        private TDImageGroupRowItem MyEditRow;
        private int MyEditTextIndex;
        private TDValueArgs MyEditArgs;
        private bool MyEditError;
        private Hit MyEditPending;
        private TDImageGroupRowItem MyEditPendingRow;

        private TDImageGroupItem MyPreviewGroup;
        private TDImageGroupRowItem MyPreviewRow;
        private TDImageGroupItem MyPlayerGroup;
        private TDImageGroupRowItem MyPlayerRow;
        private bool MyPlayerShow;
        private bool MyPlayerHide;
        private TDDrawImage MyPlayerImage;
        private int MyPlayerVolumeIndex = 5;
        private string MyPlayerTextTitle;
        private int MyPlayerHover = -1;

        public TDImageGroupControl()
        {
            base.BackColor = Color.White;
            AllowDrop = true;
            MyPad = TDGlobalSetting.ZoomInt32(6);
            MyLineHeight = Font.Height + TDGlobalSetting.ZoomInt32(2);
            MyCaptionHeight = Font.Height + TDGlobalSetting.ZoomInt32(12);
            MyToolHeight = TDGlobalSetting.ZoomInt32(28);
            MyButtonSize = TDGlobalSetting.ZoomInt32(24);
            MyBarHeight = TDGlobalSetting.ZoomInt32(36);
            MyTimeWidth = TextRenderer.MeasureText("00:00:00 / 00:00:00", Font).Width;
            ToolSliderPadding = TDGlobalSetting.ZoomPadding(2, 0, 6, 0);
            ToolSliderSize = TDGlobalSetting.ZoomInt32(24);
            PlayerPosition = -1;
            MyFormat.LineAlignment = StringAlignment.Center;
            MyFormat.Trimming = StringTrimming.EllipsisCharacter;

            MyScrollBar.Visible = false;
            MyScrollBar.ValueChanged += delegate
            {
                MyScroll = MyScrollBar.Value;
                PlaceEditor();
                Invalidate();
            };
            Controls.Add(MyScrollBar);

            MyEditor.Visible = false;
            MyEditor.BorderStyle = BorderStyle.FixedSingle;
            MyEditor.TextChanged += Editor_TextChanged;
            MyEditor.KeyDown += Editor_KeyDown;
            MyEditor.KeyPress += Editor_KeyPress;
            MyEditor.LostFocus += delegate { EndEdit(true); };
            Controls.Add(MyEditor);

            // A click on the text of the selected row renames it, unless a double click follows.
            MyEditTimer.Interval = SystemInformation.DoubleClickTime;
            MyEditTimer.Tick += delegate
            {
                MyEditTimer.Stop();
                TDImageGroupItem Group = MyEditPending.Box.Group;
                int Row = Group.ItemList.IndexOf(MyEditPendingRow);
                if (Row >= 0 && FindBox(Group) != null && MySelectList.Count == 1) BeginEdit(Group, Row, MyEditPending.TextIndex);
            };
        }

        #region Properties
        public Padding ToolSliderPadding { get; private set; }
        /// <summary>Width of the icon part of a slider.</summary>
        public int ToolSliderSize { get; private set; }

        /// <summary>Icons for tools and strip columns, in cells of ToolImageStripRect's size.</summary>
        public TDDrawImage ToolImageStrip
        {
            get { return MyToolImageStrip; }
            set
            {
                MyToolImageStrip = value;
                MyStripState = null;
            }
        }

        /// <summary>Location of the icon in a tool button, and the cell size of the strip.</summary>
        public Rectangle ToolImageStripRect { get; set; }
        /// <summary>Captions show the selected count next to the row count.</summary>
        public bool ShowSelectCount { get; set; }
        /// <summary>Background colour 0xAARRGGBB; the thumbnail makers fill opaque pictures with it.</summary>
        public new uint BackColor { get { return 0xFFFFFFFF; } }
        public Size PanelSize { get; set; }

        /// <summary>The side panel docked at the right; null hides it.</summary>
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

        public int RowCount
        {
            get
            {
                int Count = 0;
                foreach (TDImageGroupItem Group in MyGroupList) Count += Group.ItemList.Count;
                return Count;
            }
        }

        public int RowSelectCount { get { return MySelectList.Count; } }
        /// <summary>The selected rows in view order.</summary>
        public List<TDImageGroupRowItem> RowSelectList { get { return MySelectList; } }

        public bool PlayerShow
        {
            get { return MyPlayerShow; }
            set
            {
                if (MyPlayerShow == value) return;
                MyPlayerShow = value;
                if (!value) PlayerImage = null;
                EndEdit(false);
                UpdateList();
            }
        }

        /// <summary>Hides the button bar of the large player.</summary>
        public bool PlayerHide
        {
            get { return MyPlayerHide; }
            set
            {
                if (MyPlayerHide == value) return;
                MyPlayerHide = value;
                if (MyPlayerShow) RaisePlayerResize();
                Invalidate();
            }
        }

        public bool PlayerRepeat { get; set; }
        public bool PlayerMute { get; set; }

        /// <summary>Volume step 0..5; PlayerVolume is the step / 5.</summary>
        public int PlayerVolumeIndex
        {
            get { return MyPlayerVolumeIndex; }
            set { MyPlayerVolumeIndex = Math.Max(0, Math.Min(5, value)); }
        }

        public double PlayerVolume
        {
            get { return MyPlayerVolumeIndex / 5.0; }
            set { PlayerVolumeIndex = (int)Math.Round(value * 5); }
        }

        /// <summary>Backgrounds of the frame strip, pictures, audio and video: 0 light, 1 dark.</summary>
        public int PlayerFramesColorIndex { get; set; }
        public int PlayerImageColorIndex { get; set; }
        public int PlayerAudioColorIndex { get; set; }
        public int PlayerVideoColorIndex { get; set; }
        public TDDrawMode PlayerImageMode { get; set; }

        /// <summary>The frame shown; the buffer it replaces is unlocked for its maker.</summary>
        public TDDrawImage PlayerImage
        {
            get { return MyPlayerImage; }
            set
            {
                if (MyPlayerImage == value) return;
                if (MyPlayerImage != null) MyPlayerImage.Lock = false;
                MyPlayerImage = value;
            }
        }

        /// <summary>Where the frame sits in the picture area.</summary>
        public Point PlayerImagePosition { get; set; }
        /// <summary>The frame is shown at its own size (zoom 1).</summary>
        public bool PlayerOrginalSize { get; set; }
        public TDImageGroupPlayerMode PlayerMode { get; set; }
        public TDImageGroupPlayerState PlayerState { get; set; }
        public long PlayerDuration { get; set; }
        /// <summary>Position in 100-ns ticks, -1 = none.</summary>
        public long PlayerPosition { get; set; }
        public string PlayerTextError { get; set; }

        /// <summary>Title of the file shown; a new title starts a new file: no frame, no error, disabled.</summary>
        public string PlayerTextTitle
        {
            get { return MyPlayerTextTitle; }
            set
            {
                MyPlayerTextTitle = value;
                PlayerImage = null;
                PlayerError = false;
                PlayerEnable = false;
                PlayerUseThumbnail = false;
            }
        }

        public bool PlayerEnable { get; set; }
        public bool PlayerError { get; set; }
        public string[] PlayerAudioTextArray { get; set; }

        /// <summary>The frame strip of the row in the player or the preview.</summary>
        public TDImageGroupPlayerItem PlayerItem
        {
            get
            {
                TDImageGroupRowItem Row = MyPlayerShow ? MyPlayerRow : MyPreviewRow;
                return Row == null ? null : Row.PlayerItem;
            }
        }

        /// <summary>The large player shows the frame strip instead of the frame.</summary>
        public bool PlayerUseThumbnail { get; set; }
        public bool PreviewShow { get { return MyPreviewRow != null; } }
        /// <summary>Size of the picture area of the large player.</summary>
        public Size ControlSize { get { return PlayerViewRect().Size; } }
        #endregion

        #region Public methods
        /// <summary>Nothing to add: the owner shows and hides the panel through Panel.</summary>
        public void CreatePanelButton(TDButtonColor Color)
        {
        }

        /// <summary>Sizes a slider so that each value step is StepWidth wide.</summary>
        public void UpdateToolSliderWidth(TDImageGroupToolItem ToolItem, int StepWidth)
        {
            ToolItem.Width = ToolSliderPadding.Horizontal + ToolSliderSize + (ToolItem.MaxValue - ToolItem.MinValue) * StepWidth + ToolItem.TextWidth;
        }

        public void UpdateColumnAutoSize(TDImageGroupItem GroupItem, int ColumnIndex)
        {
            AutoSizeColumn(GroupItem, GroupItem.ColumnToolArray[ColumnIndex]);
            Invalidate();
        }

        public void Remove(TDImageGroupItem GroupItem)
        {
            if (MyPreviewGroup == GroupItem) ClosePreview();
            MyGroupList.Remove(GroupItem);
            Relayout();
        }

        public void InsertGroupItem(int Index, TDImageGroupItem GroupItem)
        {
            MyGroupList.Insert(Math.Min(Index, MyGroupList.Count), GroupItem);
            Relayout();
        }

        public void AddGroupItem(TDImageGroupItem GroupItem)
        {
            MyGroupList.Add(GroupItem);
            Relayout();
        }

        /// <summary>Drops every group, the selection, the preview and the player, without events.</summary>
        public void ClearList()
        {
            EndEdit(false);
            MyGroupList.Clear();
            MySelectList.Clear();
            MyPreviewRow = MyPlayerRow = MyAnchorRow = null;
            MyPreviewGroup = MyPlayerGroup = null;
            MyHover = null;
            MyDrag = DragMode.None;
            MyPlayerShow = false;
            PlayerImage = null;
            MyScroll = 0;
            UpdateList();
        }

        /// <summary>Adds the row to the group's ItemList; it shows once the group is shown.</summary>
        public void AddRowItem(TDImageGroupItem GroupItem, TDImageGroupRowItem RowItem)
        {
            GroupItem.ItemList.Add(RowItem);
            Relayout();
        }

        public void RemoveRowItem(TDImageGroupItem GroupItem, TDImageGroupRowItem RowItem)
        {
            if (MyPreviewRow == RowItem) ClosePreview();
            if (MyEditRow == RowItem) EndEdit(false);
            GroupItem.ItemList.Remove(RowItem);
            MySelectList.Remove(RowItem);
            if (MyAnchorRow == RowItem) MyAnchorRow = null;
            Relayout();
        }

        public void UpdateTextItem(TDImageGroupRowItem RowItem, int TextIndex, string Text)
        {
            if (RowItem.TextArray[TextIndex] == null) RowItem.TextArray[TextIndex] = new TDImageGroupTextItem(false, Text);
            else RowItem.TextArray[TextIndex].Text = Text;
            Invalidate();
        }

        public void UpdateGroupItem(TDImageGroupItem GroupItem)
        {
            Relayout();
        }

        public void UpdateGroupAll()
        {
            Relayout();
        }

        public void UpdateRowCount()
        {
            Invalidate();
        }

        /// <summary>Lays the groups out again, keeps the scroll position in range and repaints.</summary>
        public void UpdateList()
        {
            Relayout();
            Invalidate();
        }

        /// <summary>Rebuilds RowSelectList from the Selected flags of the rows shown.</summary>
        public void UpdateSelectList()
        {
            MySelectList.Clear();
            foreach (TDImageGroupItem Group in MyGroupList)
            {
                foreach (TDImageGroupRowItem Row in Group.ItemList)
                {
                    if (Row.Selected) MySelectList.Add(Row);
                }
            }
            Invalidate();
        }

        public void InvertSelectAll()
        {
            foreach (TDImageGroupItem Group in MyGroupList)
            {
                foreach (TDImageGroupRowItem Row in Group.ItemList) Row.Selected = !Row.Selected;
            }
            UpdateSelectList();
        }

        /// <summary>Finds the part under the mouse again after the rows changed.</summary>
        public void UpdateMouseGroup()
        {
            MyHover = HitTest(PointToClient(Cursor.Position));
            Invalidate();
        }

        public void ClearHoverGroup()
        {
            MyHover = null;
            Invalidate();
        }

        public void DrawControlGroup()
        {
            Invalidate();
        }
        #endregion

        #region Layout
        private int GroupAreaWidth()
        {
            int Width = ClientSize.Width - (PanelShown() ? PanelSize.Width : 0) - (MyScrollBar.Visible ? MyScrollBar.Width : 0);
            return Math.Max(0, Width);
        }

        private bool PanelShown()
        {
            return MyPanel != null && !MyPlayerShow;
        }

        private static TDImageGroupToolItem[] GetToolArray(TDImageGroupItem Group)
        {
            TDImageGroupToolItem[] Tools = Group.Type == TDImageGroupType.List ? Group.ListToolArray : Group.Type == TDImageGroupType.Thumbnail ? Group.ThumbnailToolArray : null;
            return Tools != null && Tools.Length > 0 ? Tools : null;
        }

        /// <summary>The picture box: ListImageWidth x ListImageHeight in the list, ImageWidth x ImageHeight in thumbnails.</summary>
        private static Size BoxSize(TDImageGroupItem Group)
        {
            if (Group.Type == TDImageGroupType.List && Group.ListImageWidth > 0) return new Size(Group.ListImageWidth, Group.ListImageHeight);
            return new Size(Math.Max(16, Group.ImageWidth), Math.Max(16, Group.ImageHeight));
        }

        /// <summary>Places the shown groups (a group shows while it has rows), the scroll bar, the panel and the editor.</summary>
        private void Relayout()
        {
            MyBoxList.Clear();
            int Width = GroupAreaWidth(), y = 0;
            for (int i = 0; i < MyGroupList.Count; i++)
            {
                TDImageGroupItem Group = MyGroupList[i];
                int Count = Group.ItemList.Count;
                if (Count == 0) continue;
                GroupBox Box = new GroupBox { Group = Group, Index = i };
                Box.Caption = new Rectangle(0, y, Width, MyCaptionHeight);
                y += MyCaptionHeight;
                if (Group.Expanded)
                {
                    if (Group.ExpandedTool && GetToolArray(Group) != null)
                    {
                        Box.Tool = new Rectangle(0, y, Width, MyToolHeight);
                        y += MyToolHeight;
                    }
                    if (Group.Type == TDImageGroupType.Column)
                    {
                        Box.Cell = new Size(Width, Group.ColumnItemHeight > 0 ? Group.ColumnItemHeight : MyCaptionHeight);
                        Box.PerLine = 1;
                        if (Group.ColumnToolArray != null)
                        {
                            Box.Header = new Rectangle(0, y, Width, Box.Cell.Height);
                            y += Box.Cell.Height;
                        }
                        Box.Body = new Rectangle(0, y, Width, Count * Box.Cell.Height);
                    }
                    else
                    {
                        Size Image = BoxSize(Group);
                        if (Group.Type == TDImageGroupType.List) Box.Cell = new Size(Image.Width + MyPad * 3 + TDGlobalSetting.ZoomInt32(200), Math.Max(Image.Height, Group.ListTextCount * MyLineHeight) + MyPad * 2);
                        else Box.Cell = new Size(Image.Width + MyPad * 2, Image.Height + MyPad * 2 + (Group.UseTitle ? MyLineHeight : 0));
                        Box.PerLine = Math.Max(1, (Width - MyPad * 2) / Box.Cell.Width);
                        Box.Body = new Rectangle(MyPad, y + MyPad / 2, Box.PerLine * Box.Cell.Width, (Count + Box.PerLine - 1) / Box.PerLine * Box.Cell.Height);
                    }
                    y = Box.Body.Bottom + MyPad;
                }
                Box.Bottom = y;
                MyBoxList.Add(Box);
            }
            MyDocHeight = y;

            int ViewHeight = ClientSize.Height;
            bool NeedScroll = !MyPlayerShow && MyDocHeight > ViewHeight;
            if (NeedScroll != MyScrollBar.Visible)
            {
                MyScrollBar.Visible = NeedScroll;
                Relayout();
                return;
            }
            MyScroll = Math.Max(0, Math.Min(MyScroll, MyDocHeight - ViewHeight));
            if (NeedScroll)
            {
                MyScrollBar.SetBounds(GroupAreaWidth(), 0, MyScrollBar.Width, ViewHeight);
                MyScrollBar.Maximum = MyDocHeight - 1;
                MyScrollBar.LargeChange = Math.Max(1, ViewHeight);
                MyScrollBar.SmallChange = MyLineHeight * 3;
                MyScrollBar.Value = MyScroll;
            }
            if (MyPanel != null)
            {
                MyPanel.Visible = PanelShown();
                MyPanel.SetBounds(ClientSize.Width - PanelSize.Width, 0, PanelSize.Width, PanelSize.Height);
            }
            PlaceEditor();
        }

        /// <summary>A text column as wide as its widest text; other columns as wide as a button.</summary>
        private void AutoSizeColumn(TDImageGroupItem Group, TDImageGroupColumnItem Column)
        {
            Column.AutoCount = Column.ItemTextIndex < 0 ? -1 : Group.ItemList.Count;
            if (Column.ItemTextIndex < 0)
            {
                Column.Width = Math.Max(Column.Width, MyButtonSize);
                return;
            }
            int Width = TextRenderer.MeasureText(Column.Text ?? "", Font).Width;
            foreach (TDImageGroupRowItem Row in Group.ItemList)
            {
                string Text = RowText(Row, Column.ItemTextIndex);
                if (!string.IsNullOrEmpty(Text)) Width = Math.Max(Width, TextRenderer.MeasureText(Text, Font).Width);
            }
            Column.Width = Math.Min(TDGlobalSetting.ZoomInt32(400), Width + MyPad * 3);
        }

        private GroupBox FindBox(TDImageGroupItem Group)
        {
            return MyBoxList.Find(delegate (GroupBox Box) { return Box.Group == Group; });
        }

        private static Rectangle RowRect(GroupBox Box, int Row)
        {
            return new Rectangle(Box.Body.X + Row % Box.PerLine * Box.Cell.Width, Box.Body.Y + Row / Box.PerLine * Box.Cell.Height, Box.Cell.Width, Box.Cell.Height);
        }

        private static Rectangle[] ColumnRects(TDImageGroupItem Group, int Y, int Height)
        {
            Rectangle[] Rects = new Rectangle[Group.ColumnToolArray.Length];
            for (int i = 0, x = 0; i < Rects.Length; x += Rects[i++].Width) Rects[i] = new Rectangle(x, Y, Group.ColumnToolArray[i].Width, Height);
            return Rects;
        }

        /// <summary>The picture box of a list or thumbnail cell.</summary>
        private Rectangle ImageRect(GroupBox Box, int Row)
        {
            Rectangle Cell = RowRect(Box, Row);
            Size Size = BoxSize(Box.Group);
            if (Box.Group.Type == TDImageGroupType.List) return new Rectangle(Cell.X + MyPad, Cell.Y + (Cell.Height - Size.Height) / 2, Size.Width, Size.Height);
            return new Rectangle(Cell.X + (Cell.Width - Size.Width) / 2, Cell.Y + MyPad, Size.Width, Size.Height);
        }

        /// <summary>Where a row text shows (document coordinates); empty when it does not.</summary>
        private Rectangle TextRect(GroupBox Box, int Row, int TextIndex)
        {
            TDImageGroupItem Group = Box.Group;
            Rectangle Cell = RowRect(Box, Row);
            if (Group.Type == TDImageGroupType.Column)
            {
                Rectangle[] Rects = ColumnRects(Group, Cell.Y, Cell.Height);
                for (int i = 0; i < Rects.Length; i++)
                {
                    if (Group.ColumnToolArray[i].ItemTextIndex == TextIndex) return Rects[i];
                }
                return Rectangle.Empty;
            }
            Rectangle Image = ImageRect(Box, Row);
            if (Group.Type == TDImageGroupType.Thumbnail) return Group.UseTitle && TextIndex == Group.ThumbnailTextIndex ? new Rectangle(Cell.X + 2, Image.Bottom + MyPad / 2, Cell.Width - 4, MyLineHeight) : Rectangle.Empty;
            int Line = TextIndex - Group.ListTextIndex;
            if (Line < 0 || Line >= Group.ListTextCount) return Rectangle.Empty;
            int Top = Cell.Y + (Cell.Height - Group.ListTextCount * MyLineHeight) / 2;
            return new Rectangle(Image.Right + MyPad, Top + Line * MyLineHeight, Cell.Right - Image.Right - MyPad * 2, MyLineHeight);
        }

        /// <summary>Buttons in the corners of a picture box: 0 play, 1 open, 2 close, 3 enlarge.</summary>
        private Rectangle CornerRect(Rectangle Image, int Corner)
        {
            int s = Math.Min(MyButtonSize, Math.Min(Image.Width, Image.Height) / 2);
            return new Rectangle(Corner == 0 || Corner == 3 ? Image.X + 2 : Image.Right - s - 2, Corner < 2 ? Image.Bottom - s - 2 : Image.Y + 2, s, s);
        }

        /// <summary>Caption buttons: slots 0..2 switch to that view type, slot 3 shows the toolbar; empty when not shown.</summary>
        private Rectangle CaptionButton(GroupBox Box, int Slot)
        {
            TDImageGroupItem Group = Box.Group;
            bool[] Use = { Group.UseColumn, Group.UseList, Group.UseThumbnail, GetToolArray(Group) != null };
            if (!Use[0] && !Use[1] || !Use[0] && !Use[2] || !Use[1] && !Use[2]) Use[0] = Use[1] = Use[2] = false;
            if (!Use[Slot]) return Rectangle.Empty;
            int x = Box.Caption.Right - MyPad;
            for (int i = 3; i >= Slot; i--)
            {
                if (Use[i]) x -= MyButtonSize + (i == 3 && Slot < 3 ? MyPad : 0);
            }
            return new Rectangle(x, Box.Caption.Y + (MyCaptionHeight - MyButtonSize) / 2, MyButtonSize, MyButtonSize);
        }

        private Rectangle[] ToolRects(GroupBox Box)
        {
            TDImageGroupToolItem[] Tools = GetToolArray(Box.Group);
            Rectangle[] Rects = new Rectangle[Tools.Length];
            for (int i = 0, x = MyPad; i < Tools.Length; x += Rects[i++].Width + 2) Rects[i] = new Rectangle(x, Box.Tool.Y + 2, Tools[i].Width > 0 ? Tools[i].Width : MyButtonSize, Box.Tool.Height - 4);
            return Rects;
        }

        /// <summary>The track of a slider, between its icon and its value text.</summary>
        private Rectangle SliderTrack(Rectangle Rect, TDImageGroupToolItem Tool)
        {
            int x = Rect.X + ToolSliderPadding.Left + ToolSliderSize;
            return new Rectangle(x, Rect.Y, Math.Max(1, Rect.Right - ToolSliderPadding.Right - Tool.TextWidth - x), Rect.Height);
        }

        private Rectangle PlayerViewRect()
        {
            return new Rectangle(0, 0, ClientSize.Width, Math.Max(1, ClientSize.Height - (MyPlayerHide ? 0 : MyBarHeight)));
        }

        /// <summary>The places of the player bar, indexed by PlayerButton.</summary>
        private Rectangle[] PlayerRects()
        {
            Rectangle[] Rects = new Rectangle[14];
            int s = MyButtonSize, y = ClientSize.Height - MyBarHeight + (MyBarHeight - s) / 2, Right = ClientSize.Width - MyPad - s * 2;
            for (int i = 0; i < 7; i++) Rects[i] = new Rectangle(MyPad + i * (s + 2), y, s, s);
            Rects[(int)PlayerButton.Volume] = new Rectangle(Right, y, s * 2, s);
            for (int i = (int)PlayerButton.Mute; i >= (int)PlayerButton.Repeat; i--) Rects[i] = new Rectangle(Right -= s + 2, y, s, s);
            Rects[(int)PlayerButton.Seek] = new Rectangle(Rects[6].Right + MyPad, y, Math.Max(1, Right - MyTimeWidth - Rects[6].Right - MyPad * 3), s);
            return Rects;
        }

        private int PlayerHit(Point Client)
        {
            Rectangle[] Rects = PlayerRects();
            for (int i = 0; i < Rects.Length && !MyPlayerHide; i++)
            {
                if (Rects[i].Contains(Client)) return i;
            }
            return -1;
        }

        /// <summary>The picture area in client coordinates: the large player's, or the preview box.</summary>
        private Rectangle ViewRect()
        {
            GroupBox Box = MyPreviewRow == null ? null : FindBox(MyPreviewGroup);
            if (MyPlayerShow || Box == null || !MyPreviewGroup.Expanded) return PlayerViewRect();
            Rectangle Image = ImageRect(Box, MyPreviewGroup.ItemList.IndexOf(MyPreviewRow));
            Image.Offset(0, -MyScroll);
            return Image;
        }

        private Point ViewPoint(Point Client)
        {
            Rectangle View = ViewRect();
            return new Point(Client.X - View.X, Client.Y - View.Y);
        }
        #endregion

        #region Hit test
        private Hit HitTest(Point Client)
        {
            Hit Result = new Hit();
            if (MyPlayerShow || Client.X >= GroupAreaWidth()) return Result;
            Point Doc = new Point(Client.X, Client.Y + MyScroll);
            GroupBox Box = MyBoxList.Find(delegate (GroupBox B) { return Doc.Y >= B.Caption.Top && Doc.Y < B.Bottom; });
            if (Box == null) return Result;
            Result.Box = Box;
            TDImageGroupItem Group = Box.Group;
            if (Box.Caption.Contains(Doc))
            {
                Result.Type = HitType.Caption;
                for (int i = 0; i < 4; i++)
                {
                    if (!CaptionButton(Box, i).Contains(Doc)) continue;
                    Result.Type = i == 3 ? HitType.ToolToggle : HitType.ViewButton;
                    Result.Index = i;
                }
                return Result;
            }
            Rectangle[] Rects = Box.Tool.Contains(Doc) ? ToolRects(Box) : Box.Header.Contains(Doc) ? ColumnRects(Group, Box.Header.Y, Box.Header.Height) : new Rectangle[0];
            for (int i = 0; i < Rects.Length; i++)
            {
                if (Rects[i].Contains(Doc)) Result.Index = i;
                if (!Box.Header.IsEmpty && Group.ColumnToolArray[i].Sizeable && Math.Abs(Doc.X - Rects[i].Right) <= MyPad / 2)
                {
                    Result.Index = i;
                    Result.Type = HitType.HeaderEdge;
                    return Result;
                }
            }
            if (Rects.Length > 0)
            {
                if (Result.Index >= 0) Result.Type = Box.Tool.Contains(Doc) ? HitType.Tool : HitType.Header;
                return Result;
            }
            if (!Box.Body.Contains(Doc)) return Result;
            int Row = (Doc.Y - Box.Body.Y) / Box.Cell.Height * Box.PerLine + (Doc.X - Box.Body.X) / Box.Cell.Width;
            if (Row >= Group.ItemList.Count) return Result;
            Result.Type = HitType.Row;
            Result.Index = Row;
            if (Group.Type == TDImageGroupType.Column)
            {
                Rects = Group.ColumnToolArray == null ? new Rectangle[0] : ColumnRects(Group, Doc.Y, 1);
                for (int i = 0; i < Rects.Length; i++)
                {
                    if (!Rects[i].Contains(Doc)) continue;
                    if (Group.ColumnToolArray[i].Clickable) Result.Type = HitType.RowClick;
                    Result.TextIndex = Group.ColumnToolArray[i].ItemTextIndex;
                }
                return Result;
            }
            Rectangle Image = ImageRect(Box, Row);
            if (Group.ItemList[Row] == MyPreviewRow)
            {
                Result.Type = CornerRect(Image, 2).Contains(Doc) ? HitType.PreviewClose : CornerRect(Image, 3).Contains(Doc) ? HitType.PreviewPlayer : Image.Contains(Doc) ? HitType.PreviewView : HitType.Row;
            }
            else if (Group.UsePreview && CornerRect(Image, 0).Contains(Doc)) Result.Type = HitType.RowPreview;
            else if (Group.UseOpen && CornerRect(Image, 1).Contains(Doc)) Result.Type = HitType.RowOpen;
            int First = Group.Type == TDImageGroupType.List ? Group.ListTextIndex : Group.ThumbnailTextIndex;
            for (int i = First; i < First + (Group.Type == TDImageGroupType.List ? Group.ListTextCount : 1); i++)
            {
                if (TextRect(Box, Row, i).Contains(Doc)) Result.TextIndex = i;
            }
            return Result;
        }

        private static bool SameHit(Hit A, Hit B)
        {
            if (A == null || B == null) return A == B;
            return A.Type == B.Type && (A.Box == null ? null : A.Box.Group) == (B.Box == null ? null : B.Box.Group) && A.Index == B.Index && A.TextIndex == B.TextIndex;
        }

        private bool IsHover(GroupBox Box, HitType Type, int Index)
        {
            return MyHover != null && MyHover.Box != null && MyHover.Box.Group == Box.Group && MyHover.Index == Index && (MyHover.Type == Type || Type == HitType.Row && MyHover.Type > Type);
        }

        /// <summary>The row of a hit, or null when the list has changed under it.</summary>
        private static TDImageGroupRowItem RowOf(Hit H)
        {
            return H == null || H.Box == null || H.Index < 0 || H.Index >= H.Box.Group.ItemList.Count ? null : H.Box.Group.ItemList[H.Index];
        }
        #endregion

        #region Mouse and keys
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            MyEditTimer.Stop();
            MyDrag = DragMode.None;
            MyDownPoint = e.Location;
            if (e.Button != MouseButtons.Left) return;
            if (MyPlayerShow)
            {
                PlayerMouseDown(e.Location);
                return;
            }
            Hit H = MyDownHit = HitTest(e.Location);
            TDImageGroupItem Group = H.Box == null ? null : H.Box.Group;
            switch (H.Type)
            {
                case HitType.Caption:
                    Group.Expanded = !Group.Expanded;
                    if (MyPreviewGroup == Group) ClosePreview();
                    break;
                case HitType.ViewButton:
                    if (MyPreviewGroup == Group) ClosePreview();
                    Group.Type = (TDImageGroupType)H.Index;
                    break;
                case HitType.ToolToggle:
                    Group.ExpandedTool = !Group.ExpandedTool;
                    break;
                case HitType.Tool:
                    ToolDown(H);
                    break;
                case HitType.HeaderEdge:
                    MyDrag = DragMode.ColumnSize;
                    MyDragValue = Group.ColumnToolArray[H.Index].Width;
                    Group.ColumnToolArray[H.Index].AutoCount = -1;
                    break;
                case HitType.Header:
                case HitType.RowClick:
                case HitType.RowOpen:
                    MyDrag = DragMode.Click;
                    if (H.Type != HitType.Header) RaiseItem(ClickItemEvent, true, H);
                    break;
                case HitType.RowPreview:
                    OpenPreview(H);
                    break;
                case HitType.PreviewClose:
                    ClosePreview();
                    break;
                case HitType.PreviewPlayer:
                    OpenPlayer(true, Group, MyPreviewRow);
                    break;
                case HitType.PreviewView:
                    MyDrag = DragMode.Pan;
                    PlayerLocationEvent?.Invoke(TDImageGroupAction.Begin, ViewPoint(e.Location));
                    break;
                case HitType.Row:
                    RowDown(H);
                    break;
                default:
                    MyDrag = DragMode.Band;
                    MyBandStart = new Point(e.X, e.Y + MyScroll);
                    MyBand = new Rectangle(MyBandStart, Size.Empty);
                    MyBandBase = new HashSet<TDImageGroupRowItem>();
                    if ((ModifierKeys & Keys.Control) != 0) MyBandBase.UnionWith(MySelectList);
                    MultiSelectEvent?.Invoke(TDImageGroupAction.Begin, MySelectList.Count);
                    SelectBand();
                    break;
            }
            UpdateList();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            switch (MyDrag)
            {
                case DragMode.None:
                    if (MyPlayerShow)
                    {
                        int Over = PlayerHit(e.Location);
                        if (Over != MyPlayerHover) Invalidate();
                        MyPlayerHover = Over;
                        return;
                    }
                    Hit H = HitTest(e.Location);
                    if (SameHit(H, MyHover)) return;
                    MyHover = H;
                    UpdateTip(H);
                    Cursor = H.Type == HitType.HeaderEdge ? Cursors.VSplit : Cursors.Default;
                    Invalidate();
                    break;
                case DragMode.Slider:
                    SetSlider(e.X, TDImageGroupAction.Run);
                    break;
                case DragMode.ColumnSize:
                    MyDownHit.Box.Group.ColumnToolArray[MyDownHit.Index].Width = Math.Max(MyButtonSize, MyDragValue + e.X - MyDownPoint.X);
                    Invalidate();
                    break;
                case DragMode.Band:
                    if (MyScrollBar.Visible && (e.Y < 0 || e.Y > ClientSize.Height)) MyScrollBar.Value = Math.Max(0, Math.Min(MyDocHeight - ClientSize.Height, MyScroll + (e.Y < 0 ? -MyLineHeight : MyLineHeight)));
                    Point Doc = new Point(e.X, e.Y + MyScroll);
                    MyBand = Rectangle.FromLTRB(Math.Min(Doc.X, MyBandStart.X), Math.Min(Doc.Y, MyBandStart.Y), Math.Max(Doc.X, MyBandStart.X), Math.Max(Doc.Y, MyBandStart.Y));
                    SelectBand();
                    MultiSelectEvent?.Invoke(TDImageGroupAction.Run, MySelectList.Count);
                    Invalidate();
                    break;
                case DragMode.Pan:
                    PlayerLocationEvent?.Invoke(TDImageGroupAction.Run, ViewPoint(e.Location));
                    break;
                case DragMode.Seek:
                    SetSeek(e.X, TDImageGroupAction.Run);
                    break;
                case DragMode.Volume:
                    SetVolume(e.X, TDImageGroupAction.Run);
                    break;
                case DragMode.Click:
                    Size Drag = SystemInformation.DragSize;
                    if (MyDownHit.Type == HitType.Row && (Math.Abs(e.X - MyDownPoint.X) > Drag.Width || Math.Abs(e.Y - MyDownPoint.Y) > Drag.Height)) DragRows();
                    break;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            DragMode Mode = MyDrag;
            MyDrag = DragMode.None;
            switch (Mode)
            {
                case DragMode.Slider:
                    SetSlider(e.X, TDImageGroupAction.End);
                    break;
                case DragMode.Band:
                    MultiSelectEvent?.Invoke(TDImageGroupAction.End, MySelectList.Count);
                    break;
                case DragMode.Pan:
                    PlayerLocationEvent?.Invoke(TDImageGroupAction.End, ViewPoint(e.Location));
                    break;
                case DragMode.Seek:
                    SetSeek(e.X, TDImageGroupAction.End);
                    break;
                case DragMode.Volume:
                    SetVolume(e.X, TDImageGroupAction.End);
                    break;
                case DragMode.Click:
                    ClickUp(MyDownHit, HitTest(e.Location));
                    break;
            }
            Invalidate();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            MyEditTimer.Stop();
            Hit H = HitTest(e.Location);
            if (H.Type != HitType.Row || e.Button != MouseButtons.Left) return;
            RaiseItem(OpenItemEvent, true, H);
            RaiseItem(OpenItemEvent, false, H);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (MyPlayerShow ? PlayerViewRect().Contains(e.Location) : HitTest(e.Location).Type == HitType.PreviewView) PlayerZoomEvent?.Invoke(e.Delta < 0, ViewPoint(e.Location));
            else if (MyScrollBar.Visible) MyScrollBar.Value = Math.Max(0, Math.Min(MyDocHeight - ClientSize.Height, MyScroll - e.Delta / 120 * MyLineHeight * 3));
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            MyHover = null;
            MyPlayerHover = -1;
            Invalidate();
        }

        /// <summary>Escape closes the player or the preview; with one row selected Enter opens the player, F2 renames.</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape && MyPlayerShow) ClosePlayer();
            else if (e.KeyCode == Keys.Escape) ClosePreview();
            if (MyPlayerShow || MySelectList.Count != 1) return;
            TDImageGroupRowItem Row = MySelectList[0];
            GroupBox Box = MyBoxList.Find(delegate (GroupBox B) { return B.Group.ItemList.Contains(Row); });
            if (Box == null) return;
            if (e.KeyCode == Keys.Enter) OpenPlayer(false, Box.Group, Row);
            if (e.KeyCode == Keys.F2 && Box.Group.Expanded) BeginEdit(Box.Group, Box.Group.ItemList.IndexOf(Row), EditTextIndex(Box.Group));
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateList();
            if (MyPlayerShow) RaisePlayerResize();
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            e.Effect = DragDropEffects.None;
            RaiseDrag(DragEnterEvent, e);
            MyDragEffect = e.Effect;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effect = MyDragEffect;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            e.Effect = MyDragEffect;
            RaiseDrag(DragDropEvent, e);
        }

        private void RaiseDrag(DragHandler Handler, DragEventArgs e)
        {
            Hit H = HitTest(PointToClient(new Point(e.X, e.Y)));
            TDImageGroupRowItem Row = H.Type >= HitType.Row ? RowOf(H) : null;
            Handler?.Invoke(H.Box == null ? -1 : H.Box.Index, H.Box == null ? null : H.Box.Group, Row == null ? -1 : H.Index, Row, e);
        }

        private void RaiseItem(ItemHandler Handler, bool Down, Hit H)
        {
            TDImageGroupRowItem Row = RowOf(H);
            if (Row != null) Handler?.Invoke(Down, H.Box.Index, H.Box.Group, H.Index, Row);
        }

        /// <summary>The tip of a tool, or the full name and info lines of a row.</summary>
        private void UpdateTip(Hit H)
        {
            string Tip = null;
            TDImageGroupRowItem Row = H.Type >= HitType.Row ? RowOf(H) : null;
            if (H.Type == HitType.Tool) Tip = GetToolArray(H.Box.Group)[H.Index].TipText;
            for (int i = 3; Row != null && i < Row.TextArray.Length; i++)
            {
                string Text = RowText(Row, i);
                if (!string.IsNullOrEmpty(Text)) Tip = Tip == null ? Text : Tip + "\n" + Text;
            }
            if (Tip != TipText) TipText = Tip;
        }
        #endregion

        #region Selection, tools, sorting
        private void RowDown(Hit H)
        {
            TDImageGroupRowItem Row = RowOf(H);
            Keys Modifiers = ModifierKeys;
            MyWasSingleSelected = Row.Selected && MySelectList.Count == 1 && Modifiers == Keys.None;
            if ((Modifiers & Keys.Shift) != 0 && MyAnchorRow != null)
            {
                if ((Modifiers & Keys.Control) == 0) ClearSelection();
                bool Inside = false;
                foreach (GroupBox Box in MyBoxList)
                {
                    foreach (TDImageGroupRowItem Item in Box.Group.Expanded ? Box.Group.ItemList : new List<TDImageGroupRowItem>())
                    {
                        bool Edge = Item == Row || Item == MyAnchorRow;
                        if (Edge && Row != MyAnchorRow) Inside = !Inside;
                        if (Inside || Edge) Item.Selected = true;
                    }
                }
                UpdateSelectList();
            }
            else if ((Modifiers & Keys.Control) != 0)
            {
                Row.Selected = !Row.Selected;
                MyAnchorRow = Row;
                UpdateSelectList();
            }
            else
            {
                if (!Row.Selected) SelectOnly(Row);
                MyAnchorRow = Row;
            }
            MyDrag = DragMode.Click;
            SingleSelectEvent?.Invoke(true, H.Box.Index, H.Box.Group, H.Index, Row, MySelectList.Count);
        }

        private void ClearSelection()
        {
            foreach (TDImageGroupRowItem Row in MySelectList) Row.Selected = false;
            MySelectList.Clear();
        }

        private void SelectOnly(TDImageGroupRowItem Row)
        {
            ClearSelection();
            Row.Selected = true;
            MySelectList.Add(Row);
        }

        private void ClickUp(Hit Down, Hit Up)
        {
            TDImageGroupItem Group = Down.Box == null ? null : Down.Box.Group;
            TDImageGroupRowItem Row = RowOf(Down);
            switch (Down.Type)
            {
                case HitType.Tool:
                    // The toggles flip their flag before the handler updates the tip.
                    TDImageGroupToolItem Tool = GetToolArray(Group)[Down.Index];
                    if (Tool.Action == TDImageGroupToolAction.Opend) Group.UsePreview = !Group.UsePreview;
                    if (Tool.Action == TDImageGroupToolAction.Closed) Group.UseOpen = !Group.UseOpen;
                    if (Tool.Action == TDImageGroupToolAction.Pressed) Group.UseTitle = !Group.UseTitle;
                    ToolButtonEvent?.Invoke(false, Down.Box.Index, Group, Down.Index, Tool);
                    UpdateList();
                    break;
                case HitType.Header:
                    if (SameHit(Down, Up) && Group.ColumnToolArray[Down.Index].Sortable) Sort(Group, Down.Index);
                    break;
                case HitType.RowClick:
                case HitType.RowOpen:
                    RaiseItem(ClickItemEvent, false, Down);
                    break;
                case HitType.Row:
                    if (Row == null) return;
                    if (ModifierKeys == Keys.None && MySelectList.Count > 1 && Row.Selected) SelectOnly(Row);
                    SingleSelectEvent?.Invoke(false, Down.Box.Index, Group, Down.Index, Row, MySelectList.Count);
                    if (!MyWasSingleSelected || Down.TextIndex < 0 || !SameHit(Down, Up)) return;
                    MyEditPending = Down;
                    MyEditPendingRow = Row;
                    MyEditTimer.Start();
                    break;
            }
        }

        private void SelectBand()
        {
            MySelectList.Clear();
            foreach (GroupBox Box in MyBoxList)
            {
                bool Shown = Box.Group.Expanded && Box.Body.IntersectsWith(MyBand);
                for (int i = 0; i < Box.Group.ItemList.Count; i++)
                {
                    TDImageGroupRowItem Row = Box.Group.ItemList[i];
                    Row.Selected = MyBandBase.Contains(Row) || Shown && RowRect(Box, i).IntersectsWith(MyBand);
                    if (Row.Selected) MySelectList.Add(Row);
                }
            }
        }

        /// <summary>Drags the selected rows: Begin, Run (the handler runs the blocking drag), End.</summary>
        private void DragRows()
        {
            MyDrag = DragMode.None;
            TDImageGroupRowItem Row = RowOf(MyDownHit);
            if (Row == null || !Row.Selected || MoveEvent == null) return;
            List<TDImageGroupRowItem> Rows = new List<TDImageGroupRowItem>(MySelectList);
            MoveEvent(TDImageGroupAction.Begin, MyDownHit.Index, Rows);
            MoveEvent(TDImageGroupAction.Run, MyDownHit.Index, Rows);
            MoveEvent(TDImageGroupAction.End, MyDownHit.Index, Rows);
            Capture = false;
            UpdateMouseGroup();
        }

        /// <summary>Sorts by a column: the same column again turns the order round.</summary>
        private void Sort(TDImageGroupItem Group, int ColumnIndex)
        {
            TDImageGroupColumnItem Column = Group.ColumnToolArray[ColumnIndex];
            Column.Unsort = Group.ColumnToolSortIndex == ColumnIndex && !Column.Unsort;
            Group.ColumnToolSortIndex = ColumnIndex;
            bool UserSort = false;
            SortEvent?.Invoke(ref UserSort, ColumnIndex, Group.ItemList);
            if (!UserSort) Group.ItemList.Sort(delegate (TDImageGroupRowItem A, TDImageGroupRowItem B) { return string.Compare(RowText(A, Column.ItemTextIndex), RowText(B, Column.ItemTextIndex), StringComparison.CurrentCultureIgnoreCase); });
            if (Column.Unsort) Group.ItemList.Reverse();
            UpdateList();
        }

        private static string RowText(TDImageGroupRowItem Row, int Index)
        {
            return Index < 0 || Index >= Row.TextArray.Length || Row.TextArray[Index] == null ? null : Row.TextArray[Index].Text;
        }

        private void ToolDown(Hit H)
        {
            TDImageGroupToolItem Tool = GetToolArray(H.Box.Group)[H.Index];
            if (!Tool.Enabled) return;
            if (Tool.Type == TDImageGroupToolType.Button)
            {
                MyDrag = DragMode.Click;
                ToolButtonEvent?.Invoke(true, H.Box.Index, H.Box.Group, H.Index, Tool);
                return;
            }
            ToolSliderEvent?.Invoke(TDImageGroupAction.Begin, H.Box.Index, H.Box.Group, H.Index, Tool);
            MyDrag = DragMode.Slider;
            SetSlider(MyDownPoint.X, TDImageGroupAction.Run);
        }

        /// <summary>Moves a slider; the size slider writes its value into the group's picture sizes before the event.</summary>
        private void SetSlider(int X, TDImageGroupAction Action)
        {
            TDImageGroupItem Group = MyDownHit.Box.Group;
            TDImageGroupToolItem Tool = GetToolArray(Group)[MyDownHit.Index];
            Rectangle Track = SliderTrack(ToolRects(MyDownHit.Box)[MyDownHit.Index], Tool);
            int Value = Tool.MinValue + (int)Math.Round((double)(X - Track.X) * (Tool.MaxValue - Tool.MinValue) / Track.Width);
            Value = Math.Max(Tool.MinValue, Math.Min(Tool.MaxValue, Value));
            if (Value == Tool.Value && Action != TDImageGroupAction.End) return;
            Tool.Value = Value;
            if (Tool.Action == TDImageGroupToolAction.ScrollBar) Group.ImageWidth = Group.ImageHeight = Group.ListImageWidth = Group.ListImageHeight = Group.ThumbnailImageWidth = Group.ThumbnailImageHeight = Value;
            else Group.ThumbnailImageCountX = Group.ThumbnailImageCountY = Value;
            ToolSliderEvent?.Invoke(Action, MyDownHit.Box.Index, Group, MyDownHit.Index, Tool);
            UpdateList();
        }
        #endregion

        #region Rename
        private int EditTextIndex(TDImageGroupItem Group)
        {
            if (Group.Type == TDImageGroupType.List) return Group.ListTextIndex;
            if (Group.Type == TDImageGroupType.Thumbnail) return Group.ThumbnailTextIndex;
            TDImageGroupColumnItem Column = Array.Find(Group.ColumnToolArray ?? new TDImageGroupColumnItem[0], delegate (TDImageGroupColumnItem C) { return C.ItemTextIndex >= 0; });
            return Column == null ? -1 : Column.ItemTextIndex;
        }

        private void BeginEdit(TDImageGroupItem Group, int RowIndex, int TextIndex)
        {
            EndEdit(true);
            TDImageGroupRowItem Row = Group.ItemList[RowIndex];
            if (RowText(Row, TextIndex) == null || !Row.TextArray[TextIndex].Editable || TextRect(FindBox(Group), RowIndex, TextIndex).IsEmpty) return;
            TDValueArgs Args = new TDValueArgs();
            bool Error = false;
            EditItemEvent?.Invoke(TDImageGroupAction.Begin, Args, ref Error, MyGroupList.IndexOf(Group), Group, RowIndex, Row, TextIndex, Row.TextArray[TextIndex]);
            if (Error || Args.Text == null) return;
            MyEditor.Font = Font;
            MyEditor.MaxLength = Args.MaxLength > 0 ? Args.MaxLength : 32767;
            MyEditor.Text = Args.Text;
            MyEditor.BackColor = Color.White;
            MyEditArgs = Args;
            MyEditGroup = Group;
            MyEditRow = Row;
            MyEditTextIndex = TextIndex;
            MyEditError = false;
            PlaceEditor();
            MyEditor.Visible = true;
            MyEditor.Focus();
            MyEditor.SelectAll();
        }

        private void PlaceEditor()
        {
            if (MyEditRow == null) return;
            GroupBox Box = FindBox(MyEditGroup);
            int Row = MyEditGroup.ItemList.IndexOf(MyEditRow);
            if (Box == null || Row < 0 || !MyEditGroup.Expanded)
            {
                EndEdit(false);
                return;
            }
            Rectangle Rect = TextRect(Box, Row, MyEditTextIndex);
            MyEditor.SetBounds(Rect.X, Rect.Y - MyScroll + (Rect.Height - MyEditor.Height) / 2, Math.Max(Rect.Width, TDGlobalSetting.ZoomInt32(80)), MyEditor.Height);
        }

        /// <summary>Ends the rename; a changed text without error raises End.</summary>
        private void EndEdit(bool Commit)
        {
            if (MyEditRow == null) return;
            TDImageGroupItem Group = MyEditGroup;
            TDImageGroupRowItem Row = MyEditRow;
            string Text = MyEditor.Text;
            bool Error = false;
            MyEditRow = null;
            MyEditor.Visible = false;
            if (!MyPlayerShow) Focus();
            if (Commit && !MyEditError && Text != MyEditArgs.Text) EditItemEvent?.Invoke(TDImageGroupAction.End, Text, ref Error, MyGroupList.IndexOf(Group), Group, Group.ItemList.IndexOf(Row), Row, MyEditTextIndex, Row.TextArray[MyEditTextIndex]);
            Invalidate();
        }

        private void Editor_TextChanged(object Sender, EventArgs e)
        {
            if (MyEditRow == null) return;
            string Text = MyEditor.Text;
            bool Error = Text.Length == 0 && !MyEditArgs.AllowEmpty || MyEditArgs.ForbiddenChars != null && Text.IndexOfAny(MyEditArgs.ForbiddenChars.ToCharArray()) >= 0;
            EditItemEvent?.Invoke(TDImageGroupAction.Run, Text, ref Error, MyGroupList.IndexOf(MyEditGroup), MyEditGroup, MyEditGroup.ItemList.IndexOf(MyEditRow), MyEditRow, MyEditTextIndex, MyEditRow.TextArray[MyEditTextIndex]);
            MyEditError = Error;
            MyEditor.BackColor = Error ? Color.FromArgb(255, 210, 210) : Color.White;
        }

        private void Editor_KeyDown(object Sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter && e.KeyCode != Keys.Escape) return;
            e.Handled = e.SuppressKeyPress = true;
            EndEdit(e.KeyCode == Keys.Enter);
        }

        private void Editor_KeyPress(object Sender, KeyPressEventArgs e)
        {
            e.Handled = MyEditArgs.ForbiddenChars != null && MyEditArgs.ForbiddenChars.IndexOf(e.KeyChar) >= 0;
        }
        #endregion

        #region Preview and player
        private void OpenPreview(Hit H)
        {
            ClosePreview();
            MyPreviewGroup = H.Box.Group;
            MyPreviewRow = RowOf(H);
            PlayerTextTitle = null;
            PreviewEvent?.Invoke(false, H.Box.Index, H.Box.Group, H.Index, MyPreviewRow, ImageRect(H.Box, H.Index).Size);
        }

        private void ClosePreview()
        {
            if (MyPreviewRow == null) return;
            TDImageGroupItem Group = MyPreviewGroup;
            TDImageGroupRowItem Row = MyPreviewRow;
            MyPreviewRow = null;
            MyPreviewGroup = null;
            PlayerImage = null;
            PreviewEvent?.Invoke(true, MyGroupList.IndexOf(Group), Group, Group.ItemList.IndexOf(Row), Row, Size.Empty);
            Invalidate();
        }

        /// <summary>Opens the large player on a row; from the preview, the running play goes on at the player's size.</summary>
        private void OpenPlayer(bool FromPreview, TDImageGroupItem Group, TDImageGroupRowItem Row)
        {
            if (FromPreview) MyPreviewRow = null;
            else
            {
                ClosePreview();
                PlayerTextTitle = null;
            }
            MyPlayerGroup = Group;
            MyPlayerRow = Row;
            PlayerShow = true;
            PlayerEvent?.Invoke(FromPreview, false, MyGroupList.IndexOf(Group), Group, Group.ItemList.IndexOf(Row), Row);
            if (FromPreview) RaisePlayerResize();
        }

        private void ClosePlayer()
        {
            TDImageGroupItem Group = MyPlayerGroup;
            TDImageGroupRowItem Row = MyPlayerRow;
            MyPlayerRow = null;
            PlayerUseThumbnail = false;
            PlayerShow = false;
            PlayerEvent?.Invoke(false, true, MyGroupList.IndexOf(Group), Group, Group.ItemList.IndexOf(Row), Row);
            UpdateMouseGroup();
        }

        private void RaisePlayerResize()
        {
            if (MyPlayerRow != null) PlayerResizeEvent?.Invoke(MyGroupList.IndexOf(MyPlayerGroup), MyPlayerGroup, MyPlayerGroup.ItemList.IndexOf(MyPlayerRow), MyPlayerRow, ControlSize);
        }

        private void RaiseButton(TDImageGroupHoverType Type, object Value)
        {
            PlayerButtonEvent?.Invoke(true, Type, Value);
            PlayerButtonEvent?.Invoke(false, Type, Value);
        }

        private TDImageGroupRowItem PlayerNeighbour(int Step)
        {
            int Index = MyPlayerRow == null ? -1 : MyPlayerGroup.ItemList.IndexOf(MyPlayerRow) + Step;
            return Index >= 0 && Index < MyPlayerGroup.ItemList.Count ? MyPlayerGroup.ItemList[Index] : null;
        }

        private bool PlayerButtonEnabled(PlayerButton Button)
        {
            switch (Button)
            {
                case PlayerButton.Close: return true;
                case PlayerButton.Previous: return PlayerNeighbour(-1) != null;
                case PlayerButton.Next: return PlayerNeighbour(1) != null;
                case PlayerButton.SkipBackward:
                case PlayerButton.SkipForward:
                case PlayerButton.Seek: return PlayerEnable && PlayerDuration > 0 && PlayerPosition >= 0;
                case PlayerButton.Strip: return PlayerItem != null && PlayerItem.Image != null;
                default: return PlayerEnable;
            }
        }

        /// <summary>The background index of the current view; Toggle 1 flips it.</summary>
        private int PlayerColorIndex(int Toggle)
        {
            if (PlayerUseThumbnail && PlayerItem != null) return PlayerFramesColorIndex ^= Toggle;
            if (PlayerMode == TDImageGroupPlayerMode.Audio || PlayerMode == TDImageGroupPlayerMode.PictureAudio) return PlayerAudioColorIndex ^= Toggle;
            if (PlayerMode == TDImageGroupPlayerMode.Video) return PlayerVideoColorIndex ^= Toggle;
            return PlayerImageColorIndex ^= Toggle;
        }

        private void PlayerMouseDown(Point P)
        {
            int Button = PlayerHit(P);
            if (Button >= 0 && PlayerButtonEnabled((PlayerButton)Button)) PlayerButtonDown((PlayerButton)Button, P.X);
            Rectangle View = PlayerViewRect();
            TDImageGroupPlayerItem Strip = PlayerItem;
            if (Button >= 0 || !View.Contains(P))
            {
                Invalidate();
                return;
            }
            if (!PlayerUseThumbnail || Strip == null || Strip.Image == null)
            {
                MyDrag = DragMode.Pan;
                PlayerLocationEvent?.Invoke(TDImageGroupAction.Begin, ViewPoint(P));
                return;
            }
            // A click on a cell of the frame strip plays from that cell's time.
            Rectangle R = FitRect(Strip.Image.Size, View, false);
            if (!R.Contains(P)) return;
            long Position = Strip.PositionArray[Math.Min(Strip.PositionArray.Length - 1, (P.Y - R.Y) * Strip.CountY / R.Height * Strip.CountX + (P.X - R.X) * Strip.CountX / R.Width)];
            PlayerUseThumbnail = false;
            PlayerPositionEvent?.Invoke(TDImageGroupAction.Begin, Position);
            PlayerPositionEvent?.Invoke(TDImageGroupAction.Run, Position);
            PlayerPositionEvent?.Invoke(TDImageGroupAction.End, Position);
            Invalidate();
        }

        private void PlayerButtonDown(PlayerButton Button, int X)
        {
            TDImageGroupPlayerState State = PlayerState;
            switch (Button)
            {
                case PlayerButton.Close:
                    ClosePlayer();
                    break;
                case PlayerButton.Previous:
                case PlayerButton.Next:
                    MyPlayerRow = PlayerNeighbour(Button == PlayerButton.Next ? 1 : -1);
                    PlayerTextTitle = null;
                    RaiseButton(Button == PlayerButton.Next ? TDImageGroupHoverType.PlayerNext : TDImageGroupHoverType.PlayerPrevious, MyPlayerRow);
                    break;
                case PlayerButton.SkipBackward:
                    RaiseButton(TDImageGroupHoverType.PlayerSkipBackward, Math.Max(0, PlayerPosition - SkipTicks));
                    break;
                case PlayerButton.SkipForward:
                    RaiseButton(TDImageGroupHoverType.PlayerSkipForward, Math.Min(PlayerDuration, PlayerPosition + SkipTicks));
                    break;
                case PlayerButton.Pause:
                    // Value Playing asks for a pause, Paused for play.
                    State = State == TDImageGroupPlayerState.Playing ? State : TDImageGroupPlayerState.Paused;
                    PlayerState = State == TDImageGroupPlayerState.Playing ? TDImageGroupPlayerState.Paused : TDImageGroupPlayerState.Playing;
                    PlayerUseThumbnail = false;
                    RaiseButton(TDImageGroupHoverType.PlayerStatePause, State);
                    break;
                case PlayerButton.Stop:
                    PlayerState = TDImageGroupPlayerState.Stopped;
                    RaiseButton(TDImageGroupHoverType.PlayerStateClose, State);
                    break;
                case PlayerButton.Repeat:
                    PlayerRepeat = !PlayerRepeat;
                    RaiseButton(TDImageGroupHoverType.PlayerRepeat, PlayerRepeat);
                    break;
                case PlayerButton.Strip:
                    PlayerUseThumbnail = !PlayerUseThumbnail;
                    break;
                case PlayerButton.Resize:
                    RaiseButton(TDImageGroupHoverType.PlayerResize, !PlayerOrginalSize);
                    break;
                case PlayerButton.Background:
                    PlayerColorIndex(1);
                    break;
                case PlayerButton.Mute:
                    PlayerMute = !PlayerMute;
                    RaiseButton(TDImageGroupHoverType.PlayerMute, PlayerMute);
                    break;
                case PlayerButton.Volume:
                    MyDrag = DragMode.Volume;
                    SetVolume(X, TDImageGroupAction.Begin);
                    RaiseButton(TDImageGroupHoverType.PlayerVolumeValue, PlayerVolume);
                    break;
                case PlayerButton.Seek:
                    MyDrag = DragMode.Seek;
                    SetSeek(X, TDImageGroupAction.Begin);
                    break;
            }
        }

        private void SetSeek(int X, TDImageGroupAction Action)
        {
            Rectangle Track = PlayerRects()[(int)PlayerButton.Seek];
            PlayerPosition = (long)(Math.Max(0, Math.Min(1, (double)(X - Track.X) / Track.Width)) * PlayerDuration);
            PlayerPositionEvent?.Invoke(Action, PlayerPosition);
            Invalidate();
        }

        private void SetVolume(int X, TDImageGroupAction Action)
        {
            Rectangle Track = PlayerRects()[(int)PlayerButton.Volume];
            PlayerVolume = Math.Max(0, Math.Min(1, (double)(X - Track.X) / Track.Width));
            PlayerVolumeEvent?.Invoke(Action, PlayerVolume);
            Invalidate();
        }
        #endregion

        #region Painting
        private SolidBrush GetBrush(uint Color)
        {
            SolidBrush Brush;
            if (!MyBrushes.TryGetValue(Color, out Brush)) MyBrushes[Color] = Brush = new SolidBrush(System.Drawing.Color.FromArgb((int)Color));
            return Brush;
        }

        private void DrawText(Graphics G, string Text, Rectangle Rect, uint Color, StringAlignment Alignment)
        {
            if (string.IsNullOrEmpty(Text) || Rect.Width <= 0) return;
            MyFormat.Alignment = Alignment;
            G.DrawString(Text, Font, GetBrush(Color), Rect, MyFormat);
        }

        /// <summary>Draws a pixel buffer into Dest; without alpha its alpha bytes are ignored.</summary>
        private static void DrawBuffer(Graphics G, TDDrawImage Image, Rectangle Dest, bool Alpha)
        {
            if (Image == null || Image.Memory == IntPtr.Zero || Image.Width <= 0 || Image.Height <= 0) return;
            using (Bitmap Picture = new Bitmap(Image.Width, Image.Height, Image.Width * 4, Alpha ? PixelFormat.Format32bppArgb : PixelFormat.Format32bppRgb, Image.Memory))
            {
                G.DrawImage(Picture, Dest, 0, 0, Image.Width, Image.Height, GraphicsUnit.Pixel);
            }
        }

        /// <summary>Size fitted into Box keeping its aspect, centred; enlarged only with Grow.</summary>
        private static Rectangle FitRect(Size Size, Rectangle Box, bool Grow)
        {
            float Scale = Math.Min((float)Box.Width / Math.Max(1, Size.Width), (float)Box.Height / Math.Max(1, Size.Height));
            if (!Grow) Scale = Math.Min(1, Scale);
            int w = Math.Max(1, (int)(Size.Width * Scale)), h = Math.Max(1, (int)(Size.Height * Scale));
            return new Rectangle(Box.X + (Box.Width - w) / 2, Box.Y + (Box.Height - h) / 2, w, h);
        }

        /// <summary>A row picture in its box; its rectangle scales with the box it was made for.</summary>
        private static void DrawItemImage(Graphics G, TDImageGroupImageItem Item, Rectangle Box)
        {
            if (Item == null || Item.Image == null) return;
            Rectangle Rect = FitRect(Item.Image.Size, Box, false);
            if (Item.HasRect)
            {
                Size Made = new Size(Item.Rect.X * 2 + Item.Rect.Width, Item.Rect.Y * 2 + Item.Rect.Height);
                Rectangle Fit = FitRect(Made, Box, true);
                float Scale = (float)Fit.Width / Made.Width;
                Rect = new Rectangle(Fit.X + (int)(Item.Rect.X * Scale), Fit.Y + (int)(Item.Rect.Y * Scale), Math.Max(1, (int)(Item.Rect.Width * Scale)), Math.Max(1, (int)(Item.Rect.Height * Scale)));
            }
            using (SolidBrush Shadow = new SolidBrush(Color.FromArgb(60, 0, 0, 0)))
            {
                if (Item.UseShadow) G.FillRectangle(Shadow, Rect.X + 2, Rect.Y + 2, Rect.Width, Rect.Height);
            }
            DrawBuffer(G, Item.Image, Rect, Item.Mode != TDDrawMode.Copy);
            if (Item.UseBorder) G.DrawRectangle(Pens.Silver, Rect.X, Rect.Y, Rect.Width - 1, Rect.Height - 1);
        }

        /// <summary>An icon of the tool strip; false when the strip has none in that cell.</summary>
        private bool DrawStripIcon(Graphics G, int Index, Point Location)
        {
            Size Cell = ToolImageStripRect.Size;
            if (MyToolImageStrip == null || Index < 0 || Cell.Width <= 0 || (Index + 1) * Cell.Width > MyToolImageStrip.Width) return false;
            if (MyStripState == null) MyStripState = new sbyte[MyToolImageStrip.Width / Cell.Width];
            for (int y = 0; MyStripState[Index] == 0; y++)
            {
                MyStripState[Index] = (sbyte)(y == Math.Min(Cell.Height, MyToolImageStrip.Height) ? -1 : 0);
                for (int x = Index * Cell.Width; x < (Index + 1) * Cell.Width && MyStripState[Index] == 0; x++)
                {
                    if (System.Runtime.InteropServices.Marshal.ReadByte(MyToolImageStrip.Memory, (y * MyToolImageStrip.Width + x) * 4 + 3) != 0) MyStripState[Index] = 1;
                }
            }
            if (MyStripState[Index] > 0) DrawImage(G, MyToolImageStrip, new Rectangle(Location, Cell), new Rectangle(Index * Cell.Width, 0, Cell.Width, Cell.Height));
            return MyStripState[Index] > 0;
        }

        /// <summary>The symbols as polygons on a 10 x 10 grid (x, y pairs), indexed by Glyph; null: a text.</summary>
        private static readonly int[][][] MyGlyphs =
        {
            new[] { new[] { 0, 1, 1, 0, 10, 9, 9, 10 }, new[] { 9, 0, 10, 1, 1, 10, 0, 9 } },
            new[] { new[] { 0, 0, 2, 0, 2, 10, 0, 10 }, new[] { 10, 0, 3, 5, 10, 10 } },
            new[] { new[] { 5, 0, 0, 5, 5, 10 }, new[] { 10, 0, 5, 5, 10, 10 } },
            new[] { new[] { 2, 0, 10, 5, 2, 10 } },
            new[] { new[] { 1, 1, 9, 1, 9, 9, 1, 9 } },
            new[] { new[] { 0, 0, 5, 5, 0, 10 }, new[] { 5, 0, 10, 5, 5, 10 } },
            new[] { new[] { 0, 0, 7, 5, 0, 10 }, new[] { 8, 0, 10, 0, 10, 10, 8, 10 } },
            new[] { new[] { 0, 2, 7, 2, 7, 0, 10, 3, 7, 6, 7, 4, 0, 4 }, new[] { 10, 6, 3, 6, 3, 4, 0, 7, 3, 10, 3, 8, 10, 8 } },
            new[] { new[] { 0, 0, 4, 0, 4, 4, 0, 4 }, new[] { 6, 0, 10, 0, 10, 4, 6, 4 }, new[] { 0, 6, 4, 6, 4, 10, 0, 10 }, new[] { 6, 6, 10, 6, 10, 10, 6, 10 } },
            null,
            new[] { new[] { 0, 0, 5, 0, 5, 10, 0, 10 }, new[] { 5, 0, 10, 0, 10, 10, 5, 10, 5, 9, 9, 9, 9, 1, 5, 1 } },
            new[] { new[] { 0, 3, 3, 3, 7, 0, 7, 10, 3, 7, 0, 7 } },
            new[] { new[] { 1, 0, 4, 0, 4, 10, 1, 10 }, new[] { 6, 0, 9, 0, 9, 10, 6, 10 } },
            new[] { new[] { 0, 3, 2, 3, 5, 0, 5, 10, 2, 7, 0, 7 }, new[] { 6, 3, 7, 3, 10, 7, 9, 7 }, new[] { 9, 3, 10, 3, 7, 7, 6, 7 } },
            new[] { new[] { 0, 2, 5, 2, 5, 3, 1, 3, 1, 9, 7, 9, 7, 5, 8, 5, 8, 10, 0, 10 }, new[] { 3, 6, 8, 1, 6, 1, 6, 0, 10, 0, 10, 4, 9, 4, 9, 2, 4, 7 } },
            new[] { new[] { 0, 0, 4, 0, 4, 1, 1, 1, 1, 4, 0, 4 }, new[] { 10, 0, 10, 4, 9, 4, 9, 1, 6, 1, 6, 0 }, new[] { 0, 10, 0, 6, 1, 6, 1, 9, 4, 9, 4, 10 }, new[] { 10, 10, 6, 10, 6, 9, 9, 9, 9, 6, 10, 6 } },
            new[] { new[] { 2, 0, 10, 5, 2, 10 } },
            new[] { new[] { 0, 2, 10, 2, 5, 9 } },
            new[] { new[] { 0, 8, 10, 8, 5, 1 } },
            new[] { new[] { 0, 1, 10, 1, 10, 3, 0, 3 }, new[] { 0, 4, 10, 4, 10, 6, 0, 6 }, new[] { 0, 7, 10, 7, 10, 9, 0, 9 } },
            new[] { new[] { 0, 0, 4, 0, 4, 4, 0, 4 }, new[] { 5, 1, 10, 1, 10, 3, 5, 3 }, new[] { 0, 6, 4, 6, 4, 10, 0, 10 }, new[] { 5, 7, 10, 7, 10, 9, 5, 9 } },
            new[] { new[] { 0, 1, 10, 1, 10, 2, 0, 2 }, new[] { 0, 5, 10, 5, 10, 6, 0, 6 }, new[] { 0, 8, 10, 8, 10, 9, 0, 9 }, new[] { 6, 0, 8, 0, 8, 3, 6, 3 }, new[] { 2, 4, 4, 4, 4, 7, 2, 7 }, new[] { 5, 7, 7, 7, 7, 10, 5, 10 } },
            new[] { new[] { 0, 0, 10, 0, 10, 10, 0, 10, 0, 1, 1, 1, 1, 9, 9, 9, 9, 1, 0, 1 }, new[] { 3, 3, 7, 3, 7, 7, 3, 7 } },
            null,
            null
        };

        /// <summary>A symbol of MyGlyphs, or the text of Resize, Quality and Title, centred in Rect.</summary>
        private void DrawGlyph(Graphics G, Glyph Kind, Rectangle Rect, Color Color)
        {
            float s = Math.Min(Rect.Width, Rect.Height) * 0.05f, x = Rect.X + (Rect.Width - s * 10) / 2, y = Rect.Y + (Rect.Height - s * 10) / 2;
            using (SolidBrush B = new SolidBrush(Color))
            {
                if (MyGlyphs[(int)Kind] == null)
                {
                    using (Font Small = new Font(Font.FontFamily, Math.Max(6f, s * 7), FontStyle.Bold, GraphicsUnit.Pixel))
                    {
                        MyFormat.Alignment = StringAlignment.Center;
                        G.DrawString(Kind == Glyph.Resize ? "1:1" : Kind == Glyph.Quality ? "HQ" : "T", Small, B, Rect, MyFormat);
                    }
                    return;
                }
                foreach (int[] Polygon in MyGlyphs[(int)Kind])
                {
                    PointF[] Points = new PointF[Polygon.Length / 2];
                    for (int i = 0; i < Points.Length; i++) Points[i] = new PointF(x + Polygon[i * 2] * s, y + Polygon[i * 2 + 1] * s);
                    G.FillPolygon(B, Points);
                }
            }
        }

        /// <summary>A flat button: pressed background, hover frame, glyph.</summary>
        private void DrawButton(Graphics G, Rectangle Rect, Glyph Kind, bool Pressed, bool Hover, bool Enabled, bool Dark)
        {
            if (Pressed) G.FillRectangle(GetBrush(Dark ? 0xFF505050u : 0xFFC8DCF0u), Rect);
            if (Hover && Enabled) G.DrawRectangle(Dark ? Pens.Gray : Pens.SteelBlue, Rect.X, Rect.Y, Rect.Width - 1, Rect.Height - 1);
            DrawGlyph(G, Kind, Rect, !Enabled ? Color.Gray : Dark ? Color.White : Color.FromArgb(60, 60, 60));
        }

        /// <summary>A round dark button over a picture.</summary>
        private void DrawOverlayButton(Graphics G, Rectangle Rect, Glyph Kind)
        {
            G.FillEllipse(GetBrush(0xA0000000), Rect);
            DrawGlyph(G, Kind, Rect, Color.White);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics G = e.Graphics;
            G.Clear(Color.White);
            if (MyPlayerShow)
            {
                PaintPlayer(G);
                return;
            }
            int Width = GroupAreaWidth();
            GraphicsState State = G.Save();
            G.SetClip(new Rectangle(0, 0, Width, ClientSize.Height));
            G.TranslateTransform(0, -MyScroll);
            foreach (GroupBox Box in MyBoxList)
            {
                if (Box.Bottom >= MyScroll && Box.Caption.Top <= MyScroll + ClientSize.Height) PaintGroup(G, Box);
            }
            if (MyDrag == DragMode.Band)
            {
                G.FillRectangle(GetBrush(0x303399FF), MyBand);
                G.DrawRectangle(Pens.CornflowerBlue, MyBand);
            }
            G.Restore(State);
            if (PanelShown()) G.FillRectangle(GetBrush((uint)MyPanel.BackColor.ToArgb()), ClientSize.Width - PanelSize.Width, 0, PanelSize.Width, ClientSize.Height);
        }

        private void PaintGroup(Graphics G, GroupBox Box)
        {
            TDImageGroupItem Group = Box.Group;
            Rectangle Caption = Box.Caption;
            G.FillRectangle(GetBrush(0xFFEEF2F7), Caption);
            G.DrawLine(Pens.LightSteelBlue, Caption.X, Caption.Bottom - 1, Caption.Right, Caption.Bottom - 1);
            Rectangle Arrow = new Rectangle(Caption.X + MyPad, Caption.Y, MyButtonSize / 2, Caption.Height);
            DrawGlyph(G, Group.Expanded ? Glyph.ArrowDown : Glyph.ArrowRight, Arrow, Color.DimGray);
            int TextRight = Caption.Right - MyPad;
            for (int i = 0; i < 4; i++)
            {
                Rectangle Rect = CaptionButton(Box, i);
                if (Rect.IsEmpty) continue;
                TextRight = Math.Min(TextRight, Rect.X - MyPad);
                bool Pressed = i == 3 ? Group.ExpandedTool : (int)Group.Type == i;
                DrawButton(G, Rect, i == 3 ? Glyph.Tools : i == 0 ? Glyph.Column : i == 1 ? Glyph.List : Glyph.Grid, Pressed, IsHover(Box, i == 3 ? HitType.ToolToggle : HitType.ViewButton, i), true, false);
            }
            int Selected = Group.ItemList.FindAll(delegate (TDImageGroupRowItem Row) { return Row.Selected; }).Count;
            string Count = ShowSelectCount && Selected > 0 ? Selected + " / " + Group.ItemList.Count : Group.ItemList.Count.ToString();
            DrawText(G, Group.Text + "  (" + Count + ")", Rectangle.FromLTRB(Arrow.Right + MyPad, Caption.Y, TextRight, Caption.Bottom), 0xFF203040, StringAlignment.Near);
            if (!Group.Expanded) return;
            if (!Box.Tool.IsEmpty) PaintTools(G, Box);
            if (!Box.Header.IsEmpty) PaintHeader(G, Box);
            int Last = Math.Min(Group.ItemList.Count - 1, ((MyScroll + ClientSize.Height - Box.Body.Y) / Box.Cell.Height + 1) * Box.PerLine);
            for (int i = Math.Max(0, (MyScroll - Box.Body.Y) / Box.Cell.Height * Box.PerLine); i <= Last; i++)
            {
                if (Group.Type == TDImageGroupType.Column) PaintColumnRow(G, Box, i);
                else PaintCellRow(G, Box, i);
            }
        }

        private void PaintTools(Graphics G, GroupBox Box)
        {
            TDImageGroupItem Group = Box.Group;
            TDImageGroupToolItem[] Tools = GetToolArray(Group);
            Rectangle[] Rects = ToolRects(Box);
            G.FillRectangle(GetBrush(0xFFF7F9FB), Box.Tool);
            for (int i = 0; i < Tools.Length; i++)
            {
                TDImageGroupToolItem Tool = Tools[i];
                Rectangle Rect = Rects[i];
                bool Slider = Tool.Type == TDImageGroupToolType.ScrollBar, Hover = IsHover(Box, HitType.Tool, i);
                Rectangle Icon = Slider ? new Rectangle(Rect.X + ToolSliderPadding.Left, Rect.Y, ToolSliderSize, Rect.Height) : Rect;
                TDImageGroupToolAction Action = Tool.Action;
                bool Pressed = Action == TDImageGroupToolAction.Opend ? Group.UsePreview : Action == TDImageGroupToolAction.Closed ? Group.UseOpen : Action == TDImageGroupToolAction.Pressed ? Group.UseTitle : !Slider && Tool.ImageIndex == 3;
                Glyph Kind = Action == TDImageGroupToolAction.Opend ? Glyph.Play : Action == TDImageGroupToolAction.Closed ? Glyph.Open : Action == TDImageGroupToolAction.Pressed ? Glyph.Title : Tool.ImageIndex == 0 ? Glyph.Size : Tool.ImageIndex == 1 ? Glyph.Grid : Glyph.Quality;
                if (!DrawStripIcon(G, Tool.ImageIndex, new Point(Icon.X + ToolImageStripRect.X, Icon.Y + ToolImageStripRect.Y))) DrawButton(G, Icon, Kind, Pressed, Hover && !Slider, Tool.Enabled, false);
                if (!Slider) continue;
                Rectangle Track = SliderTrack(Rect, Tool);
                int Mid = Track.Y + Track.Height / 2, Knob = Track.X + (Tool.Value - Tool.MinValue) * Track.Width / Math.Max(1, Tool.MaxValue - Tool.MinValue);
                G.FillRectangle(GetBrush(0xFFB0B8C0), Track.X, Mid - 1, Track.Width, 3);
                G.FillRectangle(GetBrush(Hover ? 0xFF3070C0u : 0xFF5080B0u), Knob - 3, Mid - Track.Height / 4, 7, Track.Height / 2);
                DrawText(G, Tool.Value.ToString(), new Rectangle(Track.Right, Rect.Y, Rect.Right - Track.Right, Rect.Height), 0xFF404040, StringAlignment.Far);
            }
        }

        private void PaintHeader(Graphics G, GroupBox Box)
        {
            TDImageGroupItem Group = Box.Group;
            foreach (TDImageGroupColumnItem Column in Group.ColumnToolArray)
            {
                if (Column.AutoCount == 0 && Column.Width > 0) Column.AutoCount = -1;
                if (Column.AutoCount >= 0 && Column.AutoCount != Group.ItemList.Count) AutoSizeColumn(Group, Column);
            }
            Rectangle[] Rects = ColumnRects(Group, Box.Header.Y, Box.Header.Height);
            G.FillRectangle(GetBrush(0xFFF5F5F5), Box.Header);
            G.DrawLine(Pens.Gainsboro, Box.Header.X, Box.Header.Bottom - 1, Box.Header.Right, Box.Header.Bottom - 1);
            for (int i = 0; i < Rects.Length; i++)
            {
                TDImageGroupColumnItem Column = Group.ColumnToolArray[i];
                Rectangle Rect = Rects[i];
                int Arrow = Group.ColumnToolSortIndex == i && Column.Sortable ? MyButtonSize / 2 : 0;
                if (Column.Sortable && IsHover(Box, HitType.Header, i)) G.FillRectangle(GetBrush(0xFFE4ECF4), Rect);
                DrawText(G, Column.Text, new Rectangle(Rect.X + MyPad / 2, Rect.Y, Rect.Width - MyPad - Arrow, Rect.Height), Column.TextColor, StringAlignment.Near);
                if (Arrow > 0) DrawGlyph(G, Column.Unsort ? Glyph.ArrowDown : Glyph.ArrowUp, new Rectangle(Rect.Right - Arrow - 2, Rect.Y, Arrow, Rect.Height), Color.Gray);
                if (Column.Sizeable) G.DrawLine(Pens.Gainsboro, Rect.Right - 1, Rect.Y + 3, Rect.Right - 1, Rect.Bottom - 4);
            }
        }

        private void PaintColumnRow(Graphics G, GroupBox Box, int Index)
        {
            TDImageGroupItem Group = Box.Group;
            TDImageGroupRowItem Row = Group.ItemList[Index];
            Rectangle Cell = RowRect(Box, Index);
            if (Row.Selected || IsHover(Box, HitType.Row, Index)) G.FillRectangle(GetBrush(Row.Selected ? 0xFFCDE6FFu : 0xFFEAF3FCu), Cell);
            Rectangle[] Rects = Group.ColumnToolArray == null ? new Rectangle[0] : ColumnRects(Group, Cell.Y, Cell.Height);
            for (int i = 0; i < Rects.Length; i++)
            {
                TDImageGroupColumnItem Column = Group.ColumnToolArray[i];
                Rectangle Rect = Rects[i];
                Point At = Column.ItemImageLocation;
                Rectangle Image = new Rectangle(Rect.X + At.X, Rect.Y + At.Y, Rect.Width - At.X * 2, Rect.Height - At.Y * 2);
                if (Column.ItemImageIndex >= 0 && Column.ItemImageIndex < Row.ImageArray.Length) DrawItemImage(G, Row.ImageArray[Column.ItemImageIndex], Image);
                if (Column.ItemImageStripIndex >= 0 && !DrawStripIcon(G, Column.ItemImageStripIndex, Image.Location)) DrawGlyph(G, Glyph.Open, Image, IsHover(Box, HitType.RowClick, Index) ? Color.SteelBlue : Color.Gray);
                TDImageGroupTextItem Text = RowText(Row, Column.ItemTextIndex) == null ? null : Row.TextArray[Column.ItemTextIndex];
                if (Text != null) DrawText(G, Text.Text, new Rectangle(Rect.X + MyPad / 2, Rect.Y, Rect.Width - MyPad, Rect.Height), Text.Color, Text.Alignment == TDTextAlignment.CenterWithoutSpace ? StringAlignment.Center : StringAlignment.Near);
            }
        }

        private void PaintCellRow(Graphics G, GroupBox Box, int Index)
        {
            TDImageGroupItem Group = Box.Group;
            TDImageGroupRowItem Row = Group.ItemList[Index];
            Rectangle Inner = Rectangle.Inflate(RowRect(Box, Index), -2, -2), Image = ImageRect(Box, Index);
            bool Hover = IsHover(Box, HitType.Row, Index), List = Group.Type == TDImageGroupType.List;
            if (Row.Selected || Hover) G.FillRectangle(GetBrush(Row.Selected ? 0xFFCDE6FFu : 0xFFEAF3FCu), Inner);
            if (Row.Selected) G.DrawRectangle(Pens.CornflowerBlue, Inner);
            if (Row == MyPreviewRow)
            {
                PaintView(G, Image, false);
                DrawOverlayButton(G, CornerRect(Image, 2), Glyph.Close);
                DrawOverlayButton(G, CornerRect(Image, 3), Glyph.Enlarge);
            }
            else
            {
                // The thumbnail, or the icon while there is none.
                int ImageIndex = List ? Group.ListImageIndex : Group.ThumbnailImageIndex;
                TDImageGroupImageItem Item = ImageIndex >= 0 && ImageIndex < Row.ImageArray.Length ? Row.ImageArray[ImageIndex] : null;
                DrawItemImage(G, Item != null && Item.Image != null ? Item : Row.ImageArray[0], Image);
                if (Hover && Group.UsePreview) DrawOverlayButton(G, CornerRect(Image, 0), Glyph.Play);
                if (Hover && Group.UseOpen) DrawOverlayButton(G, CornerRect(Image, 1), Glyph.Open);
            }
            int First = List ? Group.ListTextIndex : Group.ThumbnailTextIndex;
            for (int i = First; i < First + (List ? Group.ListTextCount : 1); i++)
            {
                TDImageGroupTextItem Text = RowText(Row, i) == null ? null : Row.TextArray[i];
                if (Text != null && (MyEditRow != Row || MyEditTextIndex != i)) DrawText(G, Text.Text, TextRect(Box, Index, i), i == First ? Text.Color : 0xFF606060, List ? StringAlignment.Near : StringAlignment.Center);
            }
        }

        /// <summary>The picture area of the large player (Large) or of the preview.</summary>
        private void PaintView(Graphics G, Rectangle View, bool Large)
        {
            bool Dark = !Large || PlayerColorIndex(0) == 1;
            uint Fore = Dark ? 0xFFFFFFFF : 0xFF000000;
            G.FillRectangle(GetBrush(Large && !Dark ? 0xFFF0F0F0 : 0xFF101010), View);
            GraphicsState State = G.Save();
            G.IntersectClip(View);
            TDImageGroupPlayerItem Strip = PlayerItem;
            if (Large && PlayerUseThumbnail && Strip != null && Strip.Image != null) DrawBuffer(G, Strip.Image, FitRect(Strip.Image.Size, View, false), true);
            else if (MyPlayerImage != null) DrawBuffer(G, MyPlayerImage, new Rectangle(View.Location + (Size)PlayerImagePosition, MyPlayerImage.Size), PlayerImageMode != TDDrawMode.Copy);
            if (PlayerError)
            {
                int s = Math.Min(MyButtonSize * 2, Math.Min(View.Width, View.Height) / 2);
                Rectangle Sign = new Rectangle(View.X + (View.Width - s) / 2, View.Y + (View.Height - s) / 2, s, s);
                G.FillEllipse(Brushes.Firebrick, Sign);
                DrawGlyph(G, Glyph.Close, Sign, Color.White);
                if (Large) DrawText(G, PlayerTextError ?? MyPlayerTextTitle, new Rectangle(View.X, Sign.Bottom, View.Width, MyLineHeight * 2), Fore, StringAlignment.Center);
            }
            if (!Large && PlayerDuration > 0 && PlayerPosition >= 0) G.FillRectangle(GetBrush(0xFF3399FF), View.X, View.Bottom - 3, (int)(View.Width * Math.Min(1, (double)PlayerPosition / PlayerDuration)), 3);
            if (Large) DrawText(G, MyPlayerTextTitle, new Rectangle(View.X + MyPad, View.Y + MyPad, View.Width - MyPad * 2, MyLineHeight), Fore, StringAlignment.Near);
            string[] Lines = PlayerAudioTextArray;
            bool Audio = PlayerMode == TDImageGroupPlayerMode.Audio || PlayerMode == TDImageGroupPlayerMode.PictureAudio;
            for (int i = 0; Large && Audio && Lines != null && i < Lines.Length; i++)
            {
                DrawText(G, Lines[i], new Rectangle(View.X + MyPad, View.Bottom - MyPad - (Lines.Length - i) * MyLineHeight, View.Width - MyPad * 2, MyLineHeight), Fore, StringAlignment.Near);
            }
            G.Restore(State);
        }

        private void PaintPlayer(Graphics G)
        {
            PaintView(G, PlayerViewRect(), true);
            if (MyPlayerHide) return;
            G.FillRectangle(GetBrush(0xFF2A2A2A), 0, ClientSize.Height - MyBarHeight, ClientSize.Width, MyBarHeight);
            Rectangle[] Rects = PlayerRects();
            for (int i = 0; i < (int)PlayerButton.Volume; i++)
            {
                Glyph Kind = i == (int)PlayerButton.Pause && PlayerState == TDImageGroupPlayerState.Playing ? Glyph.Pause : i == (int)PlayerButton.Mute && PlayerMute ? Glyph.Mute : (Glyph)i;
                bool Pressed = i == (int)PlayerButton.Repeat ? PlayerRepeat : i == (int)PlayerButton.Strip ? PlayerUseThumbnail : i == (int)PlayerButton.Resize && PlayerOrginalSize;
                DrawButton(G, Rects[i], Kind, Pressed, MyPlayerHover == i, PlayerButtonEnabled((PlayerButton)i), true);
            }
            Rectangle Volume = Rects[(int)PlayerButton.Volume], Seek = Rects[(int)PlayerButton.Seek];
            for (int i = 0; i < 5; i++)
            {
                int h = Volume.Height * (i + 2) / 8, w = Volume.Width / 5;
                G.FillRectangle(GetBrush(i < MyPlayerVolumeIndex && !PlayerMute ? 0xFFE0E0E0u : 0xFF606060u), Volume.X + i * w + 1, Volume.Bottom - h - 2, w - 2, h);
            }
            int Mid = Seek.Y + Seek.Height / 2;
            G.FillRectangle(GetBrush(0xFF606060), Seek.X, Mid - 2, Seek.Width, 4);
            if (!PlayerButtonEnabled(PlayerButton.Seek)) return;
            int Done = (int)(Seek.Width * Math.Min(1, (double)PlayerPosition / PlayerDuration));
            G.FillRectangle(GetBrush(0xFF3399FF), Seek.X, Mid - 2, Done, 4);
            G.FillEllipse(Brushes.White, Seek.X + Done - 5, Mid - 5, 10, 10);
            DrawText(G, TimeText(PlayerPosition) + " / " + TimeText(PlayerDuration), new Rectangle(Seek.Right + MyPad, Seek.Y, MyTimeWidth + MyPad, Seek.Height), 0xFFE0E0E0, StringAlignment.Near);
        }

        private static string TimeText(long Ticks)
        {
            TimeSpan Time = new TimeSpan(Ticks);
            return Time.TotalHours >= 1 ? Time.ToString(@"h\:mm\:ss") : Time.ToString(@"m\:ss");
        }
        #endregion
    }
}
