// Stand-in for TDMessageLineWindow, TDFileThumbnailWindow, TDHelpReaderWindow and
// TDHelpMessageWindow of the maker's TDDrawUser library (not available), written from their
// callers in src/. The file dialogs are the Windows Forms ones. No help file ships with the
// program, so the help windows are plain text windows that name the help file and topic, or the
// command-line use.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TDDrawUser
{
    /// <summary>A modal window with a text and a row of buttons; returns the result of the button pressed.</summary>
    internal static class TDTextWindow
    {
        internal static DialogResult Show(string Title, string Text, params DialogResult[] Results)
        {
            string[] Language = TDDrawControlLanguage.ControlText;
            int Pad = TDGlobalSetting.ZoomInt32(12);
            using (Form Window = new Form())
            {
                Window.Text = Title;
                Window.FormBorderStyle = FormBorderStyle.FixedDialog;
                Window.MinimizeBox = false;
                Window.MaximizeBox = false;
                Window.ShowInTaskbar = false;
                Window.StartPosition = FormStartPosition.CenterScreen;
                Size TextSize = TextRenderer.MeasureText(Text, Window.Font, new Size(TDGlobalSetting.ZoomInt32(520), 0), TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
                Label TextLabel = new Label();
                TextLabel.UseMnemonic = false;
                TextLabel.Text = Text;
                TextLabel.SetBounds(Pad, Pad, TextSize.Width + 4, TextSize.Height + 4);
                Window.Controls.Add(TextLabel);
                int ButtonWidth = TDGlobalSetting.ZoomInt32(80), ButtonHeight = TDGlobalSetting.ZoomInt32(26);
                int Width = Math.Max(TextLabel.Right, Results.Length * (ButtonWidth + Pad)) + Pad;
                int X = Width - Results.Length * (ButtonWidth + Pad);
                for (int i = 0; i < Results.Length; i++)
                {
                    Button Button = new Button();
                    Button.Text = Language[Results[i] == DialogResult.Yes ? TDDrawControlLanguage.ButtonYes : Results[i] == DialogResult.No ? TDDrawControlLanguage.ButtonNo : TDDrawControlLanguage.ButtonOK];
                    Button.DialogResult = Results[i];
                    Button.SetBounds(X + i * (ButtonWidth + Pad), TextLabel.Bottom + Pad, ButtonWidth, ButtonHeight);
                    Window.Controls.Add(Button);
                    if (i == 0) Window.AcceptButton = Button;
                    Window.CancelButton = Button;
                }
                Window.ClientSize = new Size(Width, TextLabel.Bottom + 2 * Pad + ButtonHeight);
                DialogResult Result = Window.ShowDialog(Form.ActiveForm);
                return Result == DialogResult.Cancel ? Results[Results.Length - 1] : Result;
            }
        }

        internal static string Join(string Text, string Detail)
        {
            return string.IsNullOrEmpty(Detail) ? Text : Text + Environment.NewLine + Environment.NewLine + Detail;
        }
    }

    public static class TDMessageLineWindow
    {
        public static DialogResult ShowError(string Text, string Detail)
        {
            return TDTextWindow.Show(TDDrawControlLanguage.ControlText[TDDrawControlLanguage.TitleError], TDTextWindow.Join(Text, Detail), DialogResult.OK);
        }

        public static DialogResult ShowInformation(string Text, string Detail)
        {
            return TDTextWindow.Show(TDDrawControlLanguage.ControlText[TDDrawControlLanguage.TitleInformation], TDTextWindow.Join(Text, Detail), DialogResult.OK);
        }

        /// <summary>Asks Yes or No; closing the window counts as No.</summary>
        public static DialogResult ShowQuestion(string Text, string Detail)
        {
            return TDTextWindow.Show(TDDrawControlLanguage.ControlText[TDDrawControlLanguage.TitleQuestion], TDTextWindow.Join(Text, Detail), DialogResult.Yes, DialogResult.No);
        }
    }

    /// <summary>The open and folder dialogs; null on cancel, else the chosen paths.</summary>
    public static class TDFileThumbnailWindow
    {
        public static string[] ShowDialog(TDFileThumbnailAction Action, string StartPath)
        {
            string[] Text = TDFileThumbnailLanguage.DialogText;
            string Folder = null, FileName = null;
            if (!string.IsNullOrEmpty(StartPath))
            {
                if (Directory.Exists(StartPath)) Folder = StartPath;
                else if (File.Exists(StartPath))
                {
                    Folder = Path.GetDirectoryName(StartPath);
                    FileName = Path.GetFileName(StartPath);
                }
            }
            bool Multi = (Action & TDFileThumbnailAction.MultiSelect) != 0;
            if ((Action & TDFileThumbnailAction.SelectOpen) != 0 && (Action & TDFileThumbnailAction.DirectoryMode) == 0)
            {
                using (OpenFileDialog Dialog = new OpenFileDialog())
                {
                    Dialog.Title = Text[Multi ? TDFileThumbnailLanguage.OpenFiles : TDFileThumbnailLanguage.OpenFile];
                    Dialog.Multiselect = Multi;
                    Dialog.Filter = Text[TDFileThumbnailLanguage.AllFiles] + "|*";
                    if (Folder != null) Dialog.InitialDirectory = Folder;
                    if (FileName != null) Dialog.FileName = FileName;
                    return Dialog.ShowDialog(Form.ActiveForm) == DialogResult.OK ? Dialog.FileNames : null;
                }
            }
            using (FolderBrowserDialog Dialog = new FolderBrowserDialog())
            {
                Dialog.Description = Text[(Action & TDFileThumbnailAction.DirectoryMode) != 0 ? TDFileThumbnailLanguage.InsertFolder : (Action & TDFileThumbnailAction.SelectFolderTemp) != 0 ? TDFileThumbnailLanguage.TempFolder : TDFileThumbnailLanguage.SelectFolder];
                Dialog.ShowNewFolderButton = true;
                if (Folder != null) Dialog.SelectedPath = Folder;
                return Dialog.ShowDialog(Form.ActiveForm) == DialogResult.OK ? new string[] { Dialog.SelectedPath } : null;
            }
        }
    }

    /// <summary>The help reader; no help file ships, so it names the help file and topic.</summary>
    public static class TDHelpReaderWindow
    {
        public static void ShowDialog(string Application, string HelpFile, string Topic)
        {
            string[] Text = TDDrawControlLanguage.ControlText;
            string Message = string.Format(Text[TDDrawControlLanguage.HelpNoFile], HelpFile);
            if (!string.IsNullOrEmpty(Topic)) Message += Environment.NewLine + string.Format(Text[TDDrawControlLanguage.HelpTopic], Topic);
            TDTextWindow.Show(Application + " - " + Text[TDDrawControlLanguage.FieldHelp], Message, DialogResult.OK);
        }
    }

    /// <summary>The command-line help window; Show blocks until it is closed.</summary>
    public class TDHelpMessageWindow
    {
        private string MyText;

        public bool UseFilePath { get; set; }
        public string FileExtension { get; set; }
        public string FileName { get; set; }

        public void Install()
        {
            string[] Text = TDDrawControlLanguage.ControlText;
            string Program = Path.GetFileName(Environment.GetCommandLineArgs()[0]);
            MyText = string.Format(Text[TDDrawControlLanguage.HelpUsage], Program, UseFilePath ? " [" + FileName + "]" : "") + Environment.NewLine + Environment.NewLine;
            if (UseFilePath) MyText += string.Format(Text[TDDrawControlLanguage.HelpFile], FileName, FileExtension) + Environment.NewLine;
            MyText += string.Format(Text[TDDrawControlLanguage.HelpLanguageSave], TDMultiLanguage.FilePath) + Environment.NewLine;
            MyText += Text[TDDrawControlLanguage.HelpLanguage] + Environment.NewLine + Text[TDDrawControlLanguage.HelpHelp];
        }

        public void Show()
        {
            TDTextWindow.Show(TDDrawControlLanguage.ControlText[TDDrawControlLanguage.TitleCommandLine], MyText, DialogResult.OK);
        }
    }
}
