/*
 * Drives the folder tree: inserting a disk folder that clashes with a root, making and renaming
 * folders under the name rules, panel counts, adding disk files through the open dialog, copy and
 * paste through the clipboard, drag and drop, and the results of CreateDirectory, CreateFile and
 * MoveFile. The helpers imitate user actions by calling the folder control's private handlers
 * through reflection. They select rows the way a click does and check a file's bytes either from
 * its disk path or by extracting it.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TDDrawUser;
using Xunit;
using static System.Windows.Forms.DragDropEffects;
using static TDFileProtected.TDExchangeSystemResult;

namespace TDFileProtected.Tests
{
    /// <summary>Folders and files into and inside the tree (jobs 6, 7, 8, 13, 14) and their rules.</summary>
    public class FolderTests
    {
        private static byte[] B(params byte[] Value)
        {
            // Collects the bytes of the params array into one byte array.
            return Value;
        }

        private static TDProtectedFolderRow Row(TestWindow Test, string Path)
        {
            return (TDProtectedFolderRow)Test.Item(Path);
        }

        /// <summary>Asserts an archive file's bytes: those of its disk file, or extracted by the window.</summary>
        private static void Has(TestWindow Test, string ArchivePath, params byte[] Expected)
        {
            TDProtectedFileRow File = (TDProtectedFileRow)Test.Item(ArchivePath);
            // A row that still has a disk Path is read from disk; any other is extracted from the
            // archive.
            Assert.Equal(Expected, File.Path != null ? System.IO.File.ReadAllBytes(File.Path) : Test.Extract(ArchivePath));
        }

        private static void SetField(object Target, string Name, object Value)
        {
            // Only private instance fields are found; a wrong name makes GetField return null and
            // the call throw.
            Target.GetType().GetField(Name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Target, Value);
        }

        /// <summary>Writes the disk folder Docs: a.txt (1, 1, 1) and Sub/b.txt (2, 2).</summary>
        private static string Docs(TestWindow Test)
        {
            Test.MakeFile("Docs/Sub/b.txt", B(2, 2));
            // Returns the Docs folder itself, the directory of a.txt.
            return Path.GetDirectoryName(Test.MakeFile("Docs/a.txt", B(1, 1, 1)));
        }

        private static string[] Names(TestWindow Test)
        {
            return Test.FolderControl.RootList.Select(R => R.Name).ToArray();
        }

        /// <summary>Selects folder rows as a click does (the file view opens the last).</summary>
        private static void Select(TestWindow Test, params string[] Paths)
        {
            TDDataControl Data = Test.FolderControl.DataControl;
            // The old selection is cleared so that only the given paths end up selected.
            foreach (TDDataRowItem Old in Data.RowSelectList) Old.Selected = false;
            TDProtectedFolderRow Last = null;
            foreach (string Path in Paths)
            {
                Last = Row(Test, Path);
                // Each row is scrolled into view before it is selected.
                Data.VisibleRow(Last, TDVerticalAlignment.Center);
                Last.Selected = true;
            }
            Data.UpdateSelectList();
            // The select event is raised with the last row, which the file view then opens; with
            // no paths Last is null, which clears the selection.
            TestWindow.CallOn(Test.FolderControl, "Data_SelectEvent", false, MouseButtons.Left, 0, Last, 4, null);
        }

        /// <summary>Types a name into the open editor and presses Enter; true when refused.</summary>
        private static bool Edit(TestWindow Test, string Name)
        {
            // The first visible TextBox is taken as the editor in use.
            TextBox Box = TestWindow.All(Test.FolderControl).OfType<TextBox>().First(C => C.Visible);
            Box.Text = Name;
            TestWindow.CallOn(Test.FolderControl.DataControl, "EditBox_KeyDown", Box, new KeyEventArgs(Keys.Enter));
            // Enter hides the editor when the name is accepted, so an editor that stays visible
            // means the name was refused.
            return Box.Visible;
        }

        /// <summary>Clicks the pencil of a folder row, then edits.</summary>
        private static bool Rename(TestWindow Test, string Path, string Name)
        {
            Select(Test, Path);
            // Column 5 of the row is the pencil that opens the editor.
            TestWindow.CallOn(Test.FolderControl, "Data_ClickEvent", false, MouseButtons.Left, 0, Row(Test, Path), 5, null);
            return Edit(Test, Name);
        }

        /// <summary>Drags data over Target (null = empty space) and drops it; gives the effect.</summary>
        private static DragDropEffects Drop(TestWindow Test, string Target, params string[] DiskPaths)
        {
            // Without disk paths an empty DataObject is dropped, so the drop falls back on the
            // drag the tree itself started.
            IDataObject Data = DiskPaths.Length == 0 ? new DataObject() : new DataObject(DataFormats.FileDrop, DiskPaths);
            // Copy and Move are both allowed and the effect starts at None; the handlers pick the
            // effect, which is read back afterwards.
            DragEventArgs Args = new DragEventArgs(Data, 0, 0, 0, Copy | Move, None);
            TDProtectedFolderRow Over = Target == null ? null : Row(Test, Target);
            TestWindow.CallOn(Test.FolderControl, "Data_DragEnterEvent", 0, Over, 4, null, Args);
            TestWindow.CallOn(Test.FolderControl, "Data_DragDropEvent", 0, Over, 4, null, Args);
            Test.WaitExchange();
            return Args.Effect;
        }

        [Fact]
        public void FolderInsertClashOffersSkipRenameAndCombine()
        {
            TestWindow.Run(Test =>
            {
                // MyFolderInsertPath points the folder dialog at Docs, so answering OK inserts it.
                SetField(Test.Window, "MyFolderInsertPath", Docs(Test));
                Test.MakeFile("Again/Docs/a.txt", B(9, 9));
                Test.MakeFile("Again/Docs/c.txt", B(3));
                Test.MakeFile("Again/Docs/Sub/b.txt", B(8, 8));
                string Again = Path.Combine(Test.Folder, "Again", "Docs");
                Test.Answer("OK");
                Test.Call("ToolFolderOpen");
                Test.WaitExchange();
                // Skip leaves the existing Docs alone and shows ExchangeWindowText[27]; a.txt
                // keeps 1, 1, 1.
                Test.Answer("Skip");
                Test.Insert("", Again);
                Assert.Contains(TDProtectedLanguage.ExchangeWindowText[27], Test.Messages.Last());
                Has(Test, "Docs\\a.txt", 1, 1, 1);
                // Retry with "Docs 2" inserts the clashing folder under the new name.
                Test.AnswerText("Docs 2", "Retry");
                Test.Insert("", Again);
                Has(Test, "Docs 2\\Sub\\b.txt", 8, 8);
                // Combine merges into Docs; Override replaces a.txt with 9, 9, c.txt is added, and
                // b.txt's clash is resolved by retrying as b (2).txt, so both b files remain.
                Test.Answer("Combine");
                Test.Answer("Override");
                Test.AnswerText("Docs\\Sub\\b (2).txt", "Retry");
                Test.Insert("", Again);
                Has(Test, "Docs\\a.txt", 9, 9);
                Has(Test, "Docs\\c.txt", 3);
                Has(Test, "Docs\\Sub\\b.txt", 2, 2);
                Has(Test, "Docs\\Sub\\b (2).txt", 8, 8);
            });
        }

        [Fact]
        public void NewFolderRenameInPlaceRemoveAndPanelCounts()
        {
            TestWindow.Run(Test =>
            {
                Test.Insert("", Docs(Test));
                Select(Test);
                Test.Call("ToolFolderNew");
                // "DOCS" is refused because it differs from Docs only in case; "Archive" is
                // accepted and sorts before Docs.
                Assert.True(Edit(Test, "DOCS"));
                Assert.False(Edit(Test, "Archive"));
                Assert.Equal(new[] { "Archive", "Docs" }, Names(Test));
                // A.TXT is refused for Sub because a.txt already exists in Docs, regardless of
                // case.
                Assert.True(Rename(Test, "Docs\\Sub", "A.TXT"));
                Assert.False(Edit(Test, "Sub2"));
                // The lookup by "sub2" finds the renamed Sub2, so item paths are matched
                // regardless of case.
                Assert.NotNull(Test.Item("Docs\\sub2\\b.txt"));
                if (Test.FolderControl.DataControl.Panel == null) Test.Call("ToolFolderPanel");
                Select(Test, "Docs");
                // The label texts are FolderControlText entries 2 to 7 joined with counts, giving
                // three blocks of folder count, file count and size; with Docs selected, 5 Bytes
                // is a.txt's 3 plus b.txt's 2.
                object[] L = TDProtectedLanguage.FolderControlText;
                TDPanelControl Panel = TestWindow.Field<TDPanelControl>(Test.FolderControl, "MyPanel");
                System.Func<string> Labels = () => string.Join("|", TestWindow.All(Panel).OfType<TDLabelControl>().Select(C => C.Text));
                Assert.Equal(string.Format("1 {2}|2 {3}|5 Bytes|3 {4}|2 {5}|5 Bytes|3 {6}|2 {7}|5 Bytes", L), Labels());
                // Removing the open Docs also clears the file view's DirectoryPath; only the
                // Archive folder is left in the counts.
                Test.Call("ToolFolderRemove");
                Assert.Equal(new[] { "Archive" }, Names(Test));
                Assert.Null(Test.FileControl.DirectoryPath);
                Assert.Equal(string.Format("0 {2}|0 {3}|0 Byte|1 {4}|0 {5}|0 Byte|1 {6}|0 {7}|0 Byte", L), Labels());
            });
        }

        [Fact]
        public void FileOpenAddsDiskFilesToTheOpenFolder()
        {
            TestWindow.Run(Test =>
            {
                Test.MakeFile("Disk/x.bin", B(5, 5, 5, 5));
                Test.MakeFile("Disk/y.txt", B(7));
                Test.Insert("", Docs(Test));
                Select(Test, "Docs\\Sub");
                SetField(Test.Window, "MyFileInsertPath", Path.Combine(Test.Folder, "Disk"));
                // The callback types both quoted names into the editable combo box, so one dialog
                // answer adds two files.
                Test.Answer("Open", Dialog => TestWindow.All(Dialog).OfType<ComboBox>().First(C => C.DropDownStyle == ComboBoxStyle.DropDown).Text = "\"x.bin\" \"y.txt\"");
                Test.Call("ToolFileOpen");
                Test.WaitExchange();
                Has(Test, "Docs\\Sub\\x.bin", 5, 5, 5, 5);
                Has(Test, "Docs\\Sub\\y.txt", 7);
            });
        }

        [Fact]
        public void CopyAndPasteFoldersFilesAndADiskFileList()
        {
            // Target is made under this folder and inserted with Docs, so both are roots of the
            // saved archive.
            string Folder = Path.Combine(Path.GetTempPath(), "TDFileProtectedTest", System.Guid.NewGuid().ToString("N"));
            string Archive = Path.Combine(Folder, "Copy.pdata");
            byte[] Big = TestWindow.Bytes(70000, 5);
            TestWindow.Run(Test =>
            {
                Test.MakeFile("Docs/big.bin", Big);
                Test.Insert("", Docs(Test), Directory.CreateDirectory(Path.Combine(Folder, "Target")).FullName);
                TDProtectedSaveArgs Args = Test.Field<TDProtectedSaveArgs>("MySaveArgs");
                Args.FilePath = Archive;
                Args.Password = "pw";
                Test.Answer("Save");
                Test.Call("ToolSave");
                Test.WaitExchange();
            }, Folder);
            TestWindow.Run(Test =>
            {
                Test.AnswerText("pw", "OK");
                Test.Call("ExchangeLoad", Archive);
                Test.WaitExchange();
                Select(Test, "Docs");
                Test.Call("ToolFolderCopy");
                // Copying a folder must enable the insert tool.
                Assert.True(Test.FolderControl.InsertEnabled);
                Select(Test, "Target");
                Test.Call("ToolFolderInsert");
                Test.WaitExchange();
                Select(Test, "Docs\\Sub");
                Test.Call("ToolFileSelect");
                Test.Call("ToolFileCopy");
                // Copied data whose file contents cannot be had gives an error, not an empty file.
                DataObject Partial = new DataObject();
                // Only the handle, item and descriptor formats are copied to a new DataObject,
                // leaving out the file contents; "Skip" answers the error about the missing data.
                foreach (string Format in new[] { "TDProtectHandle", "TDProtectItem", "FileGroupDescriptorW" }) Partial.SetData(Format, Clipboard.GetDataObject().GetData(Format));
                Test.Answer("Skip");
                Test.Call("ExchangeCopyProtectItem", "Docs\\", Partial);
                Test.WaitExchange();
                Assert.Contains(TDProtectedLanguage.ExchangeWindowText[35], Test.Messages.Last());
                Select(Test, "Target");
                // The files copied from Docs\Sub, namely b.txt, are pasted into Target.
                Test.Call("ToolFileInsert");
                Test.WaitExchange();
                // A disk file list on the clipboard is pasted as d.txt into Target.
                Clipboard.SetData(DataFormats.FileDrop, new[] { Test.MakeFile("Disk/d.txt", B(4)) });
                Test.Call("ToolFolderInsert");
                Test.WaitExchange();
                // A program that answers every format (xclip) holds a file list: Mono cannot read
                // it under this program's formats, so nothing counts as there and the window goes on.
                System.Diagnostics.Process.Start("xclip", "-selection clipboard -t text/uri-list " + Test.MakeFile("Disk/list", System.Text.Encoding.ASCII.GetBytes("file://" + Test.MakeFile("Disk/e.txt", B(5)) + "\r\n"))).WaitForExit();
                // The pump gives xclip's clipboard time to be seen before InsertEnabled is
                // checked.
                Test.Pump(1500);
                Assert.False(Test.FolderControl.InsertEnabled);
                Test.Call("ToolFolderInsert");
                Test.WaitExchange();
                Assert.Null(Test.Item("Target\\e.txt"));
                Clipboard.Clear();
                Has(Test, "Target\\Docs\\big.bin", Big);
                Has(Test, "Target\\Docs\\Sub\\b.txt", 2, 2);
                Has(Test, "Target\\b.txt", 2, 2);
                Has(Test, "Target\\d.txt", 4);
                // The row counts: the loaded rows are old, the pasted ones new and in memory.
                TDProtectedFolderRow Target = Row(Test, "Target");
                long Size = 0;
                // Target holds a.txt 3, big.bin 70000, Sub\b.txt 2, b.txt 2 and d.txt 1: five
                // files, two folders (Docs, Sub) and 70008 bytes; the memory size of 70007 is that
                // sum without d.txt's one byte.
                Assert.Equal(new long[] { 5, 2, 2, 5, 70008, 70007 }, new long[] { Target.GetFileCount(), Target.GetFolderCount(), Target.GetNewFolderCount(), Target.GetNewFileCount(ref Size), Size, Target.GetMemorySize() });
            }, Folder);
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void DragAndDropMovesInsideTheTreeAndInsertsFromDisk()
        {
            TestWindow.Run(Test =>
            {
                string Extra = Path.GetDirectoryName(Test.MakeFile("Disk/Extra/e.txt", B(5)));
                string Loose = Test.MakeFile("Disk/x.bin", B(6));
                Test.Insert("", Docs(Test), Directory.CreateDirectory(Path.Combine(Test.Folder, "Target")).FullName);
                // A folder is not dropped on itself or its parent; elsewhere it moves.
                Select(Test, "Docs\\Sub");
                // Turning MyUseDragDrop on makes the drop treat the selected Docs\Sub as the
                // dragged folder.
                SetField(Test.FolderControl, "MyUseDragDrop", true);
                // Dropping on its own parent or on itself gives None, and nothing moves.
                Assert.Equal(None, Drop(Test, "Docs"));
                Assert.Equal(None, Drop(Test, "Docs\\Sub"));
                Assert.Equal(Move, Drop(Test, "Target"));
                SetField(Test.FolderControl, "MyUseDragDrop", false);
                Assert.Null(Test.Item("Docs\\Sub"));
                Has(Test, "Target\\Sub\\b.txt", 2, 2);
                // The selected files of the open folder move to another folder, never to the root.
                Select(Test, "Docs");
                Test.Call("ToolFileSelect");
                // DragDrop(true, Docs) starts a drag of the selected files of the open folder;
                // DragDrop(false, null) ends it.
                Test.FolderControl.DragDrop(true, Row(Test, "Docs"));
                Assert.Equal(None, Drop(Test, null));
                Assert.Equal(Move, Drop(Test, "Target\\Sub"));
                Test.FolderControl.DragDrop(false, null);
                Assert.Null(Test.Item("Docs\\a.txt"));
                Has(Test, "Target\\Sub\\a.txt", 1, 1, 1);
                // From disk a file needs a folder row; a folder may go to the root.
                Assert.Equal(None, Drop(Test, null, Extra, Loose));
                Assert.Equal(Copy, Drop(Test, null, Extra));
                Assert.Equal(Copy, Drop(Test, "Docs", Loose));
                Has(Test, "Extra\\e.txt", 5);
                Has(Test, "Docs\\x.bin", 6);
                // A move cancelled at a clash keeps its source folder, an empty one too.
                string Empty = Directory.CreateDirectory(Path.Combine(Test.Folder, "Empty")).FullName;
                Test.Insert("", Empty);
                Test.Insert("Docs", Empty);
                Select(Test, "Empty");
                SetField(Test.FolderControl, "MyUseDragDrop", true);
                Test.Answer("Cancel");
                // The effect stays Move even though "Cancel" stops the move, and the source folder
                // remains.
                Assert.Equal(Move, Drop(Test, "Docs"));
                SetField(Test.FolderControl, "MyUseDragDrop", false);
                Assert.NotNull(Test.Item("Empty"));
            });
        }

        [Fact]
        public void NameRulesNumberRootsAndReportClashes()
        {
            TestWindow.Run(Test =>
            {
                // Twelve "Doc" roots get Doc, then Doc (1) to Doc (11); "doc" clashes regardless
                // of case and takes the next number, 12, while keeping its own spelling.
                for (int i = 0; i < 12; i++) Test.Window.MakeRootDirectory("Doc");
                Test.Window.MakeRootDirectory("doc");
                Assert.Equal(new[] { "Doc" }.Concat(Enumerable.Range(1, 11).Select(N => "Doc (" + N + ")")).Concat(new[] { "doc (12)" }), Names(Test));
                TDProtectedFolderRow Report = Test.Window.MakeRootDirectory("Report(12).txt");
                // A number in parentheses before the extension is split off even without a space:
                // "Report(12).txt" gives the lower-case "report().txt" and 12.
                Assert.Equal("report().txt 12", Report.EqualName + " " + Report.EqualIndex);
                // Renamed without a number, "Doc (1)" sorts by its name again.
                Assert.False(Rename(Test, "Doc (1)", "Zed"));
                Assert.Equal("Zed", Names(Test).Last());
                string New = Test.MakeFile("new.txt", B(3));
                Test.Insert("", Docs(Test));
                TDProtectedFolderRow Top = Row(Test, "Docs"), Sub = Row(Test, "Docs\\Sub"), Made;
                TDProtectedWindow W = Test.Window;
                // With false, a clash returns its kind; with true, an existing folder of that name
                // is returned as Made with Nothing, but a file of that name is still ExitsAsFile.
                Assert.Equal(ExitsAsFile, W.CreateDirectory(true, "A.TXT", "Docs", out Made));
                Assert.Equal(ExitsAsFolder, W.CreateDirectory(false, "SUB", "Docs", out Made));
                Assert.Equal(Nothing, W.CreateDirectory(true, "SUB", "Docs", out Made));
                Assert.Same(Sub, Made);
                // CreateFile with true still reports a folder of that name; over a file it
                // replaces it, so a.txt then holds the 3 from new.txt.
                Assert.Equal(ExitsAsFolder, W.CreateFile(true, "sub", New, "Docs", 3));
                Assert.Equal(ExitsAsFile, W.CreateFile(false, "A.txt", New, "Docs", 3));
                Assert.Equal(Nothing, W.CreateFile(true, "A.txt", New, "Docs", 3));
                Has(Test, "Docs\\a.txt", 3);
                TDProtectedFileRow File = (TDProtectedFileRow)Test.Item("Docs\\Sub\\b.txt");
                // Moving b.txt onto a.txt reports the clash with false; with true it replaces
                // a.txt, and b.txt is gone from Sub.
                Assert.Equal(ExitsAsFile, W.MoveFile(false, File, "a.txt", "Docs\\Sub", "Docs", Sub, Top));
                Assert.Equal(Nothing, W.MoveFile(true, File, "a.txt", "Docs\\Sub", "Docs", Sub, Top));
                Assert.Null(Test.Item("Docs\\Sub\\b.txt"));
                Has(Test, "Docs\\a.txt", 2, 2);
            });
        }
    }
}
