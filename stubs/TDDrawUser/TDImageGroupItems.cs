// Stand-in for the items of the file view of the maker's TDDrawUser library (not available),
// written from their callers in src/: a group of rows, a row, its texts and pictures, the frame
// strip of a player, a column of the column view and a toolbar tool of a group.
using System;
using System.Collections.Generic;
using System.Drawing;
using TDDraw;

namespace TDDrawUser
{
    /// <summary>A group of rows with a caption, shown as columns, a list or thumbnails.</summary>
    public class TDImageGroupItem
    {
        public TDImageGroupType Type { get; set; }
        public bool Expanded { get; set; }
        public bool ExpandedTool { get; set; }
        public bool UseColumn { get; set; }
        public bool UseList { get; set; }
        public bool UseThumbnail { get; set; }
        /// <summary>Rows show the play button that opens the preview.</summary>
        public bool UsePreview { get; set; }
        /// <summary>Rows show the open button.</summary>
        public bool UseOpen { get; set; }
        /// <summary>Thumbnails show their title line.</summary>
        public bool UseTitle { get; set; }
        public string Text { get; set; }
        public int ColumnToolSortIndex { get; set; }
        public int ColumnItemHeight { get; set; }
        public TDImageGroupColumnItem[] ColumnToolArray { get; set; }
        public int ListTextIndex { get; set; }
        public int ListTextCount { get; set; }
        public int ListImageIndex { get; set; }
        public int ListImageWidth { get; set; }
        public int ListImageHeight { get; set; }
        public TDImageGroupToolItem[] ListToolArray { get; set; }
        public int ThumbnailTextIndex { get; set; }
        public int ThumbnailImageIndex { get; set; }
        public int ThumbnailImageWidth { get; set; }
        public int ThumbnailImageHeight { get; set; }
        public int ThumbnailImageCountX { get; set; }
        public int ThumbnailImageCountY { get; set; }
        public TDImageGroupToolItem[] ThumbnailToolArray { get; set; }
        /// <summary>The picture box of a thumbnail.</summary>
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public List<TDImageGroupRowItem> ItemList { get; set; }
    }

    /// <summary>A row: its pictures ([0] icon, [1] thumbnail), its texts and its player strip.</summary>
    public class TDImageGroupRowItem
    {
        public TDImageGroupImageItem[] ImageArray { get; set; }
        public TDImageGroupTextItem[] TextArray { get; set; }
        public TDImageGroupPlayerItem PlayerItem { get; set; }
        public bool Selected { get; set; }
    }

    /// <summary>One text of a row; an editable one can be renamed in place.</summary>
    public class TDImageGroupTextItem
    {
        internal bool Editable;
        internal TDTextAlignment Alignment;

        public string Text { get; internal set; }
        public uint Color { get; set; }

        public TDImageGroupTextItem(bool Editable, string Text)
        {
            this.Editable = Editable;
            this.Text = Text;
            Color = 0xFF000000;
        }

        public TDImageGroupTextItem(bool Editable, string Text, uint Color) : this(Editable, Text)
        {
            this.Color = Color;
        }

        public TDImageGroupTextItem(bool Editable, string Text, TDTextAlignment Alignment) : this(Editable, Text)
        {
            this.Alignment = Alignment;
        }
    }

    /// <summary>A picture of a row. With a rectangle, the picture sits there in a box centred around it.</summary>
    public class TDImageGroupImageItem
    {
        internal bool HasRect;
        internal Rectangle Rect;

        public TDDrawImage Image { get; private set; }
        public TDDrawMode Mode { get; set; }
        public bool UseBorder { get; set; }
        public bool UseShadow { get; set; }

        public TDImageGroupImageItem(bool Thumbnail, TDDrawImage Image)
        {
            this.Image = Image;
            UseBorder = Thumbnail;
            UseShadow = Thumbnail;
        }

        public TDImageGroupImageItem(bool Thumbnail, TDDrawImage Image, Rectangle Rect) : this(Thumbnail, Image)
        {
            HasRect = true;
            this.Rect = Rect;
        }

        public TDImageGroupImageItem(bool Thumbnail, TDDrawMode Mode, TDDrawImage Image) : this(Thumbnail, Image)
        {
            this.Mode = Mode;
        }

        public TDImageGroupImageItem(bool Thumbnail, TDDrawMode Mode, TDDrawImage Image, Rectangle Rect) : this(Thumbnail, Image, Rect)
        {
            this.Mode = Mode;
        }

        public TDImageGroupImageItem(bool Thumbnail, TDDrawMode Mode, TDDrawImage Image, int X, int Y, int Width, int Height) : this(Thumbnail, Image, new Rectangle(X, Y, Width, Height))
        {
            this.Mode = Mode;
        }
    }

    /// <summary>The frame strip of a video: CountX x CountY cells, each with its seek time.</summary>
    public class TDImageGroupPlayerItem
    {
        internal int CountX;
        internal int CountY;

        public TDDrawImage Image { get; private set; }
        public long[] PositionArray { get; private set; }

        public TDImageGroupPlayerItem(TDDrawImage Image, int CountX, int CountY)
        {
            this.Image = Image;
            this.CountX = Math.Max(1, CountX);
            this.CountY = Math.Max(1, CountY);
            PositionArray = new long[this.CountX * this.CountY];
        }
    }

    /// <summary>A column of the column view: a row text, a row picture or a strip icon.</summary>
    public class TDImageGroupColumnItem
    {
        /// <summary>Row count the width was measured for; -1 once the user sized the column.</summary>
        internal int AutoCount;

        public bool Sizeable { get; set; }
        public bool Sortable { get; set; }
        public bool Selectable { get; set; }
        /// <summary>A click on the cell raises ClickItemEvent.</summary>
        public bool Clickable { get; set; }
        public string Text { get; set; }
        public int ItemTextIndex { get; set; }
        public int ItemImageIndex { get; set; }
        public int ItemImageStripIndex { get; set; }
        public Point ItemImageLocation { get; set; }
        public int Width { get; set; }
        public uint TextColor { get; set; }
        /// <summary>The column is sorted descending.</summary>
        public bool Unsort { get; set; }

        public TDImageGroupColumnItem()
        {
            ItemTextIndex = -1;
            ItemImageIndex = -1;
            ItemImageStripIndex = -1;
            TextColor = 0xFF000000;
        }
    }

    /// <summary>A toolbar button or slider of a group. The constructor form gives the type.</summary>
    public class TDImageGroupToolItem
    {
        internal int TextWidth;
        internal int Width;

        public TDImageGroupToolAction Action { get; private set; }
        public TDImageGroupToolType Type { get; private set; }
        public int ImageIndex { get; set; }
        public int Value { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public bool Enabled { get; set; }
        public string TipText { get; set; }

        /// <summary>A slider with an icon, a track and its value as text.</summary>
        public TDImageGroupToolItem(TDImageGroupToolAction Action, int ImageIndex, int TextWidth, int Value, int MinValue, int MaxValue, string TipText, int Width)
        {
            this.Action = Action;
            Type = TDImageGroupToolType.ScrollBar;
            this.ImageIndex = ImageIndex;
            this.TextWidth = TextWidth;
            this.Value = Value;
            this.MinValue = MinValue;
            this.MaxValue = MaxValue;
            this.TipText = TipText;
            this.Width = Width;
            Enabled = true;
        }

        /// <summary>A button showing an icon of the tool strip.</summary>
        public TDImageGroupToolItem(TDImageGroupToolAction Action, int ImageIndex, string TipText, int Width)
        {
            this.Action = Action;
            Type = TDImageGroupToolType.Button;
            this.ImageIndex = ImageIndex;
            this.TipText = TipText;
            this.Width = Width;
            Enabled = true;
        }

        /// <summary>A toggle of the group (Opend: preview button, Closed: open button, Pressed: title).</summary>
        public TDImageGroupToolItem(TDImageGroupToolAction Action, string TipText, int Width) : this(Action, -1, TipText, Width)
        {
        }
    }
}
