/*
 * Shows the files of one directory of a protected container as nine image groups in a
 * TDImageGroupControl, with a side panel of counts, sizes and a memory strip, plus preview and
 * player views. Open sorts the rows from an item dictionary into the groups by GroupID and queues
 * them in MyThumbnailList. RunThumbnailThreads hands queued rows to worker threads; each thread
 * result stores images and texts, may move a row out of group 8, then starts that thread on the
 * next queued row. Preview and player requests go to one player thread, whose update messages set
 * the player state. Install creates the threads, Load gives them the container, and Release tears
 * them down.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;
using IOSystem;
using TDDraw;
using TDDrawUser;
using TDMedia;

namespace TDFileProtected
{
    /// <summary>
    /// Holds the group view, the worker threads and the side panel as shared fields. Every handler
    /// below runs against this state, and the two kinds of thread report back only through their
    /// ResultEvent and UpdateEvent handlers.
    /// </summary>
    public class TDProtectedFileControl : TDDrawUser.TDPanelControl
    {
        // Definiert einen Delegaten
        public delegate void UpdateHandle();
        // Ereignis vom Typ des Delegaten
        public event UpdateHandle UpdateEvent;

        // Definiert einen Delegaten
        public delegate void OpenHandle(TDProtectedFileRow FileItem);
        // Ereignis vom Typ des Delegaten
        public event OpenHandle OpenEvent;

        // Definiert einen Delegaten
        public delegate void MoveHandle(List<TDDrawUser.TDImageGroupRowItem> ItemList);
        // Ereignis vom Typ des Delegaten
        public event MoveHandle MoveEvent;

        // Definiert einen Delegaten
        public delegate void DragDropHandle(bool Move, string DestPath, DragEventArgs Args);
        // Ereignis vom Typ des Delegaten
        public event DragDropHandle DragDropEvent;

        /// <summary>
        /// Side panel shown through MyImageGroup.Panel. UpdatePanel fills its labels and assigns
        /// it, and starting a preview or the player sets that property back to null.
        /// </summary>
        private TDPanelControl MyPanel;
        private TDLabelControl MyLabelSelectCount;
        private TDLabelControl MyLabelSelectSize;
        private TDLabelControl MyLabelNewCount;
        private TDLabelControl MyLabelNewSize;
        private TDLabelControl MyLabelCount;
        private TDLabelControl MyLabelSize;
        private TDLineControl MyLineA;
        private TDLineControl MyLineB;
        private TDLineControl MyLineC;
        /// <summary>
        /// Memory bar made in InstallPanel with five items in add order 0 to 4; only items 0, 1 and
        /// 4 are later rewritten through SetItem.
        /// </summary>
        private TDColorStripControl MyColorStripMemory;

        /// <summary>
        /// Gives each new row its extension icon in CreateFile and AddFile. It is made in Install
        /// and set to null in Release, so those two methods need an installed control.
        /// </summary>
        private TDDrawIconDictionary MyIconDictionary;

        private TDImageGroupControl MyImageGroup;
        /// <summary>
        /// Nine groups, where the array index equals the group ID. Every row's GroupID is used
        /// directly as an index into this array, so IDs must stay in the range 0 to 8.
        /// </summary>
        private TDProtectedFileGroup[] MyImageGroupArray;
        /// <summary>
        /// One worker per processor minus one, with at least one. The array length is fixed in the
        /// constructor, while the thread objects themselves are created by Install and cleared by
        /// Release.
        /// </summary>
        private TDProtectedThumbnailThread[] MyThumbnailThreadArray;
        private TDProtectedPlayerThread MyPlayerThread;

        /// <summary>
        /// Text table read by fixed indexes for group names, tool tips, panel captions and hints.
        /// </summary>
        private string[] MyLanguage;
        /// <summary>
        /// Maps a TDFileType value, cast to int, to the group ID its rows belong in. The thumbnail
        /// result handler uses it to move rows out of group 8 once their real type is known.
        /// </summary>
        private Byte[] MyGroupIDArray;
        /// <summary>
        /// Maps a TDFileType value, cast to int, to the player mode that is set before a preview or
        /// playback starts.
        /// </summary>
        private TDImageGroupPlayerMode[] MyGroupPlayerModeArray;
        private TDProtectedFileGroupFlags[] MyControlFlagsArray;

        /// <summary>
        /// The key is a lower-case extension without its dot, and the value gives the group ID and
        /// file type a new row gets in CreateFile and AddFile. Extensions not listed leave the row
        /// with the group and type that MakeRow gave it.
        /// </summary>
        private Dictionary<string, TDProtectedFileGroupType> MyExtensionDictionary;

        /// <summary>
        /// The dictionary passed to Open, keyed by lower-case file name. Renames and RemoveFile
        /// keep its keys in step with the rows, and Empty sets it to null.
        /// </summary>
        private Dictionary<string, ITDProtectedItem> MyItemDictionary;
        /// <summary>
        /// Queue of rows that are still waiting for a thumbnail thread or being worked on. Entries
        /// before MyThumbnailListIndex have been handed to a thread, and a row leaves the list when
        /// its result arrives.
        /// </summary>
        private List<TDProtectedFileRow> MyThumbnailList;
        /// <summary>
        /// Number of queued rows that were handed to threads and whose result has not been taken
        /// yet. Zero also means the threads were stopped, and both thread handlers drop their
        /// messages then.
        /// </summary>
        private Int32 MyThumbnailListIndex;
        /// <summary>
        /// Millisecond tick of the last throttled group redraw; the thread handlers redraw the
        /// groups at most once every 100 ms.
        /// </summary>
        private Int64 MyThumbnailTime;

        
        /// <summary>
        /// Set by OnClipboardChanged when the clipboard holds data this control can paste.
        /// </summary>
        private bool MyInsertEnabled;

        /// <summary>
        /// True only while the MoveEvent handler runs, so drag events raised during that call are
        /// ignored.
        /// </summary>
        private bool MyUseDragDrop;
        /// <summary>
        /// Set while an internal drag announced through DragDrop is running; DragEnter then offers
        /// Move, or None when MyDragDropStop is set.
        /// </summary>
        private bool MyUseDragDropFolder;
        private bool MyDragDropStop;

        /// <summary>
        /// Icon size of 20 by 20 scaled by the zoom. It also drives the width of the image columns
        /// and the size class of the icon dictionary.
        /// </summary>
        private Size MyFileIconSize;

        /// <summary>
        /// Path of the open directory, or null when nothing is open. Editing, drag and drop and the
        /// clipboard notification do nothing while it is null.
        /// </summary>
        private string MyDirectoryPath;

        /// <summary>
        /// Size handed to each thumbnail thread: 600 by 600, scaled by the zoom.
        /// </summary>
        private Size MyPlayerThumbnailSize;
        /// <summary>
        /// Draw mode remembered at PictureBegin and reapplied to every following PictureRun image.
        /// </summary>
        private TDDrawMode MyPlayerMode;

        /// <summary>
        /// Panel captions with leading spaces, appended to the numbers and sizes shown in the
        /// labels and the memory strip.
        /// </summary>
        private string MyPanelSelectText;
        private string MyPanelNewText;
        private string MyPanelCountText;
        private string MyPanelUseMemText;
        private string MyPanelFreeMemText;
        private string MyPanelCacheMemText;
        private string MyPanelSysMemText;
        private string MyPanelImageMemText;

        /// <summary>
        /// Byte counter bumped by UpdateGroupImages to mark which queued rows survive a requeue; it
        /// wraps from 255 back to 0.
        /// </summary>
        private Byte MyUpdateID;

        /// <summary>
        /// Container set by Load and cleared by Release; GetFileMemory returns null while it is
        /// null.
        /// </summary>
        private IOFileProtected MyProtected;

        /// <summary>
        /// Row height of the column views: the font height plus 10 zoomed pixels.
        /// </summary>
        private Int32 MyColumnItemHeight;
        /// <summary>
        /// Width of the icon and open columns: the icon width with 3 zoomed pixels on each side.
        /// </summary>
        private Int32 MyColumnImageWidth;
        /// <summary>
        /// Offset of the icon inside a column cell: 3 pixels in from the left and centred
        /// vertically.
        /// </summary>
        private Point MyItemImageLocation;

        /// <summary>
        /// Width of the text part of the size slider, wide enough for the largest zoomed size
        /// value.
        /// </summary>
        private Int32 MyToolSliderTextWidth;
        /// <summary>
        /// Width of the whole size slider, made up of padding, knob, a 200-pixel track and the text
        /// part.
        /// </summary>
        private Int32 MyToolSliderWidth;

        /// <summary>
        /// Settings module that LoadSetting and SaveSetting read and write the group and player
        /// values through.
        /// </summary>
        private TDSetting MySetting;

        #region ### Properties ###
        /// <summary>
        /// True while at least one queued row is with a thumbnail thread. StopThumbnailThreads and
        /// StopWaitThumbnailThreads reset it to false.
        /// </summary>
        public bool HasThumbnailIndex
        {
            get
            {
                if (MyThumbnailListIndex != 0) return true;
                return false;
            }
        }

        /// <summary>
        /// When true, clearing or moving rows drops their thumbnail and player item, and Open
        /// queues every row again. When false, rows keep their images, and Open only queues rows
        /// outside group 8 that have no thumbnail.
        /// </summary>
        public bool RemoveImages { get; set; }

        public bool InsertEnabled
        {
            get { return MyInsertEnabled; }
        }

        public bool ShowOpenMessage { get; set; }

        /// <summary>
        /// Passed as UseChanged to UpdatePanel when a preview or the player closes, so the side
        /// panel comes back only when this is true.
        /// </summary>
        public bool ShowPanel { get; set; }

        public bool ShowPlayer
        {
            get { return MyImageGroup.PlayerShow; }
        }

        /// <summary>
        /// Inverts the view's PlayerHide flag. While the button is hidden, ImageGroup_PlayerEvent
        /// sends Play at once.
        /// </summary>
        public bool ShowPlayerButton
        {
            get { return !MyImageGroup.PlayerHide; }
            set { MyImageGroup.PlayerHide = !value; }
        }

        public string DirectoryPath
        {
            get { return MyDirectoryPath; }
        }

        public string OpenPath { get; set; }

        public int ItemCount
        {
            get { return MyImageGroup.RowCount; }
        }

        public int SelectItemCount
        {
            get { return MyImageGroup.RowSelectCount; }
        }

        /// <summary>
        /// Selected rows of the view; every handler here casts them to TDProtectedFileRow.
        /// </summary>
        public List<TDDrawUser.TDImageGroupRowItem> RowSelectList
        {
            get { return MyImageGroup.RowSelectList; }
        }
        #endregion

        // Konstruktor
        public TDProtectedFileControl() : base()
        {
            // Media graphics start-up runs before any image, group or thread object of the control
            // is made.
            TDMediaGraphics.StartUp();

            // Defaults: thumbnails are dropped and rebuilt on reopen, and OpenPath starts at the
            // program folder.
            RemoveImages = true;
            ShowOpenMessage = true;
            OpenPath = Application.StartupPath;

            MyLanguage = TDProtectedLanguage.FileControlText;
            MySetting = TDSetting.GetModuleAlways("TDProtectedFileControl");

            MyFileIconSize = TDGlobalSetting.ZoomSize(20, 20);
            MyPlayerThumbnailSize = TDGlobalSetting.ZoomSize(600, 600);

            MyControlFlagsArray = TDProtectedFileGroup.MakeControlFlagsArray();

            // One processor is left out of the thumbnail pool. A machine with 8 processors gets 7
            // threads, and one with a single processor still gets 1.
            Int32 ThreadCount = Environment.ProcessorCount - 1;
            if (ThreadCount < 1) ThreadCount = 1;
            MyThumbnailThreadArray = new TDProtectedThumbnailThread[ThreadCount];
  
            MyThumbnailList = new List<TDProtectedFileRow>();

            // The group control must exist before the column and slider metrics below, because
            // they read its font and tool padding.
            InstallGroup();

            // Group Column
            MyColumnItemHeight = MyImageGroup.Font.Height + TDGlobalSetting.ZoomInt32(10);
            // At zoom 1, a 20-pixel icon gives a 26-pixel column, and the icon's y offset is half
            // of what the row height leaves over.
            MyColumnImageWidth = MyFileIconSize.Width + (TDGlobalSetting.ZoomInt32(3) * 2);
            MyItemImageLocation = new Point(TDGlobalSetting.ZoomInt32(3), (MyColumnItemHeight - MyFileIconSize.Height) / 2);

            // Group Tool Slider Size Value
            MyToolSliderTextWidth = MyImageGroup.ToolSliderPadding.Right + GetTextWidth(MyImageGroup.Font, TDGlobalSetting.ZoomInt32(600).ToString());
            // The slider width adds its horizontal padding, the knob size, a 200-pixel zoomed
            // track and the text width that was measured on the zoomed value 600.
            MyToolSliderWidth = MyImageGroup.ToolSliderPadding.Horizontal + MyImageGroup.ToolSliderSize + TDGlobalSetting.ZoomInt32(200) + MyToolSliderTextWidth;

            // The order matters. The groups need the language table and the metrics above, the
            // panel sets PanelSize on the group control, and Install comes last to create the icon
            // dictionary and threads, which start idle.
            InstallGroupArray();
            InstallGroupIDArray();
            InstallGroupPlayerModeArray();
            InstallExtensionDictionary();
            InstallPanel();
            Install();
        }

       // Install Dictionary
        private void InstallExtensionDictionary()
        {
            // Each value holds a group ID into MyImageGroupArray and a file type. gif and tda
            // share group 2 but differ in type, and executables and libraries get groups 6 and 7.
            MyExtensionDictionary = new Dictionary<string, TDProtectedFileGroupType>();
            MyExtensionDictionary["exe"] = new TDProtectedFileGroupType(6, TDFileType.Carcass);
            MyExtensionDictionary["dll"] = new TDProtectedFileGroupType(7, TDFileType.Carcass);
            MyExtensionDictionary["bmp"] = new TDProtectedFileGroupType(0, TDFileType.Bitmap);
            MyExtensionDictionary["jpg"] = new TDProtectedFileGroupType(0, TDFileType.Bitmap);
            MyExtensionDictionary["jpeg"] = new TDProtectedFileGroupType(0, TDFileType.Bitmap);
            MyExtensionDictionary["png"] = new TDProtectedFileGroupType(0, TDFileType.Bitmap);
            MyExtensionDictionary["tif"] = new TDProtectedFileGroupType(0, TDFileType.Bitmap);
            MyExtensionDictionary["emf"] = new TDProtectedFileGroupType(0, TDFileType.Bitmap);
            MyExtensionDictionary["wmf"] = new TDProtectedFileGroupType(0, TDFileType.Bitmap);
            MyExtensionDictionary["tdp"] = new TDProtectedFileGroupType(0, TDFileType.Bitmap);
            MyExtensionDictionary["gif"] = new TDProtectedFileGroupType(2, TDFileType.Animate16);
            MyExtensionDictionary["tda"] = new TDProtectedFileGroupType(2, TDFileType.Animate);
            MyExtensionDictionary["wav"] = new TDProtectedFileGroupType(3, TDFileType.Audio);
            MyExtensionDictionary["mp3"] = new TDProtectedFileGroupType(3, TDFileType.Audio);
            MyExtensionDictionary["wma"] = new TDProtectedFileGroupType(3, TDFileType.Audio);
            MyExtensionDictionary["avi"] = new TDProtectedFileGroupType(4, TDFileType.Video);
            MyExtensionDictionary["wmv"] = new TDProtectedFileGroupType(4, TDFileType.Video);
            MyExtensionDictionary["mp4"] = new TDProtectedFileGroupType(4, TDFileType.Video);
            MyExtensionDictionary["mpeg"] = new TDProtectedFileGroupType(4, TDFileType.Video);
            MyExtensionDictionary["mpg"] = new TDProtectedFileGroupType(4, TDFileType.Video);
            MyExtensionDictionary["ani"] = new TDProtectedFileGroupType(1, TDFileType.Cursor);
            MyExtensionDictionary["ico"] = new TDProtectedFileGroupType(1, TDFileType.Cursor);
            MyExtensionDictionary["cur"] = new TDProtectedFileGroupType(1, TDFileType.Cursor);
            MyExtensionDictionary["doc"] = new TDProtectedFileGroupType(5, TDFileType.Document);
            MyExtensionDictionary["pdf"] = new TDProtectedFileGroupType(5, TDFileType.Document);
            MyExtensionDictionary["tdhr"] = new TDProtectedFileGroupType(5, TDFileType.Document);
            MyExtensionDictionary["tdhw"] = new TDProtectedFileGroupType(5, TDFileType.Document);
            MyExtensionDictionary["tdft"] = new TDProtectedFileGroupType(5, TDFileType.Document);
            MyExtensionDictionary["tdct"] = new TDProtectedFileGroupType(5, TDFileType.Document);
            MyExtensionDictionary["ppp"] = new TDProtectedFileGroupType(5, TDFileType.Document);
            MyExtensionDictionary["ppc"] = new TDProtectedFileGroupType(5, TDFileType.Document);
        }

        // Install Group
        private void InstallGroup()
        {
            // Every user action in the view comes back through these handlers. The tool strip and
            // panel button are set up before the control is added to this panel.
            MyImageGroup = new TDImageGroupControl();
            MyImageGroup.MoveEvent += ImageGroup_MoveEvent;
            MyImageGroup.SortEvent += ImageGroup_SortEvent;
            MyImageGroup.EditItemEvent += ImageGroup_EditItemEvent;
            MyImageGroup.OpenItemEvent += ImageGroup_OpenItemEvent;
            MyImageGroup.ClickItemEvent += ImageGroup_ClickItemEvent;
            MyImageGroup.SingleSelectEvent += ImageGroup_SingleSelectEvent;
            MyImageGroup.MultiSelectEvent += ImageGroup_MultiSelectEvent;
            MyImageGroup.ToolSliderEvent += ImageGroup_ToolSliderEvent;
            MyImageGroup.ToolButtonEvent += ImageGroup_ToolButtonEvent;
            MyImageGroup.PreviewEvent += ImageGroup_PreviewEvent;
            MyImageGroup.PlayerEvent += ImageGroup_PlayerEvent;
            MyImageGroup.PlayerResizeEvent += ImageGroup_PlayerResizeEvent;
            MyImageGroup.PlayerButtonEvent += ImageGroup_PlayerButtonEvent;
            MyImageGroup.PlayerPositionEvent += ImageGroup_PlayerPositionEvent;
            MyImageGroup.PlayerVolumeEvent += ImageGroup_PlayerVolumeEvent;
            MyImageGroup.PlayerZoomEvent += ImageGroup_PlayerZoomEvent;
            MyImageGroup.PlayerLocationEvent += ImageGroup_PlayerLocationEvent;
            MyImageGroup.DragEnterEvent += ImageGroup_DragEnterEvent;
            MyImageGroup.DragDropEvent += ImageGroup_DragDropEvent;

            // Tool Image
            MyImageGroup.ToolImageStrip = TDGlobalSetting.ZoomImage(Properties.Resources.ImageProtectedFileControlToolSmall, Properties.Resources.ImageProtectedFileControlToolMiddle,
                                                                            Properties.Resources.ImageProtectedFileControlToolLarge, 20, 20);
            MyImageGroup.ToolImageStripRect = TDGlobalSetting.ZoomRectangle(4, 3, 20, 20);

            MyImageGroup.ShowSelectCount = true;
            MyImageGroup.CreatePanelButton(TDButtonColor.White);
            AddControl(true, 0, 0, 0, 0, MyImageGroup);
        }

        // Install Group Array
        private void InstallGroupArray()
        {
            // Nine groups, each stored at the index equal to its ID. Group 8 gets no tools, lists
            // or thumbnails, only a column view; groups 6 and 7 open as columns and the rest as
            // thumbnails. Every group gets a column array, because each has UseColumn set or the
            // Column type, and SortGroupRowItem relies on that.
            MyImageGroupArray = new TDProtectedFileGroup[9];
            MyImageGroupArray[8] = MakeImageGroup(false, false, false, false, false, false, false, TDImageGroupType.Column, MyLanguage[21], 8, 1, 3, 1);
            MyImageGroupArray[6] = MakeImageGroup(true, true, false, true, true, true, true, TDImageGroupType.Column, MyLanguage[19], 6, 1, 3, 5);
            MyImageGroupArray[7] = MakeImageGroup(true, true, false, true, true, true, true, TDImageGroupType.Column, MyLanguage[20], 7, 1, 3, 5);
            MyImageGroupArray[0] = MakeImageGroup(false, true, true, false, true, true, true, TDImageGroupType.Thumbnail, MyLanguage[14], 0, 1, 3, 2);
            MyImageGroupArray[1] = MakeImageGroup(true, true, false, true, true, true, true, TDImageGroupType.Thumbnail, MyLanguage[15], 1, 1, 3, 3);
            MyImageGroupArray[2] = MakeImageGroup(false, true, false, true, true, true, true, TDImageGroupType.Thumbnail, MyLanguage[16], 2, 1, 3, 3);
            MyImageGroupArray[3] = MakeImageGroup(false, true, false, false, true, true, true, TDImageGroupType.Thumbnail, MyLanguage[17], 3, 1, 3, 5);
            MyImageGroupArray[4] = MakeImageGroup(true, true, false, true, true, true, true, TDImageGroupType.Thumbnail, MyLanguage[18], 4, 1, 3, 3);
            MyImageGroupArray[5] = MakeImageGroup(false, true, true, false, true, true, true, TDImageGroupType.Thumbnail, MyLanguage[22], 5, 1, 3, 2);
        }

        // Install Group ID Array
        private void InstallGroupIDArray()
        {
            // Fifteen entries indexed by the TDFileType value, so a type value of 15 or more would
            // fall outside the array. None and CarcassProtected map to group 8, cursor and icon
            // types to group 1.
            MyGroupIDArray = new Byte[15];
            MyGroupIDArray[(int)TDFileType.None] = 8;
            MyGroupIDArray[(int)TDFileType.CarcassProtected] = 8;
            MyGroupIDArray[(int)TDFileType.Cursor] = 1;
            MyGroupIDArray[(int)TDFileType.Icon] = 1;
            MyGroupIDArray[(int)TDFileType.Icon32] = 1;
            MyGroupIDArray[(int)TDFileType.Carcass] = 7;
            MyGroupIDArray[(int)TDFileType.CarcassIcon] = 7;
            MyGroupIDArray[(int)TDFileType.Bitmap] = 0;
            MyGroupIDArray[(int)TDFileType.Audio16] = 3;
            MyGroupIDArray[(int)TDFileType.Animate] = 2;
            MyGroupIDArray[(int)TDFileType.Animate16] = 2;
            MyGroupIDArray[(int)TDFileType.Audio] = 3;
            MyGroupIDArray[(int)TDFileType.Video] = 4;
            MyGroupIDArray[(int)TDFileType.Video16] = 4;
            MyGroupIDArray[(int)TDFileType.Document] = 5;
        }

        // Install Group Player Mode Array
        private void InstallGroupPlayerModeArray()
        {
            // Same indexing as MyGroupIDArray. The icon types and Animate16 get the alpha picture
            // mode, Audio16 a picture with audio, and Animate the video mode.
            MyGroupPlayerModeArray = new TDImageGroupPlayerMode[15];
            MyGroupPlayerModeArray[(int)TDFileType.None] = TDImageGroupPlayerMode.Picture;
            MyGroupPlayerModeArray[(int)TDFileType.CarcassProtected] = TDImageGroupPlayerMode.Picture;
            MyGroupPlayerModeArray[(int)TDFileType.Cursor] = TDImageGroupPlayerMode.Picture;
            MyGroupPlayerModeArray[(int)TDFileType.Icon] = TDImageGroupPlayerMode.PictureAlpha;
            MyGroupPlayerModeArray[(int)TDFileType.Icon32] = TDImageGroupPlayerMode.PictureAlpha;
            MyGroupPlayerModeArray[(int)TDFileType.Carcass] = TDImageGroupPlayerMode.Picture;
            MyGroupPlayerModeArray[(int)TDFileType.CarcassIcon] = TDImageGroupPlayerMode.PictureAlpha;
            MyGroupPlayerModeArray[(int)TDFileType.Bitmap] = TDImageGroupPlayerMode.Picture;
            MyGroupPlayerModeArray[(int)TDFileType.Audio16] = TDImageGroupPlayerMode.PictureAudio;
            MyGroupPlayerModeArray[(int)TDFileType.Animate] = TDImageGroupPlayerMode.Video;
            MyGroupPlayerModeArray[(int)TDFileType.Animate16] = TDImageGroupPlayerMode.PictureAlpha;
            MyGroupPlayerModeArray[(int)TDFileType.Audio] = TDImageGroupPlayerMode.Audio;
            MyGroupPlayerModeArray[(int)TDFileType.Video] = TDImageGroupPlayerMode.Video;
            MyGroupPlayerModeArray[(int)TDFileType.Video16] = TDImageGroupPlayerMode.Video;
            MyGroupPlayerModeArray[(int)TDFileType.Document] = TDImageGroupPlayerMode.Picture;
        }

        // Install Panel
        private void InstallPanel()
        {
            // Panel
            MyPanel = new TDPanelControl(true, true, TDGlobalSetting.ZoomPaddingMin(1, 5, 1, 5));

            // Text
            MyPanelSelectText = " " + MyLanguage[23];
            // Caption prefixes. The cache caption is used alone, with no size in front of it, so
            // it gets no leading spaces.
            MyPanelNewText = " " + MyLanguage[24];
            MyPanelCountText = " " + MyLanguage[25];
            MyPanelUseMemText = "  " + MyLanguage[26];
            MyPanelFreeMemText = "  " + MyLanguage[27];
            MyPanelCacheMemText = MyLanguage[28];
            MyPanelSysMemText = "  " + MyLanguage[29];
            MyPanelImageMemText = "  " + MyLanguage[30];

            // Label
            MyLabelSelectCount = new TDLabelControl(true, TDControlStyle.None, "100000" + MyPanelSelectText, MyLanguage[31]);
            // The labels start with sample texts of the largest expected values, and the panel
            // width further down is taken from the widest of them.
            MyLabelSelectSize = new TDLabelControl(true, TDControlStyle.None, "10.000.000.000.000 Bytes", MyLanguage[34]);
            MyLabelNewCount = new TDLabelControl(true, TDControlStyle.None, "100000" + MyPanelNewText, MyLanguage[32]);
            // Both new-file labels share one text color that differs from the other labels.
            MyLabelNewCount.TextColor = 0xff008000;
            MyLabelNewSize = new TDLabelControl(true, TDControlStyle.None, "10.000.000.000.000 Bytes", MyLanguage[35]);
            MyLabelNewSize.TextColor = 0xff008000;
            MyLabelCount = new TDLabelControl(true, TDControlStyle.None, "100000" + MyPanelCountText, MyLanguage[33]);
            MyLabelSize = new TDLabelControl(true, TDControlStyle.None, "10.0 GB  10.000.000.000.000 Bytes", MyLanguage[36]);

            // Line
            Int32 Height = TDGlobalSetting.ZoomInt32Min(1);
            // Height is the thickness of the three separator lines, and Space is the gap below
            // each line.
            Int32 Space = TDGlobalSetting.ZoomInt32(4);
            MyLineA = new TDLineControl(true, false, Height, TDControlStyle.Pressed, null);
            MyLineB = new TDLineControl(true, false, Height, TDControlStyle.Pressed, null);
            MyLineC = new TDLineControl(true, false, Height, TDControlStyle.Pressed, null);

            // Memory
            Int64 ProgramSize = IOMemory.TotalPhyscialMemory;
            // Used memory is the total minus the available memory. The strip range is the total
            // plus one tenth, so with 16 GB total it spans 17.6 GB, and the extra tenth holds the
            // cache caption item.
            Int64 SystemSize = IOMemory.TotalPhyscialMemory - IOMemory.AvailPhyscialMemory;
            Int64 ProgramFreeSize = IOMemory.AvailPhyscialMemory;
            Int64 SystemFreeSize = IOMemory.UnusedPhyscialMemory;
            // Fixed 500,000,000-byte figure for the image item; the first panel update replaces it
            // with the real image total.
            Int64 CacheSizeMax = 500000000;
            Int64 MemorySize = ProgramSize + (ProgramSize / 10);

            // Memory Color Strip
            MyColorStripMemory = new TDColorStripControl(MemorySize);

            // Memory Event
            MyColorStripMemory.TipText = MyLanguage[37];
            // The strip raises UpdateEvent to have items 0, 1 and 4 refreshed with current values.
            MyColorStripMemory.UpdateEvent += ColorStripMemory_UpdateEvent;

            // Memory Color
            MyColorStripMemory.AddItem(GetMemoryString(SystemSize) + MyPanelUseMemText, 0, SystemSize, 0, 0xffa00000, MyLanguage[38]);
            // Items in add order: 0 is used memory from 0 up, 1 is available memory up to the
            // total, 2 is the cache caption beyond the total, 3 is unused memory ending at the
            // total, and 4 is image memory ending at the used mark. The fourth argument differs
            // per item (0, 0, 0, 1, 2).
            MyColorStripMemory.AddItem(GetMemoryString(ProgramFreeSize) + MyPanelFreeMemText, SystemSize, ProgramSize, 0, 0xff009000, MyLanguage[39]);
            MyColorStripMemory.AddItem(MyPanelCacheMemText, ProgramSize, MemorySize, 0, 0xff606060, MyLanguage[40]);
            MyColorStripMemory.AddItem(GetMemoryString(SystemFreeSize) + MyPanelSysMemText, ProgramSize - SystemFreeSize, ProgramSize, 1, 0xff000000, MyLanguage[41]);
            MyColorStripMemory.AddItem(GetMemoryString(CacheSizeMax) + MyPanelImageMemText, SystemSize - CacheSizeMax, SystemSize, 2, 0xff0000ff, MyLanguage[42]);

            // Memory Draw Gray
            MyColorStripMemory.UpdateList();

            // Panel Control
            Int32 y = 0;
            // The layout goes from top to bottom. Each block has two labels one label height
            // apart, then a gap s, then a separator line followed by Space.
            Int32 m = MyLabelSelectCount.Height;
            Int32 s = TDGlobalSetting.ZoomInt32(5);
            MyPanel.AddControl(true, 0, MyLabelSelectCount, new Point(0, y), MyLabelSelectCount.Height);
            MyPanel.AddControl(true, 0, MyLabelSelectSize, new Point(0, y + m), MyLabelSelectSize.Height);
            y += (m * 2) + s;

            MyPanel.AddControl(true, 0, MyLineA, new Point(0, y), MyLineA.Height);
            y += MyLineA.Height + Space;
            MyPanel.AddControl(true, 0, MyLabelNewCount, new Point(0, y), MyLabelNewCount.Height);
            MyPanel.AddControl(true, 0, MyLabelNewSize, new Point(0, y + m), MyLabelNewSize.Height);
            y += (m * 2) + s;

            MyPanel.AddControl(true, 0, MyLineB, new Point(0, y), MyLineB.Height);
            y += MyLineB.Height + Space;
            MyPanel.AddControl(true, 0, MyLabelCount, new Point(0, y), MyLabelCount.Height);
            MyPanel.AddControl(true, 0, MyLabelSize, new Point(0, y + m), MyLabelSize.Height);
            y += (m * 2) + s;

            MyPanel.AddControl(true, 0, MyLineC, new Point(0, y), MyLineC.Height);
            // All three lines were made with the same Height, so MyLineB.Height equals
            // MyLineC.Height here.
            y += MyLineB.Height + Space;
            MyPanel.AddControl(true, 0, MyColorStripMemory, new Point(0, y), MyColorStripMemory.Height);
            y += MyColorStripMemory.Height;

            // Panel Size
            Int32 w = MyLabelSelectCount.Width;
            // Only the count labels and the total size label are compared, because the two other
            // size labels carry shorter sample texts than MyLabelSize.
            if (MyLabelNewCount.Width > w) w = MyLabelNewCount.Width;
            if (MyLabelCount.Width > w) w = MyLabelCount.Width;
            if (MyLabelSize.Width > w) w = MyLabelSize.Width;
            // Width and height gain fixed zoomed margins of 22 and 10 pixels.
            MyImageGroup.PanelSize = new Size(w + TDGlobalSetting.ZoomInt32(22), y + TDGlobalSetting.ZoomInt32(10));
        }

        // Load Setting Group
        private void LoadSettingGroup(bool UseThumbnail, bool HasImageQuality, bool HasImageCount, TDSetting Setting, byte GroupID, string SettingName, TDImageGroupType DefaultType)
        {
            // Reads one group's saved view state; GroupID indexes MyImageGroupArray, and the type
            // is read with the bounds 0 and 2.
            TDProtectedFileGroup GroupItem = MyImageGroupArray[GroupID];

            GroupItem.Type = (TDImageGroupType)Setting.GetByte(SettingName + "Type", 0, 2, (byte)DefaultType);
            GroupItem.Expanded = Setting.GetBoolean(SettingName + "Expanded", true);
            GroupItem.ExpandedTool = Setting.GetBoolean(SettingName + "ExpandedTool", false);
            // Groups without thumbnails keep only their type and expand state, so their tool
            // arrays, which may not exist, are never touched.
            if (UseThumbnail == false) return;

            bool UseOpen = Setting.GetBoolean(SettingName + "UseOpen", true);
            bool UsePreview = Setting.GetBoolean(SettingName + "UsePreview", true);

            // Sizes are stored in zoomed pixels. At zoom 1 the range is 50 to 600, with 100 as the
            // default.
            int MinSize = TDGlobalSetting.ZoomInt32(50);
            int MaxSize = TDGlobalSetting.ZoomInt32(600);
            int Size = Setting.GetInt32(SettingName + "ImageSize", MinSize, MaxSize, TDGlobalSetting.ZoomInt32(100));

            bool UseQuality = false;
            if (HasImageQuality == true)
            {
                // Group 4 keeps its quality flag under its own key, which matches
                // SaveSettingGroup.
                if (GroupItem.ID == 4)
                    UseQuality = Setting.GetBoolean(SettingName + "UseMultiImageQuality", false);
                else
                    UseQuality = Setting.GetBoolean(SettingName + "UseImageQuality", false);
            }

            int Count = 1;
            if (HasImageCount == true)
            {
                // Images per thumbnail axis, from 1 to 6, with 2 as the default.
                Count = Setting.GetInt32(SettingName + "ImageCount", 1, 6, 2);
            }

            // The same flags are set through both tool arrays, since a group switches between list
            // and thumbnail views. Both arrays exist for every group that is loaded with
            // UseThumbnail true.
            SetThumbnailTitle(GroupItem, Setting.GetBoolean(SettingName + "UseTitle", true));
            SetThumbnailOpen(GroupItem, UseOpen);
            SetThumbnailPreview(GroupItem, UsePreview);
            SetThumbnailImageSize(GroupItem, Size, MinSize, MaxSize);

            SetListOpen(GroupItem, UseOpen);
            SetListPreview(GroupItem, UsePreview);
            SetListImageSize(GroupItem, Size, MinSize, MaxSize);

            // Quality and count are applied only to groups that have those tools; for other
            // groups, the slot checks in the setters would look at different tools.
            if (HasImageQuality == true)
            {
                SetThumbnailImageQuality(GroupItem, UseQuality);
                SetListImageQuality(GroupItem, UseQuality);
            }

            if (HasImageCount == true)
            {
                SetThumbnailImageCount(GroupItem, Count, 1, 6);
                SetListImageCount(GroupItem, Count, 1, 6);
            }
        }

        // Load Setting Player
        private void LoadSettingPlayer(TDSetting Setting)
        {
            // Volume is an index from 0 to 5 with 5 as the default; the color indexes are 0 or 1.
            MyImageGroup.PlayerRepeat = Setting.GetBoolean("PlayerRepeat", true);
            MyImageGroup.PlayerMute = Setting.GetBoolean("PlayerMute", false);
            MyImageGroup.PlayerVolumeIndex = Setting.GetInt32("PlayerVolume", 0, 5, 5);
            MyImageGroup.PlayerFramesColorIndex = Setting.GetInt32("PlayerFramesColor", 0, 1, 0);
            MyImageGroup.PlayerImageColorIndex = Setting.GetInt32("PlayerImageColor", 0, 1, 0);
            MyImageGroup.PlayerAudioColorIndex = Setting.GetInt32("PlayerAudioColor", 0, 1, 0);
            MyImageGroup.PlayerVideoColorIndex = Setting.GetInt32("PlayerVideoColor", 0, 1, 1);
        }

        // Save Setting Group
        private void SaveSettingGroup(bool UseThumbnail, bool HasImageQuality, bool HasImageCount, TDSetting Setting, byte GroupID, string SettingName)
        {
            // Mirror of LoadSettingGroup; keys and flags must match it for the values to
            // round-trip. The size is taken from ImageWidth and the count from ImageCountX, since
            // both axes are kept equal.
            TDProtectedFileGroup GroupItem = MyImageGroupArray[GroupID];
            Setting.SetByte(SettingName + "Type", (byte)GroupItem.Type);
            Setting.SetBoolean(SettingName + "Expanded", GroupItem.Expanded);
            Setting.SetBoolean(SettingName + "ExpandedTool", GroupItem.ExpandedTool);
            if (UseThumbnail == false) return;

            Setting.SetBoolean(SettingName + "UseOpen", GroupItem.UseOpen);
            Setting.SetBoolean(SettingName + "UsePreview", GroupItem.UsePreview);
            Setting.SetBoolean(SettingName + "UseTitle", GroupItem.UseTitle);
            Setting.SetInt32(SettingName + "ImageSize", GroupItem.ImageWidth);
            
            if (HasImageQuality == true)
            {
                if (GroupItem.ID == 4)
                    Setting.SetBoolean(SettingName + "UseMultiImageQuality", GroupItem.UseMultiImageQuality);
                else
                    Setting.SetBoolean(SettingName + "UseImageQuality", GroupItem.UseImageQuality);
            }
            if (HasImageCount == true)
            {
                Setting.SetInt32(SettingName + "ImageCount", GroupItem.ImageCountX);
            }
        }

        // Save Setting Player
        private void SaveSettingPlayer(TDSetting Setting)
        {
            Setting.SetBoolean("PlayerRepeat", MyImageGroup.PlayerRepeat);
            Setting.SetBoolean("PlayerMute", MyImageGroup.PlayerMute);
            Setting.SetInt32("PlayerVolume", MyImageGroup.PlayerVolumeIndex);
            Setting.SetInt32("PlayerFramesColor", MyImageGroup.PlayerFramesColorIndex);
            Setting.SetInt32("PlayerImageColor", MyImageGroup.PlayerImageColorIndex);
            Setting.SetInt32("PlayerAudioColor", MyImageGroup.PlayerAudioColorIndex);
            Setting.SetInt32("PlayerVideoColor", MyImageGroup.PlayerVideoColorIndex);
        }

        // Get Size String
        private string GetSizeString(Int64 Size)
        {
            // Zero is handled first because the "#,#" format prints nothing for 0. Other values
            // are scaled and followed by the exact byte count, so 1536 gives "1.5 KB   1,536
            // Bytes" with the current culture's separators.
            if (Size == 0) return "0 Byte";
            if (Size < 1024) return Size.ToString("#,#") + " Bytes";
            if (Size < 1048576) return ((double)Size / (double)1024).ToString("#,#.0") + " KB   " + Size.ToString("#,#") + " Bytes";
            if (Size < 1073741824) return ((double)Size / (double)1048576).ToString("#,#.0") + " MB   " + Size.ToString("#,#") + " Bytes";
            return ((double)Size / (double)1073741824).ToString("#,#.0") + " GB   " + Size.ToString("#,#") + " Bytes";
        }

        // Get Memory String
        private string GetMemoryString(Int64 Size)
        {
            // Same thresholds as GetSizeString, without the byte count and with a TB step;
            // 8,589,934,592 bytes gives "8.0 GB".
            if (Size == 0) return "0 Byte";
            if (Size < 1024) return Size.ToString("#,#") + " Bytes";
            if (Size < 1048576) return ((double)Size / (double)1024).ToString("#,#.0") + " KB";
            if (Size < 1073741824) return ((double)Size / (double)1048576).ToString("#,#.0") + " MB";
            if (Size < 1099511627776) return ((double)Size / (double)1073741824).ToString("#,#.0") + " GB";
            return ((double)Size / (double)1099511627776).ToString("#,#.0") + " TB";
        }

        // Run Thumbnail Threads for new File
        private void RunThumbnailThreads(TDProtectedFileRow RowItem)
        {
            // Queues one row and starts any idle threads at once.
            MyThumbnailList.Add(RowItem);
            RunThumbnailThreads();
        }

        // Stop Thumbnail Threads
        private void StopThumbnailThreads()
        {
            // The threads are told to stop without waiting. Resetting the index makes both thread
            // handlers drop late messages. Since no rows are removed, the next RunThumbnailThreads
            // starts again from the head of the list, including the rows that were in flight.
            for (int i = 0; i < MyThumbnailThreadArray.Length; i++)
                MyThumbnailThreadArray[i].Stop();
            MyThumbnailListIndex = 0;
        }

        // List Clear
        private bool RemoveAllThumbnail(TDProtectedFileRow Item)
        {
            // Predicate for RemoveAll: a row is removed unless it carries the current MyUpdateID.
            if (Item.UpdateID == MyUpdateID)
                return false;
            return true;
        }

        // Make Column Text Item
        private TDImageGroupColumnItem MakeColumnText(bool Sortable, string Text, Int32 ItemTextIndex)
        {
            // Resizable text column; ItemTextIndex picks which of the row's texts it shows.
            TDImageGroupColumnItem ColumnItem = new TDImageGroupColumnItem();
            ColumnItem.Sizeable = true;
            ColumnItem.Sortable = Sortable;
            ColumnItem.Text = Text;
            ColumnItem.ItemTextIndex = ItemTextIndex;
            ColumnItem.TextColor = 0xff606060;
            return ColumnItem;
        }

        // Make Column Image Item
        private TDImageGroupColumnItem MakeColumnImage()
        {
            TDImageGroupColumnItem ColumnItem = new TDImageGroupColumnItem();
            // Selectable image column showing the row's image 0, the slot where the file icon is
            // stored.
            ColumnItem.Selectable = true;
            ColumnItem.ItemImageIndex = 0;
            ColumnItem.ItemImageLocation = MyItemImageLocation;
            ColumnItem.Width = MyColumnImageWidth;
            return ColumnItem;
        }

        // Make Column Open Item
        private TDImageGroupColumnItem MakeColumnOpen()
        {
            TDImageGroupColumnItem ColumnItem = new TDImageGroupColumnItem();
            // Clickable column drawn from the tool image strip, with the same width and icon
            // offset as the image column.
            ColumnItem.Clickable = true;
            ColumnItem.ItemImageStripIndex = 13;
            ColumnItem.ItemImageLocation = MyItemImageLocation;
            ColumnItem.Width = MyColumnImageWidth;
            return ColumnItem;
        }

        // Make Image Group
        private TDProtectedFileGroup MakeImageGroup(bool UseVideoQuality, bool UseImageSize, bool UseImageQuality, bool UseImageCount, bool UseColumn, bool UseList, bool UseThumbnail, TDImageGroupType Type, string Name, Byte ID, Int32 ImageIndex, Int32 TextIndex, Int32 TextCount)
        {
            // Builds one group. The optional tools are made once, and the same objects are placed
            // in both the list array and the thumbnail array, so a change made through one array
            // shows in the other.
            TDProtectedFileGroup GroupItem = new TDProtectedFileGroup(false, false, ID, 2);

            TDImageGroupToolItem ReducingItem = null;
            TDImageGroupToolItem CropingItem = null;
            TDImageGroupToolItem ImageCountItem = null;
            TDImageGroupToolItem FullImageQualityItem = null;

            Int32 ToolItemWidth = TDGlobalSetting.ZoomInt32(26);

            // Counts the optional tools so that both arrays can be sized exactly.
            Int32 ToolArrayCount = 0;
            bool Separator = false;
            if (UseImageSize == true)
            {
                // Size slider with value 100 and bounds 50 to 600; LoadSettingGroup later replaces
                // the bounds with zoomed ones.
                ReducingItem = new TDImageGroupToolItem(TDImageGroupToolAction.ScrollBar, 0, MyToolSliderTextWidth, 100, 50, 600, MyLanguage[8], MyToolSliderWidth);
                ToolArrayCount++;
            }
            if (UseImageQuality == true)
            {
                // Separator is false, so quality buttons start with image 2 and its tip, the state
                // that ImageGroup_ToolButtonEvent treats as quality off.
                FullImageQualityItem = new TDImageGroupToolItem(TDImageGroupToolAction.Button, Separator ? 3 : 2, Separator ? MyLanguage[13] : MyLanguage[12], ToolItemWidth);
                ToolArrayCount++;
            }
            if (UseVideoQuality == true)
            {
                CropingItem = new TDImageGroupToolItem(TDImageGroupToolAction.Button, Separator ? 3 : 2, Separator ? MyLanguage[11] : MyLanguage[10], ToolItemWidth);
                ToolArrayCount++;
            }
            if (UseImageCount == true)
            {
                // Image count control with value 2 and bounds 1 to 6; the view sizes it through
                // UpdateToolSliderWidth.
                ImageCountItem = new TDImageGroupToolItem(TDImageGroupToolAction.Button, 1, 15, 2, 1, 6, MyLanguage[9], 0);
                MyImageGroup.UpdateToolSliderWidth(ImageCountItem, TDGlobalSetting.ZoomInt32(10));
                ToolArrayCount++;
            }

            GroupItem.Expanded = true;
            GroupItem.ExpandedTool = false;

            GroupItem.UseColumn = UseColumn;
            GroupItem.UseList = UseList;
            GroupItem.UseThumbnail = UseThumbnail;
            GroupItem.UsePreview = true;
            GroupItem.UseOpen = true;
            GroupItem.UseTitle = true;
            GroupItem.Text = Name;
            GroupItem.Type = Type;
            // Sorting starts on column 2, the name column.
            GroupItem.ColumnToolSortIndex = 2;
            GroupItem.ImageWidth = 100;
            GroupItem.ImageHeight = 100;

            // Column
            if (UseColumn || Type == TDImageGroupType.Column)
            {
                GroupItem.ColumnItemHeight = MyColumnItemHeight;
                GroupItem.ColumnToolArray = new TDImageGroupColumnItem[5];
                GroupItem.ColumnToolArray[0] = MakeColumnOpen();
                GroupItem.ColumnToolArray[1] = MakeColumnImage();
                GroupItem.ColumnToolArray[2] = MakeColumnText(true, MyLanguage[0], 0);
                GroupItem.ColumnToolArray[3] = MakeColumnText(true, "    ", 1);
                GroupItem.ColumnToolArray[4] = MakeColumnText(true, MyLanguage[1], 2);
            }

            // List
            if (UseList || Type == TDImageGroupType.List)
            {
                GroupItem.ListTextIndex = TextIndex;
                GroupItem.ListTextCount = TextCount;
                GroupItem.ListImageIndex = ImageIndex;
                GroupItem.ListImageWidth = 100;
                GroupItem.ListImageHeight = 100;
                // The list array has two fixed toggles, followed by the optional tools in the
                // order size, image quality, video quality, count. For group 4 that gives 5 slots:
                // the toggles, size at 2, quality at 3 and count at 4.
                Int32 Count = 2;
                GroupItem.ListToolArray = new TDImageGroupToolItem[Count + ToolArrayCount];
                GroupItem.ListToolArray[0] = new TDImageGroupToolItem(TDImageGroupToolAction.Opend, MyLanguage[2], ToolItemWidth);
                GroupItem.ListToolArray[1] = new TDImageGroupToolItem(TDImageGroupToolAction.Closed, MyLanguage[3], ToolItemWidth);
                if (UseImageSize == true)
                {
                    GroupItem.ListToolArray[Count] = ReducingItem;
                    Count++;
                }
                if (UseImageQuality == true)
                {
                    GroupItem.ListToolArray[Count] = FullImageQualityItem;
                    Count++;
                }
                if (UseVideoQuality == true)
                {
                    GroupItem.ListToolArray[Count] = CropingItem;
                    Count++;
                }
                if (UseImageCount == true)
                    GroupItem.ListToolArray[Count] = ImageCountItem;
            }

            // Thumbnail
            if (UseThumbnail || Type == TDImageGroupType.Thumbnail)
            {
                GroupItem.ThumbnailTextIndex = TextIndex;
                GroupItem.ThumbnailImageIndex = ImageIndex;
                GroupItem.ThumbnailImageWidth = 100;
                GroupItem.ThumbnailImageHeight = 100;
                // The thumbnail array has a third fixed toggle for the title, which moves every
                // optional tool one slot further than in the list array. Group 4 gets 6 slots,
                // with size at 3, quality at 4 and count at 5.
                Int32 Count = 3;
                GroupItem.ThumbnailToolArray = new TDImageGroupToolItem[Count + ToolArrayCount];
                GroupItem.ThumbnailToolArray[0] = new TDImageGroupToolItem(TDImageGroupToolAction.Opend, MyLanguage[2], ToolItemWidth);
                GroupItem.ThumbnailToolArray[1] = new TDImageGroupToolItem(TDImageGroupToolAction.Closed, MyLanguage[3], ToolItemWidth);
                GroupItem.ThumbnailToolArray[2] = new TDImageGroupToolItem(TDImageGroupToolAction.Pressed, MyLanguage[4], ToolItemWidth);
                if (UseImageSize == true)
                {
                    GroupItem.ThumbnailToolArray[Count] = ReducingItem;
                    Count++;
                }
                if (UseImageQuality == true)
                {
                    GroupItem.ThumbnailToolArray[Count] = FullImageQualityItem;
                    Count++;
                }
                if (UseVideoQuality == true)
                {
                    GroupItem.ThumbnailToolArray[Count] = CropingItem;
                    Count++;
                }
                if (UseImageCount == true)
                    GroupItem.ThumbnailToolArray[Count] = ImageCountItem;
            }

            GroupItem.ItemList = new List<TDImageGroupRowItem>();
            return GroupItem;
        }

        // Get File Memory
        private IOFileMemory GetFileMemory(TDProtectedFileRow RowItem)
        {
            // Returns the row's own buffer when it has one. Otherwise a new buffer of the row's
            // size is filled from the container at MemoryOffset. That buffer is released and null
            // returned when no container is loaded, the allocation failed, HasULargeSize is set or
            // the load fails. The caller releases a buffer it got this way, but never
            // RowItem.Memory.
            if (RowItem.Memory != null) return RowItem.Memory;
            if (MyProtected == null) return null;

            IOFileMemory Memory = new IOFileMemory(RowItem.Size);
            if (Memory.HasMemory == false)
            {
                Memory.Release();
                return null;
            }
            if (Memory.HasULargeSize == true)
            {
                Memory.Release();
                return null;
            }
            if (MyProtected.LoadMemoryThreadSave(Memory.Memory, Memory.USize, RowItem.MemoryOffset) == IOFileProtectedError.OK)
                return Memory;

            Memory.Release();
            return null;
        }

        // Get Image Rect
        private Rectangle GetImageRect(int Width, int Height, int NewWidth, int NewHeight)
        {
            // Bild passt hinein
            if (Width <= NewWidth)
            {
                // Fits a Width by Height image into NewWidth by NewHeight, keeping its aspect and
                // centring it; an image that already fits keeps its size, so 50 by 30 in 100 by
                // 100 gives (25, 35, 50, 30). Products use long so they cannot overflow Int32, and
                // a scaled side never drops below 1. Width and Height are divisors once the image
                // does not fit, so they must not be zero then.
                if (Height <= NewHeight) return new Rectangle((NewWidth - Width) / 2, (NewHeight - Height) / 2, Width, Height);
            }

            long SettingWidth;
            long SettingHeight;

            // Prozent vom Bild berechnen
            if (Width < Height)
            {
                // An image taller than wide is scaled to full height: 200 by 400 into 100 by 100
                // gives width 50 and the rectangle (25, 0, 50, 100).
                SettingWidth = ((long)Width * (long)NewHeight) / (long)Height;
                if (SettingWidth == 0) SettingWidth = 1;
                if (SettingWidth <= NewWidth) return new Rectangle((int)(NewWidth - SettingWidth) / 2, 0, (int)SettingWidth, NewHeight);
            }

            // Otherwise the image is scaled to full width: 400 by 200 into 100 by 100 gives height
            // 50 and the rectangle (0, 25, 100, 50).
            SettingHeight = ((long)Height * (long)NewWidth) / (long)Width;
            if (SettingHeight == 0) SettingHeight = 1;
            if (SettingHeight <= NewHeight) return new Rectangle(0, (int)(NewHeight - SettingHeight) / 2, NewWidth, (int)SettingHeight);

            // Reached when the scaled height is still too tall, as for 100 by 90 into 200 by 50: a
            // height of 180 does not fit, so the width becomes 55 at full height, giving (72, 0,
            // 55, 50).
            SettingWidth = ((long)Width * (long)NewHeight) / (long)Height;
            if (SettingWidth == 0) SettingWidth = 1;
            return new Rectangle((int)(NewWidth - SettingWidth) / 2, 0, (int)SettingWidth, NewHeight);
        }

        // Make Preview Dokument
        private void MakePreviewDokument(TDProtectedFileRow FileRow, Size Size)
        {
            // Renders a document row straight into the player on the calling thread. The data is
            // read from the row's path, or from memory when the row has no path.
            TDDocumentThumbnail Document = new TDDocumentThumbnail();
            IOFileMemory FileMemory = null;

            if (FileRow.Path == null)
            {
                // Each failure below ends in PlayerThread_ResultEvent, which puts the player into
                // its error state.
                FileMemory = GetFileMemory(FileRow);
                if (FileMemory == null)
                {
                    Document.Release();
                    PlayerThread_ResultEvent(null, null);
                    return;
                }
                if (Document.OpenSource(FileMemory.Memory, FileMemory.SLargeSize) == false)
                {
                    Document.Release();
                    // A buffer read from the container here is released with the document.
                    if (FileRow.Memory == null) FileMemory.Release();
                    PlayerThread_ResultEvent(null, null);
                    return;
                }
            }
            else if (Document.OpenSource(FileRow.Path) == false)
            {
                Document.Release();
                PlayerThread_ResultEvent(null, null);
                return;
            }
            // A buffer is released here only when GetFileMemory loaded it, that is, when the row
            // has neither a path nor memory of its own.
            if (Document.HasImage == false)
            {
                Document.Release();
                if (FileRow.Path == null && FileRow.Memory == null) FileMemory.Release();
                PlayerThread_ResultEvent(null, null);
                return;
            }
            
            // The page is magnified tenfold before fitting, so DrawArea fills the target in one
            // direction even for small pages. A 600 by 800 page in 1000 by 700 gives DrawArea
            // (237, 0, 525, 700).
            Rectangle DrawArea = GetImageRect(Document.Width * 10, Document.Height * 10, Size.Width, Size.Height);
            // Dest places the page inside that area. When it keeps the page's own size, as a 400
            // by 300 page does in a 933 by 700 area at (266, 200), the page is drawn unscaled;
            // otherwise it is rendered scaled to the whole area.
            Rectangle Dest = GetImageRect(Document.Width, Document.Height, DrawArea.Width, DrawArea.Height);

            TDDrawImage NewImage = new TDDrawImage(DrawArea.Width, DrawArea.Height, true);
            if ((Dest.Width == Document.Width) && (Dest.Height == Document.Height))
            {
                Document.MakeImage(NewImage.Memory, NewImage.Width, NewImage.Height, Dest);
            }
            else
            {
                Document.MakeImageQuality(NewImage.Memory, NewImage.Width, NewImage.Height, new Rectangle(0, 0, DrawArea.Width, DrawArea.Height));
            }

            // The image goes to the player at DrawArea's offset, which centres it in the player's
            // size.
            MyImageGroup.PlayerImageMode = NewImage.GetDrawMode();
            MyImageGroup.PlayerImage = NewImage;
            MyImageGroup.PlayerImagePosition = DrawArea.Location;
            MyImageGroup.PlayerOrginalSize = false;
            Document.Release();
            if (FileRow.Path == null && FileRow.Memory == null) FileMemory.Release();
            MyImageGroup.DrawControl();
        }

        // Set List Button
        private void SetListPreview(TDProtectedFileGroup GroupItem, bool UsePreview)
        {
            // Slot 0 of the list tools is the preview toggle; its tip switches between two texts
            // with the flag.
            GroupItem.UsePreview = UsePreview;
            GroupItem.ListToolArray[0].Enabled = true;
            GroupItem.ListToolArray[0].TipText = GroupItem.UsePreview ? MyLanguage[2] : MyLanguage[5];
        }

        // Set List Button
        private void SetListOpen(TDProtectedFileGroup GroupItem, bool UseOpen)
        {
            // Slot 1 of the list tools is the open toggle.
            GroupItem.UseOpen = UseOpen;
            GroupItem.ListToolArray[1].Enabled = true;
            GroupItem.ListToolArray[1].TipText = GroupItem.UseOpen ? MyLanguage[3] : MyLanguage[6];
        }

        // Set List Button
        private void SetListImageQuality(TDProtectedFileGroup GroupItem, bool Quality)
        {
            // Slot 3 is the first tool after the size slider, and the Type check leaves it alone
            // unless it is a button. Image 3 marks quality on and image 2 marks it off, the two
            // states the tool button handler toggles between.
            if (GroupItem.ListToolArray.Length > 3)
            {
                TDImageGroupToolItem ToolItem = GroupItem.ListToolArray[3];
                if (ToolItem.Type == TDImageGroupToolType.Button)
                {
                    if (GroupItem.ID == 4)
                        ToolItem.TipText = Quality ? MyLanguage[11] : MyLanguage[10];
                    else
                        ToolItem.TipText = Quality ? MyLanguage[13] : MyLanguage[12];
                    ToolItem.ImageIndex = Quality ? 3 : 2;
                    GroupItem.UseImageQuality = Quality;
                }
            }
        }

        // Set List Button
        private void SetListImageCount(TDProtectedFileGroup GroupItem, int Count, int MinCount, int MaxCount)
        {
            // The count tool is always last, so the last slot is taken. It is updated only when
            // that slot has the ScrollBar type, and both axes get the same count.
            if (GroupItem.ListToolArray.Length > 3)
            {
                TDImageGroupToolItem ToolItem = GroupItem.ListToolArray[GroupItem.ListToolArray.Length - 1];
                if (ToolItem.Type == TDImageGroupToolType.ScrollBar)
                {
                    GroupItem.ImageCountX = Count;
                    GroupItem.ImageCountY = Count;
                    ToolItem.Value = Count;
                    ToolItem.MinValue = MinCount;
                    ToolItem.MaxValue = MaxCount;
                }
            }
        }

        // Set List Button
        private void SetListImageSize(TDProtectedFileGroup GroupItem, int Size, int MinSize, int MaxSize)
        {
            // Slot 2 is the size slider when the group has one. Width and height get the same
            // value, so the images are square.
            if (GroupItem.ListToolArray.Length > 2)
            {
                TDImageGroupToolItem ToolItem = GroupItem.ListToolArray[2];
                if (ToolItem.Type == TDImageGroupToolType.ScrollBar)
                {
                    GroupItem.ImageWidth = Size;
                    GroupItem.ImageHeight = Size;
                    GroupItem.ListImageWidth = Size;
                    GroupItem.ListImageHeight = Size;
                    ToolItem.Value = Size;
                    ToolItem.MinValue = MinSize;
                    ToolItem.MaxValue = MaxSize;
                }
            }
        }

        // Set Thumbnail Button
        private void SetThumbnailPreview(TDProtectedFileGroup GroupItem, bool UsePreview)
        {
            // Same as SetListPreview, on slot 0 of the thumbnail tools.
            GroupItem.UsePreview = UsePreview;
            GroupItem.ThumbnailToolArray[0].Enabled = true;
            GroupItem.ThumbnailToolArray[0].TipText = GroupItem.UsePreview ? MyLanguage[2] : MyLanguage[5];
        }

        // Set Thumbnail Button
        private void SetThumbnailOpen(TDProtectedFileGroup GroupItem, bool UseOpen)
        {
            GroupItem.UseOpen = UseOpen;
            GroupItem.ThumbnailToolArray[1].Enabled = true;
            GroupItem.ThumbnailToolArray[1].TipText = GroupItem.UseOpen ? MyLanguage[3] : MyLanguage[6];
        }

        // Set Thumbnail Button
        private void SetThumbnailTitle(TDProtectedFileGroup GroupItem, bool UseTitle)
        {
            // Slot 2 exists only in the thumbnail tools, where it holds the title toggle.
            GroupItem.UseTitle = UseTitle;
            GroupItem.ThumbnailToolArray[2].Enabled = true;
            GroupItem.ThumbnailToolArray[2].TipText = GroupItem.UseTitle ? MyLanguage[4] : MyLanguage[7];
        }

        // Set Thumbnail Button
        private void SetThumbnailImageQuality(TDProtectedFileGroup GroupItem, bool Quality)
        {
            // Thumbnail slots sit one higher than list slots, so the quality button is at 4. Group
            // 4 stores the choice in UseMultiImageQuality and the other groups in UseImageQuality,
            // and the thumbnail threads receive both flags before each run.
            if (GroupItem.ThumbnailToolArray.Length > 4)
            {
                TDImageGroupToolItem ToolItem = GroupItem.ThumbnailToolArray[4];
                if (ToolItem.Type == TDImageGroupToolType.Button)
                {
                    if (GroupItem.ID == 4)
                        ToolItem.TipText = Quality ? MyLanguage[11] : MyLanguage[10];
                    else
                        ToolItem.TipText = Quality ? MyLanguage[13] : MyLanguage[12];
                    ToolItem.ImageIndex = Quality ? 3 : 2;
                    if (GroupItem.ID == 4)
                        GroupItem.UseMultiImageQuality = Quality;
                    else
                        GroupItem.UseImageQuality = Quality;
                }
            }
        }

        // Set Thumbnail Button
        private void SetThumbnailImageCount(TDProtectedFileGroup GroupItem, int Count, int MinCount, int MaxCount)
        {
            // Needs more than four slots, so a group that has only the size slider is skipped; as
            // in the list version, the count is taken from the last slot.
            if (GroupItem.ThumbnailToolArray.Length > 4)
            {
                TDImageGroupToolItem ToolItem = GroupItem.ThumbnailToolArray[GroupItem.ThumbnailToolArray.Length - 1];
                if (ToolItem.Type == TDImageGroupToolType.ScrollBar)
                {
                    GroupItem.ImageCountX = Count;
                    GroupItem.ImageCountY = Count;
                    GroupItem.ThumbnailImageCountX = Count;
                    GroupItem.ThumbnailImageCountY = Count;
                    ToolItem.Value = Count;
                    ToolItem.MinValue = MinCount;
                    ToolItem.MaxValue = MaxCount;
                }
            }
        }

        // Set Thumbnail Button
        private void SetThumbnailImageSize(TDProtectedFileGroup GroupItem, int Size, int MinSize, int MaxSize)
        {
            // Slot 3 is the size slider in the thumbnail tools.
            if (GroupItem.ThumbnailToolArray.Length > 3)
            {
                TDImageGroupToolItem ToolItem = GroupItem.ThumbnailToolArray[3];
                if (ToolItem.Type == TDImageGroupToolType.ScrollBar)
                {
                    GroupItem.ImageWidth = Size;
                    GroupItem.ImageHeight = Size;
                    GroupItem.ThumbnailImageWidth = Size;
                    GroupItem.ThumbnailImageHeight = Size;
                    ToolItem.Value = Size;
                    ToolItem.MinValue = MinSize;
                    ToolItem.MaxValue = MaxSize;
                }
            }
        }

        // Sort Group Item
        private void SortGroupRowItem(TDProtectedFileGroup GroupItem)
        {
            // Sorts by the group's current sort column: 2 sorts by name, 3 by extension and 4 by
            // size. Any other index leaves the order as it is and skips the reversal.
            switch (GroupItem.ColumnToolSortIndex)
            {
                case 2:
                    GroupItem.ItemList.Sort(CompareName);
                    break;
                case 3:
                    GroupItem.ItemList.Sort(CompareExtension);
                    break;
                case 4:
                    GroupItem.ItemList.Sort(CompareSize);
                    break;
                default: return;
            }

            // A column flagged Unsort is shown in descending order, so the ascending result is
            // reversed.
            if (GroupItem.ColumnToolArray[GroupItem.ColumnToolSortIndex].Unsort)
                GroupItem.ItemList.Reverse();
        }

        // Update Image
        private void UpdateGroupImages(TDImageGroupItem GroupItem)
        {
            // Stop all Thumbnail Threads
            MyUpdateID++;
            // Moves this group's rows to the back of the queue. Rows of other groups get the new
            // ID and survive RemoveAll, the group's own rows do not, and then every row of the
            // group is appended. For example, the queue a(g0) b(g1) c(g0) with g1 holding rows b
            // and d becomes a c b d. The handlers that call this stop the threads first, so
            // RunThumbnailThreads starts from the head.
            Byte ID = ((TDProtectedFileGroup)GroupItem).ID;
            foreach (TDProtectedFileRow Item in MyThumbnailList)
            {
                if (Item.GroupID != ID)
                    Item.UpdateID = MyUpdateID;
            }
            MyThumbnailList.RemoveAll(RemoveAllThumbnail);

            // Add all Thumbnail
            foreach (TDProtectedFileRow Item in GroupItem.ItemList)
                MyThumbnailList.Add(Item);

            // Run all Thumbnail Threads
            RunThumbnailThreads();
        }

        // Update Player
        private void UpdateGroupPlayer(TDProtectedFileRow FileRow)
        {
            // Stops the current playback and resets the player, then starts the thread on the new
            // row at the full control size, passing on the player's repeat and volume settings.
            MyPlayerThread.Stop();
            MyImageGroup.PlayerShow = true;
            MyImageGroup.PlayerMode = MyGroupPlayerModeArray[(int)FileRow.Type];
            MyImageGroup.PlayerState = TDImageGroupPlayerState.Stopped;
            MyImageGroup.PlayerDuration = 0;
            MyImageGroup.PlayerPosition = -1;
            MyImageGroup.PlayerTextError = FileRow.Path;
            MyImageGroup.PlayerTextTitle = FileRow.Name;
            MyPlayerThread.Repeat = MyImageGroup.PlayerRepeat;
            MyPlayerThread.Volume = MyImageGroup.PlayerVolume;
            MyPlayerThread.Run(new TDProtectedPlayerStart(false, FileRow, MyImageGroup.ControlSize));
        }

        // Group Sort
        private void UpdateGroupSort()
        {
            // Sorts only the visible groups that have a pending sort, and clears the flag on every
            // group.
            foreach (TDProtectedFileGroup GroupItem in MyImageGroupArray)
            {
                if (GroupItem.Visible)
                    if (GroupItem.UpdateSort == true)
                        SortGroupRowItem(GroupItem);
                GroupItem.UpdateSort = false;
            }
        }

        // Group Column
        private void UpdateGroupColumn(int ColumnIndex)
        {
            foreach (TDProtectedFileGroup GroupItem in MyImageGroupArray)
            {
                if (GroupItem.Visible)
                    if (GroupItem.UpdateColumn == true)
                        MyImageGroup.UpdateColumnAutoSize(GroupItem, ColumnIndex);
                GroupItem.UpdateColumn = false;
            }
        }

        // Group Clear
        private void UpdateGroupClear()
        {
            // With RemoveImages set, visible groups drop each row's thumbnail, player item and
            // selection before their lists are emptied.
            if (RemoveImages == true)
            {
                foreach (TDProtectedFileGroup GroupItem in MyImageGroupArray)
                {
                    if (GroupItem.Visible)
                    {
                        GroupItem.Visible = false;
                        GroupItem.UpdateSort = false;
                        GroupItem.UpdateColumn = false;
                        foreach (TDProtectedFileRow FileItem in GroupItem.ItemList)
                        {
                            FileItem.Selected = false;
                            FileItem.ImageArray[1] = null;
                            FileItem.PlayerItem = null;
                        }
                        GroupItem.ItemList.Clear();
                    }
                }
            }
            else
            {
                // Without RemoveImages, only the lists are emptied, so the rows keep their images
                // for the next Open.
                foreach (TDProtectedFileGroup GroupItem in MyImageGroupArray)
                {
                    GroupItem.Visible = false;
                    GroupItem.UpdateSort = false;
                    GroupItem.UpdateColumn = false;
                    GroupItem.ItemList.Clear();
                }
            }
        }

        // Update Group
        private void UpdateGroup()
        {
            // Brings group visibility in line with the lists. c counts the visible groups met so
            // far, so a newly filled group is inserted at its place in ID order: with groups 0 and
            // 3 shown, a filled group 1 goes to position 1. Groups that became empty are removed,
            // and groups that are new or have a pending sort are sorted.
            Int32 c = 0;
            for (Int32 i = 0; i < MyImageGroupArray.Length; i++)
            {
                TDProtectedFileGroup GroupItem = MyImageGroupArray[i];
                if (GroupItem.Visible)
                {
                    if (GroupItem.ItemList.Count == 0)
                    {
                        GroupItem.Visible = false;
                        MyImageGroup.Remove(GroupItem);
                    }
                    else
                    {
                        if (GroupItem.UpdateSort == true)
                            SortGroupRowItem(GroupItem);
                        c++;
                    }
                }
                else
                {
                    if (GroupItem.ItemList.Count > 0)
                    {
                        GroupItem.Visible = true;
                        SortGroupRowItem(GroupItem);
                        MyImageGroup.InsertGroupItem(c, GroupItem);
                        c++;
                    }
                }
                GroupItem.UpdateSort = false;
            }
            MyImageGroup.UpdateGroupAll();
            MyImageGroup.UpdateRowCount();
        }

        // FileRename
        private void FileRename(TDProtectedFileGroup GroupItem, TDProtectedFileRow FileItem, string Name)
        {
            // A single rename applies to this row when it is not selected or is the only selected
            // row; otherwise the typed name is spread over the whole selection.
            if ((FileItem.Selected == false) || (FileItem.Selected && MyImageGroup.RowSelectList.Count == 1))
            {
                // If the old key is missing, nothing changes. The typed name keeps the row's
                // extension, and the dictionary is rekeyed before the row itself is renamed.
                if (MyItemDictionary.Remove(FileItem.Name.ToLower()) == false) return;
                Name = Name + FileItem.Extension;
                MyItemDictionary.Add(Name.ToLower(), FileItem);
                FileItem.ChangedName(Name);
                // Texts 0, 1 and 3 show the name, the extension without its dot, and the full
                // name.
                MyImageGroup.UpdateTextItem(FileItem, 0, IOFile.GetNameWithoutExtension(FileItem.Name));
                MyImageGroup.UpdateTextItem(FileItem, 1, FileItem.Extension.TrimStart(new char[] { '.' }));
                MyImageGroup.UpdateTextItem(FileItem, 3, FileItem.Name);
                SortGroupRowItem(GroupItem);
                MyImageGroup.UpdateGroupItem(GroupItem);
                MyImageGroup.UpdateList();
                UpdatePanel(false, true);
            }
            else
            {
                // Each selected row becomes Name (c) plus its own extension, numbered from 1 in
                // selection order; renaming three rows to Trip gives Trip (1).jpg, Trip (2).png
                // and Trip (3).jpg. A name that is already in the dictionary is skipped but still
                // uses up its number.
                Int32 c = 0;
                string NewName;
                foreach (TDProtectedFileRow Item in MyImageGroup.RowSelectList)
                {
                    c++;
                    NewName = Name + " (" + c + ")" + Item.Extension;
                    if (MyItemDictionary.ContainsKey(NewName.ToLower()) == false)
                    {
                        if (MyItemDictionary.Remove(Item.Name.ToLower()) == true)
                        {
                            MyItemDictionary.Add(NewName.ToLower(), Item);
                            Item.ChangedName(NewName);
                            MyImageGroup.UpdateTextItem(Item, 0, IOFile.GetNameWithoutExtension(Item.Name));
                            MyImageGroup.UpdateTextItem(Item, 1, Item.Extension.TrimStart(new char[] { '.' }));
                            MyImageGroup.UpdateTextItem(Item, 3, Item.Name);
                            // Sorting is deferred: each touched row's group is flagged, and
                            // UpdateGroupSort sorts every flagged group once.
                            GroupItem = MyImageGroupArray[Item.GroupID];
                            GroupItem.UpdateSort = true;
                        }
                    }
                }
                UpdateGroupSort();
                MyImageGroup.UpdateGroupAll();
                MyImageGroup.UpdateList();
                UpdatePanel(false, true);
            }
        }

        // FileRenameExtension
        private void FileRenameExtension(TDProtectedFileGroup GroupItem, TDProtectedFileRow FileItem, string Extension)
        {
            // An empty extension removes the extension; otherwise the dot is added back. On the
            // selection path, every row keeps its base name, and rows whose new name is taken stay
            // unchanged.
            if (Extension != string.Empty) Extension = "." + Extension;
            if ((FileItem.Selected == false) || (FileItem.Selected && MyImageGroup.RowSelectList.Count == 1))
            {
                if (MyItemDictionary.Remove(FileItem.Name.ToLower()) == false) return;
                string Name = IOFile.GetNameWithoutExtension(FileItem.Name) + Extension;
                MyItemDictionary.Add(Name.ToLower(), FileItem);
                FileItem.ChangedName(Name);
                MyImageGroup.UpdateTextItem(FileItem, 0, IOFile.GetNameWithoutExtension(FileItem.Name));
                MyImageGroup.UpdateTextItem(FileItem, 1, FileItem.Extension.TrimStart(new char[] { '.' }));
                MyImageGroup.UpdateTextItem(FileItem, 3, FileItem.Name);
                SortGroupRowItem(GroupItem);
                MyImageGroup.UpdateGroupItem(GroupItem);
                MyImageGroup.UpdateList();
                UpdatePanel(false, true);
            }
            else
            {
                Int32 c = 0;
                string NewName;
                foreach (TDProtectedFileRow Item in MyImageGroup.RowSelectList)
                {
                    c++;
                    NewName = IOFile.GetNameWithoutExtension(Item.Name) + Extension;
                    if (MyItemDictionary.ContainsKey(NewName.ToLower()) == false)
                    {
                        if (MyItemDictionary.Remove(Item.Name.ToLower()) == true)
                        {
                            MyItemDictionary.Add(NewName.ToLower(), Item);
                            Item.ChangedName(NewName);
                            MyImageGroup.UpdateTextItem(Item, 0, IOFile.GetNameWithoutExtension(Item.Name));
                            MyImageGroup.UpdateTextItem(Item, 1, Item.Extension.TrimStart(new char[] { '.' }));
                            MyImageGroup.UpdateTextItem(Item, 3, Item.Name);
                            GroupItem = MyImageGroupArray[Item.GroupID];
                            GroupItem.UpdateSort = true;
                        }
                    }
                }
                UpdateGroupSort();
                MyImageGroup.UpdateGroupAll();
                MyImageGroup.UpdateList();
                UpdatePanel(false, true);
            }
        }

        // FileRenameFull
        private void FileRenameFull(TDProtectedFileGroup GroupItem, TDProtectedFileRow FileItem, string Name)
        {
            // Takes the full name as typed. EditMove has already rejected names that are present
            // in the dictionary, and Dictionary.Add would throw on a duplicate key.
            if (MyItemDictionary.Remove(FileItem.Name.ToLower()) == false) return;
            MyItemDictionary.Add(Name.ToLower(), FileItem);
            FileItem.ChangedName(Name);
            MyImageGroup.UpdateTextItem(FileItem, 0, IOFile.GetNameWithoutExtension(FileItem.Name));
            MyImageGroup.UpdateTextItem(FileItem, 1, FileItem.Extension.TrimStart(new char[] { '.' }));
            MyImageGroup.UpdateTextItem(FileItem, 3, FileItem.Name);
            SortGroupRowItem(GroupItem);
            MyImageGroup.UpdateGroupItem(GroupItem);
            MyImageGroup.UpdateList();
            UpdatePanel(false, true);
        }

        // ImageGroup Edit Begin
        private void EditBegin(TDDrawUser.TDValueArgs Args, TDProtectedFileRow FileItem, Int32 TextIndex, TDImageGroupTextItem TextItem)
        {
            // Sets up the editor text and length limit for the name (0), the extension (1) and the
            // full name (3); the character string for the extension also lists '.'. Other text
            // indexes get no setup.
            switch (TextIndex)
            {
                case 0: // Name
                    Args.SetText(false, TextItem.Text, IOFile.MaxFileLength, @"/*?""<>|");
                    break;
                case 1: // Extension
                    Args.SetText(true, TextItem.Text, IOFile.MaxFileLength, @"./*?""<>|");
                    break;
                case 3: // Full
                    Args.SetText(false, TextItem.Text, IOFile.MaxFileLength, @"/*?""<>|");
                    break;
            }
        }

        // ImageGroup Edit Move
        private void EditMove(object Value, ref bool Error, TDProtectedFileRow FileItem, Int32 TextIndex, TDImageGroupTextItem TextItem)
        {
            // Checks the value while it is typed and sets Error to reject it. An Error that is
            // already set is kept, and having no open directory always rejects.
            if (MyDirectoryPath == null)
            {
                Error = true;
                return;
            }
            string Name, Extension, FullName;
            switch (TextIndex)
            {
                case 0: // Name
                    if (Error == true) return;
                    Name = (string)Value;
                    // An unchanged name is accepted without further checks. The length test
                    // includes the kept extension, and the lookup is by lower-case name, so a.JPG
                    // clashes with an existing a.jpg.
                    if (IOFile.GetNameWithoutExtension(FileItem.Name) == Name) return;
                    Name = Name + FileItem.Extension;
                    if (Name.Length > IOFile.MaxFileLength)
                    {
                        Error = true;
                        return;
                    }
                    if (MyItemDictionary.ContainsKey(Name.ToLower()) == true) Error = true;
                    break;
                case 1: // Extension
                    if (Error == true) return;
                    Extension = (string)Value;
                    // The typed extension has no dot, and an empty value means no extension.
                    if (Extension != string.Empty) Extension = "." + Extension;
                    if (FileItem.Extension == Extension) return;
                    Name = IOFile.GetNameWithoutExtension(FileItem.Name);
                    Name = Name + Extension;
                    if (Name.Length > IOFile.MaxFileLength)
                    {
                        Error = true;
                        return;
                    }
                    if (MyItemDictionary.ContainsKey(Name.ToLower()) == true) Error = true;
                    break;
                case 3: // Full
                    if (Error == true) return;
                    FullName = (string)Value;
                    if (FileItem.Name == FullName) return;
                    if (FullName.Length > IOFile.MaxFileLength)
                    {
                        Error = true;
                        return;
                    }
                    if (MyItemDictionary.ContainsKey(FullName.ToLower()) == true) Error = true;
                    break;
            }
        }

        // ImageGroup Edit End
        private void EditEnd(object Value, TDProtectedFileGroup GroupItem, TDProtectedFileRow FileItem, Int32 TextIndex, TDImageGroupTextItem TextItem)
        {
            switch (TextIndex)
            {
                case 0: // Name
                    FileRename(GroupItem, FileItem, (string)Value);
                    break;
                case 1: // Extension
                    FileRenameExtension(GroupItem, FileItem, (string)Value);
                    break;
                case 3: // Full
                    FileRenameFull(GroupItem, FileItem, (string)Value);
                    break;
            }
        }

        // Color Strip
        private void ColorStripMemory_UpdateEvent()
        {
            // Refreshes items 0, 1 and 4 from current memory figures, where image memory is the
            // sum of ImageSize over the rows of visible groups. With 6 GB used and 200 MB of
            // images, item 4 spans 5.8 GB to 6 GB.
            Int64 ImageSize = 0;
            Int64 ProgramSize = IOMemory.TotalPhyscialMemory;
            Int64 SystemSize = IOMemory.TotalPhyscialMemory - IOMemory.AvailPhyscialMemory;
            Int64 ProgramFreeSize = IOMemory.AvailPhyscialMemory;
            for (Int32 i = 0; i < MyImageGroupArray.Length; i++)
            {
                TDProtectedFileGroup GroupItem = MyImageGroupArray[i];
                if (GroupItem.Visible)
                {
                    foreach (TDProtectedFileRow FileRow in GroupItem.ItemList)
                    {
                        ImageSize += FileRow.ImageSize;
                    }
                }
            }
            MyColorStripMemory.SetItem(0, GetMemoryString(SystemSize) + MyPanelUseMemText, 0, SystemSize);
            MyColorStripMemory.SetItem(1, GetMemoryString(ProgramFreeSize) + MyPanelFreeMemText, SystemSize, ProgramSize);
            MyColorStripMemory.SetItem(4, GetMemoryString(ImageSize) + MyPanelImageMemText, SystemSize - ImageSize, SystemSize);
        }

        // Ende Thread
        private void ThumbnailThread_ResultEvent(TDThread Sender, object Object)
        {
            // Zero means the threads were stopped; the result is dropped, and the row stays queued
            // for the next run.
            if (MyThumbnailListIndex == 0) return;
            bool Update = false;

            TDProtectedThumbnailThread Thread = (TDProtectedThumbnailThread)Sender;
            TDProtectedThumbnailResult ThreadResult = (TDProtectedThumbnailResult)Object;
            TDProtectedFileRow FileRow = ThreadResult.RowItem;
            TDProtectedFileGroup GroupItem = MyImageGroupArray[FileRow.GroupID];

            // ImageSize is rebuilt from this result's player item, file icon and thumbnail.
            FileRow.ImageSize = 0;
            FileRow.Type = ThreadResult.FileType;
            FileRow.PlayerItem = ThreadResult.PlayerItem;
            if (ThreadResult.PlayerItem != null) FileRow.ImageSize = ThreadResult.PlayerItem.Image.SLargeByteSize;
            
            if (ThreadResult.FileIcon != null)
                {
                    // A detected icon replaces the extension icon that the row got when it was
                    // made.
                    FileRow.ImageArray[0] = ThreadResult.FileIcon;
                    FileRow.ImageSize += (long)ThreadResult.FileIcon.Image.SLargeByteSize;
                }

            if (ThreadResult.TextItemArray != null)
            {
                TDImageGroupTextItem[] SourceArray = ThreadResult.TextItemArray;
                TDImageGroupTextItem[] DestArray = FileRow.TextArray;
                // Result texts 0 to 3 go into row texts 4 to 7, and Update is set only when a text
                // appears, disappears or changes.
                for (int i = 4, s=0; i < 8; i++, s++)
                {
                    if (DestArray[i] == null)
                    {
                        if (SourceArray[s] != null)
                        {
                            DestArray[i] = SourceArray[s];
                            Update = true;
                        }
                    }
                    else
                    {
                        if (SourceArray[s] == null)
                        {
                            DestArray[i] = null;
                            Update = true;
                        }
                        else
                        {
                            if (DestArray[i].Text != SourceArray[s].Text)
                            {
                                DestArray[i] = SourceArray[s];
                                Update = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // A result without texts clears row texts 4 to 7.
                TDImageGroupTextItem[] DestArray = FileRow.TextArray;
                for (int i = 4; i < 8; i++)
                {
                    if (DestArray[i] != null)
                    {
                        DestArray[i] = null;
                        Update = true;
                    }
                }
            }

               
            // Open Document
            if (FileRow.GroupID == 8)
            {
                // Rows in group 8 have unknown content until this point. Unless the detected type
                // is CarcassProtected, the thumbnail is stored and the row moves to the group that
                // MyGroupIDArray gives for its type; a Bitmap, for example, goes to group 0.
                if (FileRow.Type != TDFileType.CarcassProtected)
                {
                    FileRow.ImageArray[1] = ThreadResult.ImageItem;
                    if (ThreadResult.ImageItem != null) FileRow.ImageSize += ThreadResult.ImageItem.Image.SLargeByteSize;
                    if (GroupItem.ItemList.Remove(FileRow) == true)
                    {
                        // The old group is redrawn after the removal. The new group is flagged for
                        // sorting, which UpdateGroup carries out once no queued row is waiting.
                        MyImageGroup.UpdateGroupItem(GroupItem);
                        byte GroupIndex = MyGroupIDArray[(int)FileRow.Type];
                        FileRow.GroupID = GroupIndex;
                        GroupItem = MyImageGroupArray[GroupIndex];
                        GroupItem.ItemList.Add(FileRow);
                        GroupItem.UpdateSort = true;
                        Update = true;
                    }
                }
            }
            else
            {
                // Other rows keep their group. A null thumbnail is stored as well, but only a real
                // one triggers a redraw.
                FileRow.ImageArray[1] = ThreadResult.ImageItem;
                if (ThreadResult.ImageItem != null)
                {
                    FileRow.ImageSize += ThreadResult.ImageItem.Image.SLargeByteSize;
                    Update = true;
                }
            }

            if (Update == true)
            {
                MyImageGroup.UpdateGroupItem(GroupItem);
                MyImageGroup.UpdateList();
            }

            // The finished row leaves the queue and frees one in-flight slot. When the count
            // equals the index, no queued row is waiting to start, so groups, list and panel are
            // refreshed; otherwise this thread takes the next waiting row. With 2 threads and 5
            // rows, the first result leaves 4 rows and index 1, so list row 1 starts and the index
            // goes back to 2.
            MyThumbnailList.Remove(FileRow);
            MyThumbnailListIndex--;
            if (MyThumbnailList.Count == MyThumbnailListIndex)
            {
                UpdateGroup();
                MyImageGroup.UpdateList();
                MyImageGroup.UpdateMouseGroup();
                UpdatePanel(false, true);
            }
            else
            {
                FileRow = MyThumbnailList[MyThumbnailListIndex];
                GroupItem = MyImageGroupArray[FileRow.GroupID];
                // The row's group settings are copied to the thread before each run, as
                // RunThumbnailThreads does.
                Thread.UseMultiImageQuality = GroupItem.UseMultiImageQuality;
                Thread.UseImageQuality = GroupItem.UseImageQuality;
                Thread.ImageCountX = GroupItem.ImageCountX;
                Thread.ImageCountY = GroupItem.ImageCountY;
                Thread.ImageWidth = GroupItem.ImageWidth;
                Thread.ImageHeight = GroupItem.ImageHeight;
                Thread.Run(FileRow);
                MyThumbnailListIndex++;
                // While the queue runs, group redraws are limited to one per 100 ms.
                Int64 Ticks = IOTime.MilliTicks;
                if (MyThumbnailTime + 100 < Ticks)
                {
                    MyThumbnailTime = Ticks;
                    MyImageGroup.DrawControlGroup();
                }
            }
        }

        // Result Thread
        private void ThumbnailThread_UpdateEvent(TDThread Sender, object Object)
        {
            // Stores the image and player item that a thread reports in an update; the message is
            // dropped while the threads are stopped.
            if (MyThumbnailListIndex == 0) return;

            TDProtectedThumbnailResult ThreadResult = (TDProtectedThumbnailResult)Object;

            TDProtectedFileRow FileRow = ThreadResult.RowItem;
            FileRow.ImageArray[1] = ThreadResult.ImageItem;
            FileRow.PlayerItem = ThreadResult.PlayerItem;

            // While the player is shown, it is redrawn only when it is showing this row's player
            // item; otherwise the group view is redrawn, throttled to once per 100 ms.
            if (MyImageGroup.PlayerShow)
            {
                if (MyImageGroup.PlayerItem == null) return;
                if (MyImageGroup.PlayerItem != ThreadResult.PlayerItem) return;
                MyImageGroup.DrawControl();
            }
            else
            {
                Int64 Ticks = IOTime.MilliTicks;
                if (MyThumbnailTime + 100 < Ticks)
                {
                    MyThumbnailTime = Ticks;
                    MyImageGroup.DrawControlGroup();
                }
            }
        }

        // Ende Thread
        private void PlayerThread_ResultEvent(TDThread Sender, object Object)
        {
            // Puts the player into its error state: no image, disabled and stopped.
            // MakePreviewDokument calls it directly with null arguments, which are not read here.
            MyImageGroup.PlayerImage = null;
            MyImageGroup.PlayerEnable = false;
            MyImageGroup.PlayerError = true;
            MyImageGroup.PlayerState = TDImageGroupPlayerState.Stopped;
            MyImageGroup.DrawControl();
        }

        // Ende Thread
        private void PlayerThread_UpdateEvent(TDThread Sender, object Object)
        {
            // Each update type carries only the fields that its case reads.
            TDProtectedPlayerUpdate Update = (TDProtectedPlayerUpdate)Object;
            switch (Update.UpdateType)
            {
                case TDProtectedPlayerUpdateType.FrameBegin:
                    // At FrameBegin, Position holds the length that becomes PlayerDuration, and
                    // the position starts at 0.
                    MyImageGroup.PlayerEnable = true;
                    MyImageGroup.PlayerImageMode = Update.UseAlpha ? TDDrawMode.DrawImage : TDDrawMode.Draw;
                    MyImageGroup.PlayerImage = Update.Image;
                    MyImageGroup.PlayerImagePosition = Update.ImagePosition;
                    MyImageGroup.PlayerPosition = 0;
                    MyImageGroup.PlayerDuration = Update.Position;
                    MyImageGroup.DrawControl();
                    break;

                case TDProtectedPlayerUpdateType.FrameRun:
                    MyImageGroup.PlayerImage = Update.Image;
                    MyImageGroup.PlayerImagePosition = Update.ImagePosition;
                    MyImageGroup.PlayerPosition = Update.Position;
                    MyImageGroup.DrawControl();
                    break;

                case TDProtectedPlayerUpdateType.FrameEnded:
                    MyImageGroup.PlayerState = TDImageGroupPlayerState.Stopped;
                    MyImageGroup.PlayerPosition = 0;
                    MyImageGroup.DrawControl();
                    break;

                // AudioBegin also passes the length in Position, together with the audio texts for
                // the player.
                case TDProtectedPlayerUpdateType.AudioBegin:
                    MyImageGroup.PlayerImage = Update.Image;
                    MyImageGroup.PlayerImagePosition = Update.ImagePosition;
                    MyImageGroup.PlayerEnable = true;
                    MyImageGroup.PlayerImageMode = TDDrawMode.Draw;
                    MyImageGroup.PlayerDuration = Update.Position;
                    MyImageGroup.PlayerAudioTextArray = Update.AudioTextArray;
                    MyImageGroup.DrawControl();
                    break;

                case TDProtectedPlayerUpdateType.AudioImage:
                    MyImageGroup.PlayerImage = Update.Image;
                    MyImageGroup.PlayerImagePosition = Update.ImagePosition;
                    MyImageGroup.PlayerPosition = Update.Position;
                    MyImageGroup.DrawControl();
                    break;

                case TDProtectedPlayerUpdateType.VideoBegin:
                    MyImageGroup.PlayerEnable = true;
                    MyImageGroup.PlayerDuration = Update.Position;
                    MyImageGroup.DrawControl();
                    break;

                case TDProtectedPlayerUpdateType.VideoRun:
                    // While the preview is shown, pending window messages are processed before
                    // each video frame.
                    if (MyImageGroup.PreviewShow) Application.DoEvents();
                    MyImageGroup.PlayerImage = Update.Image;
                    MyImageGroup.PlayerImageMode = TDDrawMode.Draw;
                    MyImageGroup.PlayerImagePosition = Update.ImagePosition;
                    MyImageGroup.PlayerPosition = Update.Position;
                    MyImageGroup.DrawControl();
                    break;

                case TDProtectedPlayerUpdateType.VideoError:
                    // The image is cleared and the error flag set only once; later errors only
                    // move the position.
                    if (MyImageGroup.PlayerImage != null)
                    {
                        MyImageGroup.PlayerImage = null;
                        MyImageGroup.PlayerError = true;
                    }
                    MyImageGroup.PlayerPosition = Update.Position;
                    MyImageGroup.DrawControl();
                    break;

                case TDProtectedPlayerUpdateType.VideoAudioRun:
                    MyImageGroup.PlayerPosition = Update.Position;
                    MyImageGroup.DrawControl();
                    break;

                case TDProtectedPlayerUpdateType.VideoAudioEnded:
                    MyImageGroup.PlayerState = TDImageGroupPlayerState.Stopped;
                    MyImageGroup.PlayerPosition = 0;
                    // When playback ends, the player shows the thumbnail again if it has a player
                    // item.
                    if (MyImageGroup.PlayerItem != null)
                        MyImageGroup.PlayerUseThumbnail = true;
                    MyImageGroup.DrawControl();
                    break;

                case TDProtectedPlayerUpdateType.PictureAudioBegin:
                    MyImageGroup.PlayerOrginalSize = Update.OrginalSize;
                    MyImageGroup.PlayerImageMode = Update.UseAlpha ? TDDrawMode.DrawImage : TDDrawMode.Draw;
                    MyImageGroup.PlayerImage = Update.Image;
                    MyImageGroup.PlayerImagePosition = Update.ImagePosition;
                    MyImageGroup.PlayerState = TDImageGroupPlayerState.Stopped;
                    MyImageGroup.PlayerEnable = true;
                    MyImageGroup.PlayerAudioTextArray = Update.AudioTextArray;
                    MyImageGroup.DrawControl();
                    break;

                case TDProtectedPlayerUpdateType.PictureBegin:
                    // The draw mode is kept in MyPlayerMode, so each following PictureRun reuses
                    // the mode chosen here.
                    MyPlayerMode = Update.UseAlpha ? TDDrawMode.DrawImage : TDDrawMode.Draw;
                    MyImageGroup.PlayerOrginalSize = Update.OrginalSize;
                    MyImageGroup.PlayerState = TDImageGroupPlayerState.Stopped;
                    MyImageGroup.PlayerEnable = true;
                    MyImageGroup.DrawControl();
                    break;

                case TDProtectedPlayerUpdateType.PictureRun:
                    MyImageGroup.PlayerImage = Update.Image;
                    MyImageGroup.PlayerImageMode = MyPlayerMode;
                    MyImageGroup.PlayerImagePosition = Update.ImagePosition;
                    MyImageGroup.PlayerOrginalSize = Update.OrginalSize;
                    MyImageGroup.DrawControl();
                    break;
            }
        }

        // ImageGroup Move
        private void ImageGroup_MoveEvent(TDImageGroupAction Action, int MovePos, List<TDDrawUser.TDImageGroupRowItem> SelectRowList)
        {
            // Only the Run step is forwarded; Begin, End and other actions are ignored.
            switch (Action)
            {
                case TDImageGroupAction.Begin:
                    return;
                case TDImageGroupAction.Run:
                    break;
                case TDImageGroupAction.End:
                    return;
                default: return;
            }

            if (MoveEvent == null) return;

            // User Event
            MyUseDragDrop = true;
            // MyUseDragDrop is set only for the length of the handler call, so drag enter and drop
            // events raised inside it are ignored; memory is collected afterwards.
            MoveEvent(SelectRowList);
            MyUseDragDrop = false;
            GC.Collect();
        }

        // ImageGroup Sort
        private void ImageGroup_SortEvent(ref Boolean UserSort, int ColumnIndex, List<TDDrawUser.TDImageGroupRowItem> RowList)
        {
            // UserSort tells the view that the list was sorted here. The column indexes match
            // SortGroupRowItem, and other columns keep their order.
            UserSort = true;
            switch (ColumnIndex)
            {
                case 2:
                    RowList.Sort(CompareName);
                    break;
                case 3:
                    RowList.Sort(CompareExtension);
                    break;
                case 4:
                    RowList.Sort(CompareSize);
                    break;
                default: return;
            }
        }

        // ImageGroup Editor
        private void ImageGroup_EditItemEvent(TDImageGroupAction Action, object Value, ref Boolean Error, int GroupIndex, TDDrawUser.TDImageGroupItem GroupItem, int RowIndex, TDDrawUser.TDImageGroupRowItem RowItem, int TextIndex, TDDrawUser.TDImageGroupTextItem TextItem)
        {
            // Begin sets up the editor, Run validates each change, and End applies the change.
            switch (Action)
            {
                case TDImageGroupAction.Begin:
                    EditBegin((TDDrawUser.TDValueArgs)Value, (TDProtectedFileRow)RowItem, TextIndex, TextItem);
                    break;
                case TDImageGroupAction.Run:
                    EditMove(Value, ref Error, (TDProtectedFileRow)RowItem, TextIndex, TextItem);
                    break;
                case TDImageGroupAction.End:
                    EditEnd(Value, (TDProtectedFileGroup)GroupItem, (TDProtectedFileRow)RowItem, TextIndex, TextItem);
                    break;
            }
        }

        // ImageGroup Open Item
        private void ImageGroup_OpenItemEvent(bool Down, int GroupIndex, TDDrawUser.TDImageGroupItem GroupItem, int RowIndex, TDDrawUser.TDImageGroupRowItem RowItem)
        {
            // OpenEvent is raised when the button is released, never when it is pressed.
            if (Down) return;

            // User Event
            if (OpenEvent != null) OpenEvent((TDProtectedFileRow)RowItem);
        }

        // ImageGroup Click Item
        private void ImageGroup_ClickItemEvent(bool Down, int GroupIndex, TDDrawUser.TDImageGroupItem GroupItem, int RowIndex, TDDrawUser.TDImageGroupRowItem RowItem)
        {
            // A clicked item is handled the same way as an opened one.
            if (Down) return;

            // User Event
            if (OpenEvent != null) OpenEvent((TDProtectedFileRow)RowItem);
        }

        // ImageGroup Single Select
        private void ImageGroup_SingleSelectEvent(bool Down, int GroupIndex, TDDrawUser.TDImageGroupItem GroupItem, int RowIndex, TDDrawUser.TDImageGroupRowItem RowItem, int Count)
        {
            // Refreshes the panel figures without a repaint, and only if the panel is shown, then
            // notifies the user code.
            if (Down) return;
            UpdatePanel(false, false);

            // User Event
            if (UpdateEvent != null) UpdateEvent();
        }

        // ImageGroup Multi Select
        private void ImageGroup_MultiSelectEvent(TDImageGroupAction Action, int Count)
        {
            // Only the end of a multi-selection updates the panel.
            if (Action != TDImageGroupAction.End) return;
            UpdatePanel(false, false);

            // User Event
            if (UpdateEvent != null) UpdateEvent();
        }

        // ImageGroup Tool Slider
        private void ImageGroup_ToolSliderEvent(TDImageGroupAction Action, int GroupIndex, TDImageGroupItem GroupItem, int ToolIndex, TDImageGroupToolItem ToolItem)
        {
            // Grabbing a slider stops the threads, and on release the group's rows are requeued.
            // The count control was made with the Button action, and its value sets both count
            // axes.
            switch (Action)
            {
                case TDImageGroupAction.Begin:
                    StopThumbnailThreads();
                    break;
                case TDImageGroupAction.End:
                    switch (ToolItem.Action)
                    {
                        case TDImageGroupToolAction.Button:
                            ((TDProtectedFileGroup)GroupItem).ImageCountX = ToolItem.Value;
                            ((TDProtectedFileGroup)GroupItem).ImageCountY = ToolItem.Value;
                            UpdateGroupImages(GroupItem);
                            break;
                        case TDImageGroupToolAction.ScrollBar:
                            UpdateGroupImages(GroupItem);
                            break;
                        default: break;
                    }
                    break;
            }
        }

        // ImageGroup Tool Button
        private void ImageGroup_ToolButtonEvent(bool Down, int GroupIndex, TDDrawUser.TDImageGroupItem GroupItem, int ToolIndex, TDDrawUser.TDImageGroupToolItem ToolItem)
        {
            // Pressing a quality button stops the threads; releasing it flips the quality flag,
            // image and tip, then requeues the group's rows.
            if (Down)
            {
                switch (ToolItem.ImageIndex)
                {
                    case 2: // Quality Off
                        StopThumbnailThreads();
                        break;
                    case 3: // Quality On
                        StopThumbnailThreads();
                        break;
                    default: break;
                }
            }
            else
            {
                switch (ToolItem.ImageIndex)
                {
                    // Tools without an image index are the fixed toggles; here only their tip text
                    // is brought in line with the group's flag.
                    case -1: // Thumbnail Toolbar
                        switch (ToolItem.Action)
                        {
                            case TDImageGroupToolAction.Opend:
                                ToolItem.TipText = GroupItem.UsePreview ? MyLanguage[2] : MyLanguage[5];
                                break;
                            case TDImageGroupToolAction.Closed:
                                ToolItem.TipText = GroupItem.UseOpen ? MyLanguage[3] : MyLanguage[6];
                                break;
                            case TDImageGroupToolAction.Pressed:
                                ToolItem.TipText = GroupItem.UseTitle ? MyLanguage[4] : MyLanguage[7];
                                break;
                        }
                        break;
                    case 3:  // Quality On
                        // Image 3 means quality on, so the release turns it off; group 4 keeps its
                        // flag in UseMultiImageQuality.
                        if (((TDProtectedFileGroup)GroupItem).ID == 4)
                        {
                            ((TDProtectedFileGroup)GroupItem).UseMultiImageQuality = false;
                            ToolItem.TipText = MyLanguage[10];
                        }
                        else
                        {
                            ((TDProtectedFileGroup)GroupItem).UseImageQuality = false;
                            ToolItem.TipText = MyLanguage[12];
                        }
                        ToolItem.ImageIndex = 2;
                        UpdateGroupImages(GroupItem);
                        break;
                    case 2: // Quality Off
                        if (((TDProtectedFileGroup)GroupItem).ID == 4)
                        {
                            ((TDProtectedFileGroup)GroupItem).UseMultiImageQuality = true;
                            ToolItem.TipText = MyLanguage[11];
                        }
                        else
                        {
                            ((TDProtectedFileGroup)GroupItem).UseImageQuality = true;
                            ToolItem.TipText = MyLanguage[13];
                        }
                        ToolItem.ImageIndex = 3;
                        UpdateGroupImages(GroupItem);
                        break;
                }
            }
        }

        // ImageGroup Preview
        private void ImageGroup_PreviewEvent(bool Close, int GroupIndex, TDDrawUser.TDImageGroupItem GroupItem, int RowIndex, TDDrawUser.TDImageGroupRowItem RowItem, Size Size)
        {
            // Stop
            if (Close)
            {
                // Closing stops playback and, when ShowPanel is set, brings the side panel back.
                MyPlayerThread.Stop();
                UpdatePanel(ShowPanel, false);

                // User Event
                if (UpdateEvent != null) UpdateEvent();
                return;
            }

            TDProtectedFileRow FileRow = (TDProtectedFileRow)RowItem;
            MyPlayerThread.Stop();
            // The side panel stays hidden while a preview is open.
            MyImageGroup.Panel = null;

            MyImageGroup.PlayerMode = MyGroupPlayerModeArray[(int)FileRow.Type];
            MyImageGroup.PlayerImageMode = TDDrawMode.Draw;
            MyImageGroup.PlayerState = TDImageGroupPlayerState.Paused;
            MyImageGroup.PlayerDuration = 0;
            MyImageGroup.PlayerPosition = -1;
            MyImageGroup.PlayerTextError = FileRow.Path;
            MyImageGroup.PlayerTextTitle = FileRow.Name;
            // Previews always repeat at full volume, whatever the player settings are.
            MyPlayerThread.Repeat = true;
            MyPlayerThread.Volume = 1.0;

            // Documents of up to 9,000,000 pixels, such as 3000 by 3000, are drawn at once on this
            // thread; larger ones and every other type go to the player thread at the preview
            // size.
            long Pixel = (long)FileRow.ImageOriginalSize.Width * (long)FileRow.ImageOriginalSize.Height;
            switch (FileRow.Type)
            {
                case TDFileType.Document:
                    if (Pixel <= 9000000)
                    {
                        MakePreviewDokument(FileRow, Size);
                        // User Event
                        if (UpdateEvent != null) UpdateEvent();
                        return;
                    }
                    break;
            }

            MyPlayerThread.Run(new TDProtectedPlayerStart(true, FileRow, Size));

            // User Event
            if (UpdateEvent != null) UpdateEvent();
        }

        // ImageGroup Player
        private void ImageGroup_PlayerEvent(bool PreviewShow, bool Close, int GroupIndex, TDDrawUser.TDImageGroupItem GroupItem, int RowIndex, TDDrawUser.TDImageGroupRowItem RowItem)
        {
            // Stop
            if (Close)
            {
                // Closing the player works the same way as closing a preview.
                MyPlayerThread.Stop();
                UpdatePanel(ShowPanel, false);

                // User Event
                if (UpdateEvent != null) UpdateEvent();
                return;
            }

            TDProtectedFileRow FileRow = (TDProtectedFileRow)RowItem;
            MyImageGroup.PlayerShow = true;
            MyImageGroup.Panel = null;

            // User Event
            if (UpdateEvent != null) UpdateEvent();

            // With Thumbnail & Player
            if (PreviewShow)
            {
                // Coming from a preview, a running thread is kept, and the thread is only started
                // when it is idle.
                if ((MyPlayerThread == null) || (MyPlayerThread.StateRun == false))
                    MyPlayerThread.Run(new TDProtectedPlayerStart(true, FileRow, MyImageGroup.ControlSize));
                MyImageGroup.PlayerUseThumbnail = false;
                MyImageGroup.PlayerVolume = 1.0;
                MyImageGroup.PlayerRepeat = true;
                return;
            }
            
            // Otherwise playback restarts on this row, and while the player button is hidden, Play
            // is sent at once.
            UpdateGroupPlayer(FileRow);
            if (MyImageGroup.PlayerHide)
                MyPlayerThread.Send(new TDProtectedPlayerMessage(TDPlayerState.Play));
        }

        // ImageGroup Player Resize
        private void ImageGroup_PlayerResizeEvent(int GroupIndex, TDDrawUser.TDImageGroupItem GroupItem, int RowIndex, TDDrawUser.TDImageGroupRowItem RowItem, Size Size)
        {
            // Size changes are passed only to a running thread.
            if (MyPlayerThread == null) return;
            if (MyPlayerThread.StateRun == false) return;
            MyPlayerThread.Send(new TDProtectedPlayerMessage(Size));
        }

        // Player Button Click
        private void ImageGroup_PlayerButtonEvent(bool Down, TDImageGroupHoverType ButtonType, object Value)
        {
            // Only presses act; the note on each case gives the type of Value.
            switch (ButtonType)
            {
                case TDImageGroupHoverType.PlayerSkipBackward: // long
                    if (Down)
                    {
                        long Position = (long)Value;
                        MyPlayerThread.Send(new TDProtectedPlayerMessage(TDImageGroupAction.Run, Position));
                    }
                    break;
                case TDImageGroupHoverType.PlayerPrevious: // TDProtectedFileRow
                    if (Down)
                    {
                        TDProtectedFileRow FileRow = (TDProtectedFileRow)Value;
                        UpdateGroupPlayer(FileRow);
                    }
                    break;
                case TDImageGroupHoverType.PlayerStateClose: // TDImageGroupPlayerState
                    if (Down)
                    {
                        TDImageGroupPlayerState PlayerState = (TDImageGroupPlayerState)Value;
                        // A None state stops the thread directly; any other state asks the thread
                        // to close.
                        if (PlayerState == TDImageGroupPlayerState.None)
                        {
                            MyPlayerThread.Stop();
                        }
                        else
                        {
                            MyPlayerThread.Send(new TDProtectedPlayerMessage(TDPlayerState.Close));
                        }
                    }
                    break;
                case TDImageGroupHoverType.PlayerStatePause: // TDImageGroupPlayerState
                    if (Down)
                    {
                        TDImageGroupPlayerState PlayerState = (TDImageGroupPlayerState)Value;
                        // Toggles the state: a paused player is told to play, any other state to
                        // pause.
                        MyPlayerThread.Send(new TDProtectedPlayerMessage(PlayerState == TDImageGroupPlayerState.Paused ? TDPlayerState.Play : TDPlayerState.Pause));
                    }
                    break;
                case TDImageGroupHoverType.PlayerResize: // bool
                    if (Down)
                    {
                        bool OrginalSize = (bool)Value;
                        MyPlayerThread.Send(new TDProtectedPlayerMessage(TDProtectedPlayerMessageType.OrginalSize, OrginalSize));
                    }
                    break;
                case TDImageGroupHoverType.PlayerNext: // TDProtectedFileRow
                    if (Down)
                    {
                        TDProtectedFileRow FileRow = (TDProtectedFileRow)Value;
                        UpdateGroupPlayer(FileRow);
                    }
                    break;
                case TDImageGroupHoverType.PlayerSkipForward: // long
                    if (Down)
                    {
                        long Position = (long)Value;
                        MyPlayerThread.Send(new TDProtectedPlayerMessage(TDImageGroupAction.Run, Position));
                    }
                    break;
                case TDImageGroupHoverType.PlayerMute: // bool
                    if (Down)
                    {
                        bool Mute = (bool)Value;
                        // Mute sends volume 0, and unmute sends the current player volume.
                        MyPlayerThread.Send(new TDProtectedPlayerMessage(Mute ? 0.0 : MyImageGroup.PlayerVolume));
                    }
                    break;
                case TDImageGroupHoverType.PlayerVolumeValue: // double
                    if (Down)
                    {
                        double Volume = (double)Value;
                        MyPlayerThread.Send(new TDProtectedPlayerMessage(Volume));
                    }
                    break;
                case TDImageGroupHoverType.PlayerRepeat: // bool
                    if (Down)
                    {
                        bool Repeat = (bool)Value;
                        MyPlayerThread.Send(new TDProtectedPlayerMessage(Repeat));
                    }
                    break;
            }
        }

        // Player Event Volume
        private void ImageGroup_PlayerVolumeEvent(TDImageGroupAction Action, double Value)
        {
            // Volume changes are sent on Begin and Run; End sends nothing.
            switch (Action)
            {
                case TDImageGroupAction.Begin:
                    MyPlayerThread.Send(new TDProtectedPlayerMessage(Value));
                    break;
                case TDImageGroupAction.Run:
                    MyPlayerThread.Send(new TDProtectedPlayerMessage(Value));
                    break;
                case TDImageGroupAction.End:
                    break;
            }
        }

        // Player Event Position
        private void ImageGroup_PlayerPositionEvent(TDImageGroupAction Action, long Value)
        {
            MyPlayerThread.Send(new TDProtectedPlayerMessage(Action, Value));
        }

        // Player Event Zoom
        private void ImageGroup_PlayerZoomEvent(bool Zoom, Point Location)
        {
            MyPlayerThread.Send(new TDProtectedPlayerMessage(Zoom, Location));
        }

        // Player Event Location
        private void ImageGroup_PlayerLocationEvent(TDImageGroupAction Action, Point Location)
        {
            MyPlayerThread.Send(new TDProtectedPlayerMessage(Action, Location));
        }

        // ImageGroup Events
        private void ImageGroup_DragEnterEvent(int GroupIndex, TDDrawUser.TDImageGroupItem GroupItem, int RowIndex, TDDrawUser.TDImageGroupRowItem RowItem, DragEventArgs Args)
        {
            // DirectoryPath not Select
            if (MyDirectoryPath == null) return;

            // Player
            if (MyImageGroup.PlayerShow) return;

            // User Drag
            if (MyUseDragDrop) return;

            // Internal Drag
            if (MyUseDragDropFolder)
            {
                // Internal drags offer Move, unless MyDragDropStop was set through DragDrop, in
                // which case no drop is allowed.
                if (MyDragDropStop == false)
                    Args.Effect = DragDropEffects.Move;
                else
                    Args.Effect = DragDropEffects.None;
                return;
            }

            // External Drag
            if (Args.Data.GetDataPresent("TDProtectHandle"))
            {
                // External drops are accepted as copies when they carry this control's own format,
                // a file drop list or the shell's virtual file descriptor; for other data the
                // effect is left as it came in.
                Args.Effect = DragDropEffects.Copy;
            }
            else if (Args.Data.GetDataPresent("FileDrop"))
            {
                Args.Effect = DragDropEffects.Copy;
            }
            else if (Args.Data.GetDataPresent("FileGroupDescriptorW"))
            {
                Args.Effect = DragDropEffects.Copy;
            }
        }

        // ImageGroup Events
        private void ImageGroup_DragDropEvent(int GroupIndex, TDDrawUser.TDImageGroupItem GroupItem, int RowIndex, TDDrawUser.TDImageGroupRowItem RowItem, DragEventArgs Args)
        {
            // DirectoryPath not Select
            if (MyDirectoryPath == null) return;

            // Only drops that ended as Copy or Move are forwarded, and the Move flag tells the
            // user code whether the drag was internal.
            if (Args.Effect != DragDropEffects.Copy && Args.Effect != DragDropEffects.Move) return;

            // User Drag
            if (MyUseDragDrop) return;

            if (DragDropEvent == null) return;

            // User Event
            DragDropEvent(MyUseDragDropFolder, MyDirectoryPath, Args);
        }

        #region ### TDControl - Control Event - OnClipboardChanged ###
        protected override void OnClipboardChanged()
        {
            // Pasting is possible with this control's three formats together, with a file drop
            // list, or with a virtual file descriptor alone. The user code is notified only while
            // a directory is open.
            MyInsertEnabled = false;
            if (IOClipboard.ContainsData("TDProtectHandle") && IOClipboard.ContainsData("TDProtectItem") && IOClipboard.ContainsData("FileGroupDescriptorW"))
                MyInsertEnabled = true;
            if (MyInsertEnabled == false)
            {
                if (IOClipboard.GetFileDrop() != null)
                    MyInsertEnabled = true;
            }
            if (MyInsertEnabled == false)
            {
                if (IOClipboard.ContainsData("FileGroupDescriptorW"))
                    MyInsertEnabled = true;
            }
            if (MyDirectoryPath == null) return;
            if (UpdateEvent != null) UpdateEvent();
        }
        #endregion

        #region ### Public ###
        // Load Setting
        public void LoadSetting()
        {
            // The three flags per group are UseThumbnail, HasImageQuality and HasImageCount, and
            // the last argument is the type used when nothing is saved. The names and flags must
            // match SaveSetting; group 8 stores only its view state.
            LoadSettingPlayer(MySetting);
            LoadSettingGroup(false, false, false, MySetting, 8, @"GroupVarious", TDImageGroupType.Column);
            LoadSettingGroup(true, true, true, MySetting, 6, @"GroupExecute", TDImageGroupType.Column);
            LoadSettingGroup(true, true, true, MySetting, 7, @"GroupLibrary", TDImageGroupType.Column);
            LoadSettingGroup(true, true, false, MySetting, 0, @"GroupImage", TDImageGroupType.Thumbnail);
            LoadSettingGroup(true, true, true, MySetting, 1, @"GroupSymbol", TDImageGroupType.Thumbnail);
            LoadSettingGroup(true, false, true, MySetting, 2, @"GroupAnimate", TDImageGroupType.Thumbnail);
            LoadSettingGroup(true, false, false, MySetting, 3, @"GroupAudio", TDImageGroupType.Thumbnail);
            LoadSettingGroup(true, true, true, MySetting, 4, @"GroupVideo", TDImageGroupType.Thumbnail);
            LoadSettingGroup(true, true, false, MySetting, 5, @"GroupDocument", TDImageGroupType.Thumbnail);
        }

        // Save Setting
        public void SaveSetting()
        {
            // Uses the same groups, names and flags as LoadSetting.
            SaveSettingPlayer(MySetting);
            SaveSettingGroup(false, false, false, MySetting, 8, @"GroupVarious");
            SaveSettingGroup(true, true, true, MySetting, 6, @"GroupExecute");
            SaveSettingGroup(true, true, true, MySetting, 7, @"GroupLibrary");
            SaveSettingGroup(true, true, false, MySetting, 0, @"GroupImage");
            SaveSettingGroup(true, true, true, MySetting, 1, @"GroupSymbol");
            SaveSettingGroup(true, false, true, MySetting, 2, @"GroupAnimate");
            SaveSettingGroup(true, false, false, MySetting, 3, @"GroupAudio");
            SaveSettingGroup(true, true, true, MySetting, 4, @"GroupVideo");
            SaveSettingGroup(true, true, false, MySetting, 5, @"GroupDocument");
        }

        // Release FileControl
        public void Release()
        {
            // The threads are closed and unsubscribed before being dropped, so no later result
            // reaches this control. Install must run again before the threads, icons or player are
            // used.
            for (int i = 0; i < MyThumbnailThreadArray.Length; i++)
            {
                if (MyThumbnailThreadArray[i] != null)
                {
                    MyThumbnailThreadArray[i].Close();
                    MyThumbnailThreadArray[i].ResultEvent -= ThumbnailThread_ResultEvent;
                    MyThumbnailThreadArray[i].UpdateEvent -= ThumbnailThread_UpdateEvent;
                    MyThumbnailThreadArray[i] = null;
                }
            }

            if (MyPlayerThread != null)
            {
                MyPlayerThread.Close();
                MyPlayerThread.ResultEvent -= PlayerThread_ResultEvent;
                MyPlayerThread.UpdateEvent -= PlayerThread_UpdateEvent;
                MyPlayerThread = null;
            }

            // The view and every group list are emptied.
            MyImageGroup.Panel = null;
            MyImageGroup.ClearList();
            MyImageGroup.UpdateList();
            foreach (TDProtectedFileGroup GroupItem in MyImageGroupArray)
            {
                GroupItem.Visible = false;
                GroupItem.ItemList.Clear();
            }

            MyProtected = null;
            MyIconDictionary = null;

            MyDirectoryPath = null;
        }

        // Install FileControl
        public void Install()
        {
            // The icon size class follows the zoomed icon size. Width 48 or more is big, height 32
            // or more is medium, everything else is small. At zoom 1 the 20x20 size gives small.
            // It is made here, so an Install after Release has it again.
            if (MyFileIconSize.Width >= 48)
                MyIconDictionary = new TDDrawIconDictionary(TDDrawIconSize.Big, MyFileIconSize);
            else if (MyFileIconSize.Height >= 32)
                MyIconDictionary = new TDDrawIconDictionary(TDDrawIconSize.Medium, MyFileIconSize);
            else
                MyIconDictionary = new TDDrawIconDictionary(TDDrawIconSize.Small, MyFileIconSize);

            // Thread create, Thread Seeting
            for (int i = 0; i < MyThumbnailThreadArray.Length; i++)
            {
                // Each thread gets the icon size, the player thumbnail size and the view's back
                // color. All threads report to the same two handlers, which use the Sender to tell
                // them apart.
                MyThumbnailThreadArray[i] = new TDProtectedThumbnailThread(MyFileIconSize, MyPlayerThumbnailSize, 2, 100, MyImageGroup.BackColor);
                MyThumbnailThreadArray[i].ResultEvent += ThumbnailThread_ResultEvent;
                MyThumbnailThreadArray[i].UpdateEvent += ThumbnailThread_UpdateEvent;
            }

            // A single player thread serves both the preview and the player.
            MyPlayerThread = new TDProtectedPlayerThread();
            MyPlayerThread.ResultEvent += PlayerThread_ResultEvent;
            MyPlayerThread.UpdateEvent += PlayerThread_UpdateEvent;

            MyImageGroup.Enabled = true;
            MyImageGroup.UpdateList();
        }

        // Clear FilePanel
        public void Empty()
        {
            // Stops all work and empties the view. The item dictionary and directory are dropped,
            // so editing and drag handling do nothing until the next Open.
            MyPlayerThread.Stop();
            StopThumbnailThreads();
            MyThumbnailList.Clear();
            MyImageGroup.ClearList();
            MyImageGroup.Panel = null;
            MyImageGroup.UpdateList();
            UpdateGroupClear();
            MyDirectoryPath = null;
            MyItemDictionary = null;
            MyImageGroup.Enabled = false;
            DrawControl();
            MyImageGroup.UpdateMouseGroup();
        }

        // Invert
        public void InvertSelectAll()
        {
            MyImageGroup.InvertSelectAll();
            UpdatePanel(false, true);
        }

        // Run Thumbnail Thread
        public void RunThumbnailThreads()
        {
            // An empty queue starts nothing, and the redraw clock restarts here. Each idle thread
            // takes the next unstarted row with its group's quality, count and size settings, and
            // the loop returns once every queued row has been started.
            if (MyThumbnailList.Count == 0) return;

            MyThumbnailTime = IOTime.MilliTicks;
            TDProtectedThumbnailThread Thread;
            TDProtectedFileRow FileRow;
            TDProtectedFileGroup GroupItem;
            for (int i = 0; i < MyThumbnailThreadArray.Length; i++)
            {
                Thread = MyThumbnailThreadArray[i];
                if (Thread.StateRun == false)
                {
                    FileRow = MyThumbnailList[MyThumbnailListIndex];
                    GroupItem = MyImageGroupArray[FileRow.GroupID];
                    Thread.UseMultiImageQuality = GroupItem.UseMultiImageQuality;
                    Thread.UseImageQuality = GroupItem.UseImageQuality;
                    Thread.ImageCountX = GroupItem.ImageCountX;
                    Thread.ImageCountY = GroupItem.ImageCountY;
                    Thread.ImageWidth = GroupItem.ImageWidth;
                    Thread.ImageHeight = GroupItem.ImageHeight;
                    Thread.Run(FileRow);
                    MyThumbnailListIndex++;
                    if (MyThumbnailList.Count == MyThumbnailListIndex) return;
                }
            }
        }

        // Stop Thumbnail Thread
        public void StopWaitThumbnailThreads()
        {
            // Unlike StopThumbnailThreads, this waits for every thread to stop.
            for (int i = 0; i < MyThumbnailThreadArray.Length; i++)
            {
                MyThumbnailThreadArray[i].StopWait();
            }
            MyThumbnailListIndex = 0;
        }

        // Load Protected
        public void Load(IOFileProtected Protected)
        {
            // The container is passed to the player thread and to every thumbnail thread, which
            // Install must have created first.
            MyProtected = Protected;
            MyPlayerThread.Protected = Protected;
            foreach (TDProtectedThumbnailThread Thread in MyThumbnailThreadArray)
            {
                Thread.Protected = Protected;
            }
        }

        // Open DirectoryPath
        public void Open(string Path, Dictionary<string, ITDProtectedItem> ItemDictionary)
        {
            // A null or empty path empties the view instead of opening anything.
            if ((Path == null) || (Path == string.Empty))
            {
                Empty();
                // User Event
                if (UpdateEvent != null) UpdateEvent();
                return;
            }

            MyDirectoryPath = Path;
            MyItemDictionary = ItemDictionary;

            // The threads stop before the lists change, and resetting the index makes their late
            // messages be ignored.
            MyPlayerThread.Stop();
            StopThumbnailThreads();

            MyThumbnailList.Clear();
            MyImageGroup.Enabled = true;
            MyImageGroup.ClearList();
            MyImageGroup.UpdateList();
            UpdateGroupClear();

            // Only file items are shown. Each goes to the group its GroupID names, and that group
            // becomes visible.
            foreach (ITDProtectedItem Item in ItemDictionary.Values)
            {
                if (Item.IsFile)
                {
                    TDProtectedFileRow FileRow = (TDProtectedFileRow)Item;
                    TDProtectedFileGroup GroupItem = MyImageGroupArray[FileRow.GroupID];
                    GroupItem.Visible = true;
                    GroupItem.ItemList.Add(FileRow);
                }
            }

            for (Int32 i = 0; i < MyImageGroupArray.Length; i++)
            {
                TDProtectedFileGroup GroupItem = MyImageGroupArray[i];
                if (GroupItem.Visible)
                {
                    // Visible groups are sorted and added in ID order from 0 to 8, which is the
                    // order in which they appear.
                    SortGroupRowItem(GroupItem);
                    // With RemoveImages set, every row is queued; otherwise only rows outside
                    // group 8 that have no thumbnail yet.
                    if (RemoveImages == true)
                    {
                        foreach (TDProtectedFileRow FileRow in GroupItem.ItemList)
                        {
                            MyThumbnailList.Add(FileRow);
                        }
                    }
                    else
                    {
                        foreach (TDProtectedFileRow FileRow in GroupItem.ItemList)
                        {
                            if (FileRow.GroupID != 8 && FileRow.ImageArray[1] == null)
                                MyThumbnailList.Add(FileRow);
                        }
                    }
                    MyImageGroup.AddGroupItem(GroupItem);
                }
            }
            MyImageGroup.UpdateList();
            UpdatePanel(false, true);

            // User Event
            if (UpdateEvent != null) UpdateEvent();

            // Memory is collected before the threads start.
            GC.Collect();

            // Run Thumbnail Thread
            RunThumbnailThreads();
        }

        // Create File for Save
        public TDProtectedFileRow CreateFile(string Name, ulong MemoryOffset, Int64 Size)
        {
            // Makes a row for data at MemoryOffset in the container without adding it to the view.
            // Icon and group come from the extension, matched in lower case without its dot.
            TDProtectedFileRow NewItem = TDProtectedFileRow.MakeRow(false, true, Name, MemoryOffset, Size);
            NewItem.ImageArray[0] = new TDImageGroupImageItem(false, TDDrawMode.DrawImage, MyIconDictionary.GetImageFromFileExtension(NewItem.Extension));
            string Extension = NewItem.Extension.TrimStart(new char[] { '.' });
            TDProtectedFileGroupType GroupType;
            if (MyExtensionDictionary.TryGetValue(Extension.ToLower(), out GroupType))
            {
                NewItem.GroupID = GroupType.ID;
                NewItem.Type = GroupType.Type;
            }
            return NewItem;
        }

        // Add File for Save or Open
        public TDProtectedFileRow AddFile(string Name, string SourcePath, string DestPath, Int64 Size, ITDProtectedItem Parent)
        {
            // Makes a row for a file at SourcePath. It is shown only when DestPath is the open
            // directory; there it is added with its group flagged for sorting and queued, but no
            // thread is started here, which Exchange(false) or RunThumbnailThreads does.
            TDProtectedFileRow NewItem = TDProtectedFileRow.MakeRow(true, true, Name, SourcePath, Size);
            NewItem.ImageArray[0] = new TDImageGroupImageItem(false, TDDrawMode.DrawImage, MyIconDictionary.GetImageFromFileExtension(NewItem.Extension));
            string Extension = NewItem.Extension.TrimStart(new char[] { '.' });
            TDProtectedFileGroupType GroupType;
            if (MyExtensionDictionary.TryGetValue(Extension.ToLower(), out GroupType))
            {
                NewItem.GroupID = GroupType.ID;
                NewItem.Type = GroupType.Type;
            }
            if (MyDirectoryPath == DestPath)
            {
                TDProtectedFileGroup GroupItem = MyImageGroupArray[NewItem.GroupID];
                GroupItem.UpdateSort = true;
                MyImageGroup.AddRowItem(GroupItem, NewItem);
                MyThumbnailList.Add(NewItem);
            }
            return NewItem;
        }

        // Remove File
        public void RemoveFile(TDProtectedFileRow FileItem, string Path)
        {
            // Removes the row from the view only when Path is the open directory; the item
            // dictionary is not touched.
            if (MyDirectoryPath != Path) return;
            TDProtectedFileGroup GroupItem = MyImageGroupArray[FileItem.GroupID];
            MyImageGroup.RemoveRowItem(GroupItem, FileItem);
            MyThumbnailList.Remove(FileItem);
        }

        // Remove File from Selected Item
        public void RemoveFile()
        {
            // Removes the selected rows from the dictionary and from their group lists;
            // UpdateGroup then hides the groups left empty.
            if (MyImageGroup.RowSelectCount == 0) return;
            foreach (TDProtectedFileRow FileItem in MyImageGroup.RowSelectList)
            {
                MyItemDictionary.Remove(FileItem.Name.ToLower());
                TDProtectedFileGroup GroupItem = MyImageGroupArray[FileItem.GroupID];
                GroupItem.ItemList.Remove(FileItem);
            }
            UpdateGroup();
            MyImageGroup.UpdateSelectList();
            MyImageGroup.UpdateList();
            UpdatePanel(false, true);
            // User Event
            if (UpdateEvent != null) UpdateEvent();
        }

        // Move File
        public void MoveFile(TDProtectedFileRow FileItem, string SourcePath, string DestPath)
        {
            // Moving out of the open directory drops the row from the view and the queue, along
            // with its images when RemoveImages is set. Moving into it adds the row unselected and
            // queues it. The source is checked first.
            if (MyDirectoryPath == SourcePath)
            {
                TDProtectedFileGroup GroupItem = MyImageGroupArray[FileItem.GroupID];
                FileItem.Selected = false;
                if (RemoveImages == true)
                {
                    FileItem.ImageArray[1] = null;
                    FileItem.PlayerItem = null;
                }
                MyImageGroup.RemoveRowItem(GroupItem, FileItem);
                MyThumbnailList.Remove(FileItem);
                return;
            }
            if (MyDirectoryPath == DestPath)
            {
                TDProtectedFileGroup GroupItem = MyImageGroupArray[FileItem.GroupID];
                GroupItem.UpdateSort = true;
                FileItem.Selected = false;
                MyImageGroup.AddRowItem(GroupItem, FileItem);
                MyThumbnailList.Add(FileItem);
            }
        }

        // ChangedDirectory FileProtected
        public void ChangedDirectory(string NewPath, string OldPath)
        {
            // Follows a rename or move of the open directory, so later path comparisons still
            // match.
            if (MyDirectoryPath == OldPath) MyDirectoryPath = NewPath;
        }

        // File Change Name
        public void ChangedFileName(TDProtectedFileRow FileItem, string NewName)
        {
            // Only the row and its texts change; the MyItemDictionary keys are left as they are.
            FileItem.ChangedName(NewName);
            MyImageGroup.UpdateTextItem(FileItem, 0, IOFile.GetNameWithoutExtension(FileItem.Name));
            MyImageGroup.UpdateTextItem(FileItem, 1, FileItem.Extension.TrimStart(new char[] { '.' }));
            MyImageGroup.UpdateTextItem(FileItem, 3, FileItem.Name);
        }

        // Exchange
        public void Exchange(bool Begin)
        {
            if (MyDirectoryPath == null) return;

            // Begin stops the threads before the caller changes rows. The end call refreshes
            // groups, selection and panel, then restarts the queue.
            if (Begin)
            {
                StopThumbnailThreads();
                return;
            }
            UpdateGroup();
            MyImageGroup.ClearHoverGroup();
            MyImageGroup.UpdateSelectList();
            MyImageGroup.UpdateList();
            UpdatePanel(false, true);

            // User Event
            if (UpdateEvent != null) UpdateEvent();

            RunThumbnailThreads();
        }

        // DragDrop
        public void DragDrop(bool Begin, bool Stop)
        {
            // Begin marks an internal drag, with Stop refusing drops; the end call resets both
            // flags.
            if (Begin)
            {
                MyUseDragDropFolder = true;
                MyDragDropStop = Stop;
                return;
            }
            MyUseDragDropFolder = false;
            MyDragDropStop = false;
        }

        // Update Panel
        public void UpdatePanel(bool UseChanged, bool UpdatePaint)
        {
            // Player
            if (MyImageGroup.PlayerShow)
            {
                // While the player is shown the panel is left alone, and only a repaint is done if
                // one was asked for.
                if (UpdatePaint) MyImageGroup.DrawControlGroup();
                return;
            }

            // Use to not Use
            if (UseChanged)
            {
                // With UseChanged set, the call toggles: a shown panel is hidden, and a hidden one
                // is built and shown below. Without it, a hidden panel stays hidden and a shown
                // one is refreshed.
                if (MyImageGroup.Panel != null)
                {
                    MyImageGroup.Panel = null;
                    if (UpdatePaint) MyImageGroup.DrawControlGroup();
                    return;
                }
            }
            else
            {
                if (MyImageGroup.Panel == null)
                {
                    if (UpdatePaint) MyImageGroup.DrawControlGroup();
                    return;
                }
            }

            // Update Panel
            Int32 SelectCount = 0;
            // The selected figures come from the view's selection. The other figures sum the rows
            // of visible groups, with IsNew rows also counted on their own.
            Int64 SelectSize = 0;

            Int32 NewCount = 0;
            Int64 NewSize = 0;

            Int32 Count = 0;
            Int64 Size = 0;
            Int64 ImageSize = 0;

            Int64 ProgramSize = IOMemory.TotalPhyscialMemory;
            Int64 SystemSize = IOMemory.TotalPhyscialMemory - IOMemory.AvailPhyscialMemory;
            Int64 ProgramFreeSize = IOMemory.AvailPhyscialMemory;

            foreach (TDProtectedFileRow FileItem in MyImageGroup.RowSelectList)
            {
                SelectCount++;
                SelectSize += FileItem.Size;
            }

            for (Int32 i = 0; i < MyImageGroupArray.Length; i++)
            {
                TDProtectedFileGroup GroupItem = MyImageGroupArray[i];
                if (GroupItem.Visible)
                {
                    foreach (TDProtectedFileRow FileRow in GroupItem.ItemList)
                    {
                        if (FileRow.IsNew == true)
                        {
                            NewCount++;
                            NewSize += FileRow.Size;
                        }
                        Count++;
                        Size += FileRow.Size;
                        ImageSize += FileRow.ImageSize;
                    }
                }
            }
            // Memory items 0, 1 and 4 are refreshed the same way as in
            // ColorStripMemory_UpdateEvent.
            MyColorStripMemory.SetItem(0, GetMemoryString(SystemSize) + MyPanelUseMemText, 0, SystemSize);
            MyColorStripMemory.SetItem(1, GetMemoryString(ProgramFreeSize) + MyPanelFreeMemText, SystemSize, ProgramSize);
            MyColorStripMemory.SetItem(4, GetMemoryString(ImageSize) + MyPanelImageMemText, SystemSize - ImageSize, SystemSize);
            MyLabelSelectCount.Text = SelectCount + MyPanelSelectText;
            MyLabelNewCount.Text = NewCount + MyPanelNewText;
            MyLabelCount.Text = Count + MyPanelCountText;
            MyLabelSelectSize.Text = GetSizeString(SelectSize);
            MyLabelNewSize.Text = GetSizeString(NewSize);
            MyLabelSize.Text = GetSizeString(Size);
            // Assigning the panel shows it.
            MyImageGroup.Panel = MyPanel;

            if (UpdatePaint) MyImageGroup.DrawControlGroup();
        }
        #endregion

        #region ### Sort ###
        public static int CompareName(TDDrawUser.TDImageGroupRowItem x, TDDrawUser.TDImageGroupRowItem y)
        {
            // The same object gives 0. Rows with the same non-null EqualName are ordered by
            // EqualIndex, then by extension; all others are ordered by name with string.CompareTo,
            // which compares by the current culture.
            if (x == y) return 0;
            TDProtectedFileRow A = (TDProtectedFileRow)x;
            TDProtectedFileRow B = (TDProtectedFileRow)y;
            if ((A.EqualName != null) && (A.EqualName == B.EqualName))
            {
                if (A.EqualIndex == B.EqualIndex)
                    return A.Extension.CompareTo(B.Extension);
                return A.EqualIndex.CompareTo(B.EqualIndex);
            }
            return A.Name.CompareTo(B.Name);
        }

        public static int CompareExtension(TDDrawUser.TDImageGroupRowItem x, TDDrawUser.TDImageGroupRowItem y)
        {
            if (x == y) return 0;
            TDProtectedFileRow A = (TDProtectedFileRow)x;
            TDProtectedFileRow B = (TDProtectedFileRow)y;
            // Sorts by extension, and rows with the same extension follow the CompareName rules.
            if (A.Extension == B.Extension)
            {
                if ((A.EqualName != null) && (A.EqualName == B.EqualName))
                {
                    if (A.EqualIndex == B.EqualIndex)
                        return A.Extension.CompareTo(B.Extension);
                    return A.EqualIndex.CompareTo(B.EqualIndex);
                }
                return A.Name.CompareTo(B.Name);
            }
            return A.Extension.CompareTo(B.Extension);
        }

        public static int CompareSize(TDDrawUser.TDImageGroupRowItem x, TDDrawUser.TDImageGroupRowItem y)
        {
            if (x == y) return 0;
            TDProtectedFileRow A = (TDProtectedFileRow)x;
            TDProtectedFileRow B = (TDProtectedFileRow)y;
            // Sorts by size, and rows of equal size follow the CompareName rules.
            if (A.Size == B.Size)
            {
                if ((A.EqualName != null) && (A.EqualName == B.EqualName))
                {
                    if (A.EqualIndex == B.EqualIndex)
                        return A.Extension.CompareTo(B.Extension);
                    return A.EqualIndex.CompareTo(B.EqualIndex);
                }
                return A.Name.CompareTo(B.Name);
            }
            return A.Size.CompareTo(B.Size);
        }

        public static int CompareGroup(TDDrawUser.TDImageGroupItem x, TDDrawUser.TDImageGroupItem y)
        {
            // Orders groups by ID, the same order in which Open adds them.
            if (x == y) return 0;
            TDProtectedFileGroup A = (TDProtectedFileGroup)x;
            TDProtectedFileGroup B = (TDProtectedFileGroup)y;
            return A.ID.CompareTo(B.ID);
        }
        #endregion
    }
}
