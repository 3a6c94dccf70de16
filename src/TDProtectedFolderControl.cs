/*
 * Shows a tree of protected folders in a data grid with a statistics side panel, and keeps an
 * in-memory model of that tree in step with the grid. Root folders live in MyRootList and
 * MyRootDictionary, and child folders live in each row's RowList. Each folder's files and
 * subfolders sit in its ItemDictionary, keyed by lower-cased name, so lookups and duplicate checks
 * ignore case. Grid events for selection, rename, collapse and drag update the model, refresh the
 * panel through UpdatePanel, and are passed on through four public events. Callers switch drag
 * modes with DragDrop or through MoveEvent before drag events arrive, and call Exchange(false)
 * after bulk changes to refresh the view.
 */
namespace TDFileProtected {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;
    using System.Windows.Forms;
    using TDDraw;
    using TDDrawUser;
    using IOSystem;
    using TDFileProtected.Properties;

    public class TDProtectedFolderControl : TDPanelControl {
        /// <summary>
        /// Opaque black. It is the first entry of the grid's FrontColorArray and the color of the
        /// system-memory strip segment, while NewTextColor, an opaque green, is the second entry
        /// and the text color of the three "new" labels.
        /// </summary>
        private const uint TextColor = 0xff000000;
        private const uint NewTextColor = 0xff008000;
        /// <summary>
        /// Backs UpdateEvent. It is raised with the clicked row after a single selection, and with
        /// null after a multi-selection, after a collapse that changed the selection, or after a
        /// clipboard change.
        /// </summary>
        private UpdateHandle f;
        /// <summary>
        /// Backs ChangedNameEvent, raised after a rename with the new path first and the old path
        /// second.
        /// </summary>
        private ChangedNameHandle g;
        /// <summary>
        /// Backs MoveEvent. It is invoked with the current selection when a left-button press
        /// starts a row move.
        /// </summary>
        private MoveHandle h;
        /// <summary>
        /// Backs DragDropEvent, invoked by Data_DragDropEvent only when the drop effect is Copy or
        /// Move.
        /// </summary>
        private DragDropHandle i;
        private TDPanelControl MyPanel;
        private TDLabelControl MyLabelFolderSelectCount;
        private TDLabelControl MyLabelFileSelectCount;
        private TDLabelControl MyLabelFileSelectSize;
        private TDLabelControl MyLabelFolderNewCount;
        private TDLabelControl MyLabelFileNewCount;
        private TDLabelControl MyLabelFileNewSize;
        private TDLabelControl MyLabelFolderCount;
        private TDLabelControl MyLabelFileCount;
        private TDLabelControl MyLabelFileSize;
        private TDLineControl MyLineA;
        private TDLineControl MyLineB;
        private TDLineControl MyLineC;
        private TDColorStripControl MyColorStripMemory;
        /// <summary>
        /// The grid that holds every row. Every row in it is a TDProtectedFolderRow, and the
        /// handlers below cast to that type without checking.
        /// </summary>
        private TDDataControl MyData;
        /// <summary>
        /// The four widths are scaled by the zoom setting in InstallData; MyDataExpandedWidth is
        /// passed to the row image setters whenever a folder gains or loses its child list.
        /// </summary>
        private int MyDataDropdownWidth;
        private int MyDataButtonWidth;
        private int MyDataExpandedWidth;
        private int MyDataEmptyWidth;
        /// <summary>
        /// Localized text table. The constructor and InstallPanel read indices 1 through 18, so the
        /// table must hold at least 19 entries.
        /// </summary>
        private string[] MyLanguage;
        /// <summary>
        /// True only while the MoveEvent handler runs, so drag events raised in that time use the
        /// folder-move rules in UserDragOver.
        /// </summary>
        private bool MyUseDragDrop;
        /// <summary>
        /// Set by DragDrop(true, row) for a file move out of MyDragDropFolderRow; drops on that
        /// same folder or on empty space are refused.
        /// </summary>
        private bool MyUseDragDropFile;
        /// <summary>
        /// Set in DragEnter for outside payloads that contain at least one file; DragOver then
        /// allows the drop only over a row, because a file needs a folder to land in.
        /// </summary>
        private bool MyDragDropHasFile;
        private TDProtectedFolderRow MyDragDropFolderRow;
        /// <summary>
        /// Recomputed on every clipboard change; true when the clipboard holds this control's own
        /// item format or any file data that could be pasted.
        /// </summary>
        private bool MyInsertEnabled;
        /// <summary>
        /// Base text for folders made by InsertFolder; FolderName appends " (n)" until the name is
        /// free.
        /// </summary>
        private string MyNewFolderText;
        /// <summary>
        /// Root rows in sorted order. It must hold the same rows as MyRootDictionary, because
        /// UpdateItemList rebuilds the grid from this list.
        /// </summary>
        private List<TDProtectedFolderRow> MyRootList;
        /// <summary>
        /// Root folders keyed by lower-cased name; the lookup point for GetProtectedItem, rename
        /// checks and duplicate-name checks at the top level.
        /// </summary>
        private Dictionary<string, ITDProtectedItem> MyRootDictionary;
        /// <summary>
        /// Label suffixes are built once in InstallPanel with a leading space, so a count can be
        /// put in front of them directly, as in "12" + " folders".
        /// </summary>
        private string MyPanelFolderSelectText;
        private string MyPanelFileSelectText;
        private string MyPanelFolderNewText;
        private string MyPanelFileNewText;
        private string MyPanelFolderCountText;
        private string MyPanelFileCountText;
        private string MyPanelUseMemText;
        private string MyPanelFreeMemText;
        private string MyPanelCacheMemText;
        private string MyPanelSysMemText;
        private string MyPanelArchivMemText;

        /// <summary>
        /// Adds and removes handlers without a lock. It combines into a new delegate and publishes
        /// it with CompareExchange, retrying when another thread changed the field in between, so
        /// no handler is lost. The other three events work the same way.
        /// </summary>
        public event UpdateHandle UpdateEvent {
            add {
                UpdateHandle handle;
                UpdateHandle objA = this.f;
                do {
                    handle = objA;
                    UpdateHandle handle3 = (UpdateHandle) Delegate.Combine(handle, value);
                    objA = Interlocked.CompareExchange<UpdateHandle>(ref this.f, handle3, handle);
                }
                while (!ReferenceEquals(objA, handle));
            }
            remove {
                UpdateHandle handle;
                UpdateHandle objA = this.f;
                do {
                    handle = objA;
                    UpdateHandle handle3 = (UpdateHandle) Delegate.Remove(handle, value);
                    objA = Interlocked.CompareExchange<UpdateHandle>(ref this.f, handle3, handle);
                }
                while (!ReferenceEquals(objA, handle));
            }
        }
        public event ChangedNameHandle ChangedNameEvent {
            add {
                ChangedNameHandle handle;
                ChangedNameHandle objA = this.g;
                do {
                    handle = objA;
                    ChangedNameHandle handle3 = (ChangedNameHandle) Delegate.Combine(handle, value);
                    objA = Interlocked.CompareExchange<ChangedNameHandle>(ref this.g, handle3, handle);
                }
                while (!ReferenceEquals(objA, handle));
            }
            remove {
                ChangedNameHandle handle;
                ChangedNameHandle objA = this.g;
                do {
                    handle = objA;
                    ChangedNameHandle handle3 = (ChangedNameHandle) Delegate.Remove(handle, value);
                    objA = Interlocked.CompareExchange<ChangedNameHandle>(ref this.g, handle3, handle);
                }
                while (!ReferenceEquals(objA, handle));
            }
        }
        public event MoveHandle MoveEvent {
            add {
                MoveHandle handle;
                MoveHandle objA = this.h;
                do {
                    handle = objA;
                    MoveHandle handle3 = (MoveHandle) Delegate.Combine(handle, value);
                    objA = Interlocked.CompareExchange<MoveHandle>(ref this.h, handle3, handle);
                }
                while (!ReferenceEquals(objA, handle));
            }
            remove {
                MoveHandle handle;
                MoveHandle objA = this.h;
                do {
                    handle = objA;
                    MoveHandle handle3 = (MoveHandle) Delegate.Remove(handle, value);
                    objA = Interlocked.CompareExchange<MoveHandle>(ref this.h, handle3, handle);
                }
                while (!ReferenceEquals(objA, handle));
            }
        }
        public event DragDropHandle DragDropEvent {
            add {
                DragDropHandle handle;
                DragDropHandle objA = this.i;
                do {
                    handle = objA;
                    DragDropHandle handle3 = (DragDropHandle) Delegate.Combine(handle, value);
                    objA = Interlocked.CompareExchange<DragDropHandle>(ref this.i, handle3, handle);
                }
                while (!ReferenceEquals(objA, handle));
            }
            remove {
                DragDropHandle handle;
                DragDropHandle objA = this.i;
                do {
                    handle = objA;
                    DragDropHandle handle3 = (DragDropHandle) Delegate.Remove(handle, value);
                    objA = Interlocked.CompareExchange<DragDropHandle>(ref this.i, handle3, handle);
                }
                while (!ReferenceEquals(objA, handle));
            }
        }

        /// <summary>
        /// Read-only mirror of MyInsertEnabled; it changes only in OnClipboardChanged, after which
        /// UpdateEvent is raised so callers can re-read it.
        /// </summary>
        public bool InsertEnabled {
            get {
                return this.MyInsertEnabled;
            }
        }

        /// <summary>
        /// Returns the full path of the single selected folder, or an empty string when no single
        /// row is selected.
        /// </summary>
        public string SelectFolderPath {
            get {
                TDProtectedFolderRow row = (TDProtectedFolderRow) this.MyData.RowSingleSelectItem;
                if (row == null) {
                    return string.Empty;
                }
                return this.GetDirectoryPath(row);
            }
        }

        public TDDataControl DataControl {
            get {
                return this.MyData;
            }
        }

        public List<TDProtectedFolderRow> RootList {
            get {
                return this.MyRootList;
            }
        }

        public List<TDDataRowItem> RowSelectList {
            get {
                return this.MyData.RowSelectList;
            }
        }

        /// <summary>
        /// The language table must be loaded first because both Install methods read it, and
        /// InstallData must run before InstallPanel because InstallPanel sets MyData.PanelSize.
        /// </summary>
        public TDProtectedFolderControl() {
            this.MyLanguage = TDProtectedLanguage.FolderControlText;
            this.MyNewFolderText = this.MyLanguage[1];
            this.MyRootList = new List<TDProtectedFolderRow>();
            this.MyRootDictionary = new Dictionary<string, ITDProtectedItem>();
            this.InstallData();
            this.InstallPanel();
        }

        /// <summary>
        /// Finds a free name for a new folder under ParentItem, or at the top level when it is
        /// null. If the base text and "base (1)" are both taken, the loop tries "base (2)" and
        /// returns it. Keys are compared lower-cased, the same way the dictionaries store them.
        /// </summary>
        private string FolderName(TDProtectedFolderRow ParentItem) {
            Dictionary<string, ITDProtectedItem> dictionary = (ParentItem == null) ? this.MyRootDictionary : ParentItem.ItemDictionary;
            string key = this.MyNewFolderText;
            int num = 1;
            while (dictionary.ContainsKey(key.ToLower())) {
                key = this.MyNewFolderText + " (" + num + ")";
                num++;
            }
            return key;
        }

        /// <summary>
        /// Opens the inline name editor on the folder's item 4. That same item index is updated in
        /// Data_EditEndEvent, so the two must stay in step.
        /// </summary>
        private void FolderEdit(TDProtectedFolderRow FolderItem) {
            TDValueArgs e = new TDValueArgs();
            // Passes the current name and a string of path-special characters to the editor
            // settings; the final name check happens in Data_EditEvent.
            e.SetText(false, FolderItem.Name, 0xf7, "/*?\"<>|\\");
            this.MyData.OpenItemEdit(FolderItem, 4, e);
        }

        /// <summary>
        /// Returns true when the folder's subtree holds no files. Along the way it drops empty
        /// child folders from each ItemDictionary. Example: folder A with an empty child B and one
        /// file f loses B from its dictionary, but f remains, so the result is false. Only the
        /// dictionaries change here; the grid rows are removed later by FolderRemove.
        /// </summary>
        private bool FolderRemoveNoFile(TDProtectedFolderRow FolderItem) {
            if (FolderItem.ItemDictionary.Count == 0) {
                return true;
            }
            if (FolderItem.RowList != null) {
                foreach (TDProtectedFolderRow row in FolderItem.RowList) {
                    if (this.FolderRemoveNoFile(row)) {
                        // Only the dictionary entry goes. RowList still holds the row, so
                        // FolderRemove can find it by its now-empty dictionary.
                        FolderItem.ItemDictionary.Remove(row.Name.ToLower());
                    }
                }
                if (FolderItem.ItemDictionary.Count == 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the subtree and removes from the grid every child row whose ItemDictionary is
        /// empty. FolderRemoveNoFile is expected to have pruned those dictionaries first. Rows that
        /// still hold items are descended into.
        /// </summary>
        private void FolderRemove(TDProtectedFolderRow FolderItem) {
            if (FolderItem.RowList != null) {
                for (int i = 0; i < FolderItem.RowList.Count; i++) {
                    TDProtectedFolderRow row = (TDProtectedFolderRow) FolderItem.RowList[i];
                    if (row.ItemDictionary.Count == 0) {
                        this.MyData.RemoveRowItem(false, (TDDataRowItem) row, (TDDataRowItem) FolderItem);
                        // Steps the index back so the next pass reads the same position again.
                        // This matches a RowList that shrinks when the row is removed.
                        i--;
                    } else {
                        this.FolderRemove(row);
                    }
                }
                // With no children left, the row loses its expand state: the image is reset, the
                // list is set to null and the row is collapsed, which is the same state
                // CreateDirectory checks when it creates a child list on demand.
                if (FolderItem.RowList.Count == 0) {
                    FolderItem.SetSelectableRowIndex(2, this.MyDataExpandedWidth);
                    FolderItem.RowList = null;
                    FolderItem.Expanded = false;
                }
            }
        }

        /// <summary>
        /// Formats a byte count with the largest fitting binary unit: 1023 gives "1,023 Bytes",
        /// 1536 gives "1.5 KB", and 3 * 2^30 gives "3.0 GB". Separators follow the current culture.
        /// </summary>
        private string GetMemoryString(long Size) {
            // Zero needs its own case because the "#,#" custom format turns zero into an empty
            // string.
            if (Size == 0L) {
                return "0 Byte";
            }
            if (Size < 0x400L) {
                return Size.ToString("#,#") + " Bytes";
            }
            if (Size < 0x100000L) {
                return (((double) Size) / 1024.0).ToString("#,#.0") + " KB";
            }
            if (Size < 0x40000000L) {
                return (((double) Size) / 1048576.0).ToString("#,#.0") + " MB";
            }
            if (Size < 0x10000000000L) {
                return (((double) Size) / 1073741824.0).ToString("#,#.0") + " GB";
            }
            return (((double) Size) / 1099511627776.0).ToString("#,#.0") + " TB";
        }

        /// <summary>
        /// Like GetMemoryString, but above 1 KB it also appends the exact byte count, and it stops
        /// at GB. For example, 2,097,152 gives "2.0 MB   2,097,152 Bytes", and 2 TB shows as
        /// "2,048.0 GB" plus the byte count.
        /// </summary>
        private string GetSizeString(long Size) {
            if (Size == 0L) {
                return "0 Byte";
            }
            if (Size < 0x400L) {
                return Size.ToString("#,#") + " Bytes";
            }
            if (Size < 0x100000L) {
                return (((double) Size) / 1024.0).ToString("#,#.0") + " KB   " + Size.ToString("#,#") + " Bytes";
            }
            if (Size < 0x40000000L) {
                return (((double) Size) / 1048576.0).ToString("#,#.0") + " MB   " + Size.ToString("#,#") + " Bytes";
            }
            return (((double) Size) / 1073741824.0).ToString("#,#.0") + " GB   " + Size.ToString("#,#") + " Bytes";
        }

        /// <summary>
        /// Builds the grid. It scales widths and padding to the zoom level, loads the zoom-matched
        /// image strip, sets the text color table used for normal and new rows, hooks every grid
        /// event to the handlers below, and fills the control with the grid.
        /// </summary>
        private void InstallData() {
            this.MyDataDropdownWidth = TDGlobalSetting.ZoomInt32(12);
            this.MyDataExpandedWidth = TDGlobalSetting.ZoomInt32(0x18);
            this.MyDataButtonWidth = TDGlobalSetting.ZoomInt32(30);
            this.MyDataEmptyWidth = TDGlobalSetting.ZoomInt32(5);
            this.MyData = new TDDataControl(TDGlobalSetting.ZoomPadding(3, 4, 10, 4));
            this.MyData.UseMultiUnselected = true;
            this.MyData.ImageStrip = TDGlobalSetting.ZoomImage(Resources.ImageProtectedFolderControlSmall, Resources.ImageProtectedFolderControlMiddle, Resources.ImageProtectedFolderControlLarge, 20, 20);
            this.MyData.ImageStripSize = TDGlobalSetting.ZoomSize(20, 20);
            this.MyData.BorderColor = 0xfff4f4f4;
            this.MyData.FrontColorArray = new uint[] { TextColor, NewTextColor };
            this.MyData.BackColorArray = new uint[] { TextColor, 0xfffafafa };
            this.MyData.ExpandedEvent += new TDDataControl.ClickHandler(this.Data_ExpandedEvent);
            this.MyData.ReducedEvent += new TDDataControl.ClickHandler(this.Data_ReducedEvent);
            this.MyData.SelectEvent += new TDDataControl.ClickHandler(this.Data_SelectEvent);
            this.MyData.MultiSelectEvent += new TDDataControl.MultiHandler(this.Data_MultiSelectEvent);
            this.MyData.ClickEvent += new TDDataControl.ClickHandler(this.Data_ClickEvent);
            this.MyData.EditEndEvent += new TDDataControl.EditEndHandler(this.Data_EditEndEvent);
            this.MyData.EditEvent += new TDDataControl.EditHandler(this.Data_EditEvent);
            this.MyData.DragEnterEvent += new TDDataControl.DragHandler(this.Data_DragEnterEvent);
            this.MyData.DragOverEvent += new TDDataControl.DragHandler(this.Data_DragOverEvent);
            this.MyData.DragDropEvent += new TDDataControl.DragHandler(this.Data_DragDropEvent);
            this.MyData.MoveEvent += new TDDataControl.MoveHandler(this.Data_MoveEvent);
            this.MyData.CreatePanelButton(TDButtonColor.Scroll);
            // Added as this panel's only direct child; the statistics panel is not added here but
            // shown through MyData.Panel.
            base.AddControl(true, 0, 0, 0, 0, this.MyData);
        }

        /// <summary>
        /// Builds the statistics panel. It holds three groups of three labels (selected, new,
        /// totals), each group followed by a divider line, and a memory color strip at the bottom.
        /// The panel size is then derived from the widest label and the stacked heights.
        /// </summary>
        private void InstallPanel() {
            this.MyPanel = new TDPanelControl(true, true, TDGlobalSetting.ZoomPaddingMin(1, 5, 1, 5));
            this.MyPanelFolderSelectText = " " + this.MyLanguage[2];
            this.MyPanelFileSelectText = " " + this.MyLanguage[3];
            this.MyPanelFolderNewText = " " + this.MyLanguage[4];
            this.MyPanelFileNewText = " " + this.MyLanguage[5];
            this.MyPanelFolderCountText = " " + this.MyLanguage[6];
            this.MyPanelFileCountText = " " + this.MyLanguage[7];
            this.MyPanelUseMemText = "  " + this.MyLanguage[8];
            this.MyPanelFreeMemText = "  " + this.MyLanguage[9];
            this.MyPanelCacheMemText = this.MyLanguage[10];
            this.MyPanelSysMemText = "  " + this.MyLanguage[11];
            this.MyPanelArchivMemText = "  " + this.MyLanguage[12];
            // Each label starts with a wide sample text, so its measured width covers the largest
            // expected value before the real counts arrive in UpdatePanel.
            this.MyLabelFolderSelectCount = new TDLabelControl(true, TDControlStyle.Normal, "100000" + this.MyPanelFolderSelectText, "");
            this.MyLabelFileSelectCount = new TDLabelControl(true, TDControlStyle.Normal, "100000" + this.MyPanelFileSelectText, "");
            this.MyLabelFileSelectSize = new TDLabelControl(true, TDControlStyle.Normal, "10.000.000.000.000 Bytes", "");
            this.MyLabelFolderNewCount = new TDLabelControl(true, TDControlStyle.Normal, "100000" + this.MyPanelFolderNewText, "");
            this.MyLabelFolderNewCount.TextColor = NewTextColor;
            this.MyLabelFileNewCount = new TDLabelControl(true, TDControlStyle.Normal, "100000" + this.MyPanelFileNewText, "");
            this.MyLabelFileNewCount.TextColor = NewTextColor;
            this.MyLabelFileNewSize = new TDLabelControl(true, TDControlStyle.Normal, "10.000.000.000.000 Bytes", "");
            this.MyLabelFileNewSize.TextColor = NewTextColor;
            this.MyLabelFolderCount = new TDLabelControl(true, TDControlStyle.Normal, "100000" + this.MyPanelFolderCountText, "");
            this.MyLabelFileCount = new TDLabelControl(true, TDControlStyle.Normal, "100000" + this.MyPanelFileCountText, "");
            this.MyLabelFileSize = new TDLabelControl(true, TDControlStyle.Normal, "10.0 GB  10.000.000.000.000 Bytes", "");
            int width = TDGlobalSetting.ZoomInt32Min(1);
            int num2 = TDGlobalSetting.ZoomInt32(4);
            this.MyLineA = new TDLineControl(true, false, width, TDControlStyle.Dark, null);
            this.MyLineB = new TDLineControl(true, false, width, TDControlStyle.Dark, null);
            this.MyLineC = new TDLineControl(true, false, width, TDControlStyle.Dark, null);
            long totalPhyscialMemory = IOMemory.TotalPhyscialMemory;
            long num5 = IOMemory.TotalPhyscialMemory - IOMemory.AvailPhyscialMemory;
            long availPhyscialMemory = IOMemory.AvailPhyscialMemory;
            long unusedPhyscialMemory = IOMemory.UnusedPhyscialMemory;
            long num8 = 0x1dcd6500L;
            // The strip's scale runs to total memory plus 10%, so the cache segment from total to
            // the scale end stays visible. With 16 GB total, the scale ends at 17.6 GB.
            long num9 = totalPhyscialMemory + (totalPhyscialMemory / 10L);
            this.MyColorStripMemory = new TDColorStripControl(num9);
            this.MyColorStripMemory.TipText = this.MyLanguage[13];
            this.MyColorStripMemory.UpdateEvent += new TDColorStripControl.UpdateHandler(this.ColorStripMemory_UpdateEvent);
            // Item order fixes the indices that SetItem later uses: 0 used, 1 free, 2 cache, 3
            // system, 4 archive.
            this.MyColorStripMemory.AddItem(this.GetMemoryString(num5) + this.MyPanelUseMemText, 0L, num5, 0, 0xffa00000, this.MyLanguage[14]);
            this.MyColorStripMemory.AddItem(this.GetMemoryString(availPhyscialMemory) + this.MyPanelFreeMemText, num5, totalPhyscialMemory, 0, 0xff009000, this.MyLanguage[15]);
            this.MyColorStripMemory.AddItem(this.MyPanelCacheMemText, totalPhyscialMemory, num9, 0, 0xff606060, this.MyLanguage[0x10]);
            // The system segment covers the last "unused" bytes below total, drawn over the free
            // segment.
            this.MyColorStripMemory.AddItem(this.GetMemoryString(unusedPhyscialMemory) + this.MyPanelSysMemText, totalPhyscialMemory - unusedPhyscialMemory, totalPhyscialMemory, 1, TextColor, this.MyLanguage[0x11]);
            // The archive segment ends at the used mark and starts a fixed size below it;
            // ColorStripMemory_UpdateEvent and UpdatePanel replace it with the summed size of the
            // folder tree.
            this.MyColorStripMemory.AddItem(this.GetMemoryString(num8) + this.MyPanelArchivMemText, num5 - num8, num5, 2, 0xff0000ff, this.MyLanguage[0x12]);
            this.MyColorStripMemory.UpdateList();
            int y = 0;
            int height = this.MyLabelFileSelectCount.Height;
            int num11 = TDGlobalSetting.ZoomInt32(5);
            this.MyPanel.AddControl(true, 0, this.MyLabelFolderSelectCount, new Point(0, y), this.MyLabelFolderSelectCount.Height);
            this.MyPanel.AddControl(true, 0, this.MyLabelFileSelectCount, new Point(0, y + height), this.MyLabelFileSelectCount.Height);
            this.MyPanel.AddControl(true, 0, this.MyLabelFileSelectSize, new Point(0, y + (height * 2)), this.MyLabelFileSelectSize.Height);
            // Each group moves y by three label heights plus a zoomed gap; the following line then
            // adds its own height and a 4-unit gap before the next group.
            y += (height * 3) + num11;
            this.MyPanel.AddControl(true, 0, this.MyLineA, new Point(0, y), this.MyLineA.Height);
            y += this.MyLineA.Height + num2;
            this.MyPanel.AddControl(true, 0, this.MyLabelFolderNewCount, new Point(0, y), this.MyLabelFolderNewCount.Height);
            this.MyPanel.AddControl(true, 0, this.MyLabelFileNewCount, new Point(0, y + height), this.MyLabelFileNewCount.Height);
            this.MyPanel.AddControl(true, 0, this.MyLabelFileNewSize, new Point(0, y + (height * 2)), this.MyLabelFileNewSize.Height);
            y += (height * 3) + num11;
            this.MyPanel.AddControl(true, 0, this.MyLineB, new Point(0, y), this.MyLineB.Height);
            y += this.MyLineB.Height + num2;
            this.MyPanel.AddControl(true, 0, this.MyLabelFolderCount, new Point(0, y), this.MyLabelFolderCount.Height);
            this.MyPanel.AddControl(true, 0, this.MyLabelFileCount, new Point(0, y + height), this.MyLabelFileCount.Height);
            this.MyPanel.AddControl(true, 0, this.MyLabelFileSize, new Point(0, y + (height * 2)), this.MyLabelFileSize.Height);
            y += (height * 3) + num11;
            this.MyPanel.AddControl(true, 0, this.MyLineC, new Point(0, y), this.MyLineC.Height);
            y += this.MyLineB.Height + num2;
            this.MyPanel.AddControl(true, 0, this.MyColorStripMemory, new Point(0, y), this.MyColorStripMemory.Height);
            y += this.MyColorStripMemory.Height;
            // The panel must be as wide as the widest label; all label widths come from the sample
            // texts set above.
            int num12 = this.MyLabelFolderSelectCount.Width;
            if (this.MyLabelFileSelectCount.Width > num12) {
                num12 = this.MyLabelFileSelectCount.Width;
            }
            if (this.MyLabelFolderNewCount.Width > num12) {
                num12 = this.MyLabelFolderNewCount.Width;
            }
            if (this.MyLabelFileNewCount.Width > num12) {
                num12 = this.MyLabelFileNewCount.Width;
            }
            if (this.MyLabelFolderCount.Width > num12) {
                num12 = this.MyLabelFolderCount.Width;
            }
            if (this.MyLabelFileCount.Width > num12) {
                num12 = this.MyLabelFileCount.Width;
            }
            if (this.MyLabelFileSize.Width > num12) {
                num12 = this.MyLabelFileSize.Width;
            }
            // Adds fixed zoomed margins of 22 units in width and 10 in height around the measured
            // content.
            this.MyData.PanelSize = new Size(num12 + TDGlobalSetting.ZoomInt32(0x16), y + TDGlobalSetting.ZoomInt32(10));
        }

        /// <summary>
        /// Sort order for sibling folders. Rows that share the same non-null EqualName are ordered
        /// by EqualIndex; all other rows are ordered by culture-aware comparison of Name. Both
        /// arguments must be TDProtectedFolderRow, or the cast throws.
        /// </summary>
        public static int CompareName(TDDataRowItem x, TDDataRowItem y) {
            if (ReferenceEquals(x, y)) {
                return 0;
            }
            TDProtectedFolderRow row = (TDProtectedFolderRow) x;
            TDProtectedFolderRow row2 = (TDProtectedFolderRow) y;
            if ((row.EqualName != null) && string.Equals(row.EqualName, row2.EqualName)) {
                return row.EqualIndex.CompareTo(row2.EqualIndex);
            }
            return row.Name.CompareTo(row2.Name);
        }

        /// <summary>
        /// Decides the effect for a folder move started in this grid. It refuses drops onto a
        /// selected row, onto the dragged folder's current parent, or into the subtree of any
        /// selected row.
        /// </summary>
        private void UserDragOver(TDDataRowItem RowItem, DragEventArgs Args) {
            // Empty space means moving to the top level, which only makes sense when the first
            // selected row is not already a root.
            if (RowItem == null) {
                if (this.MyData.RowFirstSelectItem.Parent != null) {
                    Args.Effect = DragDropEffects.Move;
                } else {
                    Args.Effect = DragDropEffects.None;
                }
                return;
            }
            if (RowItem.Selected || (this.MyData.RowFirstSelectItem.Parent == RowItem)) {
                Args.Effect = DragDropEffects.None;
                return;
            }
            // Example: with A selected, hovering A\B\C climbs to B and then to A, finds A selected
            // and refuses, so a folder cannot be moved into its own descendant.
            while (RowItem.Parent != null) {
                RowItem = RowItem.Parent;
                if (RowItem.Selected) {
                    Args.Effect = DragDropEffects.None;
                    return;
                }
            }
            Args.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Recomputes whether a paste is possible, then raises UpdateEvent with null so listeners
        /// can refresh their insert commands. This control's own format counts only together with
        /// FileGroupDescriptorW; plain file-drop lists or FileGroupDescriptorW alone also count.
        /// </summary>
        protected override void OnClipboardChanged() {
            this.MyInsertEnabled = false;
            if (IOClipboard.ContainsData("TDProtectHandle")) {
                // When the handle format was written by another window, IOClipboard.Release is
                // called, and the item check below still runs.
                if (base.MyDevice.Handle != IOClipboard.GetHandle("TDProtectHandle")) {
                    IOClipboard.Release();
                }
                if (IOClipboard.ContainsData("TDProtectItem") && IOClipboard.ContainsData("FileGroupDescriptorW")) {
                    this.MyInsertEnabled = true;
                }
            } else {
                IOClipboard.Release();
            }
            // Falls back to outside sources: a file-drop list, then a descriptor-only payload.
            if (!this.MyInsertEnabled && IOClipboard.GetFileDrop() != null) {
                this.MyInsertEnabled = true;
            }
            if (!this.MyInsertEnabled && IOClipboard.ContainsData("FileGroupDescriptorW")) {
                this.MyInsertEnabled = true;
            }
            if (this.f != null) {
                this.f(null);
            }
        }

        /// <summary>
        /// Refreshes the used, free and archive segments (items 0, 1 and 4) when the strip asks for
        /// an update. The archive size is the sum of GetMemorySize over all root folders, placed
        /// just below the used mark.
        /// </summary>
        private void ColorStripMemory_UpdateEvent() {
            long num = 0L;
            long totalPhyscialMemory = IOMemory.TotalPhyscialMemory;
            long num3 = IOMemory.TotalPhyscialMemory - IOMemory.AvailPhyscialMemory;
            long availPhyscialMemory = IOMemory.AvailPhyscialMemory;
            foreach (TDProtectedFolderRow row in this.MyRootList) {
                num += row.GetMemorySize();
            }
            this.MyColorStripMemory.SetItem(0, this.GetMemoryString(num3) + this.MyPanelUseMemText, 0L, num3);
            this.MyColorStripMemory.SetItem(1, this.GetMemoryString(availPhyscialMemory) + this.MyPanelFreeMemText, num3, totalPhyscialMemory);
            this.MyColorStripMemory.SetItem(4, this.GetMemoryString(num) + this.MyPanelArchivMemText, num3 - num, num3);
        }

        /// <summary>
        /// On mouse release the clicked row goes straight into name editing.
        /// </summary>
        private void Data_ClickEvent(bool Down, MouseButtons Button, int RowIndex, TDDataRowItem RowItem, int ItemIndex, TDDataItem Item) {
            if (!Down) {
                this.FolderEdit((TDProtectedFolderRow) RowItem);
            }
        }

        /// <summary>
        /// Hands the drop to the DragDropEvent listener with the target folder's path. Dropping on
        /// empty space gives a null row and so an empty path.
        /// </summary>
        private void Data_DragDropEvent(int RowIndex, TDDataRowItem RowItem, int ItemIndex, TDDataItem Item, DragEventArgs Args) {
            if (((Args.Effect == DragDropEffects.Copy) || (Args.Effect == DragDropEffects.Move)) && (this.i != null)) {
                TDProtectedFolderRow folderItem = (TDProtectedFolderRow) RowItem;
                string destPath = this.GetDirectoryPath(folderItem);
                // In file-move mode the listener gets the source folder from DragDrop(true, row);
                // otherwise it gets the target row.
                if (this.MyUseDragDropFile) {
                    this.i(this.MyUseDragDrop, true, destPath, this.MyDragDropFolderRow, Args);
                } else {
                    this.i(this.MyUseDragDrop, false, destPath, folderItem, Args);
                }
            }
        }

        /// <summary>
        /// Three drag modes. MyUseDragDrop is a folder move started in this tree. MyUseDragDropFile
        /// is a file move from MyDragDropFolderRow. Otherwise the data comes from outside, and
        /// MyDragDropHasFile records whether the payload holds a file so DragOver can ask for a
        /// target row.
        /// </summary>
        private void Data_DragEnterEvent(int RowIndex, TDDataRowItem RowItem, int ItemIndex, TDDataItem Item, DragEventArgs Args) {
            if (this.MyUseDragDrop) {
                this.UserDragOver(RowItem, Args);
            } else if (this.MyUseDragDropFile) {
                if (RowItem == null) {
                    Args.Effect = DragDropEffects.None;
                } else if (this.MyDragDropFolderRow == RowItem) {
                    Args.Effect = DragDropEffects.None;
                } else {
                    Args.Effect = DragDropEffects.Move;
                }
            } else {
                this.MyDragDropHasFile = false;
                if (Args.Data.GetDataPresent("TDProtectHandle")) {
                    if (Args.Data.GetDataPresent("TDProtectItem")) {
                        // Reads this control's item format through COM, as one HGLOBAL block for
                        // the whole content, and parses it into protected items.
                        System.Runtime.InteropServices.ComTypes.IDataObject data = (System.Runtime.InteropServices.ComTypes.IDataObject) Args.Data;
                        FORMATETC formatetc = new FORMATETC();
                        STGMEDIUM stgmedium = new STGMEDIUM();
                        formatetc.cfFormat = (short) IODragDrop.GetFormatID("TDProtectItem");
                        formatetc.dwAspect = DVASPECT.DVASPECT_CONTENT;
                        formatetc.lindex = -1;
                        formatetc.tymed = TYMED.TYMED_HGLOBAL;
                        IODragDrop.GetData(data, ref formatetc, out stgmedium);
                        IOFileProtectedItem[] protectedItems = IOFileProtected.GetProtectedItems(stgmedium.unionmember);
                        foreach (IOFileProtectedItem item in protectedItems) {
                            // The first item with a nonzero Type and an Index of -1 marks the
                            // payload as containing a file. That allows Copy only over a row and
                            // leaves the effect unchanged over empty space.
                            if ((item.Type != 0) && (item.Index == -1)) {
                                this.MyDragDropHasFile = true;
                                if (RowItem != null) {
                                    Args.Effect = DragDropEffects.Copy;
                                }
                                return;
                            }
                        }
                        // The payload holds no such item, so Copy is allowed anywhere, including
                        // the top level.
                        Args.Effect = DragDropEffects.Copy;
                    }
                } else if (Args.Data.GetDataPresent("FileDrop")) {
                    // Each dropped path is classified; any file-type path makes the drop need a
                    // target row.
                    string[] strArray = (string[]) Args.Data.GetData("FileDrop");
                    if ((strArray != null) && (strArray.Length != 0)) {
                        foreach (string str in strArray) {
                            IOSystemType systemType = IODirectory.GetSystemType(str);
                            switch (systemType) {
                                case IOSystemType.Directory:
                                    break;

                                // A dropped file must land on a row (the root holds only folders).
                                // Folders leave the loop and are allowed anywhere.
                                case IOSystemType.File:
                                case IOSystemType.FileFound:
                                case IOSystemType.FileNew:
                                    this.MyDragDropHasFile = true;
                                    if (RowItem != null) {
                                        Args.Effect = DragDropEffects.Copy;
                                    }
                                    return;
                            }
                        }
                        // Every path was a directory, so copying is allowed over rows and empty
                        // space alike.
                        Args.Effect = DragDropEffects.Copy;
                    }
                } else if (Args.Data.GetDataPresent("FileGroupDescriptorW")) {
                    // Descriptor-only data, such as virtual files, is accepted anywhere without
                    // further checks.
                    Args.Effect = DragDropEffects.Copy;
                }
            }
        }

        /// <summary>
        /// Repeats the DragEnter rules as the pointer moves. For outside payloads without files
        /// nothing is set here, so the choice made in DragEnter stands.
        /// </summary>
        private void Data_DragOverEvent(int RowIndex, TDDataRowItem RowItem, int ItemIndex, TDDataItem Item, DragEventArgs Args) {
            if (this.MyUseDragDrop) {
                this.UserDragOver(RowItem, Args);
            } else if (this.MyUseDragDropFile) {
                if (RowItem == null) {
                    Args.Effect = DragDropEffects.None;
                } else if (this.MyDragDropFolderRow == RowItem) {
                    Args.Effect = DragDropEffects.None;
                } else {
                    Args.Effect = DragDropEffects.Move;
                }
            } else if (this.MyDragDropHasFile) {
                if (RowItem == null) {
                    Args.Effect = DragDropEffects.None;
                } else {
                    Args.Effect = DragDropEffects.Copy;
                }
            }
        }

        /// <summary>
        /// Commits a rename. The row is re-keyed in its parent's dictionary (or the root
        /// dictionary), renamed, and its siblings are re-sorted. ChangedNameEvent then gets the new
        /// and old full paths, and the grid is rebuilt from MyRootList so the row moves to its
        /// sorted place and stays in view.
        /// </summary>
        private void Data_EditEndEvent(object Value, int RowIndex, TDDataRowItem RowItem, int ItemIndex, TDDataItem Item) {
            TDProtectedFolderRow row = (TDProtectedFolderRow) RowItem;
            TDProtectedFolderRow parent = (TDProtectedFolderRow) RowItem.Parent;
            string key = (string) Value;
            if (row.Name != key) {
                // The old path must be read before ChangedName runs, because GetDirectoryPath
                // reads the current name.
                string str2 = this.GetDirectoryPath(row);
                if (parent == null) {
                    this.MyRootDictionary.Remove(row.Name.ToLower());
                    this.MyRootDictionary[key.ToLower()] = row;
                    row.ChangedName(key);
                    // The root list sorts its own List<TDProtectedFolderRow>, while children sort
                    // a List<TDDataRowItem>; CompareName serves both through a method group
                    // conversion.
                    this.MyRootList.Sort(new Comparison<TDProtectedFolderRow>(TDProtectedFolderControl.CompareName));
                } else {
                    parent.ItemDictionary.Remove(row.Name.ToLower());
                    parent.ItemDictionary[key.ToLower()] = row;
                    row.ChangedName(key);
                    parent.RowList.Sort(new Comparison<TDDataRowItem>(TDProtectedFolderControl.CompareName));
                }
                string str3 = this.GetDirectoryPath(row);
                if (this.g != null) {
                    this.g(str3, str2);
                }
                this.MyData.UpdateItemText(row, 4, key);
                // RowList order alone does not move the grid row, so the visible list is rebuilt
                // from the sorted roots.
                this.MyData.UpdateItemList(this.MyRootList);
                this.MyData.UpdateList();
                this.MyData.VisibleRow(row, TDVerticalAlignment.Center);
                this.MyData.UpdateMouse();
            }
        }

        /// <summary>
        /// Validates a name while it is being edited: Error is set when a sibling already uses the
        /// name, ignoring case. The lookup also finds the row's own key, so a change only in letter
        /// case, such as "Docs" to "docs", is marked as an error.
        /// </summary>
        private void Data_EditEvent(object Value, ref bool Error, int RowIndex, TDDataRowItem RowItem, int ItemIndex, TDDataItem Item) {
            TDProtectedFolderRow row = (TDProtectedFolderRow) RowItem;
            TDProtectedFolderRow parent = (TDProtectedFolderRow) RowItem.Parent;
            string key = (string) Value;
            if (row.Name != key) {
                if (parent == null) {
                    if (this.MyRootDictionary.ContainsKey(key.ToLower())) {
                        Error = true;
                    }
                } else if (parent.ItemDictionary.ContainsKey(key.ToLower())) {
                    Error = true;
                }
            }
        }

        private void Data_ExpandedEvent(bool Down, MouseButtons Button, int RowIndex, TDDataRowItem RowItem, int ItemIndex, TDDataItem Item) {
        }

        /// <summary>
        /// On a left-button press with a listener, the selection is handed to MoveEvent. The flag
        /// is true only during that call, so drag events raised while the listener runs take the
        /// folder-move branch.
        /// </summary>
        private void Data_MoveEvent(bool Down, MouseButtons Button, int RowIndex, TDDataRowItem RowItem, TDDataRowItem OverItem) {
            if ((Down && (Button == MouseButtons.Left)) && (this.h != null)) {
                this.MyUseDragDrop = true;
                this.h(this.MyData.RowSelectList);
                this.MyUseDragDrop = false;
                GC.Collect();
            }
        }

        /// <summary>
        /// A finished multi-selection refreshes the counts and reports null, because no single
        /// folder is current.
        /// </summary>
        private void Data_MultiSelectEvent(bool Down, MouseButtons Button, int Count) {
            if (!Down) {
                this.UpdatePanel(false, false);
                if (this.f != null) {
                    this.f(null);
                }
            }
        }

        /// <summary>
        /// When a folder collapses, its hidden children are removed from the selection. The panel
        /// and listeners are refreshed only if the selected count actually changed.
        /// </summary>
        private void Data_ReducedEvent(bool Down, MouseButtons Button, int RowIndex, TDDataRowItem RowItem, int ItemIndex, TDDataItem Item) {
            if (Down) {
                int rowSelectCount = this.MyData.RowSelectCount;
                this.MyData.RemoveSelected(RowItem.RowList);
                this.MyData.UpdateSelectList();
                if (this.MyData.RowSelectCount != rowSelectCount) {
                    this.UpdatePanel(false, false);
                    if (this.f != null) {
                        this.f(null);
                    }
                }
            }
        }

        /// <summary>
        /// A finished single selection refreshes the panel and passes the clicked folder to
        /// UpdateEvent.
        /// </summary>
        private void Data_SelectEvent(bool Down, MouseButtons Button, int RowIndex, TDDataRowItem RowItem, int ItemIndex, TDDataItem Item) {
            if (!Down) {
                this.UpdatePanel(false, false);
                if (this.f != null) {
                    this.f((TDProtectedFolderRow) RowItem);
                }
            }
        }

        /// <summary>
        /// Adds a top-level folder, making the name unique by appending " (n)", and inserts the row
        /// into the grid at its sorted place. Unlike CreateDirectory, it never fails on a duplicate
        /// name.
        /// </summary>
        public TDProtectedFolderRow CreateRootDirectory(bool IsNew, string Name) {
            string str2 = Name;
            string key = Name.ToLower();
            int num = 1;
            // Example: if "Backup" and "Backup (1)" exist, the loop ends with "Backup (2)". Each
            // try is checked lower-cased.
            while (this.MyRootDictionary.ContainsKey(key)) {
                Name = str2 + " (" + num + ")";
                key = Name.ToLower();
                num++;
            }
            TDProtectedFolderRow row = TDProtectedFolderRow.MakeRow(IsNew, Name, null);
            this.MyRootDictionary[key] = row;
            this.MyRootList.Add(row);
            if (this.MyRootList.Count == 0) {
                this.MyData.AddRowItem(row);
            } else {
                // After sorting, the new row goes at the end of the grid if it sorts last;
                // otherwise it goes before its next sorted sibling, so grid order matches list
                // order.
                this.MyRootList.Sort(new Comparison<TDProtectedFolderRow>(TDProtectedFolderControl.CompareName));
                int index = this.MyRootList.IndexOf(row);
                if (index == (this.MyRootList.Count - 1)) {
                    this.MyData.AddRowItem(row);
                } else {
                    this.MyData.InsertBeforeRowItem(this.MyRootList[index + 1], row);
                }
            }
            this.MyData.UpdateList();
            this.MyData.DrawControl();
            return row;
        }

        /// <summary>
        /// Creates a folder under ParentItem, or at the top level when it is null. If the name is
        /// already used by a file it returns ExitsAsFile; if it is used by a folder it returns
        /// ExitsAsFolder, or with Combine returns Nothing and hands back the existing folder.
        /// Otherwise it creates, registers and shows a new row and returns Nothing.
        /// </summary>
        public TDExchangeSystemResult CreateDirectory(bool Combine, bool IsNew, string Name, TDProtectedFolderRow ParentItem, out TDProtectedFolderRow FolderItem) {
            ITDProtectedItem item = null;
            string key = Name.ToLower();
            if (ParentItem == null) {
                if (this.MyRootDictionary.TryGetValue(key, out item)) {
                    if (item.IsFile) {
                        FolderItem = null;
                        return TDExchangeSystemResult.ExitsAsFile;
                    }
                    // Combine lets callers merge into an existing folder, for example while
                    // copying a tree, instead of failing.
                    if (!Combine) {
                        FolderItem = null;
                        return TDExchangeSystemResult.ExitsAsFolder;
                    }
                    FolderItem = (TDProtectedFolderRow) item;
                    return TDExchangeSystemResult.Nothing;
                }
            } else if (ParentItem.ItemDictionary.TryGetValue(key, out item)) {
                if (item.IsFile) {
                    FolderItem = null;
                    return TDExchangeSystemResult.ExitsAsFile;
                }
                if (!Combine) {
                    FolderItem = null;
                    return TDExchangeSystemResult.ExitsAsFolder;
                }
                FolderItem = (TDProtectedFolderRow) item;
                return TDExchangeSystemResult.Nothing;
            }
            // The name is used as given; there is no " (n)" suffixing here, so callers pick free
            // names themselves, as InsertFolder does with FolderName.
            FolderItem = TDProtectedFolderRow.MakeRow(IsNew, Name, ParentItem);
            if (ParentItem == null) {
                this.MyRootDictionary[key] = FolderItem;
                this.MyRootList.Add(FolderItem);
                if (this.MyRootList.Count == 0) {
                    this.MyData.AddRowItem(FolderItem);
                } else {
                    this.MyRootList.Sort(new Comparison<TDProtectedFolderRow>(TDProtectedFolderControl.CompareName));
                    int index = this.MyRootList.IndexOf(FolderItem);
                    if (index == (this.MyRootList.Count - 1)) {
                        this.MyData.AddRowItem(FolderItem);
                    } else {
                        this.MyData.InsertBeforeRowItem(this.MyRootList[index + 1], FolderItem);
                    }
                }
                this.MyData.UpdateList();
                this.MyData.DrawControl();
            } else {
                ParentItem.ItemDictionary[key] = FolderItem;
                // The first child creates the list and sets the expand image; RemoveFolder and
                // FolderRemove undo both when the last child goes.
                if (ParentItem.RowList == null) {
                    ParentItem.RowList = new List<TDDataRowItem>();
                    ParentItem.SetExpandableImage(2, this.MyDataExpandedWidth);
                }
                ParentItem.RowList.Add(FolderItem);
                ParentItem.RowList.Sort(new Comparison<TDDataRowItem>(TDProtectedFolderControl.CompareName));
                // A collapsed parent gets only a row-width update; the new row is shown when the
                // parent is next expanded.
                if (ParentItem.Expanded) {
                    this.MyData.InsertRowItem(ParentItem, FolderItem);
                    this.MyData.UpdateList();
                    this.MyData.DrawControl();
                } else {
                    this.MyData.UpdateRowWidth(FolderItem);
                }
            }
            return TDExchangeSystemResult.Nothing;
        }

        /// <summary>
        /// Registers a file under a folder by lower-cased name and returns true. It returns false
        /// for a null item, a null folder or a non-file. A same-named entry is replaced, whatever
        /// its kind. The top level cannot hold files.
        /// </summary>
        public bool AddFile(ITDProtectedItem Item, TDProtectedFolderRow ParentItem) {
            if (Item == null) {
                return false;
            }
            if (ParentItem == null) {
                return false;
            }
            if (!Item.IsFile) {
                return false;
            }
            ParentItem.ItemDictionary[Item.Name.ToLower()] = Item;
            return true;
        }

        /// <summary>
        /// Resolves a backslash-separated path, ignoring case, by walking the dictionaries from the
        /// root. It returns null when any segment is missing. Reaching a file ends the walk at
        /// once, so "a\f.txt\x" returns f.txt when f.txt is a file.
        /// </summary>
        public ITDProtectedItem GetProtectedItem(string Path) {
            if ((Path == null) || (Path == string.Empty)) {
                return null;
            }
            Path = Path.ToLower();
            string[] strArray = Path.Split(new char[] { '\\' });
            ITDProtectedItem item = null;
            if (!this.MyRootDictionary.TryGetValue(strArray[0], out item)) {
                return null;
            }
            if (item.IsFile) {
                return item;
            }
            for (int i = 1; i < strArray.Length; i++) {
                if (!((TDProtectedFolderRow) item).ItemDictionary.TryGetValue(strArray[i], out item)) {
                    return null;
                }
                if (item.IsFile) {
                    return item;
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a row's full path by climbing Parent links and joining names with
        /// IODirectory.DirectorySeparator. A row C under B under A gives "A", then the separator,
        /// "B", the separator and "C". A null row gives an empty string.
        /// </summary>
        public string GetDirectoryPath(TDProtectedFolderRow ParentItem) {
            if (ParentItem == null) {
                return string.Empty;
            }
            string name = ParentItem.Name;
            while (true) {
                ParentItem = (TDProtectedFolderRow) ParentItem.Parent;
                if (ParentItem == null) {
                    return name;
                }
                name = ParentItem.Name + IODirectory.DirectorySeparator + name;
            }
        }

        /// <summary>
        /// Only the end of an exchange does work: it clears hover, refreshes selection and rows,
        /// and recomputes the panel figures without toggling it.
        /// </summary>
        public void Exchange(bool Begin) {
            if (!Begin) {
                this.MyData.ClearHover();
                this.MyData.UpdateSelectList();
                this.MyData.UpdateList();
                this.UpdatePanel(false, true);
            }
        }

        /// <summary>
        /// Turns file-move mode on with its source folder, or off again. Callers must end it with
        /// false, or later drags keep refusing that folder.
        /// </summary>
        public void DragDrop(bool Begin, TDProtectedFolderRow ParentItem) {
            if (Begin) {
                this.MyUseDragDropFile = true;
                this.MyDragDropFolderRow = ParentItem;
            } else {
                this.MyUseDragDropFile = false;
                this.MyDragDropFolderRow = null;
            }
        }

        /// <summary>
        /// Clears the model and the grid and also takes away the statistics panel, then redraws.
        /// Release does the same clearing without touching the panel or redrawing.
        /// </summary>
        public void Empty() {
            this.MyRootList.Clear();
            this.MyRootDictionary.Clear();
            this.MyData.ClearList();
            this.MyData.Panel = null;
            this.MyData.UpdateList();
            this.DrawControl();
            this.MyData.UpdateMouse();
        }

        /// <summary>
        /// Creates a folder with a free default name under the single selected folder, or at the
        /// top level, then scrolls to it and opens the name editor. Nothing happens when the grid
        /// row count is at int.MaxValue.
        /// </summary>
        public void InsertFolder() {
            if (this.MyData.RowCount != 0x7fffffff) {
                TDProtectedFolderRow row = (TDProtectedFolderRow) this.MyData.RowSingleSelectItem;
                string name = this.FolderName(row);
                TDProtectedFolderRow row2 = null;
                // Combine is true, but FolderName has already picked an unused name, so a new row
                // is expected.
                if (this.CreateDirectory(true, true, name, row, out row2) == TDExchangeSystemResult.Nothing) {
                    this.MyData.VisibleRow(row2, TDVerticalAlignment.Center);
                    this.FolderEdit(row2);
                    this.UpdatePanel(false, true);
                }
            }
        }

        public void Release() {
            this.MyRootList.Clear();
            this.MyRootDictionary.Clear();
            this.MyData.ClearList();
            this.MyData.UpdateList();
        }

        /// <summary>
        /// Counterpart of AddFile. It removes the file's lower-cased key from the folder and
        /// returns true, and applies the same null and non-file checks.
        /// </summary>
        public bool RemoveFile(ITDProtectedItem Item, TDProtectedFolderRow ParentItem) {
            if (Item == null) {
                return false;
            }
            if (ParentItem == null) {
                return false;
            }
            if (!Item.IsFile) {
                return false;
            }
            ParentItem.ItemDictionary.Remove(Item.Name.ToLower());
            return true;
        }

        /// <summary>
        /// Removes every selected folder from the model (root list and dictionary, or parent list
        /// and dictionary), then rebuilds the grid from MyRootList and refreshes the selection and
        /// counts.
        /// </summary>
        public void RemoveFolder() {
            foreach (TDProtectedFolderRow row in this.MyData.RowSelectList) {
                TDProtectedFolderRow parent = (TDProtectedFolderRow) row.Parent;
                if (parent == null) {
                    this.MyRootList.Remove(row);
                    this.MyRootDictionary.Remove(row.Name.ToLower());
                } else {
                    parent.RowList.Remove(row);
                    parent.ItemDictionary.Remove(row.Name.ToLower());
                    // A parent left with no children drops its list and gets the empty image,
                    // matching the state of a folder that never had children.
                    if (parent.RowList.Count == 0) {
                        parent.RowList = null;
                        parent.SetEmpty(2, this.MyDataExpandedWidth);
                    }
                }
            }
            // Grid rows are not removed one by one here; the whole visible list is rebuilt from
            // the updated model.
            this.MyData.UpdateItemList(this.MyRootList);
            this.MyData.UpdateSelectList();
            this.MyData.UpdateList();
            this.UpdatePanel(false, true);
        }

        /// <summary>
        /// Two passes over the selection. First, folders whose whole subtree holds no files are
        /// removed from grid and model. Then, for selected folders that still hold items, only
        /// their empty descendant folders are removed. The first pass must run first:
        /// FolderRemoveNoFile empties the dictionaries that FolderRemove looks for.
        /// </summary>
        public void RemoveSelectedDirectories() {
            foreach (TDProtectedFolderRow row in this.MyData.RowSelectList) {
                if (this.FolderRemoveNoFile(row)) {
                    TDProtectedFolderRow parent = (TDProtectedFolderRow) row.Parent;
                    if (parent == null) {
                        this.MyData.RemoveRowItem(false, row, null);
                        this.MyRootList.Remove(row);
                        this.MyRootDictionary.Remove(row.Name.ToLower());
                    } else {
                        this.MyData.RemoveRowItem(false, row, parent);
                        parent.ItemDictionary.Remove(row.Name.ToLower());
                        if (parent.RowList.Count == 0) {
                            parent.SetSelectableRowIndex(2, this.MyDataExpandedWidth);
                            parent.RowList = null;
                            parent.Expanded = false;
                        }
                    }
                }
            }
            // Folders removed in the first pass have empty dictionaries and are skipped here.
            foreach (TDProtectedFolderRow row3 in this.MyData.RowSelectList) {
                if (row3.ItemDictionary.Count > 0) {
                    this.FolderRemove(row3);
                }
            }
        }

        /// <summary>
        /// Shows, hides or refreshes the statistics panel. With UseChanged true it toggles: a shown
        /// panel is hidden, a hidden one is filled and shown. With UseChanged false it refreshes
        /// the figures only when the panel is shown. UpdatePaint asks for a redraw afterwards.
        /// </summary>
        public void UpdatePanel(bool UseChanged, bool UpdatePaint) {
            // Hiding needs no figures, so the counting below is skipped.
            if (UseChanged && (this.MyData.Panel != null)) {
                this.MyData.Panel = null;
                if (UpdatePaint) {
                    this.MyData.DrawControl();
                }
            } else if (!UseChanged && (this.MyData.Panel == null)) {
                if (UpdatePaint) {
                    this.MyData.DrawControl();
                }
            } else {
                int num = 0;
                int num2 = 0;
                int num3 = 0;
                long num4 = 0L;
                int num6 = 0;
                long num7 = 0L;
                int num8 = 0;
                int num9 = 0;
                long num10 = 0L;
                long size = 0L;
                long totalPhyscialMemory = IOMemory.TotalPhyscialMemory;
                long num14 = IOMemory.TotalPhyscialMemory - IOMemory.AvailPhyscialMemory;
                long availPhyscialMemory = IOMemory.AvailPhyscialMemory;
                // Selected figures: one per selected row, plus the file count and total size that
                // GetFileCount reports for each row.
                foreach (TDProtectedFolderRow row in this.MyData.RowSelectList) {
                    num2++;
                    num += row.GetFileCount(ref size);
                }
                // Totals over the whole tree. Each root counts itself in the folder total and,
                // when it is new, in the new-folder total, plus whatever its Get methods report
                // for the levels below.
                foreach (TDProtectedFolderRow row2 in this.MyRootList) {
                    if (row2.IsNew) {
                        num3++;
                    }
                    num3 += row2.GetNewFolderCount();
                    num6 += row2.GetNewFileCount(ref num4);
                    num8++;
                    num8 += row2.GetFolderCount();
                    num9 += row2.GetFileCount(ref num7);
                    num10 += row2.GetMemorySize();
                }
                // Memory segments 0, 1 and 4 are refreshed with the same formulas as
                // ColorStripMemory_UpdateEvent, so the strip matches the new counts.
                this.MyColorStripMemory.SetItem(0, this.GetMemoryString(num14) + this.MyPanelUseMemText, 0L, num14);
                this.MyColorStripMemory.SetItem(1, this.GetMemoryString(availPhyscialMemory) + this.MyPanelFreeMemText, num14, totalPhyscialMemory);
                this.MyColorStripMemory.SetItem(4, this.GetMemoryString(num10) + this.MyPanelArchivMemText, num14 - num10, num14);
                this.MyLabelFolderSelectCount.Text = num2 + this.MyPanelFolderSelectText;
                this.MyLabelFolderNewCount.Text = num3 + this.MyPanelFolderNewText;
                this.MyLabelFolderCount.Text = num8 + this.MyPanelFolderCountText;
                this.MyLabelFileSelectCount.Text = num + this.MyPanelFileSelectText;
                this.MyLabelFileNewCount.Text = num6 + this.MyPanelFileNewText;
                this.MyLabelFileCount.Text = num9 + this.MyPanelFileCountText;
                this.MyLabelFileSelectSize.Text = this.GetSizeString(size);
                this.MyLabelFileNewSize.Text = this.GetSizeString(num4);
                this.MyLabelFileSize.Text = this.GetSizeString(num7);
                // Setting Panel is what makes the statistics visible; the labels were filled
                // first, so the panel never appears with stale values.
                this.MyData.Panel = this.MyPanel;
                if (UpdatePaint) {
                    this.MyData.DrawControl();
                }
            }
        }

        /// <summary>
        /// Raised after a rename; both paths are full paths from GetDirectoryPath, the new one
        /// first.
        /// </summary>
        public delegate void ChangedNameHandle(string NewPath, string OldPath);

        /// <summary>
        /// MoveFolder is true for a folder drag started in this grid. MoveFile is true in file-move
        /// mode, where ParentItem is the source folder; otherwise ParentItem is the drop target.
        /// DestPath is the target's full path, or empty for the top level.
        /// </summary>
        public delegate void DragDropHandle(bool MoveFolder, bool MoveFile, string DestPath, TDProtectedFolderRow ParentItem, DragEventArgs Args);

        /// <summary>
        /// Receives the grid's live selection list when a left-button move starts.
        /// </summary>
        public delegate void MoveHandle(List<TDDataRowItem> ItemList);

        /// <summary>
        /// Receives the newly selected folder, or null after multi-selection, a selection change on
        /// collapse, or a clipboard change.
        /// </summary>
        public delegate void UpdateHandle(TDProtectedFolderRow FolderItem);
    }
}
