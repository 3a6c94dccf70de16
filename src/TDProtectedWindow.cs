/*
 * Runs the main window of an archive editor that keeps a tree of protected folders and files,
 * shown by a folder control on the splitter side and a file control in the main area. Every long
 * operation (inserting disk paths, pasting or dropping items, moving rows, loading or saving an
 * archive, shredding the temp folder) builds a list of TDExchangeItem objects and passes it to
 * TDExchangeWindow.Run, with this object as the ITDExchange callback. When Run returns true, the
 * starting method stores the kind of operation in MyExchangeAction and makes the device modal with
 * a wait cursor. FileExchangeResult later reads that field to finish the operation and clears the
 * modal state. The exchange workers call the public Create, Make and Move methods back to change
 * the tree. Copy and drag sources fill an IODragData with this window's handle, a file descriptor,
 * one content stream per file and a protected item list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using TDDraw;
using TDDrawUser;
using IOSystem;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;
using System.IO;

namespace TDFileProtected
{
public class TDProtectedWindow : ITDExchange
{
	#region Symbol, ToolIndex
	/// <summary>
	/// Passed as the image argument of AddToolImageButton. Several buttons share one symbol:
	/// Symbol_Open, for example, serves ToolIndex_Open, ToolIndex_FolderOpen and
	/// ToolIndex_FileOpen.
	/// </summary>
	private const int Symbol_Open = 0;
	private const int Symbol_Save = 1;
	private const int Symbol_Setting = 2;
	private const int Symbol_Copy = 3;
	private const int Symbol_Insert = 4;
	private const int Symbol_Panel = 5;
	private const int Symbol_NewFolder = 6;
	private const int Symbol_Remove = 7;
	private const int Symbol_ShowPlay = 8;
	private const int Symbol_Select = 9;

	/// <summary>
	/// IDs given to AddToolImageButton and matched in MainControl_ToolClickEvent. Each must stay
	/// unique, or two buttons would reach the same case.
	/// </summary>
	private const int ToolIndex_Open = 0;
	private const int ToolIndex_Save = 1;
	private const int ToolIndex_Setting = 2;
	private const int ToolIndex_FolderOpen = 3;
	private const int ToolIndex_FolderCopy = 4;
	private const int ToolIndex_FolderInsert = 5;
	private const int ToolIndex_FolderNew = 6;
	private const int ToolIndex_FolderPanel = 7;
	private const int ToolIndex_FolderRemove = 8;
	private const int ToolIndex_FileOpen = 9;
	private const int ToolIndex_FileCopy = 10;
	private const int ToolIndex_FileInsert = 11;
	private const int ToolIndex_FileSelect = 12;
	private const int ToolIndex_FileShowPlay = 13;
	private const int ToolIndex_FilePanel = 14;
	private const int ToolIndex_FileRemove = 15;

	#endregion
	#region Format Header
	/// <summary>
	/// Layout of the header flag byte. Bits 7 to 4 are single flags and bits 3 and 2 are reserved.
	/// The low two bits hold a size code read through HeaderFlagFileSizeMask (3), so the four
	/// FileSize values 0 to 3 exclude each other while the upper flags combine freely.
	/// </summary>
	public const byte HeaderFlagDirectory = (1 << 7);
	public const byte HeaderFlagDirectoryIndexS32 = (1 << 6);
	public const byte HeaderFlagNameUnicode = (1 << 5);
	public const byte HeaderFlagNameSizeU16 = (1 << 4);
	public const byte HeaderFlagReserve1 = (1 << 3);
	public const byte HeaderFlagReserve2 = (1 << 2);
	public const byte HeaderFlagFileSizeU64 = 3;
	public const byte HeaderFlagFileSizeU32 = 2;
	public const byte HeaderFlagFileSizeU16 = 1;
	public const byte HeaderFlagFileSizeU8 = 0;
	public const byte HeaderFlagFileSizeMask = 3;

	public const byte DirectoryChar = 17;
	public const byte DirectoryUnicode = 33;
	public const byte FileChar = 18;
	public const byte FileUnicode = 34;
	#endregion
	#region Binding

	#region Bool
	// Move Folder
	bool MyMoveFolder;
	#endregion
	#region Control
	// Window
	private TDWindowUser MyWindow;
	// Main
	private TDMainFrameControl MyMainControl;
	// Folder
	private TDProtectedFolderControl MyFolder;
	// File
	private TDProtectedFileControl MyFile;
	#endregion
	#region Tool
	// Open
	private TDMainToolItem MyToolOpen;
	// Save
	private TDMainToolItem MyToolSave;
	// Setting
	private TDMainToolItem MyToolSetting;
	// Folder Open
	private TDMainToolItem MyToolFolderOpen;
	// Folder Copy
	private TDMainToolItem MyToolFolderCopy;
	// Folder Insert
	private TDMainToolItem MyToolFolderInsert;
	// Folder New
	private TDMainToolItem MyToolFolderNew;
	// Folder Panel
	private TDMainToolItem MyToolFolderPanel;
	// Folder Remove
	private TDMainToolItem MyToolFolderRemove;
	// File Title
	private TDMainToolItem MyToolFileTitle;
	// File Open
	private TDMainToolItem MyToolFileOpen;
	// File Copy
	private TDMainToolItem MyToolFileCopy;
	// File Insert
	private TDMainToolItem MyToolFileInsert;
	// File Select All
	private TDMainToolItem MyToolFileSelect;
	// File Show Player Button
	private TDMainToolItem MyToolFileShowPlayerButton;
	// File Panel
	private TDMainToolItem MyToolFilePanel;
	// File Remove
	private TDMainToolItem MyToolFileRemove;
	#endregion

	// Exchange State
	private TDExchangeSystemAction MyExchangeAction;
	// Exchange : Save
	private TDExchangeSystemSave MyExchangeSave;
	// Exchange : Load
	private TDExchangeSystemLoad MyExchangeLoad;

	// Protected Load Save
	private IOFileProtected MyProtectedLoad;
	// Setting
	private TDSetting MySetting;
	// Size
	private Size MyMinimumSize;
	/// <summary>
	/// Start size computed at the end of InstallMainControl and applied by the constructor through
	/// ResizeWindow. MyMinimumSize, set there as well, becomes the device minimum.
	/// </summary>
	private Size MyWindowSize;
	// Other Args
	private TDProtectedSettingArgs MySettingArgs;
	/// <summary>
	/// Save dialog state shared by every save. ExchangeLoad also stores a non-empty password
	/// entered on load here, so the next save starts with it. Its UpdateEvent is answered by
	/// SaveArgs_UpdateEvent with a size estimate.
	/// </summary>
	private TDProtectedSaveArgs MySaveArgs;
	#endregion
	#region Language
	// Language
	private string[] MyLanguage;
	#endregion
	#region Path
	/// <summary>
	/// Full path of the last archive chosen in ToolOpen, used as the dialog's start location. It is
	/// written to settings on close only while UseArchiveLoad is on.
	/// </summary>
	private string MyArchiveLoadPath;
	/// <summary>
	/// Taken from MySaveArgs.FilePath after a confirmed save dialog. It is handed to
	/// MySaveArgs.Install at startup and written back on close only while UseArchiveSave is on.
	/// </summary>
	private string MyArchiveSavePath;
	/// <summary>
	/// Stores the last entry returned by the folder dialog as it is, unlike MyFileInsertPath, which
	/// keeps only a directory name.
	/// </summary>
	private string MyFolderInsertPath;
	/// <summary>
	/// ToolFileOpen stores Path.GetDirectoryName of the last picked file here, so the next dialog
	/// opens in that directory.
	/// </summary>
	private string MyFileInsertPath;
	#endregion

	/// <summary>
	/// The window that Run hands to Application.Run.
	/// </summary>
	public TDWindowUser WindowUser
	{
		get
		{
			return MyWindow;
		}
	}

	/// <summary>
	/// Builds state in a fixed order. Settings are read first because InstallMainControl reads
	/// panel flags, split factors and the window size from MySetting. The folder and file controls
	/// exist before the main control, which takes MyFolder as splitter control and MyFile as main
	/// control. The window comes last because it needs MyMinimumSize, MyWindowSize and the main
	/// control's region, all produced by InstallMainControl.
	/// </summary>
	public TDProtectedWindow()
	{
		#region Init

		// Language
		MyLanguage = TDProtectedLanguage.ProtectedWindowText;

		// Setting
		MySetting = TDSetting.GetModuleAlways("TDProtectedWindow");

		// Setting
		MySettingArgs = new TDProtectedSettingArgs();
		// Each flag falls back to the given default when its key is missing. ToolSetting writes
		// the same keys back.
		MySettingArgs.UseTempActived = MySetting.GetBoolean("UseTempActived", true);
		MySettingArgs.UseTempDelete = MySetting.GetBoolean("UseTempDelete", true);
		MySettingArgs.UseTempMessage = MySetting.GetBoolean("UseTempMessage", true);
		MySettingArgs.UseMemory = MySetting.GetBoolean("UseMemory", false);
		MySettingArgs.UseArchiveLoad = MySetting.GetBoolean("UseArchiveLoad", false);
		MySettingArgs.UseArchiveSave = MySetting.GetBoolean("UseArchiveSave", false);
		MySettingArgs.UseFolderInsert = MySetting.GetBoolean("UseFolderInsert", true);
		MySettingArgs.UseFileInsert = MySetting.GetBoolean("UseFileInsert", true);
		// The default is a FileProtected subfolder of the system temp path with a trailing
		// separator (see GetDefaultTempPath).
		MySettingArgs.TempPath = MySetting.GetString("TempPath", GetDefaultTempPath());
		// Remembered paths default to null, and the dialogs receive that null as their start
		// location when nothing was stored.
		MyArchiveLoadPath = MySetting.GetString("ArchiveLoadPath", null);
		MyArchiveSavePath = MySetting.GetString("ArchiveSavePath", null);
		MyFolderInsertPath = MySetting.GetString("FolderInsertPath", null);
		MyFileInsertPath = MySetting.GetString("FileInsertPath", null);

		// Save Args
		MySaveArgs = new TDProtectedSaveArgs();
		// SaveArgs_UpdateEvent answers the Install update type with the archive size and split
		// limits.
		MySaveArgs.UpdateEvent += new TDProtectedSaveArgs.UpdateHandle(SaveArgs_UpdateEvent);
		// Registers .pdata as the only save format. InstallMainControl announces the same
		// extension in the info window.
		MySaveArgs.AddFormat("Protected Data", ".pdata", MyLanguage[33]);
		MySaveArgs.Install(false, true, true, MyLanguage[34], TDProtectedSaveDefault.Documents, MyLanguage[35], 0, MyArchiveSavePath);
		// File key and password are on by default; ToolSave reads both flags when it builds the
		// save worker.
		MySaveArgs.UseFileKey = true;
		MySaveArgs.UsePassword = true;

		// Folder
		InstallFolderContol();
		// File
		InstallFileControl();
		// Main
		InstallMainControl();

		#endregion
		#region Control

		// Device
		MyWindow = new TDWindowUser(MyLanguage[0]);
		// Drops on the window reach this class through the folder and file controls' DragDropEvent
		// handlers.
		MyWindow.AllowDrop = true;
		MyWindow.Icon = Properties.Resources.IconFileProtectedWindow;
		MyWindow.Device.UseDeviceNotify = true;
		MyWindow.Device.UseClipboardViewer = true;
		MyWindow.Device.MinimumSize = MyMinimumSize;
		MyWindow.Device.MainControl = MyMainControl;
		// Region and minimum size come from the main control, so InstallMainControl must already
		// have run.
		MyWindow.Device.Region = MyMainControl.Region;
		// Places the window at 0,0 with the size computed in InstallMainControl.
		MyWindow.Device.ResizeWindow(0, 0, MyWindowSize.Width, MyWindowSize.Height);

		#endregion
	}

	/// <summary>
	/// Renames are forwarded to the file control, drags start in Folder_MoveEvent, drops arrive in
	/// Folder_DragDropEvent and selection changes reach Folder_UpdateEvent.
	/// </summary>
	private void InstallFolderContol()
	{
		MyFolder = new TDProtectedFolderControl();
		MyFolder.ChangedNameEvent += new TDProtectedFolderControl.ChangedNameHandle(Folder_ChangedNameEvent);
		MyFolder.MoveEvent += new TDProtectedFolderControl.MoveHandle(Folder_MoveEvent);
		MyFolder.DragDropEvent += new TDProtectedFolderControl.DragDropHandle(Folder_DragDropEvent);
		MyFolder.UpdateEvent += new TDProtectedFolderControl.UpdateHandle(Folder_UpdateEvent);
	}

	private void InstallFileControl()
	{
		// File
		MyFile = new TDProtectedFileControl();
		// Update refreshes the file buttons, Open launches a row, Move starts a drag and DragDrop
		// handles drops on the file pane.
		MyFile.UpdateEvent += new TDProtectedFileControl.UpdateHandle(File_UpdateEvent);
		MyFile.OpenEvent += new TDProtectedFileControl.OpenHandle(File_OpenEvent);
		MyFile.MoveEvent += new TDProtectedFileControl.MoveHandle(File_MoveEvent);
		MyFile.DragDropEvent += new TDProtectedFileControl.DragDropHandle(File_DragDropEvent);
		// Runs after the handlers are attached. The matching SaveSetting call runs in
		// MainControl_CloseEvent.
		MyFile.LoadSetting();
	}

	/// <summary>
	/// Builds the main frame and its toolbar, restores toggle states and splitter factors from
	/// settings, and computes the minimum and start window sizes. It reads MyFolder and MyFile, so
	/// both install methods must run before it.
	/// </summary>
	private void InstallMainControl()
	{
		// Main
		MyMainControl = new TDMainFrameControl(true, true, false, false, 250);
		MyMainControl.CloseEvent += new TDMainFrameControl.CloseHandle(MainControl_CloseEvent);
		MyMainControl.ClickEvent += new TDMainFrameControl.ClickHandle(MainControl_ClickEvent);
		MyMainControl.ToolClickEvent += new TDMainFrameControl.ToolClickHandle(MainControl_ToolClickEvent);
		// Main Image
		MyMainControl.UseButtonApply = false;
		MyMainControl.MainImage = TDGlobalSetting.ZoomImage(Properties.Resources.ImageSoftwareSmall, Properties.Resources.ImageSoftwareMiddle, Properties.Resources.ImageSoftwareLarge, 120, 29);
		MyMainControl.MainImageMode = TDDrawMode.Zoom;
		// Info Window
		MyMainControl.InfoArgs.AddProgramInfo("TDFileProtected", "4abfb49a-f081-479f-ab13-b7558c5084c0");
		MyMainControl.InfoArgs.AddFileExtension("Protected Data", ".pdata", MyLanguage[33]);
		// Tool Image
		MyMainControl.ToolImage = TDGlobalSetting.ZoomImage(Properties.Resources.ImageProtectedWindowSmall, Properties.Resources.ImageProtectedWindowMiddle, Properties.Resources.ImageProtectedWindowLarge, 20, 20);
		MyMainControl.ToolImageSize = TDGlobalSetting.ZoomSize(20, 20);
		// Tool
		MyToolOpen = MyMainControl.AddToolImageButton(true, false, ToolIndex_Open, Symbol_Open, MyLanguage[1]);
		MyToolSave = MyMainControl.AddToolImageButton(true, false, ToolIndex_Save, Symbol_Save, MyLanguage[2]);
		MyToolSetting = MyMainControl.AddToolImageButton(true, false, ToolIndex_Setting, Symbol_Setting, MyLanguage[3]);
		// AddToolEmpty spaces the groups. The caption that follows has ID -1, so
		// MainControl_ToolClickEvent matches no case for it.
		MyMainControl.AddToolEmpty();
		MyMainControl.AddToolTextButton(false, false, -1, MyLanguage[17], 0xFFD45714u, null);
		MyToolFolderOpen = MyMainControl.AddToolImageButton(true, false, ToolIndex_FolderOpen, Symbol_Open, MyLanguage[4]);
		MyToolFolderCopy = MyMainControl.AddToolImageButton(true, false, ToolIndex_FolderCopy, Symbol_Copy, MyLanguage[5]);
		MyToolFolderInsert = MyMainControl.AddToolImageButton(true, false, ToolIndex_FolderInsert, Symbol_Insert, MyLanguage[6]);
		MyToolFolderNew = MyMainControl.AddToolImageButton(true, false, ToolIndex_FolderNew, Symbol_NewFolder, MyLanguage[7]);
		MyToolFolderPanel = MyMainControl.AddToolImageButton(true, true, ToolIndex_FolderPanel, Symbol_Panel, MyLanguage[8]);
		MyMainControl.AddToolEmpty();
		MyToolFolderRemove = MyMainControl.AddToolImageButton(true, false, ToolIndex_FolderRemove, Symbol_Remove, MyLanguage[9]);
		MyMainControl.AddToolEmpty();
		// The file caption starts at "0 " plus the item text and is rewritten by UpdateFileButton
		// with the current item count.
		MyToolFileTitle = MyMainControl.AddToolTextButton(false, false, -1, "0 " + MyLanguage[18], 0xFFD45714u, null);
		MyToolFileOpen = MyMainControl.AddToolImageButton(true, false, ToolIndex_FileOpen, Symbol_Open, MyLanguage[10]);
		MyToolFileCopy = MyMainControl.AddToolImageButton(true, false, ToolIndex_FileCopy, Symbol_Copy, MyLanguage[11]);
		MyToolFileInsert = MyMainControl.AddToolImageButton(true, false, ToolIndex_FileInsert, Symbol_Insert, MyLanguage[12]);
		MyToolFileSelect = MyMainControl.AddToolImageButton(true, false, ToolIndex_FileSelect, Symbol_Select, MyLanguage[13]);
		MyToolFileShowPlayerButton = MyMainControl.AddToolImageButton(true, true, ToolIndex_FileShowPlay, Symbol_ShowPlay, MyLanguage[14]);
		MyToolFilePanel = MyMainControl.AddToolImageButton(true, true, ToolIndex_FilePanel, Symbol_Panel, MyLanguage[15]);
		MyMainControl.AddToolEmpty();
		MyToolFileRemove = MyMainControl.AddToolImageButton(true, false, ToolIndex_FileRemove, Symbol_Remove, MyLanguage[16]);
		// Widths are recomputed once every button exists, before the toggle states are restored
		// from settings.
		MyMainControl.UpdateToolWidth();
		// Toggle defaults are folder panel off, player button on and file panel off. Install
		// copies these states into the file control, and MainControl_CloseEvent writes them back.
		MyToolFolderPanel.Select = MySetting.GetBoolean("UseFolderPanel", false);
		MyToolFileShowPlayerButton.Select = MySetting.GetBoolean("ShowPlayerButton", true);
		MyToolFilePanel.Select = MySetting.GetBoolean("UseFilePanel", false);
		// Paint
		MyMainControl.SpliterControl = MyFolder;
		// Both factors are read with the bounds 0 and 1 and the default 0.2, and are saved again
		// on close.
		MyMainControl.SpliterFactor = MySetting.GetDouble("SplitFactor", 0, 1, 0.2);
		MyMainControl.SpliterFactorLast = MySetting.GetDouble("SplitFactorLast", 0, 1, 0.2);
		MyMainControl.MainControl = MyFile;

		// Size
		MyMinimumSize = MyMainControl.MinimumSize;
		// The reference size is built from the minimum size and a padding of 100 left and right
		// and 50 top and bottom. It only serves as the default when no stored size exists.
		Size ReferenceSize = TDWindowUser.GetReferenceWindowSize(new Padding(100, 50, 100, 50), MyMinimumSize);
		// Stored width and height are kept between the minimum size and 16000, with the reference
		// size as fallback.
		int WindowWidth = MySetting.GetInt32("WindowWidth", MyMinimumSize.Width, 16000, ReferenceSize.Width);
		int WindowHeight = MySetting.GetInt32("WindowHeight", MyMinimumSize.Height, 16000, ReferenceSize.Height);
		// The final size goes through GetReferenceWindowSize again, with the minimum size and 20.
		MyWindowSize = TDWindowUser.GetReferenceWindowSize(new Size(WindowWidth, WindowHeight), MyMinimumSize, 20);
	}

	#region Install
	/// <summary>
	/// Applies the restored toggle states to the file control, sets the button states without
	/// repainting and draws once. With TDGlobalSetting.ShowWindow set, Path is ignored: the info
	/// dialog is hooked to the main control's OpenEvent and the device is set modal. Otherwise an
	/// archive is loaded at once, but only for a non-null, non-empty path to an existing file; any
	/// other path leaves the window empty without a message.
	/// </summary>
	public void Install(string Path)
	{
		MyFile.ShowPlayerButton = MyToolFileShowPlayerButton.Select;
		MyFile.ShowPanel = MyToolFilePanel.Select;
		UpdateFolderButton(false);
		UpdateFileButton(false);
		MyFolder.UpdatePanel(MyToolFolderPanel.Select, false);
		MyFile.UpdatePanel(MyToolFilePanel.Select, false);
		MyMainControl.DrawControl();

		if (TDGlobalSetting.ShowWindow)
		{
			MyMainControl.OpenEvent += new TDMainFrameControl.OpenHandle(MainControl_OpenEvent);
			MyWindow.Device.UseModal = true;
		}
		else
		{
			if (Path == null) return;
			if (Path == string.Empty) return;
			if (!IOFile.Exists(Path)) return;
			// Load
			ExchangeLoad(Path);
		}
	}
	#endregion
	#region Error

	/// <summary>
	/// The title joins the window title text with the failing step's tag, such as
	/// "FolderCopyProtectItem/TDProtectItem", so identical messages from different steps can be
	/// told apart.
	/// </summary>
	private void ShowMessageSystemError(string ErrorCodeString, string ErrorMessage)
	{
		string MessageTitle = MyLanguage[0] + " (Methode: " + ErrorCodeString + ")";
		TDMessageLineWindow.ShowError(MessageTitle, ErrorMessage);
	}
	#endregion

	#region Exchange

	/// <summary>
	/// Turns disk paths into insert items under DirectoryPath, where an empty string means the
	/// archive root. Volumes and folders become directory items named after their last part. Files
	/// become file items but are dropped when the target is the root, so only folders can be added
	/// at top level. Paths of type None are skipped. Example: DirectoryPath "docs" and the path
	/// "C:\a\b.txt" give the target "docs\b.txt"; with an empty DirectoryPath that file is skipped.
	/// </summary>
	private void ExchangeInsert(string DirectoryPath, string[] Pathes)
	{
		List<TDExchangeItem> ItemList = new List<TDExchangeItem>();

		// Create Item and Calc Size

		// Name Format: No +\
		// DirectoryPath Format: .. + ..\
		if (DirectoryPath != string.Empty)
		{
			// A non-empty target gets a trailing backslash so that DirectoryPath + Name forms a
			// child path. The root stays empty, so names become top-level paths.
			if (!DirectoryPath.EndsWith("\\")) DirectoryPath += "\\";
		}
		IOSystemType SystemType;
		string Name;
		string Name2;
		string Name3;
		foreach (string MyPath in Pathes)
		{
			SystemType = IODirectory.GetSystemType(MyPath);
			switch (SystemType)
			{
				case IOSystemType.None: continue;
				case IOSystemType.Volume:
					Name = IOVolume.GetName(MyPath);
					// The source path loses any trailing backslash ("D:\" becomes "D:"), and the
					// volume's name becomes the folder name in the archive.
					ItemList.Add(new TDExchangeItem(false, false, true, IOSystemAction.CalcSize, Name, MyPath.TrimEnd('\\'), DirectoryPath + Name, new TDExchangeSystemInsertDirectory(this)));
					break;
				case IOSystemType.Folder:
					Name2 = IODirectory.GetName(MyPath);
					ItemList.Add(new TDExchangeItem(false, false, true, IOSystemAction.CalcSize, Name2, MyPath.TrimEnd('\\'), DirectoryPath + Name2, new TDExchangeSystemInsertDirectory(this)));
					break;
				case IOSystemType.File:
					Name3 = IOFile.GetFileName(MyPath);
					if (DirectoryPath != string.Empty)
					{
						ItemList.Add(new TDExchangeItem(true, false, true, IOSystemAction.CalcSize, Name3, MyPath, DirectoryPath + Name3, new TDExchangeSystemInsertFile(this)));
					}
					break;
			}
		}
		// State changes only when Run returns true. Both controls then enter exchange mode until
		// FileExchangeResult calls Exchange(false) for the Insert action.
		if (TDExchangeWindow.Run(1000, MyWindow.Device, this, ItemList))
		{
			MyFolder.Exchange(true);
			MyFile.Exchange(true);
			MyExchangeAction = TDExchangeSystemAction.Insert;
			MyWindow.Device.UseModal = true;
			MyWindow.Device.Cursor = Cursors.WaitCursor;
		}
	}

	/// <summary>
	/// Pastes items copied from this program's own clipboard format. The TDProtectItem block is a
	/// flat list in which each entry names its parent folder by Index, with -1 marking top-level
	/// entries. Top-level entries become exchange items, while nested ones are attached to their
	/// parent's ItemList so the directory worker carries them. Contents are read later through the
	/// FileContents format by the copy workers.
	/// </summary>
	private void ExchangeCopyProtectItem(string DestPath, System.Windows.Forms.IDataObject DataObj)
	{
		// Get Data
		System.Runtime.InteropServices.ComTypes.IDataObject CoreDataObj = (System.Runtime.InteropServices.ComTypes.IDataObject)DataObj;
		FORMATETC FormatETC = new FORMATETC();
		STGMEDIUM STGMedium = new STGMEDIUM();

		// Get Data Item
		FormatETC.cfFormat = (short)IODragDrop.GetFormatID("TDProtectItem");
		FormatETC.dwAspect = DVASPECT.DVASPECT_CONTENT;
		FormatETC.lindex = -1;
		FormatETC.tymed = TYMED.TYMED_HGLOBAL;
		try
		{
			IODragDrop.GetData(CoreDataObj, ref FormatETC, out STGMedium);
		}
		catch (Exception ex)
		{
			ShowMessageSystemError("FolderCopyProtectItem/TDProtectItem", ex.Message);
			return;
		}

		// Create Item and Calc Size
		IOFileProtectedItem[] ItemAry = IOFileProtected.GetProtectedItems(STGMedium.unionmember);
		List<TDExchangeItem> ItemList = new List<TDExchangeItem>();
		// i counts every entry, folders included. The copy sources in this class fill
		// ProtectedData and the descriptor in the same order, so i equals the entry's descriptor
		// position.
		int i = 0;

		// Protected Folder
		List<TDExchangeSystemCopyItem> ParentList = new List<TDExchangeSystemCopyItem>();

		// File Stream
		short FormatID = (short)IODragDrop.GetFormatID("FileContents");
		// The format switches to FileContents as an IStream for the workers. lindex stays -1 for
		// all files here; each worker gets its entry number through TDExchangeSystemCopyItem.
		FormatETC.cfFormat = FormatID;
		FormatETC.dwAspect = DVASPECT.DVASPECT_CONTENT;
		FormatETC.lindex = -1;
		FormatETC.tymed = TYMED.TYMED_ISTREAM;

		// Item
		foreach (IOFileProtectedItem MyItem in ItemAry)
		{
			TDExchangeSystemCopyItem MySystem = new TDExchangeSystemCopyItem(MyItem, i);

			switch (MyItem.Type)
			{
				// ParentList holds folders only, in arrival order, so Index means the n-th folder
				// rather than the n-th entry. This matches the numbering built by
				// FolderProtectedData, and a parent must arrive before its children. Each folder
				// is added before the Index test so nested folders can receive children too.
				case 0: // Folder
					ParentList.Add(MySystem);
					if (MyItem.Index == -1)
					{
						ItemList.Add(new TDExchangeItem(false, false, true, IOSystemAction.CalcSize, MyItem.Name, MyItem.Name, DestPath + MyItem.Name, new TDExchangeSystemCopyDirectory(MySystem, CoreDataObj, FormatID, this)));
					}
					else
					{
						// An Index beyond the folders seen so far makes the list indexer throw
						// ArgumentOutOfRangeException.
						ParentList[MyItem.Index].ItemList.Add(MySystem);
					}
					break;
				// Type 1 uses MyItem.Path as its source. Type 2, which the descriptor paste below
				// also assigns, has no path and uses its name as the source label.
				case 1: // File
					if (MyItem.Index == -1)
					{
						ItemList.Add(new TDExchangeItem(true, false, true, IOSystemAction.CalcSize, MyItem.Name, MyItem.Path, DestPath + MyItem.Name, new TDExchangeSystemCopyFile(MySystem, CoreDataObj, FormatETC, this)));
					}
					else
					{
						ParentList[MyItem.Index].ItemList.Add(MySystem);
					}
					break;
				case 2:
					if (MyItem.Index == -1)
					{
						ItemList.Add(new TDExchangeItem(true, false, true, IOSystemAction.CalcSize, MyItem.Name, MyItem.Name, DestPath + MyItem.Name, new TDExchangeSystemCopyFile(MySystem, CoreDataObj, FormatETC, this)));
					}
					else
					{
						ParentList[MyItem.Index].ItemList.Add(MySystem);
					}
					break;
			}
			i++;
		}
		// Pasting records Insert, so FileExchangeResult only ends exchange mode and removes no
		// source rows.
		if (TDExchangeWindow.Run(1000, MyWindow.Device, this, ItemList))
		{
			MyFolder.Exchange(true);
			MyFile.Exchange(true);
			MyExchangeAction = TDExchangeSystemAction.Insert;
			MyWindow.Device.UseModal = true;
			MyWindow.Device.Cursor = Cursors.WaitCursor;
		}
	}

	/// <summary>
	/// Pastes virtual files offered through FileGroupDescriptorW. Each descriptor entry carries a
	/// relative path. Folders are keyed by their lower-cased path, so later entries find their
	/// parent through their lower-cased directory name; entries whose parent is not a listed folder
	/// become top-level items. Each file entry's FileContents stream is fetched at its own index to
	/// learn the size before the exchange starts.
	/// </summary>
	private void ExchangeCopyFileDescriptor(string DestPath, System.Windows.Forms.IDataObject DataObj)
	{
		// Get Data
		System.Runtime.InteropServices.ComTypes.IDataObject CoreDataObj = (System.Runtime.InteropServices.ComTypes.IDataObject)DataObj;
		FORMATETC FormatETC = new FORMATETC();
		STGMEDIUM STGMedium = new STGMEDIUM();

		// Get Data
		FormatETC.cfFormat = (short)IODragDrop.GetFormatID("FileGroupDescriptorW");
		FormatETC.dwAspect = DVASPECT.DVASPECT_CONTENT;
		FormatETC.lindex = -1;
		FormatETC.tymed = TYMED.TYMED_HGLOBAL;
		try
		{
			IODragDrop.GetData(CoreDataObj, ref FormatETC, out STGMedium);
		}
		catch (Exception ex)
		{
			ShowMessageSystemError("FolderCopyFileDescriptor/FileGroupDescriptorW", ex.Message);
			return;
		}

		// Create Item and Calc Size
		List<TDExchangeItem> ItemList = new List<TDExchangeItem>();

		// Protected Folder
		Dictionary<string, TDExchangeSystemCopyItem> ParentDictionary = new Dictionary<string, TDExchangeSystemCopyItem>();

		// File Descriptor
		IODragFileDescriptorData[] ItemAry = IODragDrop.GetGlobalMemoryFileDescriptor(STGMedium.unionmember);
		int i = 0;

		// File Stream
		short FormatID = (short)IODragDrop.GetFormatID("FileContents");
		FormatETC.cfFormat = FormatID;
		FormatETC.dwAspect = DVASPECT.DVASPECT_CONTENT;
		FormatETC.lindex = -1;
		FormatETC.tymed = TYMED.TYMED_ISTREAM;

		// Item
		string MyName;
		string MyPath;
		string MyParent;
		TDExchangeSystemCopyItem ParentItem;
		IOFileProtectedItem MyItem;
		TDExchangeSystemCopyItem MySystem;

		foreach (IODragFileDescriptorData ItemInfo in ItemAry)
		{
			// Every entry must carry the attributes field because the folder test reads it. The
			// first entry without it ends the whole paste, and nothing queued so far is run.
			if (((int)ItemInfo.Flag & (int)IODragFileDescriptorFlag.ATTRIBUTES) != (int)IODragFileDescriptorFlag.ATTRIBUTES)
			{
				ShowMessageSystemError("FolderCopyFileDescriptor/IODragFileDescriptorFlag", null);
				return;
			}

			// Name
			MyName = IOFile.GetFileName(ItemInfo.Name);
			// Lower-casing makes parent matching case-insensitive: "Docs\A.txt" looks up "docs".
			// MyName keeps the original case for display.
			MyPath = ItemInfo.Name.ToLower();
			MyParent = IODirectory.GetDirectoryName(MyPath);

			// Item
			MyItem = new IOFileProtectedItem(MyName);
			ParentItem = null;
			// ParentItem stays null when the directory is not a folder seen earlier, and the entry
			// is then queued at top level.
			ParentDictionary.TryGetValue(MyParent, out ParentItem);

			// Folder
			if (((int)ItemInfo.Attributes & 16) == 16)
			{
				// Attribute bit 16 (0x10) is the Win32 directory attribute, so such entries become
				// folders of type 0.
				MyItem.Type = 0;
				MySystem = new TDExchangeSystemCopyItem(MyItem, i);
				// A folder path that appears twice makes Dictionary.Add throw.
				ParentDictionary.Add(MyPath, MySystem);
				if (ParentItem == null)
				{
					ItemList.Add(new TDExchangeItem(false, false, true, IOSystemAction.CalcSize, MyItem.Name, MyItem.Name, DestPath + MyItem.Name, new TDExchangeSystemCopyDirectory(MySystem, CoreDataObj, FormatID, this)));
				}
				else
				{
					ParentItem.ItemList.Add(MySystem);
				}
			}
			else
			{
				// File
				FormatETC.lindex = i;
				// lindex was just set to this entry's number. FORMATETC is a struct, so the copy
				// handed to TDExchangeSystemCopyFile below keeps that index for its own worker.
				try
				{
					IODragDrop.GetData(CoreDataObj, ref FormatETC, out STGMedium);
				}
				catch (Exception ex2)
				{
					ShowMessageSystemError("FolderCopyFileDescriptor/FileContents", ex2.Message);
					return;
				}
				MyItem.Type = 2;
				// The size is read from the stream returned for this index and stored on the item,
				// so the exchange can total sizes before copying.
				MyItem.Size = IODragDrop.GetStreamStateSLargeSize(STGMedium.unionmember);
				MySystem = new TDExchangeSystemCopyItem(MyItem, i);
				if (ParentItem == null)
				{
					ItemList.Add(new TDExchangeItem(true, false, true, IOSystemAction.CalcSize, MyItem.Name, MyItem.Name, DestPath + MyItem.Name, new TDExchangeSystemCopyFile(MySystem, CoreDataObj, FormatETC, this)));
				}
				else
				{
					ParentItem.ItemList.Add(MySystem);
				}
			}
			i++;
		}
		// Like the protected paste, this records Insert.
		if (TDExchangeWindow.Run(1000, MyWindow.Device, this, ItemList))
		{
			MyFolder.Exchange(true);
			MyFile.Exchange(true);
			MyExchangeAction = TDExchangeSystemAction.Insert;
			MyWindow.Device.UseModal = true;
			MyWindow.Device.Cursor = Cursors.WaitCursor;
		}
	}

	/// <summary>
	/// Pastes into DirectoryPath (empty for the root). This program's own data wins when
	/// TDProtectHandle is present, but it also needs TDProtectItem and FileGroupDescriptorW, or
	/// nothing happens. Otherwise a file drop list is inserted from disk, and as a last resort
	/// virtual files are read from FileGroupDescriptorW. A clipboard with none of these leaves
	/// everything unchanged.
	/// </summary>
	private void ExchangePast(string DirectoryPath)
	{
		if (DirectoryPath != string.Empty)
		{
			// The backslash is added here because both copy methods build targets as DestPath +
			// name without adding one.
			if (!DirectoryPath.EndsWith("\\")) DirectoryPath += "\\";
		}
		if (IOClipboard.ContainsData("TDProtectHandle"))
		{
			if (!IOClipboard.ContainsData("TDProtectItem")) return;
			if (!IOClipboard.ContainsData("FileGroupDescriptorW")) return;
			ExchangeCopyProtectItem(DirectoryPath, Clipboard.GetDataObject());
		}
		else if (IOClipboard.GetFileDrop() != null)
		{
			string[] Pathes = IOClipboard.GetFileDrop();
			if (Pathes == null || Pathes.Length == 0) return;
			ExchangeInsert(DirectoryPath, Pathes);
		}
		else if (IOClipboard.ContainsData("FileGroupDescriptorW"))
		{
			ExchangeCopyFileDescriptor(DirectoryPath, Clipboard.GetDataObject());
		}
	}

	/// <summary>
	/// Moves the folder rows selected in the folder control to DestPath, each taking its current
	/// directory path as source. MyMoveFolder tells FileExchangeResult to remove the selected
	/// source folders once the move ends without cancel.
	/// </summary>
	private void ExchangeDragDropMoveFolder(string DestPath)
	{
		// Create Item and Calc Size
		List<TDExchangeItem> ItemList = new List<TDExchangeItem>();
		// An empty DestPath is the root, where names are used as they are. Otherwise a separator
		// joins folder and name.
		if (DestPath != string.Empty) DestPath += IODirectory.DirectorySeparator;
		foreach (TDProtectedFolderRow MyItem in MyFolder.RowSelectList)
		{
			ItemList.Add(new TDExchangeItem(false, false, true, IOSystemAction.CalcSize, MyItem.Name, MyFolder.GetDirectoryPath(MyItem), DestPath + MyItem.Name, new TDExchangeSystemMoveDirectory(MyItem, this)));
		}
		if (TDExchangeWindow.Run(1000, MyWindow.Device, this, ItemList))
		{
			MyFolder.Exchange(true);
			MyFile.Exchange(true);
			MyMoveFolder = true;
			MyExchangeAction = TDExchangeSystemAction.Move;
			MyWindow.Device.UseModal = true;
			MyWindow.Device.Cursor = Cursors.WaitCursor;
		}
	}

	/// <summary>
	/// Moves the selected file rows from the file control's directory into the folder ParentItem at
	/// DestPath. Files cannot be placed at the root, so an empty DestPath or a null ParentItem
	/// returns at once. Each worker gets the row, the old directory and the new parent, which
	/// MoveFile needs to relink the dictionaries.
	/// </summary>
	private void ExchangeDragDropMoveFile(string DestPath, TDProtectedFolderRow ParentItem)
	{
		if (DestPath == string.Empty) return;
		if (ParentItem == null) return;
		// Create Item and Calc Size
		string SourcePath = MyFile.DirectoryPath + IODirectory.DirectorySeparator;
		List<TDExchangeItem> ItemList = new List<TDExchangeItem>();
		DestPath += IODirectory.DirectorySeparator;
		string MyName;
		foreach (TDProtectedFileRow MyItem in MyFile.RowSelectList)
		{
			MyName = MyItem.Name;
			ItemList.Add(new TDExchangeItem(true, false, true, IOSystemAction.CalcSize, MyName, SourcePath + MyName, DestPath + MyName, new TDExchangeSystemMoveFile(MyItem, MyFile.DirectoryPath, ParentItem, this)));
		}
		if (TDExchangeWindow.Run(1000, MyWindow.Device, this, ItemList))
		{
			MyFolder.Exchange(true);
			MyFile.Exchange(true);
			MyExchangeAction = TDExchangeSystemAction.Move;
			MyWindow.Device.UseModal = true;
			MyWindow.Device.Cursor = Cursors.WaitCursor;
		}
	}

	/// <summary>
	/// Drop version of ExchangeCopyProtectItem with the same parent numbering. It appends the
	/// separator itself, records Move and returns only after the exchange has finished.
	/// </summary>
	private void ExchangeDragDropCopyProtectItem(string DestPath, DragEventArgs Args)
	{
		// Get Data
		System.Runtime.InteropServices.ComTypes.IDataObject CoreDataObj = (System.Runtime.InteropServices.ComTypes.IDataObject)Args.Data;
		FORMATETC FormatETC = new FORMATETC();
		STGMEDIUM STGMedium = new STGMEDIUM();

		// Get Data Item
		FormatETC.cfFormat = (short)IODragDrop.GetFormatID("TDProtectItem");
		FormatETC.dwAspect = DVASPECT.DVASPECT_CONTENT;
		FormatETC.lindex = -1;
		FormatETC.tymed = TYMED.TYMED_HGLOBAL;
		try
		{
			IODragDrop.GetData(CoreDataObj, ref FormatETC, out STGMedium);
		}
		catch (Exception ex)
		{
			ShowMessageSystemError("FolderDragDropCopyProtectItem/TDProtectItem", ex.Message);
			return;
		}

		// Create Item and Calc Size
		IOFileProtectedItem[] ItemAry = IOFileProtected.GetProtectedItems(STGMedium.unionmember);
		List<TDExchangeItem> ItemList = new List<TDExchangeItem>();
		if (DestPath != string.Empty) DestPath += IODirectory.DirectorySeparator;
		int i = 0;

		// Protected Folder
		short FormatID = (short)IODragDrop.GetFormatID("FileContents");
		FormatETC.cfFormat = FormatID;
		FormatETC.dwAspect = DVASPECT.DVASPECT_CONTENT;
		FormatETC.lindex = -1;
		FormatETC.tymed = TYMED.TYMED_ISTREAM;
		List<TDExchangeSystemCopyItem> ParentList = new List<TDExchangeSystemCopyItem>();

		// Item
		foreach (IOFileProtectedItem MyItem in ItemAry)
		{
			TDExchangeSystemCopyItem MySystem = new TDExchangeSystemCopyItem(MyItem, i);

			switch (MyItem.Type)
			{
				case 0: // Folder
					ParentList.Add(MySystem);
					if (MyItem.Index == -1)
					{
						ItemList.Add(new TDExchangeItem(false, false, true, IOSystemAction.CalcSize, MyItem.Name, MyItem.Name, DestPath + MyItem.Name, new TDExchangeSystemCopyDirectory(MySystem, CoreDataObj, FormatID, this)));
					}
					else
					{
						ParentList[MyItem.Index].ItemList.Add(MySystem);
					}
					break;
				case 1: // File
					if (MyItem.Index == -1)
					{
						ItemList.Add(new TDExchangeItem(true, false, true, IOSystemAction.CalcSize, MyItem.Name, MyItem.Path, DestPath + MyItem.Name, new TDExchangeSystemCopyFile(MySystem, CoreDataObj, FormatETC, this)));
					}
					else
					{
						ParentList[MyItem.Index].ItemList.Add(MySystem);
					}
					break;
				case 2:
					if (MyItem.Index == -1)
					{
						ItemList.Add(new TDExchangeItem(true, false, true, IOSystemAction.CalcSize, MyItem.Name, MyItem.Name, DestPath + MyItem.Name, new TDExchangeSystemCopyFile(MySystem, CoreDataObj, FormatETC, this)));
					}
					else
					{
						ParentList[MyItem.Index].ItemList.Add(MySystem);
					}
					break;
			}
			i++;
		}
		if (TDExchangeWindow.Run(1000, MyWindow.Device, this, ItemList))
		{
			MyFolder.Exchange(true);
			MyFile.Exchange(true);
			// Drops record Move, not Insert. MyMoveFolder stays false, so FileExchangeResult
			// removes no source folders.
			MyExchangeAction = TDExchangeSystemAction.Move;
			MyWindow.Device.UseModal = true;
			MyWindow.Device.Cursor = Cursors.WaitCursor;

			// Keeps the drop handler inside this method until FileExchangeResult clears UseModal.
			// It pumps messages every 15 ms so the exchange window and its callbacks keep running;
			// without the loop the handler would return before the copy ends.
			while (MyWindow.Device.UseModal)
			{
				Application.DoEvents();
				Thread.Sleep(15);
			}
		}
	}

	/// <summary>
	/// Drop version of ExchangeCopyFileDescriptor with the same lower-cased parent matching and
	/// per-file stream lookup. Like the other drop copy, it appends the separator, records Move and
	/// blocks until the exchange ends.
	/// </summary>
	private void ExchangeDragDropCopyFileDescriptor(string DestPath, DragEventArgs Args)
	{
		// Get Data
		System.Runtime.InteropServices.ComTypes.IDataObject CoreDataObj = (System.Runtime.InteropServices.ComTypes.IDataObject)Args.Data;
		FORMATETC FormatETC = new FORMATETC();
		STGMEDIUM STGMedium = new STGMEDIUM();

		// Get Data
		FormatETC.cfFormat = (short)IODragDrop.GetFormatID("FileGroupDescriptorW");
		FormatETC.dwAspect = DVASPECT.DVASPECT_CONTENT;
		FormatETC.lindex = -1;
		FormatETC.tymed = TYMED.TYMED_HGLOBAL;
		try
		{
			IODragDrop.GetData(CoreDataObj, ref FormatETC, out STGMedium);
		}
		catch (Exception ex)
		{
			ShowMessageSystemError("FolderDragDropCopyFileDescriptor/FileGroupDescriptorW", ex.Message);
			return;
		}

		// Create Item and Calc Size
		List<TDExchangeItem> ItemList = new List<TDExchangeItem>();
		if (DestPath != string.Empty) DestPath += IODirectory.DirectorySeparator;

		// Protected Folder
		Dictionary<string, TDExchangeSystemCopyItem> ParentDictionary = new Dictionary<string, TDExchangeSystemCopyItem>();

		// File Descriptor
		IODragFileDescriptorData[] ItemAry = IODragDrop.GetGlobalMemoryFileDescriptor(STGMedium.unionmember);
		int i = 0;

		// File Stream
		short FormatID = (short)IODragDrop.GetFormatID("FileContents");
		FormatETC.cfFormat = FormatID;
		FormatETC.dwAspect = DVASPECT.DVASPECT_CONTENT;
		FormatETC.lindex = -1;
		FormatETC.tymed = TYMED.TYMED_ISTREAM;

		// Item
		string MyName;
		string MyPath;
		string MyParent;
		TDExchangeSystemCopyItem ParentItem;
		IOFileProtectedItem MyItem;
		TDExchangeSystemCopyItem MySystem;

		foreach (IODragFileDescriptorData ItemInfo in ItemAry)
		{
			// As in the paste version, one entry without attributes ends the whole drop.
			if (((int)ItemInfo.Flag & (int)IODragFileDescriptorFlag.ATTRIBUTES) != (int)IODragFileDescriptorFlag.ATTRIBUTES)
			{
				ShowMessageSystemError("FolderDragDropCopyFileDescriptor/IODragFileDescriptorFlag", null);
				return;
			}

			// Name
			MyName = IOFile.GetFileName(ItemInfo.Name);
			MyPath = ItemInfo.Name.ToLower();
			MyParent = IODirectory.GetDirectoryName(MyPath);

			// Item
			MyItem = new IOFileProtectedItem(MyName);
			ParentItem = null;
			ParentDictionary.TryGetValue(MyParent, out ParentItem);

			// Folder
			if (((int)ItemInfo.Attributes & 16) == 16)
			{
				MyItem.Type = 0;
				MySystem = new TDExchangeSystemCopyItem(MyItem, i);
				ParentDictionary.Add(MyPath, MySystem);
				if (ParentItem == null)
				{
					ItemList.Add(new TDExchangeItem(false, false, true, IOSystemAction.CalcSize, MyItem.Name, MyItem.Name, DestPath + MyItem.Name, new TDExchangeSystemCopyDirectory(MySystem, CoreDataObj, FormatID, this)));
				}
				else
				{
					ParentItem.ItemList.Add(MySystem);
				}
			}
			else
			{
				// File
				FormatETC.lindex = i;
				// lindex holds this entry's number and is copied with the struct into the file
				// worker below.
				try
				{
					IODragDrop.GetData(CoreDataObj, ref FormatETC, out STGMedium);
				}
				catch (Exception ex2)
				{
					ShowMessageSystemError("FolderDragDropCopyFileDescriptor/FileContents", ex2.Message);
					return;
				}
				MyItem.Type = 2;
				MyItem.Size = IODragDrop.GetStreamStateSLargeSize(STGMedium.unionmember);
				MySystem = new TDExchangeSystemCopyItem(MyItem, i);
				if (ParentItem == null)
				{
					ItemList.Add(new TDExchangeItem(true, false, true, IOSystemAction.CalcSize, MyItem.Name, MyItem.Name, DestPath + MyItem.Name, new TDExchangeSystemCopyFile(MySystem, CoreDataObj, FormatETC, this)));
				}
				else
				{
					ParentItem.ItemList.Add(MySystem);
				}
			}
			i++;
		}
		if (TDExchangeWindow.Run(1000, MyWindow.Device, this, ItemList))
		{
			MyFolder.Exchange(true);
			MyFile.Exchange(true);
			MyExchangeAction = TDExchangeSystemAction.Move;
			MyWindow.Device.UseModal = true;
			MyWindow.Device.Cursor = Cursors.WaitCursor;

			// Same wait loop as in ExchangeDragDropCopyProtectItem.
			while (MyWindow.Device.UseModal)
			{
				Application.DoEvents();
				Thread.Sleep(15);
			}
		}
	}

	/// <summary>
	/// Opens an archive: it checks the file, asks for a password when needed, drops the previous
	/// archive and runs a single load item. CheckedArchiveFile can change MyPath through ref, which
	/// is why MyPath is reset to FilePath before the load item is built. NotFound and NotVaild stop
	/// with a message; any other result continues.
	/// </summary>
	private void ExchangeLoad(string FilePath)
	{
		// FilePath
		string MyPath = FilePath;

		// Get Info
		uint MyFileKey = 0;
		bool MyEncrypt = false;
		bool MyPassword = false;
		byte MyVersion = 0;
		byte MyFlag = 0;
		ulong MyLastOffset = 0;
		IOFileProtectedError Check = IOFileProtected.CheckedArchiveFile(ref MyPath, ref MyEncrypt, ref MyPassword, ref MyFileKey, ref MyVersion, ref MyFlag, ref MyLastOffset);
		switch (Check)
		{
			case IOFileProtectedError.NotFound:
				TDMessageLineWindow.ShowInformation(MyLanguage[21], null);
				return;
			case IOFileProtectedError.NotVaild:
				TDMessageLineWindow.ShowError(MyLanguage[22], null);
				return;
		}

		// Get Password
		string MyPass = string.Empty;
		// An archive with a password that is also encrypted asks for it. One with a password but
		// no encryption loads with an empty string. An archive without a password first asks a
		// yes/no question, stops on No, and otherwise prompts for a password.
		if (MyPassword)
		{
			if (MyEncrypt)
			{
				TDProtectedPassWindow.ShowDialog(ref MyPass);
			}
		}
		else
		{
			if (TDMessageLineWindow.ShowQuestion(MyLanguage[23], null) == DialogResult.No) return;
			TDProtectedPassWindow.ShowDialog(ref MyPass);
		}

		// Update Pass
		if (MyPass != null && MyPass != string.Empty)
		{
			// A non-empty entry becomes the password for the next save.
			MySaveArgs.UsePassword = true;
			MySaveArgs.Password = MyPass;
		}

		// Reset
		MyPath = FilePath;
		// The previous archive is closed and both controls are emptied before the new load runs,
		// even if Run later rejects the item. The clipboard is cleared only when its
		// TDProtectHandle is this window's handle, and the archive registered for copies is
		// released.
		if (MyProtectedLoad != null)
		{
			MyProtectedLoad.CloseFiles();
			MyProtectedLoad = null;
			MyFolder.Empty();
			MyFile.Empty();
			if (Clipboard.ContainsData("TDProtectHandle") && MyWindow.Device.Handle == IOClipboard.GetHandle("TDProtectHandle")) IOClipboard.Clear();
			IODragDropProtected.ReleaseItem();
		}

		// Create Item and Calc Size
		List<TDExchangeItem> ItemList = new List<TDExchangeItem>();

		// With UseMemory on, the worker loads into memory when MyLastOffset bytes are available or
		// when the user answers Yes to the warning. Otherwise it is created with false, and
		// FileExchangeResult keeps the archive open as MyProtectedLoad.
		if (MySettingArgs.UseMemory)
		{
			if (IOMemory.IsMemoryAvailable(MyLastOffset))
			{
				MyExchangeLoad = new TDExchangeSystemLoad(true, this, MyPass);
			}
			else
			{
				if (TDMessageLineWindow.ShowQuestion(MyLanguage[24], null) == DialogResult.Yes)
				{
					MyExchangeLoad = new TDExchangeSystemLoad(true, this, MyPass);
				}
				else
				{
					MyExchangeLoad = new TDExchangeSystemLoad(false, this, MyPass);
				}
			}
		}
		else
		{
			MyExchangeLoad = new TDExchangeSystemLoad(false, this, MyPass);
		}
		// A single item with the archive as source, the language text 19 as target label and the
		// load worker.
		ItemList.Add(new TDExchangeItem(true, true, false, IOSystemAction.CalcSize, IOFile.GetFileName(MyPath), MyPath, MyLanguage[19], MyExchangeLoad));
		// Load is recorded only when Run returns true. FileExchangeResult then reports errors or
		// installs the archive.
		if (TDExchangeWindow.Run(0, MyWindow, this, ItemList))
		{
			MyExchangeAction = TDExchangeSystemAction.Load;
			MyWindow.Device.UseModal = true;
			MyWindow.Device.Cursor = Cursors.WaitCursor;
		}
	}
	#endregion
	#region Other 01

	/// <summary>
	/// Appends "FileProtected" and a separator to the system temp path, adding a separator first if
	/// missing; "/tmp/" gives "/tmp/FileProtected/". The folder is not created here; File_OpenEvent
	/// creates it when needed.
	/// </summary>
	private string GetDefaultTempPath()
	{
		string Path = System.IO.Path.GetTempPath();
		if (!Path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) Path += System.IO.Path.DirectorySeparatorChar;
		return Path + "FileProtected" + System.IO.Path.DirectorySeparatorChar;
	}

	/// <summary>
	/// Walks one folder row recursively and fills three parallel structures: a FileContents stream
	/// per file in Data, a path entry per item in Descriptor, and a folder or file record in
	/// ProtectedData. Each record's parent is the folder's number in a folder-only count.
	/// ParentIndex is this folder's number, and the return value is the last folder number used, so
	/// the caller continues from it. Example: root A with subfolder B, then root C: A gets 0, B
	/// gets 1, the call for A returns 1, and C gets 2.
	/// </summary>
	private int FolderProtectedData(TDProtectedFolderRow ParentItem, string ParentPath, int ParentIndex, IODragData Data, IODragFileDescriptor Descriptor, IOFileProtectedData ProtectedData)
	{
		int MyParentIndex = ParentIndex;
		foreach (ITDProtectedItem MyItem in ParentItem.ItemDictionary.Values)
		{
			if (MyItem.IsFile)
			{
				// File
				TDProtectedFileRow FileItem = (TDProtectedFileRow)MyItem;
				// Content
				if (FileItem.Path == null)
				{
					// A file without a disk path takes its bytes from its own buffer when it has
					// one, otherwise from the archive at MemoryOffset.
					ProtectedData.AddFileVirtual(FileItem.Name, ParentIndex, FileItem.Size);
					if (FileItem.Memory != null)
					{
						// The stream is added with Descriptor.Index read before Descriptor.AddFile
						// below runs, so this order ties the stream to its descriptor entry and
						// must be kept.
						Data.AddItem("FileContents", (int)Descriptor.Index, new IODragMemoryStream(FileItem.Memory.Memory, FileItem.Memory.SLargeSize, MyItem));
					}
					else
					{
						Data.AddItem("FileContents", (int)Descriptor.Index, new IODragProtectedStream(FileItem.MemoryOffset, FileItem.Size, FileItem));
					}
				}
				else
				{
					ProtectedData.AddFilePath(FileItem.Name, FileItem.Path, ParentIndex, FileItem.Size);
					Data.AddItem("FileContents", (int)Descriptor.Index, new IODragFileStream(FileItem.Path, MyItem));
				}
				// Descriptor
				Descriptor.AddFile(ParentPath + FileItem.Name);
			}
			else
			{
				// Folder
				TDProtectedFolderRow FolderItem = (TDProtectedFolderRow)MyItem;
				ProtectedData.AddFolder(FolderItem.Name, ParentIndex);
				Descriptor.AddFolder(ParentPath + FolderItem.Name);
				// A subfolder takes the number after the last one used, and the running count is
				// passed back up to the caller.
				MyParentIndex = FolderProtectedData(FolderItem, ParentPath + FolderItem.Name + IODirectory.DirectorySeparator, MyParentIndex + 1, Data, Descriptor, ProtectedData);
			}
		}
		return MyParentIndex;
	}

	/// <summary>
	/// With no rows, copy, remove and save are off. With rows, save is on and copy and remove
	/// depend on whether any row is selected. Insert always follows MyFolder.InsertEnabled.
	/// Repaints only when UpdatePaint is true.
	/// </summary>
	private void UpdateFolderButton(bool UpdatePaint)
	{
		if (MyFolder.DataControl.RowCount == 0)
		{
			MyToolFolderCopy.Enabled = false;
			MyToolFolderRemove.Enabled = false;
			MyToolFolderInsert.Enabled = MyFolder.InsertEnabled;
			MyToolSave.Enabled = false;
		}
		else
		{
			int temp = MyFolder.DataControl.RowSelectCount;
			bool EnabledOption = temp == 0 ? false : true;
			MyToolFolderCopy.Enabled = EnabledOption;
			MyToolFolderRemove.Enabled = EnabledOption;
			MyToolFolderInsert.Enabled = MyFolder.InsertEnabled;
			MyToolSave.Enabled = true;
		}
		if (UpdatePaint == false) return;
		MyMainControl.UpdatePaint(false);
		MyMainControl.UpdateToolClip();
	}

	/// <summary>
	/// Writes one file row's bytes to FilePath. A row without its own buffer is read from the open
	/// archive into a temporary buffer of Size bytes at MemoryOffset. If there is no archive
	/// either, the method fails. It returns false on any allocation, read, create or write failure.
	/// Only a buffer allocated here is released; FileItem.Memory is never released.
	/// </summary>
	private bool SaveFile(string FilePath, TDProtectedFileRow FileItem)
	{
		IOFileMemory Memory = FileItem.Memory;
		MyWindow.Device.Cursor = Cursors.WaitCursor;
		if (MyProtectedLoad != null && Memory == null)
		{
			Memory = new IOFileMemory(FileItem.Size);
			// A failed allocation or a size flagged HasULargeSize stops before any read.
			if (!Memory.HasMemory || Memory.HasULargeSize)
			{
				Memory.Release();
				return false;
			}
			if (MyProtectedLoad.LoadMemoryThreadSave(Memory.Memory, Memory.USize, FileItem.MemoryOffset) != IOFileProtectedError.Nothing)
			{
				Memory.Release();
				return false;
			}
		}
		// Memory is null here only when the row has no buffer and no archive is open.
		if (Memory == null) return false;
		IOFileProtectedHandle Handle = new IOFileProtectedHandle(FilePath);
		// The target is created at the full size, and writing then starts at position 0.
		if (!Handle.Create(Memory.ULargeSize))
		{
			if (FileItem.Memory == null) Memory.Release();
			return false;
		}
		Handle.Position = 0;
		// A buffer too large for one write is refused, not left unwritten.
		if (Memory.ULargeSize > 0xFFFFFFFF || !Handle.Write(Memory.Memory, Memory.USize))
		{
			Handle.Close();
			if (FileItem.Memory == null) Memory.Release();
			return false;
		}
		Handle.Close();
		if (FileItem.Memory == null) Memory.Release();
		return true;
	}

	/// <summary>
	/// While the file control shows its player, every file tool except the player-button toggle is
	/// off. Otherwise open and select need an open directory, copy and remove need a selection,
	/// insert follows InsertEnabled, and the player toggle is off. The caption shows the item
	/// count, such as "12 " plus language text 18.
	/// </summary>
	private void UpdateFileButton(bool UpdatePaint)
	{
		if (MyFile.ShowPlayer)
		{
			MyToolFileOpen.Enabled = false;
			MyToolFileCopy.Enabled = false;
			MyToolFileInsert.Enabled = false;
			MyToolFileSelect.Enabled = false;
			MyToolFileShowPlayerButton.Enabled = true;
			MyToolFilePanel.Enabled = false;
			MyToolFileRemove.Enabled = false;
		}
		else
		{
			bool EnabledOption = MyFile.SelectItemCount == 0 ? false : true;
			MyToolFileOpen.Enabled = MyFile.DirectoryPath == null ? false : true;
			MyToolFileCopy.Enabled = EnabledOption;
			MyToolFileInsert.Enabled = MyFile.InsertEnabled;
			MyToolFileSelect.Enabled = MyToolFileOpen.Enabled;
			MyToolFilePanel.Enabled = true;
			MyToolFileShowPlayerButton.Enabled = false;
			MyToolFileRemove.Enabled = EnabledOption;
			MyMainControl.UpdateToolText(MyToolFileTitle, MyFile.ItemCount + " " + MyLanguage[18]);
			MyMainControl.UpdateToolWidth();
		}
		if (UpdatePaint == false) return;
		MyMainControl.UpdatePaint(false);
		MyMainControl.UpdateToolClip();
	}
	#endregion
	#region Tool Event
	#region Save
	/// <summary>
	/// Continues only when exactly one file was picked. The path is remembered for the next dialog
	/// before loading.
	/// </summary>
	private void ToolOpen()
	{
		string[] FilePaths = TDFileThumbnailWindow.ShowDialog(TDFileThumbnailAction.SelectOpen, MyArchiveLoadPath);
		if (FilePaths == null) return;
		if (FilePaths.Length != 1) return;
		MyArchiveLoadPath = FilePaths[0];
		// Load
		ExchangeLoad(MyArchiveLoadPath);
	}
	#endregion
	#region Disk
	/// <summary>
	/// Runs the save dialog and, when it is confirmed, saves the whole tree (MyFolder.RootList) in
	/// one exchange item. The password becomes an empty string when passwords are off.
	/// MyProtectedLoad, null when no archive is kept open, is handed to the save worker as well.
	/// </summary>
	private void ToolSave()
	{
		// Show
		if (!TDProtectedSaveWindow.ShowDialog(MySaveArgs)) { return; }
		MyArchiveSavePath = MySaveArgs.FilePath;

		// Args
		string MyPassword = MySaveArgs.UsePassword ? MySaveArgs.Password : null;
		if (MyPassword == null) MyPassword = string.Empty;
		// The part size is SplitSizeLong only when splitting is both offered and selected, and
		// 2147483647 (int.MaxValue) otherwise.
		long MyFileSize = MySaveArgs.UseSplitSize & MySaveArgs.SplitSelect ? MySaveArgs.SplitSizeLong : 2147483647;

		// Create Item and Calc Size
		List<TDExchangeItem> ItemList = new List<TDExchangeItem>();
		MyExchangeSave = new TDExchangeSystemSave(MySaveArgs.UseFileKey, true, IOFileProtected.VersionCurrect, MyFolder.RootList, MyPassword, (ulong)MyFileSize, 1000, MyProtectedLoad);
		ItemList.Add(new TDExchangeItem(true, false, true, IOSystemAction.CalcSize, MyLanguage[20], MyLanguage[19], MySaveArgs.FilePath, MyExchangeSave));
		if (TDExchangeWindow.Run(0, MyWindow, this, ItemList))
		{
			MyExchangeAction = TDExchangeSystemAction.Save;
			MyWindow.Device.UseModal = true;
			MyWindow.Device.Cursor = Cursors.WaitCursor;
		}
	}
	#endregion
	#region Tool
	/// <summary>
	/// Shows the settings dialog and, when it is confirmed, writes every flag. A remembered path is
	/// removed from the store when its option is off, while the field in memory keeps its value;
	/// MainControl_CloseEvent writes paths again only for options that are on.
	/// </summary>
	private void ToolSetting()
	{
		// Set
		if (!TDProtectedSettingWindow.ShowDialog(MySettingArgs)) return;

		MySetting.SetBoolean("UseTempActived", MySettingArgs.UseTempActived);
		MySetting.SetBoolean("UseTempDelete", MySettingArgs.UseTempDelete);
		MySetting.SetBoolean("UseTempMessage", MySettingArgs.UseTempMessage);
		MySetting.SetBoolean("UseMemory", MySettingArgs.UseMemory);
		MySetting.SetBoolean("UseArchiveLoad", MySettingArgs.UseArchiveLoad);
		MySetting.SetBoolean("UseArchiveSave", MySettingArgs.UseArchiveSave);
		MySetting.SetBoolean("UseFolderInsert", MySettingArgs.UseFolderInsert);
		MySetting.SetBoolean("UseFileInsert", MySettingArgs.UseFileInsert);

		// TempPath is stored only while the temp folder is active. Otherwise the key is removed,
		// and the next start uses the default path.
		if (MySettingArgs.UseTempActived)
		{
			MySetting.SetString("TempPath", MySettingArgs.TempPath);
		}
		else
		{
			MySetting.RemoveItem("TempPath");
		}
		if (!MySettingArgs.UseArchiveLoad)
		{
			MySetting.RemoveItem("ArchiveLoadPath");
		}
		if (!MySettingArgs.UseArchiveSave)
		{
			MySetting.RemoveItem("ArchiveSavePath");
		}
		if (!MySettingArgs.UseFolderInsert)
		{
			MySetting.RemoveItem("FolderInsertPath");
		}
		if (!MySettingArgs.UseFileInsert)
		{
			MySetting.RemoveItem("FileInsertPath");
		}
	}

	/// <summary>
	/// Inserts the chosen folders under the folder selected in the tree. The last returned entry is
	/// remembered for the next dialog.
	/// </summary>
	private void ToolFolderOpen()
	{
		string[] FilePaths = TDFileThumbnailWindow.ShowDialog(TDFileThumbnailAction.SelectOpen | TDFileThumbnailAction.DirectoryMode, MyFolderInsertPath);
		if (FilePaths == null || FilePaths.Length == 0) return;
		MyFolderInsertPath = FilePaths[FilePaths.Length - 1];
		// Insert
		ExchangeInsert(MyFolder.SelectFolderPath, FilePaths);
	}

	/// <summary>
	/// Puts the selected folders on the clipboard in several forms at once: TDProtectHandle with
	/// this window's handle, FileGroupDescriptorW listing every folder and file by relative path,
	/// one FileContents stream per file, and the TDProtectItem record read by
	/// ExchangeCopyProtectItem.
	/// </summary>
	private void ToolFolderCopy()
	{
		// Get
		List<TDDataRowItem> ItemList = MyFolder.RowSelectList;

		// Calc
		int FileCount = 0;
		int FolderCount = ItemList.Count;
		foreach (TDProtectedFolderRow MyItem in ItemList)
		{
			// Calc
			FileCount += MyItem.GetFileCount();
			FolderCount += MyItem.GetFolderCount();
		}

		// Stream
		uint ItemCount = (uint)(FileCount + FolderCount);
		// The descriptor is sized for all folders and files: the selected folders counted by
		// ItemList.Count, plus each row's GetFolderCount and GetFileCount.
		IODragFileDescriptor Descriptor = new IODragFileDescriptor(ItemCount);
		IOFileProtectedData ProtectedData = new IOFileProtectedData();
		// Capacity is one FileContents per file plus the three fixed entries TDProtectHandle,
		// FileGroupDescriptorW and TDProtectItem; two files give 5.
		IODragData Data = new IODragData((uint)FileCount + 3);
		Data.AddItem("TDProtectHandle", -1, new IODragGlobalMemoryHandle(MyWindow.Device.Handle));
		Data.AddItem("FileGroupDescriptorW", -1, Descriptor);

		// Folder
		int ParentIndex = -1;
		// ParentIndex carries the folder count across roots, and each root itself is recorded with
		// parent -1.
		foreach (TDProtectedFolderRow MyItem in ItemList)
		{
			ProtectedData.AddFolder(MyItem.Name, -1);
			Descriptor.AddFolder(MyItem.Name);
			ParentIndex = FolderProtectedData(MyItem, MyItem.Name + IODirectory.DirectorySeparator, ParentIndex + 1, Data, Descriptor, ProtectedData);
		}

		// Use
		Descriptor.Unlocked();
		// The descriptor was added to Data before it was filled and is unlocked only now.
		// ProtectedData is unlocked and added last.
		ProtectedData.Unlocked();
		Data.AddItem("TDProtectItem", -1, ProtectedData);

		// Clip
		IODragDropProtected.SetItem(MyProtectedLoad);
		// The loaded archive is registered before the data goes on the clipboard. ExchangeLoad
		// releases it and clears this window's clipboard entry when another archive is opened.
		IOClipboard.SetDataObject(Data);
	}

	private void ToolFolderInsert()
	{
		ExchangePast(MyFolder.SelectFolderPath);
	}

	private void ToolFolderNew()
	{
		MyFolder.InsertFolder();
		UpdateFolderButton(false);
	}

	private void ToolFolderPanel()
	{
		MyFolder.UpdatePanel(true, true);
	}

	private void ToolFolderRemove()
	{
		MyFolder.RemoveFolder();
		UpdateFolderButton(false);
		// After removal, the file pane is emptied if its directory no longer resolves, so it shows
		// no rows of a deleted folder.
		if (MyFile.DirectoryPath != null && MyFolder.GetProtectedItem(MyFile.DirectoryPath) == null)
		{
			MyFile.Empty();
			UpdateFileButton(false);
		}
		GC.Collect();
	}
	#endregion
	#region File Tool
	/// <summary>
	/// Inserts the picked files into the directory shown in the file control. The button is enabled
	/// only while DirectoryPath is non-null (see UpdateFileButton).
	/// </summary>
	private void ToolFileOpen()
	{
		string[] FilePaths = TDFileThumbnailWindow.ShowDialog(TDFileThumbnailAction.SelectOpen | TDFileThumbnailAction.MultiSelect, MyFileInsertPath);
		if (FilePaths == null || FilePaths.Length == 0) return;
		MyFileInsertPath = Path.GetDirectoryName(FilePaths[FilePaths.Length - 1]);
		// Insert
		ExchangeInsert(MyFile.DirectoryPath + IODirectory.DirectorySeparator, FilePaths);
	}

	/// <summary>
	/// Uses the same clipboard layout as ToolFolderCopy, but for the selected file rows only, all
	/// at top level with parent -1.
	/// </summary>
	private void ToolFileCopy()
	{
		// Size
		List<TDImageGroupRowItem> ItemList = MyFile.RowSelectList;
		// One descriptor entry per file, and a Data capacity of the count plus the three fixed
		// entries.
		uint ItemCount = (uint)ItemList.Count;
		IODragFileDescriptor Descriptor = new IODragFileDescriptor(ItemCount);
		IOFileProtectedData ProtectedData = new IOFileProtectedData();
		IODragData Data = new IODragData(ItemCount + 3);
		Data.AddItem("TDProtectHandle", -1, new IODragGlobalMemoryHandle(MyWindow.Device.Handle));
		Data.AddItem("FileGroupDescriptorW", -1, Descriptor);

		// Item
		foreach (TDProtectedFileRow MyItem in ItemList)
		{
			if (MyItem.Path == null)
			{
				// Content
				ProtectedData.AddFileVirtual(MyItem.Name, -1, MyItem.Size);
				if (MyItem.Memory != null)
				{
					Data.AddItem("FileContents", (int)Descriptor.Index, new IODragMemoryStream(MyItem.Memory.Memory, MyItem.Memory.SLargeSize, MyItem));
				}
				else
				{
					Data.AddItem("FileContents", (int)Descriptor.Index, new IODragProtectedStream(MyItem.MemoryOffset, MyItem.Size, MyItem));
				}
			}
			else
			{
				// Content
				ProtectedData.AddFilePath(MyItem.Name, MyItem.Path, -1, MyItem.Size);
				Data.AddItem("FileContents", (int)Descriptor.Index, new IODragFileStream(MyItem.Path, MyItem));
			}
			// Descriptor
			Descriptor.AddFile(MyItem.Name);
		}

		// Use
		Descriptor.Unlocked();
		ProtectedData.Unlocked();
		Data.AddItem("TDProtectItem", -1, ProtectedData);

		// Clip
		IODragDropProtected.SetItem(MyProtectedLoad);
		IOClipboard.SetDataObject(Data);
	}

	private void ToolFileInsert()
	{
		ExchangePast(MyFile.DirectoryPath);
	}

	/// <summary>
	/// The selection count changes, so button states and paint are refreshed.
	/// </summary>
	private void ToolFileSelect()
	{
		MyFile.InvertSelectAll();
		UpdateFileButton(true);
	}

	/// <summary>
	/// UseSelect is the toggle's Select value passed on by MainControl_ToolClickEvent.
	/// </summary>
	private void ToolFileShowPlayerButton(bool UseSelect)
	{
		MyFile.ShowPlayerButton = UseSelect;
		MyFile.DrawControl();
	}

	private void ToolFilePanel(bool UseSelect)
	{
		MyFile.ShowPanel = UseSelect;
		MyFile.UpdatePanel(true, true);
	}

	private void ToolFileRemove()
	{
		MyFile.RemoveFile();
		GC.Collect();
	}
	#endregion
	#endregion
	#region Control Event
	#region Main

	/// <summary>
	/// Saves window size, splitter factors, toggle states and the remembered paths whose options
	/// are on, then releases both controls.
	/// </summary>
	private void MainControl_CloseEvent()
	{
		// Setting
		MySetting.SetInt32("WindowWidth", MyWindow.Device.Width);
		MySetting.SetInt32("WindowHeight", MyWindow.Device.Height);
		MySetting.SetDouble("SplitFactor", MyMainControl.SpliterFactor);
		MySetting.SetDouble("SplitFactorLast", MyMainControl.SpliterFactorLast);
		MySetting.SetBoolean("UseFolderPanel", MyToolFolderPanel.Select);
		MySetting.SetBoolean("UseFilePanel", MyToolFilePanel.Select);
		MySetting.SetBoolean("ShowPlayerButton", MyToolFileShowPlayerButton.Select);
		if (MySettingArgs.UseArchiveLoad) MySetting.SetString("ArchiveLoadPath", MyArchiveLoadPath);
		if (MySettingArgs.UseArchiveSave) MySetting.SetString("ArchiveSavePath", MyArchiveSavePath);
		if (MySettingArgs.UseFolderInsert) MySetting.SetString("FolderInsertPath", MyFolderInsertPath);
		if (MySettingArgs.UseFileInsert) MySetting.SetString("FileInsertPath", MyFileInsertPath);
		// Folder
		MyFolder.Release();
		// File
		MyFile.SaveSetting();
		MyFile.Release();
		// Temp
		if (MySettingArgs.UseTempActived && MySettingArgs.UseTempDelete && MySettingArgs.TempPath != null && System.IO.Directory.Exists(MySettingArgs.TempPath))
		{
			// The temp folder is deleted recursively only when it is active, delete-on-close is
			// on, the path is set and the folder exists. Any error while deleting is ignored, so
			// closing goes on.
			try
			{
				System.IO.Directory.Delete(MySettingArgs.TempPath, true);
			}
			catch (Exception)
			{
			}
		}
	}

	/// <summary>
	/// After the info dialog, the window closes when a restart was requested.
	/// </summary>
	private void MainControl_OpenEvent()
	{
		TDMainInfoWindow.ShowDialog(MyMainControl.InfoArgs);
		if (TDGlobalSetting.UseRestart) MyWindow.Device.CloseWindow();
	}

	/// <summary>
	/// Acts on release only. HStatus2 opens the help file. HStatus5 asks before shredding the temp
	/// folder; FileExchangeResult closes the window once the shredder finishes.
	/// </summary>
	private void MainControl_ClickEvent(bool Down, TDWindowFieldType FieldType)
	{
		if (Down == true) return;
		switch (FieldType)
		{
			case TDWindowFieldType.HStatus2:
				TDHelpReaderWindow.ShowDialog("FileProtected", "FileProtected.tdhr", null);
				break;
			case TDWindowFieldType.HStatus5:
				if (MySettingArgs.TempPath == null) return;
				if (!System.IO.Directory.Exists(MySettingArgs.TempPath)) return;
				// The trailing separator is removed so the path names the folder itself for the
				// question and the shredder item.
				string MyPath = MySettingArgs.TempPath.TrimEnd(System.IO.Path.DirectorySeparatorChar);
				if (TDMessageLineWindow.ShowQuestion(MyLanguage[32], MyPath) == DialogResult.No) return;
				List<TDExchangeItem> ItemList = new List<TDExchangeItem>();
				ItemList.Add(new TDExchangeItem(false, false, IOSystemAction.Shredder, IODirectory.GetName(MyPath), MyPath, null));
				if (TDExchangeWindow.Run(1, MyWindow.Device, this, ItemList))
				{
					MyExchangeAction = TDExchangeSystemAction.Shredder;
					MyWindow.Device.UseModal = true;
					MyWindow.Device.Cursor = Cursors.WaitCursor;
					// Cancels the close request that is in progress, since the Shredder case of
					// FileExchangeResult closes the window itself.
					MyMainControl.CancelClose = true;
				}
				break;
		}
	}

	/// <summary>
	/// Acts on release only. ID is the ToolIndex value given to AddToolImageButton, and the two
	/// toggles also pass their Select state.
	/// </summary>
	private void MainControl_ToolClickEvent(bool Down, TDMainToolItem Item, int ID)
	{
		if (Down == true) return;
		switch (ID)
		{
			case ToolIndex_Open:
				ToolOpen();
				break;
			case ToolIndex_Save:
				ToolSave();
				break;
			case ToolIndex_Setting:
				ToolSetting();
				break;
			case ToolIndex_FolderOpen:
				ToolFolderOpen();
				break;
			case ToolIndex_FolderCopy:
				ToolFolderCopy();
				break;
			case ToolIndex_FolderInsert:
				ToolFolderInsert();
				break;
			case ToolIndex_FolderNew:
				ToolFolderNew();
				break;
			case ToolIndex_FolderPanel:
				ToolFolderPanel();
				break;
			case ToolIndex_FolderRemove:
				ToolFolderRemove();
				break;
			case ToolIndex_FileOpen:
				ToolFileOpen();
				break;
			case ToolIndex_FileCopy:
				ToolFileCopy();
				break;
			case ToolIndex_FileInsert:
				ToolFileInsert();
				break;
			case ToolIndex_FileSelect:
				ToolFileSelect();
				break;
			case ToolIndex_FileShowPlay:
				ToolFileShowPlayerButton(Item.Select);
				break;
			case ToolIndex_FilePanel:
				ToolFilePanel(Item.Select);
				break;
			case ToolIndex_FileRemove:
				ToolFileRemove();
				break;
		}
	}
	#endregion
	#region Folder
	/// <summary>
	/// Starts dragging folder rows. BaseFlag is true when the file pane's directory equals the
	/// parent path of the dragged rows, or contains that parent path plus a dragged row's name as a
	/// substring; MyFile.DragDrop(true, BaseFlag) is called before the drag. The data then gets the
	/// same layout as ToolFolderCopy, the blocking drag runs, and everything is released and the
	/// file pane restored afterwards.
	/// </summary>
	private void Folder_MoveEvent(List<TDDataRowItem> ItemList)
	{
		// Calc
		int FileCount = 0;
		int FolderCount = ItemList.Count;
		// Now File
		string BasePath = MyFile.DirectoryPath;
		// Only the first row's parent is read, so the rows are taken to share one parent. An empty
		// list throws here.
		string MyFolderPath = MyFolder.GetDirectoryPath((TDProtectedFolderRow)ItemList[0].Parent);
		bool BaseFlag = BasePath == MyFolderPath ? true : false;
		// The separator is added after the comparison above, so BaseFlag compares the bare parent
		// path.
		if (MyFolderPath != string.Empty) MyFolderPath += IODirectory.DirectorySeparator;
		string SubPath;
		foreach (TDProtectedFolderRow MyItem in ItemList)
		{
			// Calc
			FileCount += MyItem.GetFileCount();
			FolderCount += MyItem.GetFolderCount();
			// Now File
			if (BaseFlag == false)
			{
				if (BasePath != null)
				{
					SubPath = MyFolderPath + MyItem.Name;
					if (BasePath.Contains(SubPath))
					{
						BaseFlag = true;
					}
				}
			}
		}
		// Now File
		MyFile.DragDrop(true, BaseFlag);

		// Stream
		uint ItemCount = (uint)(FileCount + FolderCount);
		IODragFileDescriptor Descriptor = new IODragFileDescriptor(ItemCount);
		IOFileProtectedData ProtectedData = new IOFileProtectedData();
		IODragData Data = new IODragData((uint)FileCount + 3);
		Data.AddItem("TDProtectHandle", -1, new IODragGlobalMemoryHandle(MyWindow.Device.Handle));
		Data.AddItem("FileGroupDescriptorW", -1, Descriptor);

		// Folder
		int ParentIndex = -1;
		foreach (TDProtectedFolderRow MyItem in ItemList)
		{
			ProtectedData.AddFolder(MyItem.Name, -1);
			Descriptor.AddFolder(MyItem.Name);
			ParentIndex = FolderProtectedData(MyItem, MyItem.Name + IODirectory.DirectorySeparator, ParentIndex + 1, Data, Descriptor, ProtectedData);
		}

		// Use
		Descriptor.Unlocked();
		ProtectedData.Unlocked();
		Data.AddItem("TDProtectItem", -1, ProtectedData);
		// ItemCount counts folders and files together, so only a single folder with no content
		// uses the single-item cursors.
		Cursor Normal = ItemCount == 1 ? TDSymbolCursors.FolderSingle : TDSymbolCursors.FolderMulti;
		Cursor None = ItemCount == 1 ? TDSymbolCursors.FolderSingleNone : TDSymbolCursors.FolderMultiNone;
		IODragDropProtected.SetItem(MyProtectedLoad);
		IODragDrop.Start(Data, IODragDropKey.Copy, IODragDropEffect.Move | IODragDropEffect.Copy, None, Normal);
		// Once the drag returns, the archive registration and all stream data are released. A
		// clipboard copy made from this window is cleared and released too, and the file pane
		// leaves drag mode.
		IODragDropProtected.ReleaseItem();
		Data.ReleaseAll();
		if (Clipboard.ContainsData("TDProtectHandle") && MyWindow.Device.Handle == IOClipboard.GetHandle("TDProtectHandle"))
		{
			IOClipboard.Clear();
			IOClipboard.Release();
		}
		MyFile.DragDrop(false, false);
	}

	private void Folder_ChangedNameEvent(string NewPath, string OldPath)
	{
		MyFile.ChangedDirectory(NewPath, OldPath);
	}

	/// <summary>
	/// Order of checks for a drop on the folder control: internal folder moves, internal file
	/// moves, this program's own format, disk paths, then virtual files. Own-format drops also need
	/// TDProtectItem and FileGroupDescriptorW, or they are ignored.
	/// </summary>
	private void Folder_DragDropEvent(bool MoveFolder, bool MoveFile, string DestPath, TDProtectedFolderRow ParentItem, DragEventArgs Args)
	{
		if (MoveFolder)
		{
			ExchangeDragDropMoveFolder(DestPath);
		}
		else if (MoveFile)
		{
			ExchangeDragDropMoveFile(DestPath, ParentItem);
		}
		else if (Args.Data.GetDataPresent("TDProtectHandle"))
		{
			if (!Args.Data.GetDataPresent("TDProtectItem")) return;
			if (!Args.Data.GetDataPresent("FileGroupDescriptorW")) return;
			ExchangeDragDropCopyProtectItem(DestPath, Args);
		}
		else if (Args.Data.GetDataPresent("FileDrop"))
		{
			string[] Pathes = (string[])Args.Data.GetData("FileDrop");
			if (Pathes == null || Pathes.Length == 0) return;
			if (DestPath != string.Empty) DestPath += IODirectory.DirectorySeparator;
			ExchangeInsert(DestPath, Pathes);
		}
		else if (Args.Data.GetDataPresent("FileGroupDescriptorW"))
		{
			ExchangeDragDropCopyFileDescriptor(DestPath, Args);
		}
	}

	/// <summary>
	/// A selected folder row opens its items in the file control. The folder buttons are refreshed
	/// even when no row is given.
	/// </summary>
	private void Folder_UpdateEvent(TDProtectedFolderRow FolderItem)
	{
		if (FolderItem != null)
		{
			MyFile.Open(MyFolder.GetDirectoryPath(FolderItem), FolderItem.ItemDictionary);
		}
		UpdateFolderButton(true);
	}
	#endregion
	#region File

	/// <summary>
	/// Opens a file row with xdg-open. Rows with a disk path open in place. Other rows are first
	/// written by SaveFile into the temp folder, if it is active and can be created, or into a
	/// folder chosen in a dialog. Declining the optional question or the dialog cancels. A failed
	/// write or a failed process start shows an error with the path.
	/// </summary>
	private void File_OpenEvent(TDProtectedFileRow FileItem)
	{
		if (FileItem.Path != null)
		{
			MyWindow.Device.Cursor = Cursors.WaitCursor;
			try
			{
				// Quoting keeps a path with spaces as a single argument.
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + FileItem.Path + "\""));
			}
			catch (Exception)
			{
				TDMessageLineWindow.ShowError(MyLanguage[29], FileItem.Path);
				return;
			}
			MyWindow.Device.UpdateMouseMove();
			return;
		}
		if (MySettingArgs.UseTempMessage)
		{
			if (TDMessageLineWindow.ShowQuestion(MyLanguage[31], null) == DialogResult.No) return;
		}
		string MyPath = null;
		if (MySettingArgs.UseTempActived)
		{
			if (MySettingArgs.TempPath != null)
			{
				try
				{
					// CreateDirectory does nothing when the folder already exists. Any exception
					// leaves MyPath null, which leads to the folder dialog.
					System.IO.Directory.CreateDirectory(MySettingArgs.TempPath);
					if (System.IO.Directory.Exists(MySettingArgs.TempPath))
					{
						MyPath = MySettingArgs.TempPath;
					}
				}
				catch (Exception)
				{
				}
			}
		}
		// The dialog must return exactly one folder; anything else cancels.
		if (MyPath == null)
		{
			string[] FilePaths = TDFileThumbnailWindow.ShowDialog(TDFileThumbnailAction.SelectFolderTemp, null);
			if (FilePaths == null || FilePaths.Length != 1) return;
			MyPath = FilePaths[0];
		}
		if (!MyPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) MyPath += System.IO.Path.DirectorySeparatorChar;
		string MyFilePath = MyPath + FileItem.Name;
		// The file is written under the row's name in the chosen folder before it is opened.
		if (!SaveFile(MyFilePath, FileItem))
		{
			TDMessageLineWindow.ShowError(MyLanguage[30], MyFilePath);
			return;
		}
		try
		{
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + MyFilePath + "\""));
		}
		catch (Exception)
		{
			TDMessageLineWindow.ShowError(MyLanguage[29], MyFilePath);
			return;
		}
		MyWindow.Device.UpdateMouseMove();
	}

	/// <summary>
	/// Starts dragging the selected file rows. The folder control is told which folder they come
	/// from, the data gets the same top-level layout as ToolFileCopy, and the blocking drag runs.
	/// Afterwards all data and any clipboard copy from this window are released, and the folder
	/// control leaves drag mode.
	/// </summary>
	private void File_MoveEvent(List<TDImageGroupRowItem> ItemList)
	{
		// Now Folder
		MyFolder.DragDrop(true, (TDProtectedFolderRow)MyFolder.GetProtectedItem(MyFile.DirectoryPath));
		// Stream
		uint ItemCount = (uint)ItemList.Count;
		IODragFileDescriptor Descriptor = new IODragFileDescriptor(ItemCount);
		IOFileProtectedData ProtectedData = new IOFileProtectedData();
		IODragData Data = new IODragData(ItemCount + 3);
		Data.AddItem("TDProtectHandle", -1, new IODragGlobalMemoryHandle(MyWindow.Device.Handle));
		Data.AddItem("FileGroupDescriptorW", -1, Descriptor);

		// Item
		foreach (TDProtectedFileRow MyItem in ItemList)
		{
			if (MyItem.Path == null)
			{
				// Content
				ProtectedData.AddFileVirtual(MyItem.Name, -1, MyItem.Size);
				if (MyItem.Memory != null)
				{
					Data.AddItem("FileContents", (int)Descriptor.Index, new IODragMemoryStream(MyItem.Memory.Memory, MyItem.Memory.SLargeSize, MyItem));
				}
				else
				{
					Data.AddItem("FileContents", (int)Descriptor.Index, new IODragProtectedStream(MyItem.MemoryOffset, MyItem.Size, MyItem));
				}
			}
			else
			{
				// Content
				ProtectedData.AddFilePath(MyItem.Name, MyItem.Path, -1, MyItem.Size);
				Data.AddItem("FileContents", (int)Descriptor.Index, new IODragFileStream(MyItem.Path, MyItem));
			}
			// Descriptor
			Descriptor.AddFile(MyItem.Name);
		}

		// Use
		Descriptor.Unlocked();
		ProtectedData.Unlocked();
		Data.AddItem("TDProtectItem", -1, ProtectedData);
		Cursor Normal = ItemCount == 1 ? TDSymbolCursors.FileSingle : TDSymbolCursors.FileMulti;
		Cursor None = ItemCount == 1 ? TDSymbolCursors.FileSingleNone : TDSymbolCursors.FileMultiNone;
		IODragDropProtected.SetItem(MyProtectedLoad);
		IODragDrop.Start(Data, IODragDropKey.Copy, IODragDropEffect.Move | IODragDropEffect.Copy, None, Normal);
		IODragDropProtected.ReleaseItem();
		Data.ReleaseAll();
		if (Clipboard.ContainsData("TDProtectHandle") && MyWindow.Device.Handle == IOClipboard.GetHandle("TDProtectHandle"))
		{
			IOClipboard.Clear();
			IOClipboard.Release();
		}
		MyFolder.DragDrop(false, null);
	}

	/// <summary>
	/// Drop dispatch for the file control, in the same order as Folder_DragDropEvent but without
	/// the file-move branch.
	/// </summary>
	private void File_DragDropEvent(bool MoveFolder, string DestPath, DragEventArgs Args)
	{
		if (MoveFolder)
		{
			ExchangeDragDropMoveFolder(DestPath);
		}
		else if (Args.Data.GetDataPresent("TDProtectHandle"))
		{
			if (!Args.Data.GetDataPresent("TDProtectItem")) return;
			if (!Args.Data.GetDataPresent("FileGroupDescriptorW")) return;
			ExchangeDragDropCopyProtectItem(DestPath, Args);
		}
		else if (Args.Data.GetDataPresent("FileDrop"))
		{
			string[] Pathes = (string[])Args.Data.GetData("FileDrop");
			if (Pathes == null || Pathes.Length == 0) return;
			if (DestPath != string.Empty) DestPath += IODirectory.DirectorySeparator;
			ExchangeInsert(DestPath, Pathes);
		}
		else if (Args.Data.GetDataPresent("FileGroupDescriptorW"))
		{
			ExchangeDragDropCopyFileDescriptor(DestPath, Args);
		}
	}

	private void File_UpdateEvent()
	{
		UpdateFileButton(true);
	}
	#endregion
	#region Save
	/// <summary>
	/// Answers the save dialog's Install request with a size estimate: HeaderMaxSize plus the
	/// SaveSize of every root folder. Other update types are ignored.
	/// </summary>
	private void SaveArgs_UpdateEvent(TDProtectedSaveUpdate Args)
	{
		switch (Args.Type)
		{
			case TDProtectedSaveUpdateType.Install:
				Args.FileSize = IOFileProtected.HeaderMaxSize;
				foreach (TDProtectedFolderRow MyItem in MyFolder.RootList)
				{
					Args.FileSize += (long)MyItem.SaveSize;
				}
				Args.UseFileSize = true;
				// Above 2,000,000 bytes, splitting is offered with a minimum part size of FileSize
				// / 255 using integer division, so 51,000,000 gives 200,000. At or below that
				// limit, splitting is off.
				if (Args.FileSize > 2000000)
				{
					Args.UseSplitSize = true;
					Args.SplitMinSize = Args.FileSize / 255;
				}
				else
				{
					Args.UseSplitSize = false;
				}
				break;
		}
	}
	#endregion
	#endregion
	#region Protected Command

	/// <summary>
	/// Lookups go through MyFolder.GetProtectedItem; a path that resolves to nothing gives false.
	/// </summary>
	public bool IsFile(string Path)
	{
		ITDProtectedItem Item = MyFolder.GetProtectedItem(Path);
		if (Item == null) return false;
		if (Item.IsFile)
		{
			return true;
		}
		return false;
	}

	public bool IsDirectory(string Path)
	{
		ITDProtectedItem Item = MyFolder.GetProtectedItem(Path);
		if (Item == null) return false;
		if (!Item.IsFile)
		{
			return true;
		}
		return false;
	}

	public bool Exists(string Path)
	{
		return MyFolder.GetProtectedItem(Path) != null ? true : false;
	}

	public ITDProtectedItem GetProtectedItem(string Path)
	{
		return MyFolder.GetProtectedItem(Path);
	}

	/// <summary>
	/// Resolves Path to a folder row and creates Name under it. A path that resolves to a file
	/// makes the cast throw.
	/// </summary>
	public TDExchangeSystemResult CreateDirectory(bool Combine, string Name, string Path, out TDProtectedFolderRow FolderItem)
	{
		ITDProtectedItem Item = MyFolder.GetProtectedItem(Path);
		return MyFolder.CreateDirectory(Combine, true, Name, (TDProtectedFolderRow)Item, out FolderItem);
	}

	public TDExchangeSystemResult CreateDirectory(bool Combine, string Name, TDProtectedFolderRow Parent, out TDProtectedFolderRow FolderItem)
	{
		return MyFolder.CreateDirectory(Combine, true, Name, Parent, out FolderItem);
	}

	/// <summary>
	/// Adds a disk-backed file row named Name under the folder at DestPath. Names are compared
	/// lower-cased. An existing folder of that name returns ExitsAsFolder. An existing file returns
	/// ExitsAsFile unless Override is set; with Override, the old row is removed from the
	/// dictionary and from the file control first. DestPath must resolve to a folder, or DestItem
	/// is null or the cast throws.
	/// </summary>
	public TDExchangeSystemResult CreateFile(bool Override, string Name, string SourcePath, string DestPath, long Size)
	{
		TDProtectedFolderRow DestItem = (TDProtectedFolderRow)MyFolder.GetProtectedItem(DestPath);
		ITDProtectedItem Item = null;
		string MyName = Name.ToLower();
		if (DestItem.ItemDictionary.TryGetValue(MyName, out Item))
		{
			if (!Item.IsFile) return TDExchangeSystemResult.ExitsAsFolder;
			if (!Override) return TDExchangeSystemResult.ExitsAsFile;
			DestItem.ItemDictionary.Remove(MyName);
			MyFile.RemoveFile((TDProtectedFileRow)Item, DestPath);
		}
		// MyFile.AddFile creates the row, and MyFolder.AddFile then links it under DestItem.
		MyFolder.AddFile(MyFile.AddFile(Name, SourcePath, DestPath, Size, DestItem), DestItem);
		return TDExchangeSystemResult.Nothing;
	}

	/// <summary>
	/// Same as the overload above, with the parent folder already resolved.
	/// </summary>
	public TDExchangeSystemResult CreateFile(bool Override, string Name, string SourcePath, string DestPath, long Size, TDProtectedFolderRow ParentItem)
	{
		ITDProtectedItem Item = null;
		string MyName = Name.ToLower();
		if (ParentItem.ItemDictionary.TryGetValue(MyName, out Item))
		{
			if (!Item.IsFile) return TDExchangeSystemResult.ExitsAsFolder;
			if (!Override) return TDExchangeSystemResult.ExitsAsFile;
			ParentItem.ItemDictionary.Remove(MyName);
			MyFile.RemoveFile((TDProtectedFileRow)Item, DestPath);
		}
		MyFolder.AddFile(MyFile.AddFile(Name, SourcePath, DestPath, Size, ParentItem), ParentItem);
		return TDExchangeSystemResult.Nothing;
	}

	/// <summary>
	/// Like CreateFile, but the row gets no source path and receives a new IOFileMemory of Size
	/// bytes for the copy worker to fill. FileItem stays null when a name conflict stops the call.
	/// </summary>
	public TDExchangeSystemResult CreateFileMemory(bool Override, string Name, string DestPath, long Size, out TDProtectedFileRow FileItem)
	{
		TDProtectedFolderRow DestItem = (TDProtectedFolderRow)MyFolder.GetProtectedItem(DestPath);
		ITDProtectedItem Item = null;
		string MyName = Name.ToLower();
		FileItem = null;
		if (DestItem.ItemDictionary.TryGetValue(MyName, out Item))
		{
			if (!Item.IsFile) return TDExchangeSystemResult.ExitsAsFolder;
			if (!Override) return TDExchangeSystemResult.ExitsAsFile;
			DestItem.ItemDictionary.Remove(MyName);
			MyFile.RemoveFile((TDProtectedFileRow)Item, DestPath);
		}
		FileItem = MyFile.AddFile(Name, null, DestPath, Size, DestItem);
		FileItem.Memory = new IOFileMemory(Size);
		MyFolder.AddFile(FileItem, DestItem);
		return TDExchangeSystemResult.Nothing;
	}

	/// <summary>
	/// Same as the overload above, with the parent folder already resolved.
	/// </summary>
	public TDExchangeSystemResult CreateFileMemory(bool Override, string Name, string DestPath, long Size, TDProtectedFolderRow ParentItem, out TDProtectedFileRow FileItem)
	{
		ITDProtectedItem Item = null;
		string MyName = Name.ToLower();
		FileItem = null;
		if (ParentItem.ItemDictionary.TryGetValue(MyName, out Item))
		{
			if (!Item.IsFile) return TDExchangeSystemResult.ExitsAsFolder;
			if (!Override) return TDExchangeSystemResult.ExitsAsFile;
			ParentItem.ItemDictionary.Remove(MyName);
			MyFile.RemoveFile((TDProtectedFileRow)Item, DestPath);
		}
		FileItem = MyFile.AddFile(Name, null, DestPath, Size, ParentItem);
		FileItem.Memory = new IOFileMemory(Size);
		MyFolder.AddFile(FileItem, ParentItem);
		return TDExchangeSystemResult.Nothing;
	}

	/// <summary>
	/// Relinks a file row from OldParentItem to NewParentItem under Name. A folder of that name
	/// stops the move. A file of that name stops it too unless Override is set; with Override, that
	/// row is removed from the file control and its dictionary slot is taken over by the assignment
	/// below.
	/// </summary>
	public TDExchangeSystemResult MoveFile(bool Override, TDProtectedFileRow FileItem, string Name, string SourcePath, string DestPath, TDProtectedFolderRow OldParentItem, TDProtectedFolderRow NewParentItem)
	{
		ITDProtectedItem Item;
		string OldName = FileItem.Name.ToLower();
		string MyName = Name.ToLower();
		if (NewParentItem.ItemDictionary.TryGetValue(MyName, out Item))
		{
			if (!Item.IsFile) return TDExchangeSystemResult.ExitsAsFolder;
			if (!Override) return TDExchangeSystemResult.ExitsAsFile;
			MyFile.RemoveFile((TDProtectedFileRow)Item, DestPath);
		}
		if (OldName != MyName)
		{
			MyFile.ChangedFileName(FileItem, Name);
		}
		// Remove must run before the assignment. For a move within one folder under the same name,
		// the other order would delete the row just stored.
		OldParentItem.ItemDictionary.Remove(OldName);
		NewParentItem.ItemDictionary[MyName] = FileItem;
		if (!FileItem.IsNew) FileItem.ChangedState(true);
		MyFile.MoveFile(FileItem, SourcePath, DestPath);
		return TDExchangeSystemResult.Nothing;
	}

	/// <summary>
	/// Creates the folder with the second flag false, unlike CreateDirectory, which passes true.
	/// Any result other than Nothing gives null.
	/// </summary>
	public TDProtectedFolderRow MakeDirectory(string Name, TDProtectedFolderRow ParentItem)
	{
		TDProtectedFolderRow FolderItem;
		TDExchangeSystemResult result = MyFolder.CreateDirectory(true, false, Name, ParentItem, out FolderItem);
		if (result != TDExchangeSystemResult.Nothing) return null;
		return FolderItem;
	}

	public TDProtectedFolderRow MakeRootDirectory(string Name)
	{
		return MyFolder.CreateRootDirectory(false, Name);
	}

	public TDProtectedFileRow MakeFile(string Name, ulong MemoryOffset, ulong Size, TDProtectedFolderRow ParentItem)
	{
		// The ulong size is cast to long, so a value above long.MaxValue turns negative.
		TDProtectedFileRow Row = MyFile.CreateFile(Name, MemoryOffset, (long)Size);
		if (Row == null) return null;
		MyFolder.AddFile(Row, ParentItem);
		return Row;
	}

	/// <summary>
	/// Finishes the operation stored in MyExchangeAction; Cancel is read only for Move and Save.
	/// Insert and Move end exchange mode in both controls. Save reports errors and closes the
	/// worker. Load reports an error (version first, then password, then any other) or installs the
	/// archive. Shredder closes the window and returns before the shared tail, which refreshes the
	/// folder buttons and clears the modal state set by the starting method.
	/// </summary>
	public void FileExchangeResult(bool Cancel, List<TDExchangeItem> ItemList)
	{
		switch (MyExchangeAction)
		{
			case TDExchangeSystemAction.Insert:
				MyFolder.Exchange(false);
				MyFile.Exchange(false);
				break;
			case TDExchangeSystemAction.Move:
				if (MyMoveFolder)
				{
					// A cancelled move keeps its source folders, as the copy may be incomplete.
					if (!Cancel) MyFolder.RemoveSelectedDirectories();
					MyMoveFolder = false;
				}
				MyFolder.Exchange(false);
				MyFile.Exchange(false);
				break;
			case TDExchangeSystemAction.Save:
				// A cancelled save is incomplete: marked as failed, Close deletes its files.
				if (Cancel) MyExchangeSave.Error = true;
				if (MyExchangeSave.Error)
				{
					TDMessageLineWindow.ShowError(MyLanguage[25], null);
				}
				MyExchangeSave.Close();
				break;
			case TDExchangeSystemAction.Load:
				if (MyExchangeLoad.Error)
				{
					if (MyExchangeLoad.WrongVersion)
					{
						TDMessageLineWindow.ShowError(MyLanguage[28], null);
					}
					else if (MyExchangeLoad.WrongPass)
					{
						TDMessageLineWindow.ShowError(MyLanguage[26], null);
					}
					else
					{
						TDMessageLineWindow.ShowError(MyLanguage[27], null);
					}
				}
				else
				{
					// After a memory load no archive has to stay open, so the worker's files and
					// any older archive are closed. Otherwise the new archive becomes
					// MyProtectedLoad, which SaveFile and the copy sources read from.
					if (MyExchangeLoad.LoadMemory)
					{
						if (MyExchangeLoad.Protected != null) MyExchangeLoad.Protected.CloseFiles();
						if (MyProtectedLoad != null)
						{
							MyProtectedLoad.CloseFiles();
							MyProtectedLoad = null;
						}
					}
					else
					{
						MyProtectedLoad = MyExchangeLoad.Protected;
					}
					MyFolder.Exchange(false);
					// MyFile.Load receives the worker's archive in both branches.
					MyFile.Load(MyExchangeLoad.Protected);
					MyFile.Exchange(false);
				}
				// The worker reference is cleared after every load, whether it succeeded or not.
				MyExchangeLoad = null;
				break;
			case TDExchangeSystemAction.Shredder:
				// UseModal is cleared before CloseWindow because the shared tail does not run for
				// this action.
				MyWindow.Device.UseModal = false;
				MyWindow.Device.CloseWindow();
				return;
		}
		UpdateFolderButton(true);
		MyWindow.Device.UseModal = false;
		MyWindow.Device.UpdateMouseMove();
	}

	/// <summary>
	/// Per-item callback of ITDExchange; this window does nothing here.
	/// </summary>
	public void FileExchangeUpdate(TDExchangeItem Item)
	{
	}
	#endregion

	/// <summary>
	/// Entry point that sets up language, then either the help window or the editor.
	/// </summary>
	public static void Run()
	{
		TDGlobalSetting.LoadValues();
		TDCommandLine CommandLine = new TDCommandLine();
		// MultiLanguage=Save writes the three language modules to XML for "de,en" with "en" as
		// default, and Run returns without opening a window.
		if (CommandLine.GetValueString("MultiLanguage", null) == "Save")
		{
			TDMultiLanguage.SaveBeginXml("de,en", "en");
			TDMultiLanguage.SaveModule(typeof(TDDrawControlLanguage));
			TDMultiLanguage.SaveModule(typeof(TDProtectedLanguage));
			TDMultiLanguage.SaveModule(typeof(TDFileThumbnailLanguage));
			TDMultiLanguage.SaveEndXml();
			return;
		}
		else
		{
			// The language comes from the MultiLanguage value or the display language. It is
			// loaded from XML when that file opens; otherwise each module's
			// TwoLetterISOLanguageName is set directly.
			if (TDMultiLanguage.LoadBeginXml())
			{
				string ISOLanguage = CommandLine.GetValueString("MultiLanguage", TDGlobalSetting.DisplayISOLanguage);
				TDMultiLanguage.LoadModule(typeof(TDDrawControlLanguage), ISOLanguage);
				TDMultiLanguage.LoadModule(typeof(TDProtectedLanguage), ISOLanguage);
				TDMultiLanguage.LoadModule(typeof(TDFileThumbnailLanguage), ISOLanguage);
				TDMultiLanguage.LoadEndXml();
			}
			else
			{
				string ISOLanguage2 = CommandLine.GetValueString("MultiLanguage", TDGlobalSetting.DisplayISOLanguage);
				TDDrawControlLanguage.TwoLetterISOLanguageName = ISOLanguage2;
				TDProtectedLanguage.TwoLetterISOLanguageName = ISOLanguage2;
				TDFileThumbnailLanguage.TwoLetterISOLanguageName = ISOLanguage2;
			}
		}
		// Help shows the help window for .pdata files instead of the editor.
		if ((CommandLine.ContainsValue("Help")))
		{
			TDHelpMessageWindow HelpWindow = new TDHelpMessageWindow();
			HelpWindow.UseFilePath = true;
			HelpWindow.FileExtension = ".pdata";
			HelpWindow.FileName = "Archive.pdata";
			HelpWindow.Install();
			HelpWindow.Show();
		}
		else
		{
			// Builds the window, loads the command-line file through Install, runs the message
			// loop, and saves the global settings once the loop ends.
			TDProtectedWindow ProtectedWindow = new TDProtectedWindow();
			ProtectedWindow.Install(CommandLine.FilePath);
			Application.Run(ProtectedWindow.WindowUser);
			TDGlobalSetting.SaveValues();
		}
	}
}
}
