/*
 * Tests the program two ways. Some start the built program as its own mono process, with a home,
 * temp and settings folder of its own, and look for its windows by listing the top-level window
 * titles through X11. Others drive the main window in-process through TestWindow: toolbar and
 * status bar items are clicked by calling the strip's mouse handlers, and dialog answers are
 * queued before the click that opens the dialogs, in the order those dialogs appear. Settings
 * tests point XDG_CONFIG_HOME at a fresh folder and reload TDGlobalSetting around their windows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using TDDrawUser;
using Xunit;

namespace TDFileProtected.Tests
{
    /// <summary>Start, command line, settings, help and shred fields, window state, save dialog (jobs 1, 2, 5, 15, 16).</summary>
    public class WindowTests
    {
        private const string X11 = "libX11.so.6";
        /// <summary>
        /// Matched against each strip item's private ID field in Click.
        /// </summary>
        private const int ToolSave = 1, ToolSetting = 2, ToolFolderPanel = 7, ToolFilePanel = 14;

        /// <summary>
        /// Same root folder that TestWindow uses for its own test folders; the caller deletes what
        /// this returns.
        /// </summary>
        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "TDFileProtectedTest", Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Indexed by position: [10] is the save dialog's confirming button, [11] the button that
        /// leaves it, [8] a button tip and [30] to [32] message texts.
        /// </summary>
        private static readonly string[] SaveText = TDProtectedLanguage.SaveWindowText;

        [DllImport(X11)] private static extern IntPtr XOpenDisplay(IntPtr Name);
        [DllImport(X11)] private static extern IntPtr XDefaultRootWindow(IntPtr Display);
        /// <summary>
        /// Lists only the direct children of the root window, so only top-level windows are seen.
        /// </summary>
        [DllImport(X11)] private static extern int XQueryTree(IntPtr Display, IntPtr Window, out IntPtr Root, out IntPtr Parent, out IntPtr Children, out int Count);
        [DllImport(X11)] private static extern int XFetchName(IntPtr Display, IntPtr Window, out IntPtr Name);
        [DllImport(X11)] private static extern int XCloseDisplay(IntPtr Display);

        /// <summary>The titles of the top-level windows on the display.</summary>
        private static string Titles()
        {
            // Each found name is followed by " | "; stays empty when no window has a name.
            string Result = "";
            IntPtr Display = XOpenDisplay(IntPtr.Zero), Root, Parent, Children, Name;
            int Count;
            XQueryTree(Display, XDefaultRootWindow(Display), out Root, out Parent, out Children, out Count);
            for (int i = 0; i < Count; i++)
            {
                // Children is an array of window ids, read one pointer-size slot at a time;
                // windows with no name (XFetchName returns 0) are skipped.
                if (XFetchName(Display, Marshal.ReadIntPtr(Children, i * IntPtr.Size), out Name) != 0) Result += Marshal.PtrToStringAnsi(Name) + " | ";
            }
            XCloseDisplay(Display);
            return Result;
        }

        /// <summary>Starts the built program in English, with home and settings folders of its own.</summary>
        private static Process Start(string Home, string Arg)
        {
            // Runs the built exe from the test output folder under mono, with the one argument
            // quoted.
            ProcessStartInfo Info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TDFileProtected.exe") + "\" \"" + Arg + "\"");
            Info.UseShellExecute = false;
            // HOME, TMPDIR and the working folder all point at Home, so the program writes nothing
            // into the user's own folders.
            Info.WorkingDirectory = Info.EnvironmentVariables["HOME"] = Info.EnvironmentVariables["TMPDIR"] = Home;
            // The MultiLanguage test reads the file the program writes under
            // Home/.config/TDFileProtected.
            Info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
            // The C locale makes the program show its English texts unless a language argument
            // says otherwise.
            Info.EnvironmentVariables["LANG"] = Info.EnvironmentVariables["LC_ALL"] = "C";
            return Process.Start(Info);
        }

        /// <summary>Waits for a window with Title and returns all titles (null if none came); ends the program.</summary>
        private static string WaitWindow(Process Program, string Title)
        {
            string All = null;
            // Polls every 200 ms for up to 60 seconds and stops early if the program exits; All
            // stays null if the title never showed.
            for (DateTime End = DateTime.Now.AddSeconds(60); All == null && DateTime.Now < End && !Program.HasExited; Thread.Sleep(200))
            {
                All = Titles();
                if (!All.Contains(Title)) All = null;
            }
            // Killing and then waiting ensures the process is gone before the caller deletes Home.
            if (!Program.HasExited) Program.Kill();
            Program.WaitForExit();
            return All;
        }

        /// <summary>Clicks a toolbar button ("MyToolBar") or a frame field ("MyStatusBar") with the mouse.</summary>
        private static void Click(TestWindow Test, string Strip, int ID)
        {
            // The strip is a private field of the main frame control; its items are found by their
            // private ID.
            Control Bar = TestWindow.Field<Control>(Test.Field<TDMainFrameControl>("MyMainControl"), Strip);
            object Item = TestWindow.Field<IList>(Bar, "Items").Cast<object>().First(I => TestWindow.Field<int>(I, "ID") == ID);
            // Two pixels inside the item's top-left corner, so the strip's hit test lands on the
            // item.
            Point At = TestWindow.Field<Rectangle>(Item, "Bounds").Location + new Size(2, 2);
            TestWindow.CallOn(Bar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, At.X, At.Y, 0));
            TestWindow.CallOn(Bar, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, At.X, At.Y, 0));
        }

        /// <summary>Queues a press from the message loop, so that the dialogs it opens get the answers queued after it.</summary>
        private static void Later(TestWindow Test, Func<Form, Control> Target)
        {
            // Goes straight into TestWindow's private queue, so it keeps its place among answers
            // added with Answer and AnswerText.
            TestWindow.Field<Queue<Func<Form, bool>>>(Test, "MyAnswers").Enqueue(Dialog =>
            {
                Control Found = Target(Dialog);
                // Returning false leaves the entry at the head of the queue, to be tried on the
                // next dialog or timer tick.
                if (Found == null) return false;
                // A kept-alive dialog shown again, or one behind this press, is not overdue.
                TestWindow.Field<Dictionary<Form, DateTime>>(Test, "MySeen").Clear();
                // Pressed after the tick, once the entry has been dequeued, so a dialog opened by
                // the press gets the next answer.
                Dialog.BeginInvoke((Action)(() => TestWindow.Press(Found)));
                return true;
            });
        }

        /// <summary>Saves through the toolbar and the save dialog, split into 1 MB parts where offered.</summary>
        private static TDProtectedSaveArgs Save(TestWindow Test, string Archive)
        {
            // The window's own save arguments are set directly, before the dialog opens and shows
            // them.
            TDProtectedSaveArgs Args = Test.Field<TDProtectedSaveArgs>("MySaveArgs");
            Args.FilePath = Archive;
            Args.SplitSelect = true;
            Args.SplitSize = 1024;
            // Queued before the click, because the click opens the save dialog.
            Later(Test, Dialog => TestWindow.Find(Dialog, SaveText[10]));
            Click(Test, "MyToolBar", ToolSave);
            Test.WaitExchange();
            return Args;
        }

        /// <summary>The bytes of an archive and of its parts (".002", ...).</summary>
        private static List<byte[]> Parts(string Archive)
        {
            // Sorted by name, so the archive itself comes before its ".002" and later parts.
            return Directory.GetFiles(Path.GetDirectoryName(Archive), Path.GetFileName(Archive) + "*").OrderBy(F => F).Select(File.ReadAllBytes).ToList();
        }

        /// <summary>Runs Body with a settings folder of its own, then reads the user's settings again.</summary>
        private static void WithSettings(Action<string> Body)
        {
            string Old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), Folder = NewFolder();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
            // Loads from the fresh, empty folder, so the test does not start from the user's real
            // settings.
            TDGlobalSetting.LoadValues();
            Body(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Old);
            TDGlobalSetting.LoadValues();
            Directory.Delete(Folder, true);
        }

        /// <summary>What the start routine does after the window closed, then on the next start.</summary>
        private static void Restart()
        {
            // Saving and then loading again hands the values of one window to the next one
            // created.
            TDGlobalSetting.SaveValues();
            TDGlobalSetting.LoadValues();
        }

        [Fact]
        public void StartLoadsTheArchiveGivenOnTheCommandLine()
        {
            // Home is passed to Run, so the window keeps it after closing and the started program
            // finds the archive there.
            string Home = NewFolder();
            string Archive = Path.Combine(Home, "Start.pdata");
            TestWindow.Run(Test =>
            {
                Test.Insert("", Path.GetDirectoryName(Test.MakeFile("Docs/a.txt", new byte[] { 1 })));
                // Without a file key the archive has no file identifier, which makes the program
                // ask on opening.
                Test.Field<TDProtectedSaveArgs>("MySaveArgs").UseFileKey = false;
                Save(Test, Archive);
            }, Home);
            // An archive without file identifier asks before it opens.
            Assert.NotNull(WaitWindow(Start(Home, Archive), "Question"));
            Directory.Delete(Home, true);
        }

        [Fact]
        public void CommandLineShowsHelpAndWritesAndReadsTheLanguageTexts()
        {
            string Home = NewFolder();
            // The Help argument shows a window titled "Command line" and not the main window.
            Assert.DoesNotContain("Protected Filesystem", WaitWindow(Start(Home, "Help"), "Command line"));
            Assert.NotNull(WaitWindow(Start(Home, "MultiLanguage=de"), "Dateisystem"));
            // This argument writes the language file and ends the program without a window.
            Process Program = Start(Home, "MultiLanguage=Save");
            Assert.True(Program.WaitForExit(60000));
            string Xml = Path.Combine(Home, ".config", "TDFileProtected", "MultiLanguage.xml");
            XmlDocument Document = new XmlDocument();
            Document.Load(Xml);
            // Text 0 of the main window's texts, which holds the window title in each language as
            // an attribute.
            XmlElement Title = (XmlElement)Document.SelectSingleNode("//Texts[@Name='ProtectedWindowText']/Text[@Index='0']");
            Assert.Equal("Protected Filesystem", Title.GetAttribute("en"));
            Assert.Contains("Dateisystem", Title.GetAttribute("de"));
            // Once the file is there, its texts are the ones shown.
            Title.SetAttribute("de", "Tresorfenster");
            Document.Save(Xml);
            Assert.NotNull(WaitWindow(Start(Home, "MultiLanguage=de"), "Tresorfenster"));
            Directory.Delete(Home, true);
        }

        [Fact]
        public void SettingsAreKeptAfterARestartAndTheTempFolderGoesOnClose()
        {
            string[] Text = TDProtectedLanguage.SettingWindowText;
            WithSettings(Folder =>
            {
                string Temp = Path.Combine(Folder, "Temp");
                // Round 0: delete the temp folder after exiting off, load into memory on; round 1: delete on again.
                for (int Round = 0; Round < 2; Round++)
                {
                    // Made again each round, because round 0 expects it to survive the close and
                    // round 1 expects it deleted.
                    Directory.CreateDirectory(Temp);
                    TestWindow.Run(Test =>
                    {
                        TDProtectedSettingArgs Args = Test.Field<TDProtectedSettingArgs>("MySettingArgs");
                        if (Round == 0) Args.TempPath = Temp;
                        else Assert.True(Args.TempPath == Temp && !Args.UseTempDelete && Args.UseMemory);
                        // Before the settings dialog is confirmed with Text[12], the check boxes
                        // with Text[4] and Text[6] are clicked in round 0, only Text[4] in round
                        // 1.
                        Test.Answer(Text[12], Dialog => Array.ForEach(Round == 0 ? new[] { 4, 6 } : new[] { 4 }, i => TestWindow.CallOn(TestWindow.All(Dialog).OfType<TDCheckedControl>().First(C => C.Text == Text[i]), "OnClickItem")));
                        Click(Test, "MyToolBar", ToolSetting);
                    });
                    // Delete off in round 0 keeps the folder when the window closes; on in round 1
                    // removes it.
                    Assert.Equal(Round == 0, Directory.Exists(Temp));
                    Restart();
                }
            });
        }

        [Fact]
        public void HelpFieldShowsTheHelpAndShredFieldShredsTheTempFolderAndCloses()
        {
            foreach (string Answer in new[] { "No", "Yes" })
            {
                TestWindow.Run(Test =>
                {
                    TDProtectedSettingArgs Args = Test.Field<TDProtectedSettingArgs>("MySettingArgs");
                    // Temp delete is off, so only the shred field, not the close, can remove this
                    // folder.
                    Args.TempPath = Path.Combine(Test.Folder, "Temp");
                    Args.UseTempDelete = false;
                    Test.MakeFile("Temp/Sub/secret.txt", new byte[5000]);
                    Test.Answer("OK");
                    // The help field opens a dialog whose label text names the help file.
                    Click(Test, "MyStatusBar", (int)TDWindowFieldType.HStatus2);
                    Assert.Contains("FileProtected.tdhr", Test.Messages[0]);
                    Test.Answer(Answer);
                    // The shred field asks first; both answers end with the window closed, as the
                    // wait below expects.
                    Click(Test, "MyStatusBar", (int)TDWindowFieldType.HStatus5);
                    Test.WaitFor(() => !Test.Window.WindowUser.Visible, "close");
                    Assert.Equal(Answer == "No", Directory.Exists(Args.TempPath));
                    // Exactly two dialogs: the help and the question; an unexpected dialog closed
                    // by the timer would add a third message.
                    Assert.Equal(2, Test.Messages.Count);
                });
            }
        }

        [Fact]
        public void WindowSizeSplitterAndPanelsAreKeptAfterARestart()
        {
            WithSettings(Folder =>
            {
                TestWindow.Run(Test =>
                {
                    Test.Window.WindowUser.ClientSize = new Size(1000, 700);
                    Test.Field<TDMainFrameControl>("MyMainControl").SpliterFactor = 0.375;
                    // The second run expects both the folder and the file panel tool to be
                    // selected.
                    Click(Test, "MyToolBar", ToolFolderPanel);
                    Click(Test, "MyToolBar", ToolFilePanel);
                });
                // Between the two windows, so the second one starts from what the first one saved.
                Restart();
                TestWindow.Run(Test =>
                {
                    Assert.Equal(new Size(1000, 700), Test.Window.WindowUser.ClientSize);
                    Assert.Equal(0.375, Test.Field<TDMainFrameControl>("MyMainControl").SpliterFactor);
                    Assert.True(Test.Field<TDMainToolItem>("MyToolFolderPanel").Select && Test.Field<TDMainToolItem>("MyToolFilePanel").Select);
                });
            });
        }

        [Fact]
        public void SaveDialogBacksUpAnExistingSplitArchiveWithItsParts()
        {
            TestWindow.Run(Test =>
            {
                // 2,500,000 random bytes with seed 7, above the 2,000,000-byte split threshold; in
                // parts of about 1 MB this gives three files.
                Test.Insert("", Path.GetDirectoryName(Test.MakeFile("Big/a.bin", TestWindow.Bytes(2500000, 7))));
                string Archive = Path.Combine(Test.Folder, "Split.pdata");
                TDProtectedSaveArgs Args = Save(Test, Archive);
                // Read before the second save, which backs up the existing archive and its parts
                // under the backup name.
                List<byte[]> Old = Parts(Archive);
                Save(Test, Archive);
                Assert.Equal(3, Old.Count);
                // The backup must hold the same three files with the same bytes, in the same
                // order.
                Assert.Equal(Old, Parts(Path.Combine(Test.Folder, "Split " + Args.BackupText + ".pdata")));
            });
        }

        [Fact]
        public void EscapeInTheSaveDialogShownAgainWritesNothing()
        {
            TestWindow.Run(Test =>
            {
                Test.Insert("", Path.GetDirectoryName(Test.MakeFile("Small/a.txt", new byte[] { 1, 2, 3 })));
                string Archive = Path.Combine(Test.Folder, "Small.pdata");
                Save(Test, Archive);
                DateTime Saved = File.GetLastWriteTimeUtc(Archive);
                // Accepts whatever dialog shows first and sends it Escape after the tick.
                TestWindow.Field<Queue<Func<Form, bool>>>(Test, "MyAnswers").Enqueue(Dialog =>
                {
                    Dialog.BeginInvoke((Action)(() => TestWindow.CallOn(Dialog, "ProcessDialogKey", Keys.Escape)));
                    return true;
                });
                Click(Test, "MyToolBar", ToolSave);
                Test.WaitExchange();
                Assert.Equal(Saved, File.GetLastWriteTimeUtc(Archive));
                // Neither a new archive nor a backup was written.
                Assert.Single(Directory.GetFiles(Test.Folder, "*.pdata"));
            });
        }

        [Fact]
        public void SaveDialogWarnsOfWeakPasswordsAndStaysOpenWhenTheBackupFails()
        {
            TestWindow.Run(Test =>
            {
                Test.Insert("", Path.GetDirectoryName(Test.MakeFile("Small/a.txt", new byte[] { 1, 2, 3 })));
                string Archive = Path.Combine(Test.Folder, "Small.pdata");
                // Kept to check the password and backup name after the second save.
                TDProtectedSaveArgs Args = Save(Test, Archive);
                // Splitting is offered only above 2,000,000 bytes.
                Assert.Single(Parts(Archive));
                byte[] Saved = File.ReadAllBytes(Archive);
                // Each password is typed in the dialog behind the button with tip SaveText[8]; the
                // first two each bring a warning that is answered OK, the last one none.
                foreach (string Password in new[] { "abc", "abcdef", "ab#12" })
                {
                    Later(Test, Dialog => TestWindow.All(Dialog).OfType<TDButtonControl>().FirstOrDefault(B => B.TipText == SaveText[8]));
                    Test.AnswerText(Password, "OK");
                    if (Password != "ab#12") Test.Answer("OK");
                }
                // A folder in the backup's place: the rename fails, the dialog stays open.
                Test.MakeFile("Small " + Args.BackupText + ".pdata/x", new byte[1]);
                // All answers are queued before the click: the save dialog stays open, so they are
                // used in order on it and on the dialogs it opens.
                Later(Test, Dialog => TestWindow.Find(Dialog, SaveText[10]));
                Test.Answer("OK");
                Test.Answer(SaveText[11]);
                Click(Test, "MyToolBar", ToolSave);
                Test.WaitExchange();
                // Messages alternate: 0, 2 and 4 are the password dialogs, 1 and 3 the warnings, 5
                // the failed backup, 6 the save dialog left with SaveText[11].
                Assert.Contains(SaveText[31], Test.Messages[1]);
                Assert.Contains(SaveText[32], Test.Messages[3]);
                Assert.Contains(SaveText[30], Test.Messages[5]);
                Assert.Equal(7, Test.Messages.Count);
                // Leaving the dialog keeps none of the typed passwords.
                Assert.Null(Args.Password);
                Assert.Equal(Saved, File.ReadAllBytes(Archive));
            });
        }
    }
}
