// Stand-in for TDImageGroupControl of the maker's TDDrawUser library (not available), written
// from its callers in src/: the file view. Groups of rows under a caption that expands and
// collapses, each shown as columns, a list or thumbnails, with a toolbar of buttons and sliders;
// selection (click, Ctrl, Shift, rubber band), in-place rename, drag of rows and drops; an inline
// preview on a row and a large player with a button bar; a side panel docked at the right.
// Everything is drawn with System.Drawing on the UI thread; the pixel buffers (TDDrawImage) are
// wrapped per draw call.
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
        /// <summary>A sortable header was clicked; the handler sorts RowList ascending and sets UserSort.</summary>
        public event SortHandler SortEvent;
        /// <summary>In-place rename: Begin (Value is a TDValueArgs to fill), Run (Value is the text; set Error to refuse), End.</summary>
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
        /// <summary>Mouse wheel over the picture; Zoom true = zoom out.</summary>
        public event PlayerZoomHandler PlayerZoomEvent;
        /// <summary>The picture dragged (pan), Location relative to the picture area.</summary>
        public event PlayerLocationHandler PlayerLocationEvent;
        public event DragHandler DragEnterEvent;
        public event DragHandler DragDropEvent;

        /// <summary>Where a shown group sits, in document coordinates (before scrolling).</summary>
        private class GroupBox
        {
            public TDImageGroupItem Group;
            public int Index;
            public Rectangle Caption;
            public Rectangle Tool;
            public Rectangle Header;
            public Rectangle Body;
            public Size Cell;
            public int PerLine;
            public int Bottom;
        }

        private enum HitType { None, Caption, ViewButton, ToolToggle, Tool, Header, HeaderEdge, Row, RowPreview, RowOpen, RowClick, PreviewClose, PreviewPlayer, PreviewView, PanelButton }

        private class Hit
        {
            public HitType Type;
            public GroupBox Box;
            public int Index = -1;
            public int TextIndex = -1;
        }

        private enum DragMode { None, Click, Band, Slider, ColumnSize, Seek, Pan, Volume }

        private enum Glyph { Play, Pause, Stop, Close, Previous, Next, SkipBackward, SkipForward, Repeat, Grid, Resize, Background, Speaker, Mute, Open, Enlarge, ArrowRight, ArrowDown, ArrowUp, Column, List, Tools, Size, Quality, Title }

        private enum PlayerButton { Close, Previous, SkipBackward, Pause, Stop, SkipForward, Next, Seek, Repeat, Strip, Resize, Background, Mute, Volume }

        private const long SkipTicks = 100000000;

        private readonly List<TDImageGroupItem> MyGroupList = new List<TDImageGroupItem>();
        private readonly List<TDImageGroupRowItem> MySelectList = new List<TDImageGroupRowItem>();
        private readonly List<GroupBox> MyBoxList = new List<GroupBox>();
        private readonly Dictionary<uint, SolidBrush> MyBrushes = new Dictionary<uint, SolidBrush>();
        private readonly StringFormat MyFormat = new StringFormat(StringFormatFlags.NoWrap);
        private readonly VScrollBar MyScrollBar = new VScrollBar();
        private readonly TextBox MyEditor = new TextBox();
        private readonly Timer MyEditTimer = new Timer();

        private readonly int MyPad, MyCaptionHeight, MyToolHeight, MyLineHeight, MyButtonSize, MyBarHeight;
        private int MyDocHeight;
        private int MyScroll;

        private TDDrawImage MyToolImageStrip;
        private bool[] MyStripEmpty;
        private TDPanelControl MyPanel;
        private bool MyPanelButton;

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
        private bool MyPlayerError;
        private string MyPlayerTextTitle;
        private PlayerButton? MyPlayerHover;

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
            ToolSliderPadding = TDGlobalSetting.ZoomPadding(2, 0, 6, 0);
            ToolSliderSize = TDGlobalSetting.ZoomInt32(24);
            PlayerVolume = 1;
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

            MyEditTimer.Interval = SystemInformation.DoubleClickTime;
            MyEditTimer.Tick += delegate
            {
                MyEditTimer.Stop();
                Hit Pending = MyEditPending;
                MyEditPending = null;
                int Row = Pending == null ? -1 : Pending.Box.Group.ItemList.IndexOf(MyEditPendingRow);
                if (Row >= 0 && FindBox(Pending.Box.Group) != null && MySelectList.Count == 1) BeginEdit(Pending.Box.Group, Row, Pending.TextIndex);
            };
        }

        #region Properties
        public Padding ToolSliderPadding { get; private set; }
        /// <summary>Width of the icon part of a slider.</summary>
        public int ToolSliderSize { get; private set; }
        /// <summary>Icons of the toolbar and of strip columns, cells of ToolImageStripRect's size.</summary>
        public TDDrawImage ToolImageStrip
        {
            get { return MyToolImageStrip; }
            set
            {
                MyToolImageStrip = value;
                MyStripEmpty = null;
            }
        }
        /// <summary>Location of an icon in a tool button, and the cell size of the strip.</summary>
        public Rectangle ToolImageStripRect { get; set; }
        /// <summary>Group captions show the selected count next to the row count.</summary>
        public bool ShowSelectCount { get; set; }
        /// <summary>Background colour 0xAARRGGBB (the thumbnail makers fill opaque pictures with it).</summary>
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
                Relayout();
                Invalidate();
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
        /// <summary>The selected rows in view order (rebuilt by UpdateSelectList).</summary>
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
                Relayout();
                Invalidate();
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

        /// <summary>Background of the frame strip, of pictures, of audio and of video: 0 light, 1 dark.</summary>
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

        /// <summary>Title of the file shown; a new title starts a new file (no frame, no error yet).</summary>
        public string PlayerTextTitle
        {
            get { return MyPlayerTextTitle; }
            set
            {
                MyPlayerTextTitle = value;
                PlayerImage = null;
                MyPlayerError = false;
                PlayerEnable = false;
                PlayerUseThumbnail = false;
            }
        }

        public bool PlayerEnable { get; set; }

        public bool PlayerError
        {
            get { return MyPlayerError; }
            set { MyPlayerError = value; }
        }

        public string[] PlayerAudioTextArray { get; set; }

        /// <summary>The frame strip of the row in the player or preview.</summary>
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
        public Size ControlSize
        {
            get { return PlayerViewRect().Size; }
        }
        #endregion

        #region Public methods
        /// <summary>Gives the side panel a close button above it.</summary>
        public void CreatePanelButton(TDButtonColor Color)
        {
            MyPanelButton = true;
        }

        /// <summary>Sizes a slider so that each value step is StepWidth pixels wide.</summary>
        public void UpdateToolSliderWidth(TDImageGroupToolItem ToolItem, int StepWidth)
        {
            ToolItem.Width = ToolSliderPadding.Horizontal + ToolSliderSize + (ToolItem.MaxValue - ToolItem.MinValue) * StepWidth + ToolItem.TextWidth;
        }

        public void UpdateColumnAutoSize(TDImageGroupItem GroupItem, int ColumnIndex)
        {
            AutoSizeColumn(GroupItem, GroupItem.ColumnToolArray[ColumnIndex]);
            UpdateList();
        }

        public void Remove(TDImageGroupItem GroupItem)
        {
            if (MyPreviewGroup == GroupItem) ClosePreview(true);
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

        /// <summary>Drops every group, the selection, the preview and the player (no events).</summary>
        public void ClearList()
        {
            EndEdit(false);
            MyGroupList.Clear();
            MySelectList.Clear();
            MyPreviewRow = null;
            MyPreviewGroup = null;
            MyPlayerRow = null;
            MyPlayerGroup = null;
            MyHover = null;
            MyAnchorRow = null;
            MyDrag = DragMode.None;
            MyPlayerShow = false;
            PlayerImage = null;
            MyScroll = 0;
            Relayout();
            Invalidate();
        }

        /// <summary>Adds the row to the group's ItemList (shown once the group is).</summary>
        public void AddRowItem(TDImageGroupItem GroupItem, TDImageGroupRowItem RowItem)
        {
            GroupItem.ItemList.Add(RowItem);
            Relayout();
        }

        public void RemoveRowItem(TDImageGroupItem GroupItem, TDImageGroupRowItem RowItem)
        {
            if (MyPreviewRow == RowItem) ClosePreview(true);
            if (MyEditRow == RowItem) EndEdit(false);
            GroupItem.ItemList.Remove(RowItem);
            MySelectList.Remove(RowItem);
            if (MyAnchorRow == RowItem) MyAnchorRow = null;
            Relayout();
        }

        public void UpdateTextItem(TDImageGroupRowItem RowItem, int TextIndex, string Text)
        {
            TDImageGroupTextItem TextItem = RowItem.TextArray[TextIndex];
            if (TextItem == null) RowItem.TextArray[TextIndex] = new TDImageGroupTextItem(false, Text);
            else TextItem.Text = Text;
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
            int Width = ClientSize.Width;
            if (PanelShown()) Width -= PanelSize.Width;
            if (MyScrollBar.Visible) Width -= MyScrollBar.Width;
            return Math.Max(0, Width);
        }

        private bool PanelShown()
        {
            return MyPanel != null && !MyPlayerShow;
        }

        private int PanelTop()
        {
            return MyPanelButton ? MyCaptionHeight : 0;
        }

        private static TDImageGroupToolItem[] GetToolArray(TDImageGroupItem Group)
        {
            TDImageGroupToolItem[] Tools = null;
            if (Group.Type == TDImageGroupType.List) Tools = Group.ListToolArray;
            if (Group.Type == TDImageGroupType.Thumbnail) Tools = Group.ThumbnailToolArray;
            return Tools != null && Tools.Length > 0 ? Tools : null;
        }

        private int ColumnRowHeight(TDImageGroupItem Group)
        {
            return Group.ColumnItemHeight > 0 ? Group.ColumnItemHeight : Font.Height + TDGlobalSetting.ZoomInt32(10);
        }

        private Size ListBoxSize(TDImageGroupItem Group)
        {
            if (Group.Type == TDImageGroupType.List && Group.ListImageWidth > 0) return new Size(Group.ListImageWidth, Group.ListImageHeight);
            return new Size(Math.Max(16, Group.ImageWidth), Math.Max(16, Group.ImageHeight));
        }

        private Size CellSize(TDImageGroupItem Group)
        {
            Size Box = ListBoxSize(Group);
            if (Group.Type == TDImageGroupType.List)
            {
                int TextHeight = Math.Max(1, Group.ListTextCount) * MyLineHeight;
                return new Size(Box.Width + MyPad * 3 + TDGlobalSetting.ZoomInt32(200), Math.Max(Box.Height, TextHeight) + MyPad * 2);
            }
            return new Size(Box.Width + MyPad * 2, Box.Height + MyPad * 2 + (Group.UseTitle ? MyLineHeight : 0));
        }

        /// <summary>Places every shown group (a group is shown while it has rows), the scroll bar, the panel and the editor.</summary>
        private void Relayout()
        {
            MyBoxList.Clear();
            int Width = GroupAreaWidth();
            int y = 0;
            for (int i = 0; i < MyGroupList.Count; i++)
            {
                TDImageGroupItem Group = MyGroupList[i];
                if (Group.ItemList == null || Group.ItemList.Count == 0) continue;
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
                    int Count = Group.ItemList.Count;
                    if (Group.Type == TDImageGroupType.Column)
                    {
                        int Height = ColumnRowHeight(Group);
                        Box.Cell = new Size(Width, Height);
                        Box.PerLine = 1;
                        if (Group.ColumnToolArray != null)
                        {
                            Box.Header = new Rectangle(0, y, Width, Height);
                            y += Height;
                            foreach (TDImageGroupColumnItem Column in Group.ColumnToolArray)
                            {
                                if (Column.Width <= 0) AutoSizeColumn(Group, Column);
                            }
                        }
                        Box.Body = new Rectangle(0, y, Width, Count * Height);
                    }
                    else
                    {
                        Box.Cell = CellSize(Group);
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
                MyPanel.SetBounds(ClientSize.Width - PanelSize.Width, PanelTop(), PanelSize.Width, PanelSize.Height);
            }
            PlaceEditor();
        }

        private void AutoSizeColumn(TDImageGroupItem Group, TDImageGroupColumnItem Column)
        {
            if (Column.ItemTextIndex < 0)
            {
                if (Column.Width <= 0) Column.Width = MyButtonSize;
                return;
            }
            int Width = TextRenderer.MeasureText(Column.Text ?? "", Font).Width;
            foreach (TDImageGroupRowItem Row in Group.ItemList)
            {
                TDImageGroupTextItem Text = Row.TextArray[Column.ItemTextIndex];
                if (Text != null && !string.IsNullOrEmpty(Text.Text)) Width = Math.Max(Width, TextRenderer.MeasureText(Text.Text, Font).Width);
            }
            Column.Width = Math.Min(TDGlobalSetting.ZoomInt32(400), Width + MyPad * 3);
        }

        private GroupBox FindBox(TDImageGroupItem Group)
        {
            foreach (GroupBox Box in MyBoxList)
            {
                if (Box.Group == Group) return Box;
            }
            return null;
        }

        private Rectangle RowRect(GroupBox Box, int Row)
        {
            return new Rectangle(Box.Body.X + Row % Box.PerLine * Box.Cell.Width, Box.Body.Y + Row / Box.PerLine * Box.Cell.Height, Box.Cell.Width, Box.Cell.Height);
        }

        private int RowAt(GroupBox Box, Point Doc)
        {
            if (!Box.Body.Contains(Doc)) return -1;
            int Row = (Doc.Y - Box.Body.Y) / Box.Cell.Height * Box.PerLine + (Doc.X - Box.Body.X) / Box.Cell.Width;
            return Row < Box.Group.ItemList.Count ? Row : -1;
        }

        private Rectangle[] ColumnRects(TDImageGroupItem Group, int Y, int Height)
        {
            Rectangle[] Rects = new Rectangle[Group.ColumnToolArray.Length];
            int x = 0;
            for (int i = 0; i < Rects.Length; i++)
            {
                Rects[i] = new Rectangle(x, Y, Group.ColumnToolArray[i].Width, Height);
                x += Rects[i].Width;
            }
            return Rects;
        }

        /// <summary>The picture box of a list or thumbnail cell.</summary>
        private Rectangle ImageBoxRect(GroupBox Box, Rectangle Cell)
        {
            Size Size = ListBoxSize(Box.Group);
            if (Box.Group.Type == TDImageGroupType.List) return new Rectangle(Cell.X + MyPad, Cell.Y + (Cell.Height - Size.Height) / 2, Size.Width, Size.Height);
            return new Rectangle(Cell.X + (Cell.Width - Size.Width) / 2, Cell.Y + MyPad, Size.Width, Size.Height);
        }

        /// <summary>Where a row text is shown (document coordinates); empty when it is not shown.</summary>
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
            Rectangle Image = ImageBoxRect(Box, Cell);
            if (Group.Type == TDImageGroupType.Thumbnail)
            {
                if (!Group.UseTitle || TextIndex != Group.ThumbnailTextIndex) return Rectangle.Empty;
                return new Rectangle(Cell.X + 2, Image.Bottom + MyPad / 2, Cell.Width - 4, MyLineHeight);
            }
            int Line = TextIndex - Group.ListTextIndex;
            if (Line < 0 || Line >= Group.ListTextCount) return Rectangle.Empty;
            int Top = Cell.Y + (Cell.Height - Group.ListTextCount * MyLineHeight) / 2;
            return new Rectangle(Image.Right + MyPad, Top + Line * MyLineHeight, Cell.Right - Image.Right - MyPad * 2, MyLineHeight);
        }

        /// <summary>Buttons in the corners of a picture box: 0 play, 1 open, 2 close, 3 enlarge.</summary>
        private Rectangle CornerRect(Rectangle Image, int Corner)
        {
            int s = Math.Min(MyButtonSize, Math.Min(Image.Width, Image.Height) / 2);
            int x = Corner == 0 || Corner == 3 ? Image.X + 2 : Image.Right - s - 2;
            int y = Corner < 2 ? Image.Bottom - s - 2 : Image.Y + 2;
            return new Rectangle(x, y, s, s);
        }

        private Rectangle[] CaptionButtons(GroupBox Box, out HitType[] Types)
        {
            TDImageGroupItem Group = Box.Group;
            List<Rectangle> Rects = new List<Rectangle>();
            List<HitType> TypeList = new List<HitType>();
            int x = Box.Caption.Right - MyPad;
            if (GetToolArray(Group) != null)
            {
                x -= MyButtonSize;
                Rects.Add(new Rectangle(x, Box.Caption.Y + (MyCaptionHeight - MyButtonSize) / 2, MyButtonSize, MyButtonSize));
                TypeList.Add(HitType.ToolToggle);
                x -= MyPad;
            }
            bool[] Use = { Group.UseColumn, Group.UseList, Group.UseThumbnail };
            if ((Use[0] ? 1 : 0) + (Use[1] ? 1 : 0) + (Use[2] ? 1 : 0) > 1)
            {
                for (int i = 2; i >= 0; i--)
                {
                    if (!Use[i]) continue;
                    x -= MyButtonSize;
                    Rects.Add(new Rectangle(x, Box.Caption.Y + (MyCaptionHeight - MyButtonSize) / 2, MyButtonSize, MyButtonSize));
                    TypeList.Add(HitType.ViewButton);
                }
            }
            Types = TypeList.ToArray();
            return Rects.ToArray();
        }

        /// <summary>The view type a caption button stands for (buttons run right to left).</summary>
        private static int ViewOfButton(TDImageGroupItem Group, int Button, int FirstView)
        {
            bool[] Use = { Group.UseColumn, Group.UseList, Group.UseThumbnail };
            int n = FirstView;
            for (int i = 2; i >= 0; i--)
            {
                if (!Use[i]) continue;
                if (n == Button) return i;
                n++;
            }
            return -1;
        }

        private Rectangle[] ToolRects(GroupBox Box)
        {
            TDImageGroupToolItem[] Tools = GetToolArray(Box.Group);
            Rectangle[] Rects = new Rectangle[Tools.Length];
            int x = MyPad;
            for (int i = 0; i < Tools.Length; i++)
            {
                int Width = Tools[i].Width > 0 ? Tools[i].Width : MyButtonSize;
                Rects[i] = new Rectangle(x, Box.Tool.Y + 2, Width, Box.Tool.Height - 4);
                x += Width + 2;
            }
            return Rects;
        }

        /// <summary>The track of a slider: from its icon to its value text.</summary>
        private Rectangle SliderTrack(Rectangle Rect, TDImageGroupToolItem Tool)
        {
            int x = Rect.X + ToolSliderPadding.Left + ToolSliderSize;
            return new Rectangle(x, Rect.Y, Math.Max(1, Rect.Right - ToolSliderPadding.Right - Tool.TextWidth - x), Rect.Height);
        }

        private Rectangle PlayerViewRect()
        {
            return new Rectangle(0, 0, ClientSize.Width, Math.Max(1, ClientSize.Height - (MyPlayerHide ? 0 : MyBarHeight)));
        }

        private List<KeyValuePair<PlayerButton, Rectangle>> PlayerButtons()
        {
            List<KeyValuePair<PlayerButton, Rectangle>> List = new List<KeyValuePair<PlayerButton, Rectangle>>();
            int y = ClientSize.Height - MyBarHeight + (MyBarHeight - MyButtonSize) / 2, x = MyPad, s = MyButtonSize;
            PlayerButton[] Left = { PlayerButton.Close, PlayerButton.Previous, PlayerButton.SkipBackward, PlayerButton.Pause, PlayerButton.Stop, PlayerButton.SkipForward, PlayerButton.Next };
            foreach (PlayerButton Button in Left)
            {
                List.Add(new KeyValuePair<PlayerButton, Rectangle>(Button, new Rectangle(x, y, s, s)));
                x += s + 2;
            }
            int Right = ClientSize.Width - MyPad - s * 2;
            List.Add(new KeyValuePair<PlayerButton, Rectangle>(PlayerButton.Volume, new Rectangle(Right, y, s * 2, s)));
            PlayerButton[] RightButtons = { PlayerButton.Mute, PlayerButton.Background, PlayerButton.Resize, PlayerButton.Strip, PlayerButton.Repeat };
            foreach (PlayerButton Button in RightButtons)
            {
                Right -= s + 2;
                List.Add(new KeyValuePair<PlayerButton, Rectangle>(Button, new Rectangle(Right, y, s, s)));
            }
            int TimeWidth = TextRenderer.MeasureText("00:00:00 / 00:00:00", Font).Width;
            List.Add(new KeyValuePair<PlayerButton, Rectangle>(PlayerButton.Seek, new Rectangle(x + MyPad, y, Math.Max(1, Right - TimeWidth - x - MyPad * 3), s)));
            return List;
        }
        #endregion

        #region Hit test
        private Hit HitTest(Point Client)
        {
            Hit Result = new Hit();
            if (MyPlayerShow) return Result;
            if (Client.X >= GroupAreaWidth())
            {
                if (PanelShown() && MyPanelButton && PanelCloseRect().Contains(Client)) Result.Type = HitType.PanelButton;
                return Result;
            }
            Point Doc = new Point(Client.X, Client.Y + MyScroll);
            foreach (GroupBox Box in MyBoxList)
            {
                if (Doc.Y < Box.Caption.Top || Doc.Y >= Box.Bottom) continue;
                Result.Box = Box;
                TDImageGroupItem Group = Box.Group;
                if (Box.Caption.Contains(Doc))
                {
                    HitType[] Types;
                    Rectangle[] Rects = CaptionButtons(Box, out Types);
                    Result.Type = HitType.Caption;
                    for (int i = 0; i < Rects.Length; i++)
                    {
                        if (!Rects[i].Contains(Doc)) continue;
                        Result.Type = Types[i];
                        Result.Index = Types[i] == HitType.ViewButton ? ViewOfButton(Group, i, Types[0] == HitType.ToolToggle ? 1 : 0) : i;
                    }
                    return Result;
                }
                if (Box.Tool.Contains(Doc))
                {
                    Rectangle[] Rects = ToolRects(Box);
                    for (int i = 0; i < Rects.Length; i++)
                    {
                        if (Rects[i].Contains(Doc))
                        {
                            Result.Type = HitType.Tool;
                            Result.Index = i;
                        }
                    }
                    return Result;
                }
                if (Box.Header.Contains(Doc))
                {
                    Rectangle[] Rects = ColumnRects(Group, Box.Header.Y, Box.Header.Height);
                    for (int i = 0; i < Rects.Length; i++)
                    {
                        if (Group.ColumnToolArray[i].Sizeable && Math.Abs(Doc.X - Rects[i].Right) <= TDGlobalSetting.ZoomInt32(3))
                        {
                            Result.Type = HitType.HeaderEdge;
                            Result.Index = i;
                            return Result;
                        }
                        if (Rects[i].Contains(Doc))
                        {
                            Result.Type = HitType.Header;
                            Result.Index = i;
                        }
                    }
                    return Result;
                }
                int Row = RowAt(Box, Doc);
                if (Row < 0) return Result;
                Result.Type = HitType.Row;
                Result.Index = Row;
                TDImageGroupRowItem RowItem = Group.ItemList[Row];
                Rectangle Cell = RowRect(Box, Row);
                if (Group.Type == TDImageGroupType.Column)
                {
                    if (Group.ColumnToolArray == null) return Result;
                    Rectangle[] Rects = ColumnRects(Group, Cell.Y, Cell.Height);
                    for (int i = 0; i < Rects.Length; i++)
                    {
                        if (!Rects[i].Contains(Doc)) continue;
                        if (Group.ColumnToolArray[i].Clickable) Result.Type = HitType.RowClick;
                        Result.TextIndex = Group.ColumnToolArray[i].ItemTextIndex;
                    }
                    return Result;
                }
                Rectangle Image = ImageBoxRect(Box, Cell);
                if (RowItem == MyPreviewRow)
                {
                    if (CornerRect(Image, 2).Contains(Doc)) Result.Type = HitType.PreviewClose;
                    else if (CornerRect(Image, 3).Contains(Doc)) Result.Type = HitType.PreviewPlayer;
                    else if (Image.Contains(Doc)) Result.Type = HitType.PreviewView;
                    return Result;
                }
                if (Group.UsePreview && CornerRect(Image, 0).Contains(Doc)) Result.Type = HitType.RowPreview;
                else if (Group.UseOpen && CornerRect(Image, 1).Contains(Doc)) Result.Type = HitType.RowOpen;
                int First = Group.Type == TDImageGroupType.List ? Group.ListTextIndex : Group.ThumbnailTextIndex;
                int Count = Group.Type == TDImageGroupType.List ? Group.ListTextCount : 1;
                for (int i = First; i < First + Count; i++)
                {
                    if (TextRect(Box, Row, i).Contains(Doc)) Result.TextIndex = i;
                }
                return Result;
            }
            return Result;
        }

        private Rectangle PanelCloseRect()
        {
            int s = MyCaptionHeight - 4;
            return new Rectangle(ClientSize.Width - s - 2, 2, s, s);
        }

        private static bool SameHit(Hit A, Hit B)
        {
            if (A == null || B == null) return A == B;
            return A.Type == B.Type && (A.Box == null ? null : A.Box.Group) == (B.Box == null ? null : B.Box.Group) && A.Index == B.Index && A.TextIndex == B.TextIndex;
        }

        private bool IsHoverRow(GroupBox Box, int Row)
        {
            return MyHover != null && MyHover.Box != null && MyHover.Box.Group == Box.Group && MyHover.Index == Row && MyHover.Type >= HitType.Row;
        }
        #endregion

        #region Mouse and keys
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            MyEditTimer.Stop();
            MyEditPending = null;
            MyDrag = DragMode.None;
            MyDownPoint = e.Location;
            if (e.Button != MouseButtons.Left) return;
            if (MyPlayerShow)
            {
                PlayerMouseDown(e.Location);
                return;
            }
            Hit H = HitTest(e.Location);
            MyDownHit = H;
            TDImageGroupItem Group = H.Box == null ? null : H.Box.Group;
            switch (H.Type)
            {
                case HitType.Caption:
                    Group.Expanded = !Group.Expanded;
                    if (!Group.Expanded && MyPreviewGroup == Group) ClosePreview(true);
                    UpdateList();
                    break;
                case HitType.ViewButton:
                    if (MyPreviewGroup == Group) ClosePreview(true);
                    Group.Type = (TDImageGroupType)H.Index;
                    UpdateList();
                    break;
                case HitType.ToolToggle:
                    Group.ExpandedTool = !Group.ExpandedTool;
                    UpdateList();
                    break;
                case HitType.Tool:
                    ToolDown(H);
                    break;
                case HitType.HeaderEdge:
                    MyDrag = DragMode.ColumnSize;
                    MyDragValue = Group.ColumnToolArray[H.Index].Width;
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
                    ClosePreview(true);
                    break;
                case HitType.PreviewPlayer:
                    OpenPlayer(true, Group, MyPreviewRow);
                    break;
                case HitType.PreviewView:
                    MyDrag = DragMode.Pan;
                    if (PlayerLocationEvent != null) PlayerLocationEvent(TDImageGroupAction.Begin, ViewPoint(e.Location));
                    break;
                case HitType.PanelButton:
                    Panel = null;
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
                    if (MultiSelectEvent != null) MultiSelectEvent(TDImageGroupAction.Begin, MySelectList.Count);
                    SelectBand();
                    break;
            }
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (MyPlayerShow && MyDrag == DragMode.None)
            {
                PlayerButton? Over = null;
                foreach (KeyValuePair<PlayerButton, Rectangle> Pair in PlayerButtons())
                {
                    if (!MyPlayerHide && Pair.Value.Contains(e.Location)) Over = Pair.Key;
                }
                if (Over != MyPlayerHover)
                {
                    MyPlayerHover = Over;
                    Invalidate();
                }
                return;
            }
            switch (MyDrag)
            {
                case DragMode.None:
                    Hit H = HitTest(e.Location);
                    if (!SameHit(H, MyHover))
                    {
                        MyHover = H;
                        UpdateTip(H);
                        Cursor = H.Type == HitType.HeaderEdge ? Cursors.VSplit : Cursors.Default;
                        Invalidate();
                    }
                    break;
                case DragMode.Slider:
                    SetSlider(e.X, TDImageGroupAction.Run);
                    break;
                case DragMode.ColumnSize:
                    MyDownHit.Box.Group.ColumnToolArray[MyDownHit.Index].Width = Math.Max(MyButtonSize, MyDragValue + e.X - MyDownPoint.X);
                    UpdateList();
                    break;
                case DragMode.Band:
                    if (e.Y < 0) ScrollBy(-MyLineHeight);
                    if (e.Y > ClientSize.Height) ScrollBy(MyLineHeight);
                    Point Doc = new Point(e.X, e.Y + MyScroll);
                    MyBand = Rectangle.FromLTRB(Math.Min(Doc.X, MyBandStart.X), Math.Min(Doc.Y, MyBandStart.Y), Math.Max(Doc.X, MyBandStart.X), Math.Max(Doc.Y, MyBandStart.Y));
                    SelectBand();
                    if (MultiSelectEvent != null) MultiSelectEvent(TDImageGroupAction.Run, MySelectList.Count);
                    Invalidate();
                    break;
                case DragMode.Pan:
                    if (PlayerLocationEvent != null) PlayerLocationEvent(TDImageGroupAction.Run, ViewPoint(e.Location));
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
            Hit Down = MyDownHit;
            switch (Mode)
            {
                case DragMode.Slider:
                    SetSlider(e.X, TDImageGroupAction.End);
                    break;
                case DragMode.Band:
                    MyBandBase = null;
                    if (MultiSelectEvent != null) MultiSelectEvent(TDImageGroupAction.End, MySelectList.Count);
                    break;
                case DragMode.Pan:
                    if (PlayerLocationEvent != null) PlayerLocationEvent(TDImageGroupAction.End, ViewPoint(e.Location));
                    break;
                case DragMode.Seek:
                    SetSeek(e.X, TDImageGroupAction.End);
                    break;
                case DragMode.Volume:
                    SetVolume(e.X, TDImageGroupAction.End);
                    break;
                case DragMode.Click:
                    ClickUp(Down, HitTest(e.Location));
                    break;
            }
            Invalidate();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            MyEditTimer.Stop();
            MyEditPending = null;
            if (MyPlayerShow || e.Button != MouseButtons.Left) return;
            Hit H = HitTest(e.Location);
            if (H.Type != HitType.Row) return;
            RaiseItem(OpenItemEvent, true, H);
            RaiseItem(OpenItemEvent, false, H);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Hit H = MyPlayerShow ? null : HitTest(e.Location);
            if (MyPlayerShow ? PlayerViewRect().Contains(e.Location) : H.Type == HitType.PreviewView)
            {
                if (PlayerZoomEvent != null) PlayerZoomEvent(e.Delta < 0, ViewPoint(e.Location));
                return;
            }
            if (!MyPlayerShow) ScrollBy(-e.Delta / 120 * MyLineHeight * 3);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            MyHover = null;
            MyPlayerHover = null;
            Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
            {
                if (MyPlayerShow) ClosePlayer();
                else ClosePreview(true);
                return;
            }
            if (MyPlayerShow || MySelectList.Count != 1) return;
            TDImageGroupRowItem Row = MySelectList[0];
            foreach (GroupBox Box in MyBoxList)
            {
                if (!Box.Group.ItemList.Contains(Row)) continue;
                if (e.KeyCode == Keys.Enter) OpenPlayer(false, Box.Group, Row);
                if (e.KeyCode == Keys.F2 && Box.Group.Expanded) BeginEdit(Box.Group, Box.Group.ItemList.IndexOf(Row), EditTextIndex(Box.Group));
                return;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Relayout();
            if (MyPlayerShow) RaisePlayerResize();
            Invalidate();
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
            if (Handler == null) return;
            Hit H = HitTest(PointToClient(new Point(e.X, e.Y)));
            bool IsRow = H.Box != null && H.Index >= 0 && H.Type >= HitType.Row;
            Handler(H.Box == null ? -1 : H.Box.Index, H.Box == null ? null : H.Box.Group, IsRow ? H.Index : -1, IsRow ? H.Box.Group.ItemList[H.Index] : null, e);
        }

        private void RaiseItem(ItemHandler Handler, bool Down, Hit H)
        {
            TDImageGroupRowItem Row = RowOf(H);
            if (Handler != null && Row != null) Handler(Down, H.Box.Index, H.Box.Group, H.Index, Row);
        }

        /// <summary>The row of a hit, or null when the list has changed under it.</summary>
        private static TDImageGroupRowItem RowOf(Hit H)
        {
            return H == null || H.Box == null || H.Index < 0 || H.Index >= H.Box.Group.ItemList.Count ? null : H.Box.Group.ItemList[H.Index];
        }

        private void ScrollBy(int Delta)
        {
            if (!MyScrollBar.Visible) return;
            MyScrollBar.Value = Math.Max(0, Math.Min(MyDocHeight - ClientSize.Height, MyScroll + Delta));
        }

        private void UpdateTip(Hit H)
        {
            string Tip = null;
            if (H.Type == HitType.Tool) Tip = GetToolArray(H.Box.Group)[H.Index].TipText;
            else if (H.Type >= HitType.Row && H.Index >= 0)
            {
                TDImageGroupTextItem[] Texts = H.Box.Group.ItemList[H.Index].TextArray;
                for (int i = 3; Texts != null && i < Texts.Length; i++)
                {
                    if (Texts[i] != null && !string.IsNullOrEmpty(Texts[i].Text)) Tip = Tip == null ? Texts[i].Text : Tip + "\n" + Texts[i].Text;
                }
            }
            if (Tip != TipText) TipText = Tip;
        }

        /// <summary>A point relative to the picture area of the player or preview.</summary>
        private Point ViewPoint(Point Client)
        {
            Rectangle View = PreviewViewRect();
            return new Point(Client.X - View.X, Client.Y - View.Y);
        }

        /// <summary>The picture area in client coordinates: the large player, or the preview box.</summary>
        private Rectangle PreviewViewRect()
        {
            if (MyPlayerShow || MyPreviewRow == null) return PlayerViewRect();
            GroupBox Box = FindBox(MyPreviewGroup);
            int Row = MyPreviewGroup.ItemList.IndexOf(MyPreviewRow);
            if (Box == null || Row < 0 || Box.PerLine == 0) return Rectangle.Empty;
            Rectangle Image = ImageBoxRect(Box, RowRect(Box, Row));
            Image.Offset(0, -MyScroll);
            return Image;
        }
        #endregion

        #region Selection, tools, sorting
        private void ClearSelection()
        {
            foreach (TDImageGroupRowItem Row in MySelectList) Row.Selected = false;
            MySelectList.Clear();
        }

        private void RowDown(Hit H)
        {
            TDImageGroupRowItem Row = H.Box.Group.ItemList[H.Index];
            Keys Modifiers = ModifierKeys;
            MyWasSingleSelected = Row.Selected && MySelectList.Count == 1 && Modifiers == Keys.None;
            if ((Modifiers & Keys.Shift) != 0 && MyAnchorRow != null)
            {
                if ((Modifiers & Keys.Control) == 0) ClearSelection();
                bool Inside = false;
                foreach (GroupBox Box in MyBoxList)
                {
                    if (!Box.Group.Expanded) continue;
                    foreach (TDImageGroupRowItem Item in Box.Group.ItemList)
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
                if (!Row.Selected)
                {
                    ClearSelection();
                    Row.Selected = true;
                    MySelectList.Add(Row);
                }
                MyAnchorRow = Row;
            }
            MyDrag = DragMode.Click;
            if (SingleSelectEvent != null) SingleSelectEvent(true, H.Box.Index, H.Box.Group, H.Index, Row, MySelectList.Count);
        }

        private void ClickUp(Hit Down, Hit Up)
        {
            TDImageGroupItem Group = Down.Box == null ? null : Down.Box.Group;
            switch (Down.Type)
            {
                case HitType.Tool:
                    TDImageGroupToolItem Tool = GetToolArray(Group)[Down.Index];
                    if (Tool.Action == TDImageGroupToolAction.Opend) Group.UsePreview = !Group.UsePreview;
                    if (Tool.Action == TDImageGroupToolAction.Closed) Group.UseOpen = !Group.UseOpen;
                    if (Tool.Action == TDImageGroupToolAction.Pressed) Group.UseTitle = !Group.UseTitle;
                    if (ToolButtonEvent != null) ToolButtonEvent(false, Down.Box.Index, Group, Down.Index, Tool);
                    UpdateList();
                    break;
                case HitType.Header:
                    if (SameHit(Down, Up) && Group.ColumnToolArray[Down.Index].Sortable) Sort(Down.Box, Down.Index);
                    break;
                case HitType.RowClick:
                case HitType.RowOpen:
                    RaiseItem(ClickItemEvent, false, Down);
                    break;
                case HitType.Row:
                    TDImageGroupRowItem Row = RowOf(Down);
                    if (Row == null) return;
                    if (ModifierKeys == Keys.None && MySelectList.Count > 1 && Row.Selected)
                    {
                        ClearSelection();
                        Row.Selected = true;
                        MySelectList.Add(Row);
                    }
                    if (SingleSelectEvent != null) SingleSelectEvent(false, Down.Box.Index, Group, Down.Index, Row, MySelectList.Count);
                    if (MyWasSingleSelected && Down.TextIndex >= 0 && SameHit(Down, Up))
                    {
                        MyEditPending = Down;
                        MyEditPendingRow = Row;
                        MyEditTimer.Start();
                    }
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
                    Row.Selected = MyBandBase.Contains(Row) || (Shown && RowRect(Box, i).IntersectsWith(MyBand));
                    if (Row.Selected) MySelectList.Add(Row);
                }
            }
        }

        /// <summary>Drags the selected rows: Begin, Run (the handler runs the blocking drag), End.</summary>
        private void DragRows()
        {
            MyDrag = DragMode.None;
            Hit Down = MyDownHit;
            TDImageGroupRowItem Row = RowOf(Down);
            if (Row == null || !Row.Selected || MoveEvent == null) return;
            List<TDImageGroupRowItem> Rows = new List<TDImageGroupRowItem>(MySelectList);
            MoveEvent(TDImageGroupAction.Begin, Down.Index, Rows);
            MoveEvent(TDImageGroupAction.Run, Down.Index, Rows);
            MoveEvent(TDImageGroupAction.End, Down.Index, Rows);
            Capture = false;
            UpdateMouseGroup();
        }

        private void Sort(GroupBox Box, int ColumnIndex)
        {
            TDImageGroupItem Group = Box.Group;
            TDImageGroupColumnItem Column = Group.ColumnToolArray[ColumnIndex];
            if (Group.ColumnToolSortIndex == ColumnIndex) Column.Unsort = !Column.Unsort;
            else
            {
                Group.ColumnToolSortIndex = ColumnIndex;
                Column.Unsort = false;
            }
            bool UserSort = false;
            if (SortEvent != null) SortEvent(ref UserSort, ColumnIndex, Group.ItemList);
            if (!UserSort)
            {
                int Index = Column.ItemTextIndex;
                Group.ItemList.Sort(delegate (TDImageGroupRowItem A, TDImageGroupRowItem B) { return string.Compare(RowText(A, Index), RowText(B, Index), StringComparison.CurrentCultureIgnoreCase); });
            }
            if (Column.Unsort) Group.ItemList.Reverse();
            UpdateList();
        }

        private static string RowText(TDImageGroupRowItem Row, int Index)
        {
            if (Row.TextArray == null || Index < 0 || Index >= Row.TextArray.Length || Row.TextArray[Index] == null) return null;
            return Row.TextArray[Index].Text;
        }

        private void ToolDown(Hit H)
        {
            TDImageGroupToolItem Tool = GetToolArray(H.Box.Group)[H.Index];
            if (!Tool.Enabled) return;
            if (Tool.Type == TDImageGroupToolType.ScrollBar)
            {
                if (ToolSliderEvent != null) ToolSliderEvent(TDImageGroupAction.Begin, H.Box.Index, H.Box.Group, H.Index, Tool);
                MyDrag = DragMode.Slider;
                SetSlider(MyDownPoint.X, TDImageGroupAction.Run);
                return;
            }
            MyDrag = DragMode.Click;
            if (ToolButtonEvent != null) ToolButtonEvent(true, H.Box.Index, H.Box.Group, H.Index, Tool);
        }

        /// <summary>Moves a slider to x; the size slider writes its value into the group's picture sizes first.</summary>
        private void SetSlider(int X, TDImageGroupAction Action)
        {
            Hit H = MyDownHit;
            TDImageGroupItem Group = H.Box.Group;
            TDImageGroupToolItem Tool = GetToolArray(Group)[H.Index];
            Rectangle Track = SliderTrack(ToolRects(H.Box)[H.Index], Tool);
            int Range = Math.Max(0, Tool.MaxValue - Tool.MinValue);
            int Value = Tool.MinValue + (int)Math.Round((double)(X - Track.X) * Range / Track.Width);
            Value = Math.Max(Tool.MinValue, Math.Min(Tool.MaxValue, Value));
            bool Changed = Value != Tool.Value;
            Tool.Value = Value;
            if (Tool.Action == TDImageGroupToolAction.ScrollBar)
            {
                Group.ImageWidth = Group.ImageHeight = Value;
                Group.ListImageWidth = Group.ListImageHeight = Value;
                Group.ThumbnailImageWidth = Group.ThumbnailImageHeight = Value;
            }
            else
            {
                Group.ThumbnailImageCountX = Group.ThumbnailImageCountY = Value;
            }
            if (Changed || Action == TDImageGroupAction.End)
            {
                if (ToolSliderEvent != null) ToolSliderEvent(Action, H.Box.Index, Group, H.Index, Tool);
                UpdateList();
            }
        }
        #endregion

        #region Rename
        private int EditTextIndex(TDImageGroupItem Group)
        {
            if (Group.Type == TDImageGroupType.List) return Group.ListTextIndex;
            if (Group.Type == TDImageGroupType.Thumbnail) return Group.UseTitle ? Group.ThumbnailTextIndex : -1;
            if (Group.ColumnToolArray == null) return -1;
            foreach (TDImageGroupColumnItem Column in Group.ColumnToolArray)
            {
                if (Column.ItemTextIndex >= 0) return Column.ItemTextIndex;
            }
            return -1;
        }

        private void BeginEdit(TDImageGroupItem Group, int RowIndex, int TextIndex)
        {
            EndEdit(true);
            TDImageGroupRowItem Row = Group.ItemList[RowIndex];
            TDImageGroupTextItem Text = RowText(Row, TextIndex) == null ? null : Row.TextArray[TextIndex];
            if (Text == null || !Text.Editable || EditItemEvent == null) return;
            TDValueArgs Args = new TDValueArgs();
            bool Error = false;
            EditItemEvent(TDImageGroupAction.Begin, Args, ref Error, MyGroupList.IndexOf(Group), Group, RowIndex, Row, TextIndex, Text);
            if (Error || Args.Text == null) return;
            MyEditArgs = Args;
            MyEditGroup = Group;
            MyEditRow = Row;
            MyEditTextIndex = TextIndex;
            MyEditError = false;
            MyEditor.Font = Font;
            MyEditor.MaxLength = Args.MaxLength > 0 ? Args.MaxLength : 32767;
            MyEditor.Text = Args.Text;
            MyEditor.BackColor = Color.White;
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
            Rect.Offset(0, -MyScroll);
            MyEditor.SetBounds(Rect.X, Rect.Y + (Rect.Height - MyEditor.Height) / 2, Math.Max(Rect.Width, TDGlobalSetting.ZoomInt32(80)), MyEditor.Height);
        }

        /// <summary>Ends the rename; a commit of a changed text without error raises End.</summary>
        private void EndEdit(bool Commit)
        {
            if (MyEditRow == null) return;
            TDImageGroupItem Group = MyEditGroup;
            TDImageGroupRowItem Row = MyEditRow;
            string Text = MyEditor.Text;
            Commit = Commit && !MyEditError && Text != MyEditArgs.Text;
            MyEditRow = null;
            MyEditGroup = null;
            MyEditor.Visible = false;
            if (!MyPlayerShow) Focus();
            if (!Commit || EditItemEvent == null) return;
            bool Error = false;
            EditItemEvent(TDImageGroupAction.End, Text, ref Error, MyGroupList.IndexOf(Group), Group, Group.ItemList.IndexOf(Row), Row, MyEditTextIndex, Row.TextArray[MyEditTextIndex]);
            Invalidate();
        }

        private void Editor_TextChanged(object Sender, EventArgs e)
        {
            if (MyEditRow == null) return;
            string Text = MyEditor.Text;
            bool Error = Text.Length == 0 && !MyEditArgs.AllowEmpty;
            if (MyEditArgs.ForbiddenChars != null && Text.IndexOfAny(MyEditArgs.ForbiddenChars.ToCharArray()) >= 0) Error = true;
            if (EditItemEvent != null) EditItemEvent(TDImageGroupAction.Run, Text, ref Error, MyGroupList.IndexOf(MyEditGroup), MyEditGroup, MyEditGroup.ItemList.IndexOf(MyEditRow), MyEditRow, MyEditTextIndex, MyEditRow.TextArray[MyEditTextIndex]);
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
            if (MyEditArgs != null && MyEditArgs.ForbiddenChars != null && MyEditArgs.ForbiddenChars.IndexOf(e.KeyChar) >= 0) e.Handled = true;
        }
        #endregion

        #region Preview and player
        private void OpenPreview(Hit H)
        {
            ClosePreview(true);
            TDImageGroupRowItem Row = H.Box.Group.ItemList[H.Index];
            MyPreviewGroup = H.Box.Group;
            MyPreviewRow = Row;
            PlayerTextTitle = null;
            if (PreviewEvent != null) PreviewEvent(false, H.Box.Index, H.Box.Group, H.Index, Row, ImageBoxRect(H.Box, RowRect(H.Box, H.Index)).Size);
            Invalidate();
        }

        private void ClosePreview(bool Raise)
        {
            if (MyPreviewRow == null) return;
            TDImageGroupItem Group = MyPreviewGroup;
            TDImageGroupRowItem Row = MyPreviewRow;
            MyPreviewRow = null;
            MyPreviewGroup = null;
            PlayerImage = null;
            if (Raise && PreviewEvent != null) PreviewEvent(true, MyGroupList.IndexOf(Group), Group, Group.ItemList.IndexOf(Row), Row, Size.Empty);
            Invalidate();
        }

        /// <summary>Opens the large player on a row; from the preview the running play goes on at the player's size.</summary>
        private void OpenPlayer(bool FromPreview, TDImageGroupItem Group, TDImageGroupRowItem Row)
        {
            EndEdit(false);
            if (FromPreview)
            {
                MyPreviewRow = null;
                MyPreviewGroup = null;
            }
            else
            {
                ClosePreview(true);
                PlayerTextTitle = null;
            }
            MyPlayerGroup = Group;
            MyPlayerRow = Row;
            MyHover = null;
            PlayerShow = true;
            if (PlayerEvent != null) PlayerEvent(FromPreview, false, MyGroupList.IndexOf(Group), Group, Group.ItemList.IndexOf(Row), Row);
            if (FromPreview) RaisePlayerResize();
            Invalidate();
        }

        private void ClosePlayer()
        {
            TDImageGroupItem Group = MyPlayerGroup;
            TDImageGroupRowItem Row = MyPlayerRow;
            MyPlayerRow = null;
            MyPlayerGroup = null;
            MyPlayerHover = null;
            PlayerUseThumbnail = false;
            PlayerShow = false;
            if (PlayerEvent != null && Group != null) PlayerEvent(false, true, MyGroupList.IndexOf(Group), Group, Group.ItemList.IndexOf(Row), Row);
            UpdateMouseGroup();
        }

        private void RaisePlayerResize()
        {
            if (PlayerResizeEvent == null || MyPlayerGroup == null) return;
            PlayerResizeEvent(MyGroupList.IndexOf(MyPlayerGroup), MyPlayerGroup, MyPlayerGroup.ItemList.IndexOf(MyPlayerRow), MyPlayerRow, ControlSize);
        }

        private void RaiseButton(TDImageGroupHoverType Type, object Value)
        {
            if (PlayerButtonEvent == null) return;
            PlayerButtonEvent(true, Type, Value);
            PlayerButtonEvent(false, Type, Value);
        }

        private TDImageGroupRowItem PlayerNeighbour(int Step)
        {
            if (MyPlayerGroup == null) return null;
            int Index = MyPlayerGroup.ItemList.IndexOf(MyPlayerRow) + Step;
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

        /// <summary>Which background index the current view uses.</summary>
        private int PlayerColorIndex(int Toggle)
        {
            if (PlayerUseThumbnail && PlayerItem != null) return PlayerFramesColorIndex ^= Toggle;
            switch (PlayerMode)
            {
                case TDImageGroupPlayerMode.Audio:
                case TDImageGroupPlayerMode.PictureAudio: return PlayerAudioColorIndex ^= Toggle;
                case TDImageGroupPlayerMode.Video: return PlayerVideoColorIndex ^= Toggle;
                default: return PlayerImageColorIndex ^= Toggle;
            }
        }

        private void PlayerMouseDown(Point P)
        {
            foreach (KeyValuePair<PlayerButton, Rectangle> Pair in PlayerButtons())
            {
                if (MyPlayerHide || !Pair.Value.Contains(P)) continue;
                if (PlayerButtonEnabled(Pair.Key)) PlayerButtonDown(Pair.Key, P.X);
                Invalidate();
                return;
            }
            Rectangle View = PlayerViewRect();
            if (!View.Contains(P)) return;
            TDImageGroupPlayerItem Strip = PlayerItem;
            if (PlayerUseThumbnail && Strip != null && Strip.Image != null)
            {
                Rectangle R = FitRect(Strip.Image.Size, View, false);
                if (!R.Contains(P)) return;
                int Cell = (P.Y - R.Y) * Strip.CountY / R.Height * Strip.CountX + (P.X - R.X) * Strip.CountX / R.Width;
                long Position = Strip.PositionArray[Math.Min(Cell, Strip.PositionArray.Length - 1)];
                PlayerUseThumbnail = false;
                if (PlayerPositionEvent != null)
                {
                    PlayerPositionEvent(TDImageGroupAction.Begin, Position);
                    PlayerPositionEvent(TDImageGroupAction.Run, Position);
                    PlayerPositionEvent(TDImageGroupAction.End, Position);
                }
                Invalidate();
                return;
            }
            MyDrag = DragMode.Pan;
            if (PlayerLocationEvent != null) PlayerLocationEvent(TDImageGroupAction.Begin, ViewPoint(P));
        }

        private void PlayerButtonDown(PlayerButton Button, int X)
        {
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
                    TDImageGroupPlayerState Value = PlayerState == TDImageGroupPlayerState.Playing ? TDImageGroupPlayerState.Playing : TDImageGroupPlayerState.Paused;
                    PlayerState = Value == TDImageGroupPlayerState.Playing ? TDImageGroupPlayerState.Paused : TDImageGroupPlayerState.Playing;
                    PlayerUseThumbnail = false;
                    RaiseButton(TDImageGroupHoverType.PlayerStatePause, Value);
                    break;
                case PlayerButton.Stop:
                    TDImageGroupPlayerState State = PlayerState;
                    PlayerState = TDImageGroupPlayerState.Stopped;
                    RaiseButton(TDImageGroupHoverType.PlayerStateClose, State);
                    break;
                case PlayerButton.Seek:
                    MyDrag = DragMode.Seek;
                    SetSeek(X, TDImageGroupAction.Begin);
                    break;
                case PlayerButton.Repeat:
                    PlayerRepeat = !PlayerRepeat;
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
            }
        }

        private Rectangle PlayerButtonRect(PlayerButton Button)
        {
            foreach (KeyValuePair<PlayerButton, Rectangle> Pair in PlayerButtons())
            {
                if (Pair.Key == Button) return Pair.Value;
            }
            return Rectangle.Empty;
        }

        private void SetSeek(int X, TDImageGroupAction Action)
        {
            Rectangle Track = PlayerButtonRect(PlayerButton.Seek);
            double Part = Math.Max(0, Math.Min(1, (double)(X - Track.X) / Track.Width));
            PlayerPosition = (long)(Part * PlayerDuration);
            if (PlayerPositionEvent != null) PlayerPositionEvent(Action, PlayerPosition);
            Invalidate();
        }

        private void SetVolume(int X, TDImageGroupAction Action)
        {
            Rectangle Track = PlayerButtonRect(PlayerButton.Volume);
            PlayerVolume = Math.Max(0, Math.Min(1, (double)(X - Track.X) / Track.Width));
            if (PlayerVolumeEvent != null) PlayerVolumeEvent(Action, PlayerVolume);
            Invalidate();
        }

        private static string TimeText(long Ticks)
        {
            TimeSpan Time = new TimeSpan(Math.Max(0, Ticks));
            return Time.TotalHours >= 1 ? Time.ToString(@"h\:mm\:ss") : Time.ToString(@"m\:ss");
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

        /// <summary>Draws a pixel buffer into Dest; without alpha the alpha bytes are ignored.</summary>
        private static void DrawBuffer(Graphics G, TDDrawImage Image, Rectangle Dest, bool Alpha)
        {
            if (Image == null || Image.Memory == IntPtr.Zero || Image.Width <= 0 || Image.Height <= 0 || Dest.Width <= 0 || Dest.Height <= 0) return;
            using (Bitmap Picture = new Bitmap(Image.Width, Image.Height, Image.Width * 4, Alpha ? PixelFormat.Format32bppArgb : PixelFormat.Format32bppRgb, Image.Memory))
            {
                G.DrawImage(Picture, Dest, 0, 0, Image.Width, Image.Height, GraphicsUnit.Pixel);
            }
        }

        /// <summary>Fits Size into Box keeping its aspect (not enlarged unless Grow), centred.</summary>
        private static Rectangle FitRect(Size Size, Rectangle Box, bool Grow)
        {
            float Scale = Math.Min((float)Box.Width / Math.Max(1, Size.Width), (float)Box.Height / Math.Max(1, Size.Height));
            if (!Grow) Scale = Math.Min(1, Scale);
            int w = Math.Max(1, (int)(Size.Width * Scale)), h = Math.Max(1, (int)(Size.Height * Scale));
            return new Rectangle(Box.X + (Box.Width - w) / 2, Box.Y + (Box.Height - h) / 2, w, h);
        }

        /// <summary>Draws a row picture in its box: its rectangle is scaled with the box it was made for.</summary>
        private static void DrawItemImage(Graphics G, TDImageGroupImageItem Item, Rectangle Box)
        {
            if (Item == null || Item.Image == null) return;
            Rectangle Rect;
            if (Item.HasRect)
            {
                Rectangle Made = FitRect(new Size(Item.Rect.X * 2 + Item.Rect.Width, Item.Rect.Y * 2 + Item.Rect.Height), Box, true);
                float Scale = (float)Made.Width / (Item.Rect.X * 2 + Item.Rect.Width);
                Rect = new Rectangle(Made.X + (int)(Item.Rect.X * Scale), Made.Y + (int)(Item.Rect.Y * Scale), Math.Max(1, (int)(Item.Rect.Width * Scale)), Math.Max(1, (int)(Item.Rect.Height * Scale)));
            }
            else Rect = FitRect(Item.Image.Size, Box, false);
            if (Item.UseShadow)
            {
                using (SolidBrush Shadow = new SolidBrush(Color.FromArgb(60, 0, 0, 0))) G.FillRectangle(Shadow, Rect.X + 2, Rect.Y + 2, Rect.Width, Rect.Height);
            }
            DrawBuffer(G, Item.Image, Rect, Item.Mode != TDDrawMode.Copy);
            if (Item.UseBorder) G.DrawRectangle(Pens.Silver, Rect.X, Rect.Y, Rect.Width - 1, Rect.Height - 1);
        }

        /// <summary>A strip icon, or false when the strip has none in that cell.</summary>
        private bool DrawStripIcon(Graphics G, int Index, Point Location)
        {
            Size Cell = ToolImageStripRect.Size;
            if (MyToolImageStrip == null || Index < 0 || Cell.Width <= 0 || (Index + 1) * Cell.Width > MyToolImageStrip.Width) return false;
            if (MyStripEmpty == null) MyStripEmpty = new bool[MyToolImageStrip.Width / Cell.Width];
            if (!MyStripEmpty[Index])
            {
                bool Empty = true;
                unsafe
                {
                    uint* Pixel = (uint*)MyToolImageStrip.Memory;
                    for (int y = 0; y < Math.Min(Cell.Height, MyToolImageStrip.Height) && Empty; y++)
                    {
                        for (int x = Index * Cell.Width; x < (Index + 1) * Cell.Width; x++)
                        {
                            if ((Pixel[y * MyToolImageStrip.Width + x] >> 24) != 0) Empty = false;
                        }
                    }
                }
                if (Empty)
                {
                    MyStripEmpty[Index] = true;
                    return false;
                }
                TDDrawControl.DrawImage(G, MyToolImageStrip, new Rectangle(Location, Cell), new Rectangle(Index * Cell.Width, 0, Cell.Width, Cell.Height));
                return true;
            }
            return false;
        }

        /// <summary>A simple vector symbol centred in Rect.</summary>
        private void DrawGlyph(Graphics G, Glyph Kind, Rectangle Rect, Color Color)
        {
            float s = Math.Min(Rect.Width, Rect.Height) * 0.5f, x = Rect.X + (Rect.Width - s) / 2, y = Rect.Y + (Rect.Height - s) / 2, m = y + s / 2;
            using (SolidBrush B = new SolidBrush(Color))
            using (Pen P = new Pen(Color, Math.Max(1.5f, s / 7)))
            {
                switch (Kind)
                {
                    case Glyph.Play:
                    case Glyph.ArrowRight:
                        G.FillPolygon(B, new[] { new PointF(x + s * 0.15f, y), new PointF(x + s, m), new PointF(x + s * 0.15f, y + s) });
                        break;
                    case Glyph.ArrowDown:
                        G.FillPolygon(B, new[] { new PointF(x, y + s * 0.2f), new PointF(x + s, y + s * 0.2f), new PointF(x + s / 2, y + s * 0.9f) });
                        break;
                    case Glyph.ArrowUp:
                        G.FillPolygon(B, new[] { new PointF(x, y + s * 0.8f), new PointF(x + s, y + s * 0.8f), new PointF(x + s / 2, y + s * 0.1f) });
                        break;
                    case Glyph.Pause:
                        G.FillRectangle(B, x + s * 0.1f, y, s * 0.3f, s);
                        G.FillRectangle(B, x + s * 0.6f, y, s * 0.3f, s);
                        break;
                    case Glyph.Stop:
                        G.FillRectangle(B, x + s * 0.1f, y + s * 0.1f, s * 0.8f, s * 0.8f);
                        break;
                    case Glyph.Close:
                    case Glyph.Mute:
                        float c = Kind == Glyph.Mute ? s * 0.5f : 0;
                        G.DrawLine(P, x + c, y + c, x + s, y + s);
                        G.DrawLine(P, x + s, y + c, x + c, y + s);
                        if (Kind == Glyph.Mute) DrawGlyph(G, Glyph.Speaker, new Rectangle(Rect.X - Rect.Width / 5, Rect.Y, Rect.Width, Rect.Height), Color);
                        break;
                    case Glyph.Previous:
                    case Glyph.SkipBackward:
                        G.FillPolygon(B, new[] { new PointF(x + s / 2, y), new PointF(x, m), new PointF(x + s / 2, y + s) });
                        if (Kind == Glyph.Previous) G.FillRectangle(B, x + s * 0.6f, y, s * 0.25f, s);
                        else G.FillPolygon(B, new[] { new PointF(x + s, y), new PointF(x + s / 2, m), new PointF(x + s, y + s) });
                        break;
                    case Glyph.Next:
                    case Glyph.SkipForward:
                        G.FillPolygon(B, new[] { new PointF(x + s / 2, y), new PointF(x + s, m), new PointF(x + s / 2, y + s) });
                        if (Kind == Glyph.Next) G.FillRectangle(B, x + s * 0.15f, y, s * 0.25f, s);
                        else G.FillPolygon(B, new[] { new PointF(x, y), new PointF(x + s / 2, m), new PointF(x, y + s) });
                        break;
                    case Glyph.Repeat:
                        G.DrawArc(P, x, y, s, s, 0, 280);
                        G.FillPolygon(B, new[] { new PointF(x + s * 0.7f, y - s * 0.15f), new PointF(x + s, y + s * 0.25f), new PointF(x + s * 0.55f, y + s * 0.3f) });
                        break;
                    case Glyph.Grid:
                        for (int i = 0; i < 4; i++) G.FillRectangle(B, x + (i % 2) * s * 0.55f, y + (i / 2) * s * 0.55f, s * 0.45f, s * 0.45f);
                        break;
                    case Glyph.Column:
                    case Glyph.Tools:
                        for (int i = 0; i < 3; i++)
                        {
                            float ly = y + s * (0.1f + 0.4f * i);
                            G.DrawLine(P, x, ly, x + s, ly);
                            if (Kind == Glyph.Tools) G.FillEllipse(B, x + s * (0.2f + 0.3f * ((i + 1) % 3)) - s * 0.12f, ly - s * 0.12f, s * 0.24f, s * 0.24f);
                        }
                        break;
                    case Glyph.List:
                        for (int i = 0; i < 2; i++)
                        {
                            G.FillRectangle(B, x, y + i * s * 0.55f, s * 0.4f, s * 0.45f);
                            G.DrawLine(P, x + s * 0.55f, y + i * s * 0.55f + s * 0.22f, x + s, y + i * s * 0.55f + s * 0.22f);
                        }
                        break;
                    case Glyph.Background:
                        G.DrawEllipse(P, x, y, s, s);
                        G.FillPie(B, x, y, s, s, 90, 180);
                        break;
                    case Glyph.Speaker:
                        G.FillPolygon(B, new[] { new PointF(x, y + s * 0.3f), new PointF(x + s * 0.3f, y + s * 0.3f), new PointF(x + s * 0.65f, y), new PointF(x + s * 0.65f, y + s), new PointF(x + s * 0.3f, y + s * 0.7f), new PointF(x, y + s * 0.7f) });
                        break;
                    case Glyph.Open:
                        G.DrawRectangle(P, x, y + s * 0.25f, s * 0.75f, s * 0.75f);
                        G.DrawLine(P, x + s * 0.4f, y + s * 0.6f, x + s, y);
                        G.FillPolygon(B, new[] { new PointF(x + s * 0.55f, y - s * 0.05f), new PointF(x + s * 1.05f, y - s * 0.05f), new PointF(x + s * 1.05f, y + s * 0.45f) });
                        break;
                    case Glyph.Enlarge:
                    case Glyph.Size:
                        G.DrawRectangle(P, x, y, s, s);
                        if (Kind == Glyph.Size) G.FillRectangle(B, x + s * 0.25f, y + s * 0.25f, s * 0.5f, s * 0.5f);
                        else G.DrawLine(P, x + s * 0.2f, y + s * 0.8f, x + s * 0.8f, y + s * 0.2f);
                        break;
                    case Glyph.Resize:
                    case Glyph.Quality:
                    case Glyph.Title:
                        using (Font Small = new Font(Font.FontFamily, Math.Max(6f, s * 0.7f), FontStyle.Bold, GraphicsUnit.Pixel))
                        {
                            StringFormat Format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                            G.DrawString(Kind == Glyph.Resize ? "1:1" : Kind == Glyph.Quality ? "HQ" : "T", Small, B, Rect, Format);
                        }
                        break;
                }
            }
        }

        /// <summary>A flat button: pressed state, hover, a glyph.</summary>
        private void DrawButton(Graphics G, Rectangle Rect, Glyph Kind, bool Pressed, bool Hover, bool Enabled, bool Dark)
        {
            if (Pressed) G.FillRectangle(GetBrush(Dark ? 0xFF505050u : 0xFFC8DCF0u), Rect);
            if (Hover && Enabled) G.DrawRectangle(Dark ? Pens.Gray : Pens.SteelBlue, Rect.X, Rect.Y, Rect.Width - 1, Rect.Height - 1);
            Color Color = !Enabled ? Color.Gray : Dark ? Color.White : Color.FromArgb(60, 60, 60);
            DrawGlyph(G, Kind, Rect, Color);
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
            if (PanelShown())
            {
                G.FillRectangle(GetBrush(0xFFF0F0F0), Width + (MyScrollBar.Visible ? MyScrollBar.Width : 0), 0, PanelSize.Width, ClientSize.Height);
                if (MyPanelButton) DrawButton(G, PanelCloseRect(), Glyph.Close, false, MyHover != null && MyHover.Type == HitType.PanelButton, true, false);
            }
        }

        private void PaintGroup(Graphics G, GroupBox Box)
        {
            TDImageGroupItem Group = Box.Group;
            Rectangle Caption = Box.Caption;
            G.FillRectangle(GetBrush(0xFFEEF2F7), Caption);
            G.DrawLine(Pens.LightSteelBlue, Caption.X, Caption.Bottom - 1, Caption.Right, Caption.Bottom - 1);
            Rectangle Arrow = new Rectangle(Caption.X + MyPad, Caption.Y, MyButtonSize / 2, Caption.Height);
            DrawGlyph(G, Group.Expanded ? Glyph.ArrowDown : Glyph.ArrowRight, Arrow, Color.DimGray);
            int Selected = 0;
            foreach (TDImageGroupRowItem Row in Group.ItemList)
            {
                if (Row.Selected) Selected++;
            }
            string Count = ShowSelectCount && Selected > 0 ? "  (" + Selected + " / " + Group.ItemList.Count + ")" : "  (" + Group.ItemList.Count + ")";
            HitType[] Types;
            Rectangle[] Buttons = CaptionButtons(Box, out Types);
            int TextRight = Buttons.Length > 0 ? Buttons[Buttons.Length - 1].X - MyPad : Caption.Right - MyPad;
            DrawText(G, Group.Text + Count, Rectangle.FromLTRB(Arrow.Right + MyPad, Caption.Y, TextRight, Caption.Bottom), 0xFF203040, StringAlignment.Near);
            int First = Types.Length > 0 && Types[0] == HitType.ToolToggle ? 1 : 0;
            for (int i = 0; i < Buttons.Length; i++)
            {
                bool Hover = MyHover != null && MyHover.Box != null && MyHover.Box.Group == Box.Group && MyHover.Type == Types[i] && (Types[i] == HitType.ToolToggle || MyHover.Index == ViewOfButton(Group, i, First));
                if (Types[i] == HitType.ToolToggle) DrawButton(G, Buttons[i], Glyph.Tools, Group.ExpandedTool, Hover, true, false);
                else
                {
                    int View = ViewOfButton(Group, i, First);
                    DrawButton(G, Buttons[i], View == 0 ? Glyph.Column : View == 1 ? Glyph.List : Glyph.Grid, (int)Group.Type == View, Hover, true, false);
                }
            }
            if (!Group.Expanded) return;
            if (!Box.Tool.IsEmpty) PaintTools(G, Box);
            if (!Box.Header.IsEmpty) PaintHeader(G, Box);
            int FirstRow = Math.Max(0, (MyScroll - Box.Body.Y) / Box.Cell.Height * Box.PerLine);
            int Last = Math.Min(Group.ItemList.Count - 1, ((MyScroll + ClientSize.Height - Box.Body.Y) / Box.Cell.Height + 1) * Box.PerLine);
            for (int i = FirstRow; i <= Last; i++)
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
                bool Hover = MyHover != null && MyHover.Box != null && MyHover.Box.Group == Box.Group && MyHover.Type == HitType.Tool && MyHover.Index == i;
                Rectangle Icon = new Rectangle(Rect.X + (Tool.Type == TDImageGroupToolType.ScrollBar ? ToolSliderPadding.Left : 0), Rect.Y, Tool.Type == TDImageGroupToolType.ScrollBar ? ToolSliderSize : Rect.Width, Rect.Height);
                bool Pressed = Tool.Action == TDImageGroupToolAction.Opend ? Group.UsePreview : Tool.Action == TDImageGroupToolAction.Closed ? Group.UseOpen : Tool.Action == TDImageGroupToolAction.Pressed ? Group.UseTitle : Tool.Type == TDImageGroupToolType.Button && Tool.ImageIndex == 3;
                Glyph Kind = Tool.Action == TDImageGroupToolAction.Opend ? Glyph.Play : Tool.Action == TDImageGroupToolAction.Closed ? Glyph.Open : Tool.Action == TDImageGroupToolAction.Pressed ? Glyph.Title : Tool.ImageIndex == 0 ? Glyph.Size : Tool.ImageIndex == 1 ? Glyph.Grid : Glyph.Quality;
                if (Pressed) G.FillRectangle(GetBrush(0xFFC8DCF0), Icon);
                if (Hover && Tool.Type == TDImageGroupToolType.Button) G.DrawRectangle(Pens.SteelBlue, Rect.X, Rect.Y, Rect.Width - 1, Rect.Height - 1);
                Point At = new Point(Icon.X + ToolImageStripRect.X, Icon.Y + ToolImageStripRect.Y);
                if (!DrawStripIcon(G, Tool.ImageIndex, At)) DrawGlyph(G, Kind, Icon, Tool.Enabled ? Color.FromArgb(60, 60, 60) : Color.Gray);
                if (Tool.Type != TDImageGroupToolType.ScrollBar) continue;
                Rectangle Track = SliderTrack(Rect, Tool);
                int Mid = Track.Y + Track.Height / 2;
                G.FillRectangle(GetBrush(0xFFB0B8C0), Track.X, Mid - 1, Track.Width, 3);
                int Range = Math.Max(1, Tool.MaxValue - Tool.MinValue);
                int Knob = Track.X + (Tool.Value - Tool.MinValue) * Track.Width / Range;
                G.FillRectangle(GetBrush(Hover || (MyDrag == DragMode.Slider && MyDownHit.Box == Box && MyDownHit.Index == i) ? 0xFF3070C0u : 0xFF5080B0u), Knob - 3, Mid - Track.Height / 4, 7, Track.Height / 2);
                DrawText(G, Tool.Value.ToString(), new Rectangle(Track.Right, Rect.Y, Rect.Right - Track.Right, Rect.Height), 0xFF404040, StringAlignment.Far);
            }
        }

        private void PaintHeader(Graphics G, GroupBox Box)
        {
            TDImageGroupItem Group = Box.Group;
            Rectangle[] Rects = ColumnRects(Group, Box.Header.Y, Box.Header.Height);
            G.FillRectangle(GetBrush(0xFFF5F5F5), Box.Header);
            G.DrawLine(Pens.Gainsboro, Box.Header.X, Box.Header.Bottom - 1, Box.Header.Right, Box.Header.Bottom - 1);
            for (int i = 0; i < Rects.Length; i++)
            {
                TDImageGroupColumnItem Column = Group.ColumnToolArray[i];
                Rectangle Rect = Rects[i];
                if (MyHover != null && MyHover.Box != null && MyHover.Box.Group == Box.Group && MyHover.Type == HitType.Header && MyHover.Index == i && Column.Sortable) G.FillRectangle(GetBrush(0xFFE4ECF4), Rect);
                int Arrow = Group.ColumnToolSortIndex == i && Column.Sortable ? MyButtonSize / 2 : 0;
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
            bool Hover = IsHoverRow(Box, Index);
            if (Row.Selected) G.FillRectangle(GetBrush(0xFFCDE6FF), Cell);
            else if (Hover) G.FillRectangle(GetBrush(0xFFEAF3FC), Cell);
            if (Group.ColumnToolArray == null) return;
            Rectangle[] Rects = ColumnRects(Group, Cell.Y, Cell.Height);
            for (int i = 0; i < Rects.Length; i++)
            {
                TDImageGroupColumnItem Column = Group.ColumnToolArray[i];
                Rectangle Rect = Rects[i];
                Point Location = Column.ItemImageLocation;
                Rectangle Image = new Rectangle(Rect.X + Location.X, Rect.Y + Location.Y, Rect.Width - Location.X * 2, Rect.Height - Location.Y * 2);
                if (Column.ItemImageIndex >= 0 && Row.ImageArray != null && Column.ItemImageIndex < Row.ImageArray.Length) DrawItemImage(G, Row.ImageArray[Column.ItemImageIndex], Image);
                if (Column.ItemImageStripIndex >= 0 && !DrawStripIcon(G, Column.ItemImageStripIndex, Image.Location))
                {
                    DrawGlyph(G, Glyph.Open, Image, Hover && MyHover.Type == HitType.RowClick ? Color.SteelBlue : Color.Gray);
                }
                TDImageGroupTextItem Text = RowText(Row, Column.ItemTextIndex) == null ? null : Row.TextArray[Column.ItemTextIndex];
                if (Text != null) DrawText(G, Text.Text, new Rectangle(Rect.X + MyPad / 2, Rect.Y, Rect.Width - MyPad, Rect.Height), Text.Color, Text.Alignment == TDTextAlignment.CenterWithoutSpace ? StringAlignment.Center : StringAlignment.Near);
            }
        }

        private void PaintCellRow(Graphics G, GroupBox Box, int Index)
        {
            TDImageGroupItem Group = Box.Group;
            TDImageGroupRowItem Row = Group.ItemList[Index];
            Rectangle Cell = RowRect(Box, Index);
            Rectangle Inner = Rectangle.Inflate(Cell, -2, -2);
            bool Hover = IsHoverRow(Box, Index);
            if (Row.Selected)
            {
                G.FillRectangle(GetBrush(0xFFCDE6FF), Inner);
                G.DrawRectangle(Pens.CornflowerBlue, Inner);
            }
            else if (Hover) G.FillRectangle(GetBrush(0xFFEAF3FC), Inner);
            Rectangle Image = ImageBoxRect(Box, Cell);
            if (Row == MyPreviewRow)
            {
                PaintView(G, Image, false);
                DrawOverlayButton(G, CornerRect(Image, 2), Glyph.Close);
                DrawOverlayButton(G, CornerRect(Image, 3), Glyph.Enlarge);
            }
            else
            {
                int ImageIndex = Group.Type == TDImageGroupType.List ? Group.ListImageIndex : Group.ThumbnailImageIndex;
                TDImageGroupImageItem[] Images = Row.ImageArray;
                TDImageGroupImageItem Item = Images != null && ImageIndex >= 0 && ImageIndex < Images.Length ? Images[ImageIndex] : null;
                if ((Item == null || Item.Image == null) && Images != null && Images.Length > 0) Item = Images[0];
                DrawItemImage(G, Item, Image);
                if (Hover && Group.UsePreview) DrawOverlayButton(G, CornerRect(Image, 0), Glyph.Play);
                if (Hover && Group.UseOpen) DrawOverlayButton(G, CornerRect(Image, 1), Glyph.Open);
            }
            int First = Group.Type == TDImageGroupType.List ? Group.ListTextIndex : Group.ThumbnailTextIndex;
            int Count = Group.Type == TDImageGroupType.List ? Group.ListTextCount : 1;
            for (int i = First; i < First + Count; i++)
            {
                TDImageGroupTextItem Text = RowText(Row, i) == null ? null : Row.TextArray[i];
                if (Text == null || (MyEditRow == Row && MyEditTextIndex == i)) continue;
                DrawText(G, Text.Text, TextRect(Box, Index, i), i == First ? Text.Color : 0xFF606060, Group.Type == TDImageGroupType.List ? StringAlignment.Near : StringAlignment.Center);
            }
        }

        private uint PlayerBackColor()
        {
            return PlayerColorIndex(0) == 1 ? 0xFF000000 : 0xFFF0F0F0;
        }

        /// <summary>The picture area of the large player (Large) or of the preview.</summary>
        private void PaintView(Graphics G, Rectangle View, bool Large)
        {
            bool Dark = PlayerBackColor() == 0xFF000000 || !Large;
            G.FillRectangle(GetBrush(Large ? PlayerBackColor() : 0xFF202020), View);
            GraphicsState State = G.Save();
            G.IntersectClip(View);
            TDImageGroupPlayerItem Strip = PlayerItem;
            if (Large && PlayerUseThumbnail && Strip != null && Strip.Image != null) DrawBuffer(G, Strip.Image, FitRect(Strip.Image.Size, View, false), true);
            else if (MyPlayerImage != null) DrawBuffer(G, MyPlayerImage, new Rectangle(View.X + PlayerImagePosition.X, View.Y + PlayerImagePosition.Y, MyPlayerImage.Width, MyPlayerImage.Height), PlayerImageMode != TDDrawMode.Copy);
            uint Fore = Dark ? 0xFFFFFFFF : 0xFF000000;
            if (MyPlayerError)
            {
                int s = Math.Min(MyButtonSize * 2, Math.Min(View.Width, View.Height) / 2);
                Rectangle Sign = new Rectangle(View.X + (View.Width - s) / 2, View.Y + (View.Height - s) / 2, s, s);
                G.FillEllipse(Brushes.Firebrick, Sign);
                DrawGlyph(G, Glyph.Close, Sign, Color.White);
                if (Large) DrawText(G, PlayerTextError ?? MyPlayerTextTitle, new Rectangle(View.X, Sign.Bottom, View.Width, MyLineHeight * 2), Fore, StringAlignment.Center);
            }
            if (Large)
            {
                DrawText(G, MyPlayerTextTitle, new Rectangle(View.X + MyPad, View.Y + MyPad, View.Width - MyPad * 2, MyLineHeight), Fore, StringAlignment.Near);
                string[] Lines = PlayerAudioTextArray;
                bool Audio = PlayerMode == TDImageGroupPlayerMode.Audio || PlayerMode == TDImageGroupPlayerMode.PictureAudio;
                for (int i = 0; Audio && Lines != null && i < Lines.Length; i++)
                {
                    DrawText(G, Lines[i], new Rectangle(View.X + MyPad, View.Bottom - MyPad - (Lines.Length - i) * MyLineHeight, View.Width - MyPad * 2, MyLineHeight), Fore, StringAlignment.Near);
                }
            }
            else if (PlayerDuration > 0 && PlayerPosition >= 0)
            {
                G.FillRectangle(GetBrush(0xFF3399FF), View.X, View.Bottom - 3, (int)(View.Width * Math.Min(1, (double)PlayerPosition / PlayerDuration)), 3);
            }
            G.Restore(State);
        }

        private void PaintPlayer(Graphics G)
        {
            PaintView(G, PlayerViewRect(), true);
            if (MyPlayerHide) return;
            Rectangle Bar = new Rectangle(0, ClientSize.Height - MyBarHeight, ClientSize.Width, MyBarHeight);
            G.FillRectangle(GetBrush(0xFF2A2A2A), Bar);
            foreach (KeyValuePair<PlayerButton, Rectangle> Pair in PlayerButtons())
            {
                Rectangle Rect = Pair.Value;
                bool Enabled = PlayerButtonEnabled(Pair.Key), Hover = MyPlayerHover == Pair.Key;
                switch (Pair.Key)
                {
                    case PlayerButton.Seek:
                        int Mid = Rect.Y + Rect.Height / 2;
                        G.FillRectangle(GetBrush(0xFF606060), Rect.X, Mid - 2, Rect.Width, 4);
                        if (Enabled)
                        {
                            int Done = (int)(Rect.Width * Math.Min(1, (double)PlayerPosition / PlayerDuration));
                            G.FillRectangle(GetBrush(0xFF3399FF), Rect.X, Mid - 2, Done, 4);
                            G.FillEllipse(Brushes.White, Rect.X + Done - 5, Mid - 5, 10, 10);
                        }
                        string Time = PlayerDuration > 0 ? TimeText(Math.Max(0, PlayerPosition)) + " / " + TimeText(PlayerDuration) : "";
                        DrawText(G, Time, new Rectangle(Rect.Right + MyPad, Rect.Y, PlayerButtonRect(PlayerButton.Repeat).X - Rect.Right - MyPad, Rect.Height), 0xFFE0E0E0, StringAlignment.Near);
                        break;
                    case PlayerButton.Volume:
                        for (int i = 0; i < 5; i++)
                        {
                            int h = Rect.Height * (i + 2) / 8, w = Rect.Width / 5;
                            G.FillRectangle(GetBrush(i < MyPlayerVolumeIndex && !PlayerMute ? 0xFFE0E0E0u : 0xFF606060u), Rect.X + i * w + 1, Rect.Bottom - h - 2, w - 2, h);
                        }
                        break;
                    default:
                        Glyph Kind = (Glyph)Enum.Parse(typeof(Glyph), Pair.Key == PlayerButton.Pause ? (PlayerState == TDImageGroupPlayerState.Playing ? "Pause" : "Play") : Pair.Key == PlayerButton.Strip ? "Grid" : Pair.Key == PlayerButton.Mute ? (PlayerMute ? "Mute" : "Speaker") : Pair.Key.ToString());
                        bool Pressed = Pair.Key == PlayerButton.Repeat ? PlayerRepeat : Pair.Key == PlayerButton.Strip ? PlayerUseThumbnail : Pair.Key == PlayerButton.Resize && PlayerOrginalSize;
                        DrawButton(G, Rect, Kind, Pressed, Hover, Enabled, true);
                        break;
                }
            }
        }
        #endregion
    }
}
