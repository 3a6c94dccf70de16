/*
 * Starts the application and defines a settings dialog plus a folder row type for a tree of
 * protected items. Main hands control to TDProtectedWindow.Run. The settings dialog lays out check
 * boxes, a folder button, a path label and an Apply button on a panel. It copies a
 * TDProtectedSettingArgs into those controls and, on Apply, writes them back into that same
 * object. The layout helpers share cursor fields (MyLineX, MyLineY, MyMaxWidth), so they must run
 * in the order InstallPanel calls them. TDProtectedFolderRow holds child items and child rows and
 * adds up counts and sizes by recursing through them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
namespace TDFileProtected
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread, so the entry point is
        /// marked STAThread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            TDProtectedWindow.Run();
        }
    }
    /// <summary>
    /// Carries the eight option flags and the temporary folder path. ShowDialog passes it in, and
    /// Apply overwrites its fields in place, so the caller sees the new values in the same
    /// instance.
    /// </summary>
    public class TDProtectedSettingArgs
    {
        public bool UseTempActived;
        public bool UseTempDelete;
        public bool UseTempMessage;
        public bool UseMemory;
        public bool UseArchiveLoad;
        public bool UseArchiveSave;
        public bool UseFolderInsert;
        public bool UseFileInsert;
        public string TempPath;
    }
    public class TDProtectedSettingWindow
    {
        /// <summary>
        /// These constants are indexes into the control arrays. Each Checked_* value must equal the
        /// Index that InstallPanel gives the matching check box, because Checked_Changed and Apply
        /// look controls up by these numbers. Each *_MaxCount value equals the length InstallPanel
        /// gives the matching array.
        /// </summary>
        private const int Symbol_Open = 0;
        private const int Button_TempPath = 0;
        private const int Button_Apply = 1;
        private const int Button_MaxCount = 2;
        private const int Label_TempPath = 0;
        private const int Label_MaxCount = 1;
        private const int Group_Setting = 0;
        private const int Group_Pathes = 1;
        private const int Group_MaxCount = 2;
        private const int Checked_TempActived = 0;
        private const int Checked_TempDelete = 1;
        private const int Checked_TempMessage = 2;
        private const int Checked_Memory = 3;
        private const int Checked_ArchiveLoad = 4;
        private const int Checked_ArchiveSave = 5;
        private const int Checked_FolderInsert = 6;
        private const int Checked_FileInsert = 7;
        private const int Checked_MaxCount = 8;
        /// <summary>
        /// Holds the single dialog instance that ShowDialog creates on first use and reuses on
        /// every later call.
        /// </summary>
        private static TDProtectedSettingWindow MySettingWindow;
        private TDDrawUser.TDWindowUser MyWindow;
        private TDDrawUser.TDMainDialogControl MyMainControl;
        private TDDrawUser.TDPanelControl MyPanel;
        private TDDrawUser.TDGroupControl MyGroup;
        private TDDrawUser.TDPanelLineControl MyPanelLine;
        private TDDrawUser.TDGroupControl[] MyGroupArray;
        private TDDrawUser.TDButtonControl[] MyButtonArray;
        private TDDrawUser.TDLabelControl[] MyLabelArray;
        private TDDrawUser.TDCheckedControl[] MyCheckedArray;
        /// <summary>
        /// Top Y of the group being built, recorded by InstallGroup so InstallGroupEnd can size the
        /// group to its contents.
        /// </summary>
        private int MyGroupY;
        /// <summary>
        /// The layout cursor is MyLineX and MyLineY. Each Install* helper places a control at the
        /// cursor, then moves the cursor right or down to the next row.
        /// </summary>
        private int MyLineX;
        private int MyLineY;
        /// <summary>
        /// Holds the largest right edge reached by any placed control; InstallPanel turns it into
        /// the minimum window width.
        /// </summary>
        private int MyMaxWidth;
        private Padding MyPadding;
        private Padding MyControlPadding;
        private Size MyWindowSize;
        private Size MyWindowMinimumSize;
        private Size MyWindowMaximumSize;
        private TDDraw.TDDrawImage MySymbolImage;
        private Size MySymbolSize;
        private string[] MyLanguage;
        private TDDrawUser.TDSetting MySetting;
        public TDDrawUser.TDWindowUser WindowUser
        {
            get
            {
                return MyWindow;
            }
        }
        public TDProtectedSettingArgs Arguments
        {
            get;
            set;
        }
        /// <summary>
        /// The order matters: InstallPanel computes the content size, InstallMain adds the border
        /// and reads the saved size, and only then is the window created and resized with those
        /// values.
        /// </summary>
        public TDProtectedSettingWindow()
        {
            MyLanguage = TDProtectedLanguage.SettingWindowText;
            MySetting = TDDrawUser.TDSetting.GetModuleAlways("TDProtectedSettingWindow");
            // Passes the small, middle and large resource images with a 20 by 20 base size; button
            // symbols are taken from this image by symbol index.
            MySymbolImage = TDDrawUser.TDGlobalSetting.ZoomImage(TDFileProtected.Properties.Resources.ImageProtectedWindowSmall, TDFileProtected.Properties.Resources.ImageProtectedWindowMiddle, TDFileProtected.Properties.Resources.ImageProtectedWindowLarge, 20, 20);
            MySymbolSize = TDDrawUser.TDGlobalSetting.ZoomSize(20, 20);
            InstallPanel();
            InstallMain();
            MyWindow = new TDDrawUser.TDWindowUser("Setting");
            MyWindow.ShowIcon = false;
            MyWindow.ShowInTaskbar = false;
            MyWindow.Device.MainControl = MyMainControl;
            MyWindow.Device.MinimumSize = MyWindowMinimumSize;
            MyWindow.Device.MaximumSize = MyWindowMaximumSize;
            // The window uses the main control's region, so its outline follows the custom-drawn
            // frame.
            MyWindow.Device.Region = MyMainControl.Region;
            MyWindow.Device.ResizeWindow(0, 0, MyWindowSize.Width, MyWindowSize.Height);
        }
        /// <summary>
        /// Starts a group box and positions the cursor for its contents. An index of -1 means the
        /// literal Text or TipText is used instead of a MyLanguage entry. With UseBottom, contents
        /// start below the group header at the inner left margin; otherwise they start to the right
        /// of the group. The group stays in MyGroup until InstallGroupEnd closes it.
        /// </summary>
        private void InstallGroup(bool UseBottom, int Index, string Text, string TipText, int LanguageIndex, int TipLanguageIndex)
        {
            MyGroup = new TDDrawUser.TDGroupControl(true, MyControlPadding.Left,
                LanguageIndex == -1 ? Text : MyLanguage[LanguageIndex],
                TipLanguageIndex == -1 ? TipText : MyLanguage[TipLanguageIndex],
                TDDraw.TDDrawColorStyle.Dark, TDDraw.TDDrawColor.GreenLight);
            MyGroup.ClickEvent += Group_ClickEvent;
            MyGroup.Index = Index;
            MyGroup.TextColor = 0xFF004000u;
            // Stored before the cursor moves, because InstallGroupEnd measures the group height
            // from this Y.
            MyGroupY = MyLineY;
            if (UseBottom)
            {
                MyLineX = MyPadding.Left + MyControlPadding.Left;
                MyLineY += MyGroup.Height - MyGroup.BorderPadding.Bottom;
            }
            else
            {
                MyLineX = MyPadding.Left + MyGroup.Width + MyControlPadding.Left;
                MyLineY += MyGroup.BorderPadding.Top;
            }
            if (MyMaxWidth < MyLineX)
            {
                MyMaxWidth = MyLineX;
            }
        }
        /// <summary>
        /// Closes the current group. It adds the bottom control padding, stretches the group's
        /// height to cover everything placed since InstallGroup, and adds it to the panel at the
        /// recorded Y. It must be called after the group's contents, then leaves a DistanceY gap
        /// before the next element.
        /// </summary>
        private void InstallGroupEnd(int DistanceY)
        {
            MyLineY += MyControlPadding.Bottom;
            MyGroup.Height = MyLineY - MyGroupY;
            MyPanel.AddControl(true, MyPadding.Right, MyGroup, new Point(MyPadding.Left, MyGroupY), MyGroup.Height);
            MyLineY += DistanceY;
        }
        /// <summary>
        /// Closes the group like InstallGroupEnd, but anchors it on all four sides using the outer
        /// paddings, so it follows the panel's bottom edge instead of keeping a fixed height.
        /// </summary>
        private void InstallGroupBottom()
        {
            MyLineY += MyControlPadding.Bottom;
            MyGroup.Height = MyLineY - MyGroupY;
            MyPanel.AddControl(true, TDDrawUser.TDHorizontalAlignment.Left, TDDrawUser.TDVerticalAlignment.Top,
                TDDrawUser.TDHorizontalAlignment.Right, TDDrawUser.TDVerticalAlignment.Bottom,
                MyPadding.Left, MyGroupY, MyPadding.Right, MyPadding.Bottom, MyGroup, MyGroup.Size);
        }
        /// <summary>
        /// Creates an empty row container. The *Line helpers fill it, and InstallLineEnd places it
        /// on the panel.
        /// </summary>
        private void InstallLine()
        {
            MyPanelLine = new TDDrawUser.TDPanelLineControl();
        }
        /// <summary>
        /// Places the filled row container at the cursor with a right-side distance, so its width
        /// follows the panel. It then advances the cursor by the row's width and, with UseEnd,
        /// returns to the left margin on a new line below.
        /// </summary>
        private void InstallLineEnd(bool UseBegin, bool UseEnd)
        {
            if (UseBegin)
            {
                MyLineY += MyControlPadding.Top;
            }
            MyPanel.AddControl(true, MyPadding.Right + MyControlPadding.Right, MyPanelLine, new Point(MyLineX, MyLineY), MyPanelLine.Height);
            MyLineX += MyPanelLine.Width;
            if (MyMaxWidth < MyLineX)
            {
                MyMaxWidth = MyLineX;
            }
            if (UseEnd)
            {
                MyLineX = MyPadding.Left + MyControlPadding.Left;
                MyLineY += MyPanelLine.Height;
            }
        }
        /// <summary>
        /// Adds a label at the cursor. With UseSize the label is added with a right-side distance
        /// and only its height, so its width follows the panel; otherwise it keeps its own fixed
        /// size. UseBegin adds top padding first, and UseEnd moves to the next line afterwards, as
        /// in the other cursor-based helpers.
        /// </summary>
        private void InstallLable(bool UseBegin, bool UseEnd, bool UseSize, int DistanceX, int Index, string Text, string TipText, int LanguageIndex, int TipLanguageIndex)
        {
            TDDrawUser.TDLabelControl Control = new TDDrawUser.TDLabelControl(true, TDDrawUser.TDControlStyle.Text,
                LanguageIndex == -1 ? Text : MyLanguage[LanguageIndex],
                TipLanguageIndex == -1 ? TipText : MyLanguage[TipLanguageIndex]);
            MyLabelArray[Index] = Control;
            if (UseBegin)
            {
                MyLineY += MyControlPadding.Top;
            }
            MyLineX += DistanceX;
            if (UseSize)
            {
                MyPanel.AddControl(true, MyPadding.Right + MyControlPadding.Right, Control, new Point(MyLineX, MyLineY), Control.Height);
            }
            else
            {
                MyPanel.AddControl(true, Control, new Point(MyLineX, MyLineY), Control.Size);
            }
            MyLineX += Control.Width;
            if (MyMaxWidth < MyLineX)
            {
                MyMaxWidth = MyLineX;
            }
            if (UseEnd)
            {
                MyLineX = MyPadding.Left + MyControlPadding.Left;
                MyLineY += Control.Height;
            }
        }
        /// <summary>
        /// Adds a symbol button at the cursor, cut from MySymbolImage at SymbolIndex and zoomed to
        /// 20 by 20. It shares the Button_ClickEvent handler, which tells buttons apart by Index.
        /// </summary>
        private void InstallButtonImage(bool UseBegin, bool UseEnd, int DistanceX, int Index, int SymbolIndex, string TipText, int TipLanguageIndex)
        {
            TDDrawUser.TDButtonControl Control = new TDDrawUser.TDButtonControl(true, MySymbolImage, TDDrawUser.TDGlobalSetting.ZoomSize(20, 20), SymbolIndex);
            Control.TipText = TipLanguageIndex == -1 ? TipText : MyLanguage[TipLanguageIndex];
            Control.ClickEvent += Button_ClickEvent;
            Control.Index = Index;
            MyButtonArray[Index] = Control;
            if (UseBegin)
            {
                MyLineY += MyControlPadding.Top;
            }
            MyLineX += DistanceX;
            MyPanel.AddControl(true, Control, new Point(MyLineX, MyLineY), Control.Size);
            MyLineX += Control.Width;
            if (MyMaxWidth < MyLineX)
            {
                MyMaxWidth = MyLineX;
            }
            if (UseEnd)
            {
                MyLineX = MyPadding.Left + MyControlPadding.Left;
                MyLineY += Control.Height;
            }
        }
        /// <summary>
        /// Adds a text button centred horizontally on the panel. With Middle alignment, an X offset
        /// of minus half the button width puts the button's centre on the panel's centre. MyLineX
        /// is still advanced for the width bookkeeping, although the placement itself does not use
        /// it.
        /// </summary>
        private void InstallButtonTextCenter(bool UseBegin, bool UseEnd, int Index, string Text, string TipText, int LanguageIndex, int TipLanguageIndex)
        {
            TDDrawUser.TDButtonControl Control = new TDDrawUser.TDButtonControl(true,
                LanguageIndex == -1 ? Text : MyLanguage[LanguageIndex], 15);
            Control.Index = Index;
            Control.TipText = TipLanguageIndex == -1 ? TipText : MyLanguage[TipLanguageIndex];
            Control.ClickEvent += Button_ClickEvent;
            Control.Index = Index;
            MyButtonArray[Index] = Control;
            if (UseBegin)
            {
                MyLineY += MyControlPadding.Top;
            }
            MyPanel.AddControl(true, TDDrawUser.TDHorizontalAlignment.Middle, TDDrawUser.TDVerticalAlignment.Top, -(Control.Width / 2), MyLineY, Control, Control.Size);
            MyLineX += Control.Width;
            if (MyMaxWidth < MyLineX)
            {
                MyMaxWidth = MyLineX;
            }
            if (UseEnd)
            {
                MyLineX = MyPadding.Left + MyControlPadding.Left;
                MyLineY += Control.Height;
            }
        }
        /// <summary>
        /// Adds a check box, initially unchecked, at the cursor. It is wired to Checked_Changed and
        /// stored in MyCheckedArray under Index, with the same UseSize, UseBegin and UseEnd rules
        /// as the label helper.
        /// </summary>
        private void InstallChecked(bool UseBegin, bool UseEnd, bool UseSize, int DistanceX, int Index, string Text, string TipText, int LanguageIndex, int TipLanguageIndex)
        {
            TDDrawUser.TDCheckedControl Control = new TDDrawUser.TDCheckedControl(true, false, TDDrawUser.TDControlStyle.Text,
                LanguageIndex == -1 ? Text : MyLanguage[LanguageIndex],
                TipLanguageIndex == -1 ? TipText : MyLanguage[TipLanguageIndex]);
            Control.ChangedEvent += Checked_Changed;
            Control.Index = Index;
            MyCheckedArray[Index] = Control;
            if (UseBegin)
            {
                MyLineY += MyControlPadding.Top;
            }
            MyLineX += DistanceX;
            if (UseSize)
            {
                MyPanel.AddControl(true, MyPadding.Right + MyControlPadding.Right, Control, new Point(MyLineX, MyLineY), Control.Height);
            }
            else
            {
                MyPanel.AddControl(true, Control, new Point(MyLineX, MyLineY), Control.Size);
            }
            MyLineX += Control.Width;
            if (MyMaxWidth < MyLineX)
            {
                MyMaxWidth = MyLineX;
            }
            if (UseEnd)
            {
                MyLineX = MyPadding.Left + MyControlPadding.Left;
                MyLineY += Control.Height;
            }
        }
        /// <summary>
        /// Same cursor logic as the typed helpers, but for any control with a size given by the
        /// caller.
        /// </summary>
        private void InstallControl(bool UseBegin, bool UseEnd, bool UseSize, int DistanceX, TDDraw.TDDrawControl Control, Size Size)
        {
            if (UseBegin)
            {
                MyLineY += MyControlPadding.Top;
            }
            MyLineX += DistanceX;
            if (UseSize)
            {
                MyPanel.AddControl(true, MyPadding.Right + MyControlPadding.Right, Control, new Point(MyLineX, MyLineY), Size.Height);
            }
            else
            {
                MyPanel.AddControl(true, Control, new Point(MyLineX, MyLineY), Size);
            }
            MyLineX += Size.Width;
            if (MyMaxWidth < MyLineX)
            {
                MyMaxWidth = MyLineX;
            }
            if (UseEnd)
            {
                MyLineX = MyPadding.Left + MyControlPadding.Left;
                MyLineY += Size.Height;
            }
        }
        /// <summary>
        /// Places a control so that its bottom edge keeps a fixed distance from the panel bottom.
        /// With UseSize it also stretches to the right edge; without it, only the vertical extent
        /// is anchored.
        /// </summary>
        private void InstallControlBottom(bool UseBegin, bool UseEnd, bool UseSize, int DistanceX, TDDraw.TDDrawControl Control, Size Size)
        {
            if (UseBegin)
            {
                MyLineY += MyControlPadding.Top;
            }
            MyLineX += DistanceX;
            if (UseSize)
            {
                MyPanel.AddControl(true, TDDrawUser.TDHorizontalAlignment.Left, TDDrawUser.TDVerticalAlignment.Top,
                    TDDrawUser.TDHorizontalAlignment.Right, TDDrawUser.TDVerticalAlignment.Bottom,
                    MyLineX, MyLineY, MyPadding.Right + MyControlPadding.Right, MyPadding.Bottom + MyControlPadding.Bottom, Control, Size);
            }
            else
            {
                MyPanel.AddControl(true, TDDrawUser.TDHorizontalAlignment.Left, TDDrawUser.TDVerticalAlignment.Top,
                    TDDrawUser.TDHorizontalAlignment.None, TDDrawUser.TDVerticalAlignment.Bottom,
                    MyLineX, MyLineY, 0, MyPadding.Bottom + MyControlPadding.Bottom, Control, Size);
            }
            MyLineX += Size.Width;
            if (MyMaxWidth < MyLineX)
            {
                MyMaxWidth = MyLineX;
            }
            if (UseEnd)
            {
                MyLineX = MyPadding.Left + MyControlPadding.Left;
                MyLineY += Size.Height;
            }
        }
        /// <summary>
        /// Adds a symbol button to the current row container instead of the panel. It does not move
        /// the cursor; the row's total width is counted later in InstallLineEnd.
        /// </summary>
        private void InstallButtonImageLine(int DistanceX, int Index, int SymbolIndex, string TipText, int TipLanguageIndex)
        {
            TDDrawUser.TDButtonControl Control = new TDDrawUser.TDButtonControl(true, MySymbolImage, TDDrawUser.TDGlobalSetting.ZoomSize(20, 20), SymbolIndex);
            Control.TipText = TipLanguageIndex == -1 ? TipText : MyLanguage[TipLanguageIndex];
            Control.ClickEvent += Button_ClickEvent;
            Control.Index = Index;
            MyButtonArray[Index] = Control;
            MyPanelLine.AddControl(false, DistanceX, Control, Control.Width);
        }
        /// <summary>
        /// Adds a check box to the current row container. UseSize is passed to the row, so a true
        /// value lets this item take up the row's leftover width.
        /// </summary>
        private void InstallCheckedLine(bool UseSize, int DistanceX, int Index, string Text, string TipText, int LanguageIndex, int TipLanguageIndex)
        {
            TDDrawUser.TDCheckedControl Control = new TDDrawUser.TDCheckedControl(true, false, TDDrawUser.TDControlStyle.Text,
                LanguageIndex == -1 ? Text : MyLanguage[LanguageIndex],
                TipLanguageIndex == -1 ? TipText : MyLanguage[TipLanguageIndex]);
            Control.ChangedEvent += Checked_Changed;
            Control.Index = Index;
            MyCheckedArray[Index] = Control;
            MyPanelLine.AddControl(UseSize, DistanceX, Control, Control.Width);
        }
        /// <summary>
        /// Adds a label to the current row container. InstallPanel passes UseSize true for the path
        /// label so it fills the rest of the row.
        /// </summary>
        private void InstallLabelLine(bool UseSize, int DistanceX, int Index, string Text, string TipText, int LanguageIndex, int TipLanguageIndex)
        {
            TDDrawUser.TDLabelControl Control = new TDDrawUser.TDLabelControl(true, TDDrawUser.TDControlStyle.Text,
                LanguageIndex == -1 ? Text : MyLanguage[LanguageIndex],
                TipLanguageIndex == -1 ? TipText : MyLanguage[TipLanguageIndex]);
            MyLabelArray[Index] = Control;
            MyPanelLine.AddControl(UseSize, DistanceX, Control, Control.Width);
        }
        /// <summary>
        /// Wraps the panel in the dialog frame and works out the window size limits. The maximum
        /// width is twice the minimum, but the maximum height equals the minimum. So only the width
        /// can really change: with a minimum of 300 by 200, the limits become 300..600 by 200..200.
        /// The saved width and height are read within those limits, defaulting to the computed
        /// size.
        /// </summary>
        private void InstallMain()
        {
            MyMainControl = new TDDrawUser.TDMainDialogControl(true, false, false, false, true, false);
            MyMainControl.CloseEvent += MainControl_CloseEvent;
            MyMainControl.ClickEvent += MainControl_ClickEvent;
            MyMainControl.UseSizableRight = true;
            // MyWindowSize still holds the panel-only size from InstallPanel at this point, before
            // the border is added below.
            MyMainControl.ClientHeight = MyWindowSize.Height;
            MyWindowSize.Width += MyMainControl.BorderSize.Width;
            MyWindowSize.Height += MyMainControl.BorderSize.Height;
            MyWindowMaximumSize = MyWindowSize;
            MyWindowMaximumSize.Width *= 2;
            MyWindowMinimumSize = MyWindowSize;
            MyWindowSize.Width = MySetting.GetInt32("WindowWidth", MyWindowMinimumSize.Width, MyWindowMaximumSize.Width, MyWindowSize.Width);
            MyWindowSize.Height = MySetting.GetInt32("WindowHeight", MyWindowMinimumSize.Height, MyWindowMaximumSize.Height, MyWindowSize.Height);
            MyWindowSize = TDDrawUser.TDWindowUser.GetReferenceWindowSize(MyWindowSize, MyWindowMinimumSize);
            MyMainControl.ClientControl = MyPanel;
        }
        /// <summary>
        /// Builds the whole panel layout top to bottom. Group 0 holds a row with check box 0,
        /// folder button 0 and path label 0, followed by check boxes 1 to 3. Group 1 holds two rows
        /// of two check boxes (4 and 5, then 6 and 7). The centred Apply button (index 1) comes
        /// last. The array sizes match the highest index used for each kind of control.
        /// </summary>
        private void InstallPanel()
        {
            MyPanel = new TDDrawUser.TDPanelControl();
            MyGroupArray = new TDDrawUser.TDGroupControl[2];
            MyLabelArray = new TDDrawUser.TDLabelControl[1];
            MyButtonArray = new TDDrawUser.TDButtonControl[2];
            MyCheckedArray = new TDDrawUser.TDCheckedControl[8];
            MyPadding = TDDrawUser.TDGlobalSetting.ZoomPadding(5, 10, 5, 0);
            MyControlPadding = TDDrawUser.TDGlobalSetting.ZoomPadding(10, 5, 10, 5);
            int DistanceY = TDDrawUser.TDGlobalSetting.ZoomInt32(10);
            MyLineY = MyPadding.Top;
            // The group title comes from MyLanguage[1] and its tooltip from MyLanguage[0]. The -1
            // arguments elsewhere select the literal text instead.
            InstallGroup(true, 0, null, null, 1, 0);
            InstallLine();
            InstallCheckedLine(false, 0, 0, null, null, 3, -1);
            InstallButtonImageLine(0, 0, 0, null, 11);
            // The path label starts with a 60-character digit string; Install replaces it with
            // Args.TempPath before the dialog is shown.
            InstallLabelLine(true, 0, 0, "123456789012345678901234567890123456789012345678901234567890", null, -1, -1);
            InstallLineEnd(true, true);
            InstallChecked(true, true, false, 0, 1, null, null, 4, -1);
            MyLineY += DistanceY;
            InstallChecked(true, true, false, 0, 2, null, null, 5, -1);
            MyLineY += DistanceY;
            InstallChecked(true, true, false, 0, 3, null, null, 6, -1);
            InstallGroupEnd(DistanceY);
            InstallGroup(true, 1, null, null, 2, 0);
            InstallLine();
            InstallCheckedLine(false, 0, 4, null, null, 7, -1);
            InstallCheckedLine(false, 0, 5, null, null, 8, -1);
            InstallLineEnd(true, true);
            InstallLine();
            InstallCheckedLine(false, 0, 6, null, null, 9, -1);
            InstallCheckedLine(false, 0, 7, null, null, 10, -1);
            InstallLineEnd(true, true);
            InstallGroupEnd(TDDrawUser.TDGlobalSetting.ZoomInt32(5));
            InstallButtonTextCenter(true, true, 1, null, null, 12, -1);
            // The minimum client size is the widest right edge plus the right paddings, by the
            // final cursor Y plus the bottom padding. InstallMain builds on this value.
            MyWindowMinimumSize = new Size(MyMaxWidth + MyPadding.Right + MyControlPadding.Right, MyLineY + MyPadding.Bottom);
            MyWindowSize = MyWindowMinimumSize;
        }
        /// <summary>
        /// Loads Args into the controls before each showing and keeps a reference for Apply to
        /// write into. Check box 0 decides whether the folder button, the path label and check box
        /// 1 are enabled, following the same rule as Checked_Changed. Those Enabled flags are set
        /// here directly, and the frame is redrawn at the end.
        /// </summary>
        private void Install(TDProtectedSettingArgs Args)
        {
            Arguments = Args;
            if (Args.UseTempActived)
            {
                MyCheckedArray[0].Checked = true;
                MyButtonArray[0].Enabled = true;
                MyLabelArray[0].Enabled = true;
                MyCheckedArray[1].Enabled = true;
            }
            else
            {
                MyCheckedArray[0].Checked = false;
                MyButtonArray[0].Enabled = false;
                MyLabelArray[0].Enabled = false;
                MyCheckedArray[1].Enabled = false;
            }
            MyCheckedArray[1].Checked = Args.UseTempDelete;
            MyCheckedArray[2].Checked = Args.UseTempMessage;
            MyCheckedArray[3].Checked = Args.UseMemory;
            MyCheckedArray[4].Checked = Args.UseArchiveLoad;
            MyCheckedArray[5].Checked = Args.UseArchiveSave;
            MyCheckedArray[6].Checked = Args.UseFolderInsert;
            MyCheckedArray[7].Checked = Args.UseFileInsert;
            MyLabelArray[0].Text = Args.TempPath;
            MyMainControl.DrawControl();
        }
        /// <summary>
        /// Saves the window size under the same keys InstallMain reads, so a newly built dialog
        /// starts at the last size used.
        /// </summary>
        private void MainControl_CloseEvent()
        {
            MySetting.SetInt32("WindowWidth", MyWindow.Device.Width);
            MySetting.SetInt32("WindowHeight", MyWindow.Device.Height);
        }
        /// <summary>
        /// Reacts only to a release (Down is false) on the client icon area and opens the help
        /// topic for this dialog; every other click is ignored.
        /// </summary>
        private void MainControl_ClickEvent(bool Down, TDDrawUser.TDWindowFieldType FieldType)
        {
            if (Down == true || FieldType != TDDrawUser.TDWindowFieldType.ClientIcon)
            {
                return;
            }
            TDDrawUser.TDHelpReaderWindow.ShowDialog("FileProtected", "FileProtected.tdhr", "Settings");
        }
        /// <summary>
        /// Each group's Index selects its help topic: 0 is the settings group and 1 is the folder
        /// group.
        /// </summary>
        private void Group_ClickEvent(TDDrawUser.TDGroupControl Sender)
        {
            switch (Sender.Index)
            {
                case 0:
                    TDDrawUser.TDHelpReaderWindow.ShowDialog("FileProtected", "FileProtected.tdhr", "GroupSettings");
                    break;
                case 1:
                    TDDrawUser.TDHelpReaderWindow.ShowDialog("FileProtected", "FileProtected.tdhr", "GroupFolderPathMaintain");
                    break;
            }
        }
        /// <summary>
        /// Only check box 0 has an effect: it enables or disables the folder button, the path label
        /// and check box 1. Each of the three is repainted so the change shows at once. The other
        /// cases do nothing.
        /// </summary>
        private void Checked_Changed(TDDrawUser.TDCheckedControl Sender, bool Checked)
        {
            switch (Sender.Index)
            {
                case Checked_TempActived:
                    if (Checked)
                    {
                        MyButtonArray[Button_TempPath].Enabled = true;
                        MyLabelArray[Label_TempPath].Enabled = true;
                        MyCheckedArray[1].Enabled = true;
                    }
                    else
                    {
                        MyButtonArray[Button_TempPath].Enabled = false;
                        MyLabelArray[Label_TempPath].Enabled = false;
                        MyCheckedArray[1].Enabled = false;
                    }
                    MyButtonArray[Button_TempPath].UpdatePaint(false);
                    MyLabelArray[Label_TempPath].UpdatePaint(false);
                    MyCheckedArray[1].UpdatePaint(false);
                    break;
                case Checked_TempDelete:
                    break;
                case Checked_TempMessage:
                    break;
                case Checked_Memory:
                    break;
                case Checked_ArchiveLoad:
                    break;
                case Checked_ArchiveSave:
                    break;
                case Checked_FolderInsert:
                    break;
                case Checked_FileInsert:
                    break;
            }
        }
        /// <summary>
        /// Button 0 opens a folder picker starting at the current path and accepts only a result of
        /// exactly one path. A null result or any other count leaves the label unchanged. Button 1
        /// copies every check box and the label into Arguments and sets DialogResult to OK, which
        /// makes ShowDialog return true.
        /// </summary>
        private void Button_ClickEvent(TDDrawUser.TDButtonControl Sender)
        {
            switch (Sender.Index)
            {
                case Button_TempPath:
                    {
                        string[] Path = TDDrawUser.TDFileThumbnailWindow.ShowDialog(TDDrawUser.TDFileThumbnailAction.OpenFolderSelected, MyLabelArray[Label_TempPath].Text);
                        if (Path == null)
                        {
                            return;
                        }
                        if (Path.Length != 1)
                        {
                            return;
                        }
                        MyLabelArray[0].Text = Path[0];
                        MyLabelArray[0].UpdatePaint(false);
                        break;
                    }
                case Button_Apply:
                    Arguments.UseTempActived = MyCheckedArray[Checked_TempActived].Checked;
                    Arguments.UseTempDelete = MyCheckedArray[Checked_TempDelete].Checked;
                    Arguments.UseTempMessage = MyCheckedArray[Checked_TempMessage].Checked;
                    Arguments.UseMemory = MyCheckedArray[Checked_Memory].Checked;
                    Arguments.UseArchiveLoad = MyCheckedArray[Checked_ArchiveLoad].Checked;
                    Arguments.UseArchiveSave = MyCheckedArray[Checked_ArchiveSave].Checked;
                    Arguments.UseFolderInsert = MyCheckedArray[Checked_FolderInsert].Checked;
                    Arguments.UseFileInsert = MyCheckedArray[Checked_FileInsert].Checked;
                    Arguments.TempPath = MyLabelArray[Label_TempPath].Text;
                    MyWindow.DialogResult = DialogResult.OK;
                    break;
            }
        }
        /// <summary>
        /// Builds the dialog once with KeepAlive set so the same window can be reused. Later calls
        /// switch to manual start position and reload the controls from Args through Install. It
        /// returns true only when the window closes with OK; any other close leaves Args as it was,
        /// because values are copied only on Apply.
        /// </summary>
        public static bool ShowDialog(TDProtectedSettingArgs Args)
        {
            if (MySettingWindow == null)
            {
                MySettingWindow = new TDProtectedSettingWindow();
                MySettingWindow.MyWindow.KeepAlive = true;
                MySettingWindow.Install(Args);
            }
            else
            {
                MySettingWindow.MyWindow.StartPosition = FormStartPosition.Manual;
                MySettingWindow.Install(Args);
            }
            if (MySettingWindow.MyWindow.ShowDialog() == DialogResult.OK)
            {
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// A row in a data tree that stands for a folder. Its contained items are in ItemDictionary,
    /// keyed by string, and its child folder rows are in the inherited RowList. Index is the
    /// nesting depth: 0 for a row without a parent, and one more than the parent otherwise.
    /// </summary>
    public class TDProtectedFolderRow : TDDrawUser.TDDataRowItem, ITDProtectedItem
    {
        /// <summary>
        /// The DataIndex values follow the order in which MakeRow adds the row's data items:
        /// dropdown, multi-select, expanded, symbol, name, name edit.
        /// </summary>
        public const int Symbol_Folder = 0;
        public const int Symbol_TextEdit = 1;
        public const int DataIndexDropdown = 0;
        public const int DataIndexMultiSelect = 1;
        public const int DataIndexExpanded = 2;
        public const int DataIndexSymbol = 3;
        public const int DataIndexName = 4;
        public const int DataIndexNameEdit = 5;
        /// <summary>
        /// These widths are zoomed once, when the type is first used, and shared by all rows.
        /// </summary>
        private static string MyDataTipName = TDProtectedLanguage.FolderControlText[0];
        private static int MyDataDropdownWidth = TDDrawUser.TDGlobalSetting.ZoomInt32(12);
        private static int MyDataButtonWidth = TDDrawUser.TDGlobalSetting.ZoomInt32(30);
        private static int MyDataExpandedWidth = TDDrawUser.TDGlobalSetting.ZoomInt32(24);
        private static int MyDataEmptyWidth = TDDrawUser.TDGlobalSetting.ZoomInt32(5);
        private bool MyIsNew;
        public int Index
        {
            get;
            set;
        }
        public string EqualName
        {
            get;
            set;
        }
        public int EqualIndex
        {
            get;
            set;
        }
        public byte UpdateID
        {
            get;
            set;
        }
        public Dictionary<string, ITDProtectedItem> ItemDictionary
        {
            get;
            set;
        }
        /// <summary>
        /// The setter recolours the name cell only when the value actually changes: front colour 1
        /// for new, 0 otherwise. The constructor assigns MyIsNew directly, and MakeRow passes the
        /// same 1 or 0 when it creates the name cell.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return MyIsNew;
            }
            set
            {
                if (MyIsNew == value)
                {
                    return;
                }
                MyIsNew = value;
                SetFrontColor(DataIndexName, (byte)(value ? 1 : 0));
            }
        }
        /// <summary>
        /// IsFile is always false for folders. The recursive walks below rely on this to treat
        /// every non-file item as a TDProtectedFolderRow and recurse into it.
        /// </summary>
        public bool IsMemory
        {
            get
            {
                return false;
            }
        }
        public bool IsFile
        {
            get
            {
                return false;
            }
        }
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// Sums the Size of every item in ItemDictionary. Nested folders add up their own contents
        /// in turn, so the total covers all depths. The setter discards assigned values.
        /// </summary>
        public long Size
        {
            get
            {
                long Size = 0L;
                foreach (ITDProtectedItem Item in ItemDictionary.Values)
                {
                    Size += Item.Size;
                }
                return Size;
            }
            set
            {
            }
        }
        /// <summary>
        /// Estimates the stored size: six fixed bytes, two more plus the encoded name length, and
        /// one extra byte when the name is longer than 255. For a name of length 10 that is 6 + 2 +
        /// 10 = 18, plus Size. If this header part exceeds 65535, only Size is returned.
        /// </summary>
        public long SaveSize
        {
            get
            {
                bool NameRunLength = false;
                long NameSize = IOSystem.IOFileProtectedMemory.GetStringLength(Name, ref NameRunLength);
                long OtherSize = 2 + 2 + 2;
                OtherSize += 2 + NameSize;
                if (NameSize > 255L)
                {
                    OtherSize++;
                }
                if (OtherSize > ushort.MaxValue)
                {
                    return Size;
                }
                return OtherSize + Size;
            }
        }
        /// <summary>
        /// For a row without a parent, Index stays 0 and Parent is left unset. The equality values
        /// are computed from the name before the item collections exist.
        /// </summary>
        public TDProtectedFolderRow(bool IsNew, string Name, TDProtectedFolderRow Parent)
        {
            this.Name = Name;
            this.MyIsNew = IsNew;
            if (Parent != null)
            {
                Index = Parent.Index + 1;
                this.Parent = Parent;
            }
            SetEqualValues();
            DataList = new List<TDDrawUser.TDDataItem>();
            ItemDictionary = new Dictionary<string, ITDProtectedItem>();
        }
        /// <summary>
        /// Splits a trailing number in parentheses off the name, using the first '(' and the first
        /// ')'. For "Photos (3)", the digits "3" sit between the brackets, so EqualIndex becomes 3
        /// and EqualName becomes "photos ()". With no '(' , with ')' before '(' , with empty
        /// brackets, or with text that does not parse as a number, EqualName stays null and
        /// EqualIndex stays 0.
        /// </summary>
        private void SetEqualValues()
        {
            EqualName = null;
            EqualIndex = 0;
            int EqualIndexBegin = Name.IndexOf('(') + 1;
            if (EqualIndexBegin > 0)
            {
                int EqualIndexLength = Name.IndexOf(')') - EqualIndexBegin;
                if (EqualIndexLength > 0)
                {
                    int Value = 0;
                    if (int.TryParse(Name.Substring(EqualIndexBegin, EqualIndexLength), out Value))
                    {
                        EqualName = Name.Remove(EqualIndexBegin, EqualIndexLength).ToLower();
                        EqualIndex = Value;
                    }
                }
            }
        }
        /// <summary>
        /// Renames the row and recomputes EqualName and EqualIndex, which depend on the name.
        /// </summary>
        public void ChangedName(string Name)
        {
            this.Name = Name;
            SetEqualValues();
        }
        /// <summary>
        /// Counts the entries in ItemDictionary, plus the item counts of every child row in RowList
        /// at every depth. A null RowList counts this row's own entries only.
        /// </summary>
        public int GetItemCount()
        {
            if (RowList == null)
            {
                return ItemDictionary.Count;
            }
            int Count = 0;
            Count += ItemDictionary.Count;
            foreach (TDProtectedFolderRow Row in RowList)
            {
                Count += Row.GetItemCount();
            }
            return Count;
        }
        /// <summary>
        /// When RowList is null, it returns the dictionary count without checking IsFile. Otherwise
        /// it counts file items and recurses into folder items found in ItemDictionary, not in
        /// RowList.
        /// </summary>
        public int GetFileCount()
        {
            if (RowList == null)
            {
                return ItemDictionary.Count;
            }
            int Count = 0;
            foreach (ITDProtectedItem Item in ItemDictionary.Values)
            {
                if (Item.IsFile)
                {
                    Count++;
                    continue;
                }
                Count += ((TDProtectedFolderRow)Item).GetFileCount();
            }
            return Count;
        }
        /// <summary>
        /// Counts files at every depth and adds their sizes to the caller's Size, which the caller
        /// must initialise, usually to 0.
        /// </summary>
        public int GetFileCount(ref long Size)
        {
            int Count = 0;
            foreach (ITDProtectedItem Item in ItemDictionary.Values)
            {
                if (Item.IsFile)
                {
                    Count++;
                    Size += Item.Size;
                    continue;
                }
                Count += ((TDProtectedFolderRow)Item).GetFileCount(ref Size);
            }
            return Count;
        }
        /// <summary>
        /// Counts and sizes only files marked IsNew. It recurses into every folder, whether or not
        /// that folder is new itself.
        /// </summary>
        public int GetNewFileCount(ref long Size)
        {
            int Count = 0;
            foreach (ITDProtectedItem Item in ItemDictionary.Values)
            {
                if (Item.IsFile)
                {
                    if (Item.IsNew)
                    {
                        Count++;
                        Size += Item.Size;
                    }
                    continue;
                }
                Count += ((TDProtectedFolderRow)Item).GetNewFileCount(ref Size);
            }
            return Count;
        }
        /// <summary>
        /// Counts child rows at every depth through RowList. A row with two children, one of which
        /// has three children of its own, returns 2 + 3 = 5.
        /// </summary>
        public int GetFolderCount()
        {
            if (RowList == null)
            {
                return 0;
            }
            int Count = RowList.Count;
            foreach (TDProtectedFolderRow Row in RowList)
            {
                Count += Row.GetFolderCount();
            }
            return Count;
        }
        /// <summary>
        /// Counts only descendant rows marked IsNew, but still recurses through rows that are not
        /// new.
        /// </summary>
        public int GetNewFolderCount()
        {
            if (RowList == null)
            {
                return 0;
            }
            int Count = 0;
            foreach (TDProtectedFolderRow Row in RowList)
            {
                if (Row.IsNew)
                {
                    Count++;
                }
                Count += Row.GetNewFolderCount();
            }
            return Count;
        }
        /// <summary>
        /// Sums the sizes of file items flagged IsMemory at every depth; other files add nothing.
        /// </summary>
        public long GetMemorySize()
        {
            long Size = 0L;
            foreach (ITDProtectedItem Item in ItemDictionary.Values)
            {
                if (Item.IsFile)
                {
                    if (Item.IsMemory)
                    {
                        Size += Item.Size;
                    }
                    continue;
                }
                Size += ((TDProtectedFolderRow)Item).GetMemorySize();
            }
            return Size;
        }
        /// <summary>
        /// Creates the row and adds its data items in the order the DataIndex constants expect. The
        /// second multi-select width grows with depth to indent the row: (Index + 1) times the
        /// dropdown width, so depth 2 gives 3 × 12 before zooming. It ends with a small empty
        /// spacer.
        /// </summary>
        public static TDProtectedFolderRow MakeRow(bool IsNew, string Name, TDProtectedFolderRow Parent)
        {
            TDProtectedFolderRow Sender = new TDProtectedFolderRow(IsNew, Name, Parent);
            Sender.AddMoveSelectableRowIndex(MyDataDropdownWidth);
            Sender.AddMultiSelectableRowIndex(Sender.Index * MyDataDropdownWidth + MyDataDropdownWidth);
            Sender.AddMultiSelectableRowIndex(MyDataExpandedWidth);
            Sender.AddSelectableBorderLeftRowIndexButtonImageIndex(Symbol_Folder, MyDataButtonWidth);
            Sender.AddSelectableBorderRightRowIndexButtonText(Name, (byte)(IsNew ? 1 : 0));
            Sender.AddBorderNoLeftRowIndexButtonImageHoverIndex(Symbol_TextEdit, MyDataDropdownWidth, MyDataTipName);
            Sender.AddEmpty(MyDataEmptyWidth);
            return Sender;
        }
    }
}
