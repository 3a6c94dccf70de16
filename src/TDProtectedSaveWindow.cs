using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TDDraw;
using TDDrawUser;

namespace TDFileProtected
{
    /// <summary>
    /// The save dialog: folder, file name and format, password and file identifier, the size
    /// estimate with splitting, and the backup of an existing file. One window is kept alive and
    /// refilled per call, like its siblings TDProtectedSettingWindow and TDProtectedPassWindow.
    /// </summary>
    public class TDProtectedSaveWindow
    {
        private const int Symbol_Folder = 0;
        private const int Symbol_File = 1;
        private const int Symbol_Password = 2;
        private const int Symbol_Refresh = 3;
        private const int Button_Folder = 0;
        private const int Button_File = 1;
        private const int Button_Password = 2;
        private const int Button_Refresh = 3;
        private const int Button_Save = 4;
        private const int Button_Cancel = 5;
        private const int Checked_Password = 0;
        private const int Checked_FileKey = 1;
        private const int Checked_Split = 2;
        private const int Checked_Backup = 3;
        private static TDProtectedSaveWindow MySaveWindow;
        private TDWindowUser MyWindow;
        private TDMainDialogControl MyMainControl;
        private TDPanelControl MyPanel;
        private TDGroupControl MyGroup;
        private TDButtonControl[] MyButtonArray;
        private TDCheckedControl[] MyCheckedArray;
        private TDLabelControl MyLabelPath;
        private TDLabelControl MyLabelSize;
        private TextBox MyTextName;
        private ComboBox MyFormatList;
        private NumericUpDown MySplitSize;
        private TextBox MyTextBackup;
        private TDDrawImage MySymbolImage;
        private Padding MyPadding;
        private Padding MyControlPadding;
        private int MyLineY;
        private int MyGroupY;
        private Size MyWindowSize;
        private Size MyWindowMinimumSize;
        private string[] MyLanguage;
        private TDSetting MySetting;
        private TDProtectedSaveArgs MyArgs;
        private string MyPassword;

        public TDProtectedSaveWindow()
        {
            MyLanguage = TDProtectedLanguage.SaveWindowText;
            MySetting = TDSetting.GetModuleAlways("TDProtectedSaveWindow");
            MySymbolImage = TDGlobalSetting.ZoomImage(Properties.Resources.ImageProtectedSaveSmall, Properties.Resources.ImageProtectedSaveMiddle, Properties.Resources.ImageProtectedSaveLarge, 20, 20);
            InstallPanel();
            MyMainControl = new TDMainDialogControl(true, false, false, false, true, false);
            MyMainControl.CloseEvent += MainControl_CloseEvent;
            MyMainControl.ClickEvent += MainControl_ClickEvent;
            MyMainControl.UseSizableRight = true;
            MyMainControl.ClientHeight = MyWindowMinimumSize.Height;
            MyWindowMinimumSize.Width += MyMainControl.BorderSize.Width;
            MyWindowMinimumSize.Height += MyMainControl.BorderSize.Height;
            MyWindowSize.Width = MySetting.GetInt32("WindowWidth", MyWindowMinimumSize.Width, MyWindowMinimumSize.Width * 2, MyWindowMinimumSize.Width);
            MyWindowSize.Height = MyWindowMinimumSize.Height;
            MyMainControl.ClientControl = MyPanel;
            MyWindow = new TDWindowUser("");
            MyWindow.ShowIcon = false;
            MyWindow.ShowInTaskbar = false;
            MyWindow.KeepAlive = true;
            MyWindow.Device.MainControl = MyMainControl;
            MyWindow.Device.MinimumSize = MyWindowMinimumSize;
            MyWindow.Device.Region = MyMainControl.Region;
            MyWindow.Device.ResizeWindow(0, 0, MyWindowSize.Width, MyWindowSize.Height);
        }

        /// <summary>
        /// Opens a group caption at the current Y position; its frame is added by InstallGroupEnd,
        /// after the controls it holds.
        /// </summary>
        private void InstallGroup(int Index, int LanguageIndex)
        {
            MyGroup = new TDGroupControl(true, MyControlPadding.Left, MyLanguage[LanguageIndex], MyLanguage[0], TDDrawColorStyle.Dark, TDDrawColor.GreenLight);
            MyGroup.ClickEvent += Group_ClickEvent;
            MyGroup.Index = Index;
            MyGroup.TextColor = 0xFF004000u;
            MyGroupY = MyLineY;
            MyLineY += MyGroup.Height - MyGroup.BorderPadding.Bottom + MyControlPadding.Top;
        }

        private void InstallGroupEnd()
        {
            MyLineY += MyControlPadding.Bottom;
            MyGroup.Height = MyLineY - MyGroupY;
            MyPanel.AddControl(true, MyPadding.Right, MyGroup, new Point(MyPadding.Left, MyGroupY), MyGroup.Height);
            MyLineY += TDGlobalSetting.ZoomInt32(10);
        }

        /// <summary>
        /// Adds a control on the current line at X. With a right padding it stretches to the right
        /// edge less that padding; -1 keeps the control's own width.
        /// </summary>
        private void InstallControl(TDDrawControl Control, int X, int RightPadding, Size Size)
        {
            if (RightPadding < 0)
            {
                MyPanel.AddControl(true, Control, new Point(X, MyLineY), Size);
            }
            else
            {
                MyPanel.AddControl(true, RightPadding, Control, new Point(X, MyLineY), Size.Height);
            }
        }

        /// <summary>Wraps a text input in a drawn control, so the panel can place it.</summary>
        private TDDrawControl MakeInput(Control Input)
        {
            TDDrawControl Host = new TDDrawControl();
            Input.Dock = DockStyle.Fill;
            Host.Controls.Add(Input);
            return Host;
        }

        private TDButtonControl MakeButton(int Index, int SymbolIndex, int TipLanguageIndex)
        {
            TDButtonControl Control = new TDButtonControl(true, MySymbolImage, TDGlobalSetting.ZoomSize(20, 20), SymbolIndex);
            Control.TipText = MyLanguage[TipLanguageIndex];
            Control.ClickEvent += Button_ClickEvent;
            Control.Index = Index;
            MyButtonArray[Index] = Control;
            return Control;
        }

        private TDCheckedControl MakeChecked(int Index, int LanguageIndex, int TipLanguageIndex)
        {
            TDCheckedControl Control = new TDCheckedControl(true, false, TDControlStyle.Text, MyLanguage[LanguageIndex], TipLanguageIndex == -1 ? null : MyLanguage[TipLanguageIndex]);
            Control.ChangedEvent += Checked_Changed;
            Control.Index = Index;
            MyCheckedArray[Index] = Control;
            return Control;
        }

        private void InstallPanel()
        {
            MyPanel = new TDPanelControl();
            MyButtonArray = new TDButtonControl[6];
            MyCheckedArray = new TDCheckedControl[4];
            MyPadding = TDGlobalSetting.ZoomPadding(5, 10, 5, 0);
            MyControlPadding = TDGlobalSetting.ZoomPadding(10, 5, 10, 5);
            int Left = MyPadding.Left + MyControlPadding.Left;
            int Right = MyPadding.Right + MyControlPadding.Right;
            int Distance = TDGlobalSetting.ZoomInt32(5);
            Size ButtonSize = MakeButton(Button_Folder, Symbol_Folder, 6).Size;
            int InputHeight = Math.Max(ButtonSize.Height, new TextBox().PreferredHeight);
            MyLineY = MyPadding.Top;
            // File path: the folder, and the button that picks it.
            InstallGroup(1, 1);
            InstallControl(MyButtonArray[Button_Folder], Left, -1, ButtonSize);
            MyLabelPath = new TDLabelControl(true, TDControlStyle.Text, "123456789012345678901234567890123456789012345678901234567890", null);
            InstallControl(MyLabelPath, Left + ButtonSize.Width + Distance, Right, MyLabelPath.Size);
            MyLineY += Math.Max(ButtonSize.Height, MyLabelPath.Height);
            InstallGroupEnd();
            // File name: the name, the button that picks an existing file, and the format.
            InstallGroup(2, 2);
            InstallControl(MakeButton(Button_File, Symbol_File, 7), Left, -1, ButtonSize);
            MyTextName = new TextBox();
            InstallControl(MakeInput(MyTextName), Left + ButtonSize.Width + Distance, Right, new Size(0, InputHeight));
            MyLineY += InputHeight + Distance;
            MyFormatList = new ComboBox();
            MyFormatList.DropDownStyle = ComboBoxStyle.DropDownList;
            MyFormatList.SelectedIndexChanged += FormatList_SelectedIndexChanged;
            InstallControl(MakeInput(MyFormatList), Left + ButtonSize.Width + Distance, Right, new Size(0, InputHeight));
            MyLineY += InputHeight;
            InstallGroupEnd();
            // Safety: password and file identifier.
            InstallGroup(3, 3);
            TDCheckedControl Checked = MakeChecked(Checked_Password, 14, -1);
            InstallControl(Checked, Left, -1, Checked.Size);
            InstallControl(MakeButton(Button_Password, Symbol_Password, 8), Left + Checked.Width + Distance, -1, ButtonSize);
            MyLineY += Math.Max(Checked.Height, ButtonSize.Height) + Distance;
            Checked = MakeChecked(Checked_FileKey, 15, 16);
            InstallControl(Checked, Left, -1, Checked.Size);
            MyLineY += Checked.Height;
            InstallGroupEnd();
            // File size: the estimate, its refresh, and the split into parts of a size in MB.
            InstallGroup(4, 4);
            InstallControl(MakeButton(Button_Refresh, Symbol_Refresh, 9), Left, -1, ButtonSize);
            MyLabelSize = new TDLabelControl(true, TDControlStyle.Text, "10.000.000.000.000 Bytes", MyLanguage[22]);
            InstallControl(MyLabelSize, Left + ButtonSize.Width + Distance, Right, MyLabelSize.Size);
            MyLineY += Math.Max(ButtonSize.Height, MyLabelSize.Height) + Distance;
            Checked = MakeChecked(Checked_Split, 17, 18);
            InstallControl(Checked, Left, -1, Checked.Size);
            MySplitSize = new NumericUpDown();
            MySplitSize.Maximum = 2047;
            InstallControl(MakeInput(MySplitSize), Left + Checked.Width + Distance, -1, new Size(TDGlobalSetting.ZoomInt32(80), InputHeight));
            MyLineY += Math.Max(Checked.Height, InputHeight);
            InstallGroupEnd();
            // Backup copy: rename an existing file by the designation.
            InstallGroup(5, 5);
            Checked = MakeChecked(Checked_Backup, 19, 20);
            InstallControl(Checked, Left, -1, Checked.Size);
            TDLabelControl Label = new TDLabelControl(true, TDControlStyle.Text, MyLanguage[23], MyLanguage[24]);
            InstallControl(Label, Left + Checked.Width + Distance, -1, Label.Size);
            MyTextBackup = new TextBox();
            InstallControl(MakeInput(MyTextBackup), Left + Checked.Width + Label.Width + Distance * 2, Right, new Size(0, InputHeight));
            MyLineY += Math.Max(Checked.Height, InputHeight);
            InstallGroupEnd();
            // Save and Cancel, side by side in the middle.
            TDButtonControl Save = new TDButtonControl(true, MyLanguage[10], 15);
            TDButtonControl Cancel = new TDButtonControl(true, MyLanguage[11], 15);
            foreach (TDButtonControl Control in new TDButtonControl[] { Save, Cancel })
            {
                Control.ClickEvent += Button_ClickEvent;
                MyButtonArray[Control == Save ? Button_Save : Button_Cancel] = Control;
                Control.Index = Control == Save ? Button_Save : Button_Cancel;
            }
            MyPanel.AddControl(true, TDHorizontalAlignment.Middle, TDVerticalAlignment.Top, -Save.Width - Distance, MyLineY, Save, Save.Size);
            MyPanel.AddControl(true, TDHorizontalAlignment.Middle, TDVerticalAlignment.Top, Distance, MyLineY, Cancel, Cancel.Size);
            MyLineY += Save.Height + MyPadding.Top;
            MyWindowMinimumSize = new Size(Left + ButtonSize.Width + MyLabelPath.Width + Right, MyLineY);
        }

        /// <summary>
        /// Copies the arguments into the controls and asks for the size estimate, which also tells
        /// whether splitting is offered.
        /// </summary>
        private void Install(TDProtectedSaveArgs Args)
        {
            MyArgs = Args;
            string Folder = Args.FilePath == null ? null : Path.GetDirectoryName(Args.FilePath);
            string Name = Args.FilePath == null ? null : Path.GetFileNameWithoutExtension(Args.FilePath);
            if (Folder == null || !Directory.Exists(Folder))
            {
                Environment.SpecialFolder[] DefaultFolder = { Environment.SpecialFolder.MyDocuments, Environment.SpecialFolder.MyMusic, Environment.SpecialFolder.MyPictures, Environment.SpecialFolder.Personal };
                Folder = Environment.GetFolderPath(DefaultFolder[(int)Args.DefaultType]);
            }
            if (Name == null) Name = Args.DefaultName != null ? Args.DefaultName : MyLanguage[25 + (int)Args.DefaultType];
            MyLabelPath.Text = Folder;
            MyTextName.Text = Name;
            MyFormatList.Items.Clear();
            foreach (TDRowItem Format in Args.FormatList)
            {
                MyFormatList.Items.Add(Format.TextList[0] + " (" + Format.Key + ")  " + Format.TextList[2]);
            }
            if (Args.FormatIndex >= 0 && Args.FormatIndex < MyFormatList.Items.Count) MyFormatList.SelectedIndex = Args.FormatIndex;
            MyPassword = Args.Password;
            MyCheckedArray[Checked_Password].Checked = Args.UsePassword;
            MyCheckedArray[Checked_FileKey].Checked = Args.UseFileKey;
            MyCheckedArray[Checked_Split].Checked = Args.SplitSelect;
            MyCheckedArray[Checked_Backup].Checked = Args.BackupSelect;
            MyCheckedArray[Checked_Backup].Enabled = Args.UseBackup;
            MyTextBackup.Text = Args.BackupText != null ? Args.BackupText : MyLanguage[29];
            MyTextBackup.Enabled = Args.UseBackup;
            UpdateSize(TDProtectedSaveUpdateType.Install);
            MyMainControl.DrawControl();
        }

        /// <summary>
        /// Asks the owner for the size estimate. Splitting is offered only when the answer says so;
        /// its smallest part is the answer's minimum, in whole megabytes.
        /// </summary>
        private void UpdateSize(TDProtectedSaveUpdateType Type)
        {
            TDProtectedSaveUpdate Update = MyArgs.Update(Type, 0, 0);
            // The owner answers only the Install request: without an answer the shown values stay.
            if (Type != TDProtectedSaveUpdateType.Install && !Update.UseFileSize) return;
            MyArgs.UseSplitSize = Update.UseSplitSize;
            MyLabelSize.Text = Update.UseFileSize ? Update.FileSize.ToString("N0") + " Bytes" : MyLanguage[21];
            MyButtonArray[Button_Refresh].Enabled = Update.UseFileSizeRefresh;
            MyCheckedArray[Checked_Split].Enabled = Update.UseSplitSize;
            MySplitSize.Enabled = Update.UseSplitSize;
            if (Update.UseSplitSize)
            {
                MySplitSize.Minimum = Math.Max(1, (Update.SplitMinSize + 1048575) / 1048576);
                MySplitSize.Value = Math.Max(MySplitSize.Minimum, Math.Min(MySplitSize.Maximum, MyArgs.SplitSize / 1024));
            }
            MyLabelSize.UpdatePaint(false);
        }

        /// <summary>
        /// Renames an existing target file by the designation, replacing an older backup. On
        /// failure the message is shown and false returned, so the dialog stays open.
        /// </summary>
        private bool MakeBackup(string FilePath)
        {
            string BackupPath = Path.Combine(Path.GetDirectoryName(FilePath), Path.GetFileNameWithoutExtension(FilePath) + " " + MyTextBackup.Text + Path.GetExtension(FilePath));
            try
            {
                // The parts of a split archive (".002", ".003", ...) go with it.
                string Suffix = string.Empty;
                for (int Part = 2; Suffix.Length == 0 || File.Exists(FilePath + Suffix); Suffix = "." + (Part++).ToString("000"))
                {
                    if (File.Exists(BackupPath + Suffix)) File.Delete(BackupPath + Suffix);
                    File.Move(FilePath + Suffix, BackupPath + Suffix);
                }
            }
            catch (Exception)
            {
                TDMessageLineWindow.ShowError(MyLanguage[30], FilePath);
                return false;
            }
            return true;
        }

        /// <summary>Writes the choices into the arguments; false keeps the dialog open.</summary>
        private bool Apply()
        {
            string Name = MyTextName.Text.Trim();
            if (Name == string.Empty || Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return false;
            string Extension = MyArgs.FormatList.Count > 0 ? MyArgs.FormatList[MyArgs.FormatIndex].Key : string.Empty;
            if (!Name.ToLower().EndsWith(Extension)) Name += Extension;
            string FilePath = Path.Combine(MyLabelPath.Text, Name);
            if (MyCheckedArray[Checked_Backup].Checked && MyArgs.UseBackup && File.Exists(FilePath) && !MakeBackup(FilePath)) return false;
            MyArgs.FilePath = FilePath;
            MyArgs.UsePassword = MyCheckedArray[Checked_Password].Checked;
            MyArgs.Password = MyPassword;
            MyArgs.UseFileKey = MyCheckedArray[Checked_FileKey].Checked;
            MyArgs.SplitSelect = MyCheckedArray[Checked_Split].Checked;
            MyArgs.SplitSize = (long)MySplitSize.Value * 1024;
            MyArgs.BackupSelect = MyCheckedArray[Checked_Backup].Checked;
            MyArgs.BackupText = MyTextBackup.Text;
            return true;
        }

        private void MainControl_CloseEvent()
        {
            MySetting.SetInt32("WindowWidth", MyWindow.Device.Width);
        }

        private void MainControl_ClickEvent(bool Down, TDWindowFieldType FieldType)
        {
            if (Down) return;
            if (FieldType == TDWindowFieldType.Help)
            {
                TDHelpReaderWindow.ShowDialog("FileProtected", "FileProtected.tdhr", "Save");
            }
        }

        private void Group_ClickEvent(TDGroupControl Sender)
        {
            string[] Topic = { null, "SaveFilePath", "SaveFileName", "SaveSafety", "SaveFileSize", "SaveBackup" };
            TDHelpReaderWindow.ShowDialog("FileProtected", "FileProtected.tdhr", Topic[Sender.Index]);
        }

        private void FormatList_SelectedIndexChanged(object Sender, EventArgs Args)
        {
            if (MyArgs == null || MyFormatList.SelectedIndex < 0 || MyArgs.FormatIndex == MyFormatList.SelectedIndex) return;
            MyArgs.FormatIndex = MyFormatList.SelectedIndex;
            UpdateSize(TDProtectedSaveUpdateType.Format);
        }

        private void Checked_Changed(TDCheckedControl Sender, bool Checked)
        {
            if (Sender.Index == Checked_Password)
            {
                MyButtonArray[Button_Password].Enabled = Checked;
                MyButtonArray[Button_Password].UpdatePaint(false);
            }
        }

        private void Button_ClickEvent(TDButtonControl Sender)
        {
            switch (Sender.Index)
            {
                case Button_Folder:
                    {
                        string[] Path = TDFileThumbnailWindow.ShowDialog(TDFileThumbnailAction.OpenFolderSelected, MyLabelPath.Text);
                        if (Path == null || Path.Length != 1) return;
                        MyLabelPath.Text = Path[0];
                        MyLabelPath.UpdatePaint(false);
                        break;
                    }
                case Button_File:
                    {
                        // Picking an existing file takes over its folder and name, to save over it.
                        string[] Path = TDFileThumbnailWindow.ShowDialog(TDFileThumbnailAction.SelectOpen, MyLabelPath.Text);
                        if (Path == null || Path.Length != 1) return;
                        MyLabelPath.Text = System.IO.Path.GetDirectoryName(Path[0]);
                        MyTextName.Text = System.IO.Path.GetFileNameWithoutExtension(Path[0]);
                        MyLabelPath.UpdatePaint(false);
                        break;
                    }
                case Button_Password:
                    {
                        // A cancelled password dialog keeps the password there was.
                        string Password = MyPassword;
                        if (!TDProtectedPassWindow.ShowDialog(ref Password)) return;
                        MyPassword = Password;
                        if (Password.Length > 0 && Password.Length < 4)
                        {
                            TDMessageLineWindow.ShowInformation(MyLanguage[31], null);
                        }
                        else if (Password.Length > 0 && Array.TrueForAll(Password.ToCharArray(), char.IsLetterOrDigit))
                        {
                            TDMessageLineWindow.ShowInformation(MyLanguage[32], null);
                        }
                        break;
                    }
                case Button_Refresh:
                    UpdateSize(TDProtectedSaveUpdateType.Refresh);
                    break;
                case Button_Save:
                    if (Apply()) MyWindow.DialogResult = DialogResult.OK;
                    break;
                case Button_Cancel:
                    MyWindow.DialogResult = DialogResult.Cancel;
                    break;
            }
        }

        /// <summary>
        /// Shows the dialog for the arguments. Save returns true with the arguments filled; Cancel
        /// or closing returns false and leaves them as they were.
        /// </summary>
        public static bool ShowDialog(TDProtectedSaveArgs Args)
        {
            if (MySaveWindow == null)
            {
                MySaveWindow = new TDProtectedSaveWindow();
            }
            else
            {
                MySaveWindow.MyWindow.StartPosition = FormStartPosition.Manual;
            }
            MySaveWindow.Install(Args);
            return MySaveWindow.MyWindow.ShowDialog() == DialogResult.OK;
        }
    }
}
