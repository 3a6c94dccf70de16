/*
 * Saves a folder tree from disk into an archive in one TestWindow session and opens it in a
 * second, checking that names and bytes come back unchanged. It also covers the message given for
 * a wrong password, a missing file or a file that is not an archive, the question asked before
 * opening an archive saved without a key, and saving in fixed-size parts. Each test works in its
 * own temp folder and deletes it after both sessions. Dialog answers are queued before the call
 * that raises the dialog.
 */
using System.IO;
using System.Windows.Forms;
using System.Linq;
using Xunit;

namespace TDFileProtected.Tests
{
    /// <summary>Saving and opening archives through the main window (jobs 1, 3, 4).</summary>
    public class ArchiveTests
    {
        /// <summary>
        /// Built once and shared, so the bytes written to big.bin and the bytes expected after
        /// extraction are the same array.
        /// </summary>
        private static readonly byte[] Big = TestWindow.Bytes(300000, 1);

        /// <summary>Inserts a tree from disk and saves it through the save dialog.</summary>
        private static string SaveTree(TestWindow Test, string Password, bool UseFileKey)
        {
            // The tree holds a three-byte file, a large file, an empty file, non-ASCII folder and
            // file names, and an empty folder, so each case has to survive the round trip.
            Test.MakeFile("Docs/a.txt", new byte[] { 65, 66, 67 });
            Test.MakeFile("Docs/Sub/big.bin", Big);
            Test.MakeFile("Docs/Sub/empty.txt", new byte[0]);
            Test.MakeFile("Docs/Жёлтый/ü.txt", new byte[] { 1, 2 });
            Directory.CreateDirectory(Path.Combine(Test.Folder, "Docs/Nothing"));
            // An empty parent path inserts Docs as a root row.
            Test.Insert("", Path.Combine(Test.Folder, "Docs"));
            // The save options are set on the window's private MySaveArgs, so the save dialog only
            // needs its Save button answered.
            TDProtectedSaveArgs Args = Test.Field<TDProtectedSaveArgs>("MySaveArgs");
            string Archive = Path.Combine(Test.Folder, "Archive.pdata");
            Args.FilePath = Archive;
            Args.Password = Password;
            Args.UseFileKey = UseFileKey;
            Test.Answer("Save");
            Test.Call("ToolSave");
            Test.WaitExchange();
            // On failure the assertion text lists every message shown and the number of roots,
            // which shows why no archive was written.
            Assert.True(File.Exists(Archive), string.Join(" | ", Test.Messages) + " roots " + Test.FolderControl.RootList.Count);
            return Archive;
        }

        /// <summary>
        /// A new GUID folder per call keeps the tests from sharing or overwriting each other's
        /// files.
        /// </summary>
        private static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "TDFileProtectedTest", System.Guid.NewGuid().ToString("N"));
        }

        private static string Text(int Index)
        {
            // Expected messages are read from the language table by index, so the assertions
            // follow its wording.
            return TDProtectedLanguage.ProtectedWindowText[Index];
        }

        [Fact]
        public void SavedTreeOpensWithTheSameFoldersAndBytes()
        {
            string Folder = NewFolder();
            string Archive = null;
            // Archive is set inside the first session's lambda and read by the second, which
            // starts only after the first has finished.
            TestWindow.Run(Test => Archive = SaveTree(Test, "secret", true), Folder);
            TestWindow.Run(Test =>
            {
                Test.AnswerText("secret", "OK");
                Test.Window.Install(Archive);
                Test.WaitExchange();
                Assert.Equal(new[] { "Docs" }, Test.FolderControl.RootList.Select(R => R.Name));
                // Paths inside the archive are always written with backslashes, whatever the
                // platform.
                Assert.Equal(new byte[] { 65, 66, 67 }, Test.Extract("Docs\\a.txt"));
                Assert.Equal(Big, Test.Extract("Docs\\Sub\\big.bin"));
                Assert.Empty(Test.Extract("Docs\\Sub\\empty.txt"));
                Assert.Equal(new byte[] { 1, 2 }, Test.Extract("Docs\\Жёлтый\\ü.txt"));
                Assert.NotNull(Test.Item("Docs\\Nothing"));
            }, Folder);
            Directory.Delete(Folder, true);
        }
    

        [Fact]
        public void WrongPasswordMissingFileAndNoArchiveGiveTheirMessages()
        {
            string Folder = NewFolder();
            string Archive = null;
            TestWindow.Run(Test => Archive = SaveTree(Test, "secret", true), Folder);
            TestWindow.Run(Test =>
            {
                // The wrong password is answered first; the OK answers that follow are queued for
                // the message boxes the failed load raises.
                Test.AnswerText("wrong", "OK");
                Test.Answer("OK");
                Test.Answer("OK");
                Test.Call("ExchangeLoad", Archive);
                Test.WaitExchange();
                Assert.Contains(Text(26), Test.Messages.Last());
                // A refused password must leave the tree empty.
                Assert.Empty(Test.FolderControl.RootList);
                Test.Answer("OK");
                // No WaitExchange follows, so the missing-file message has to appear during the
                // call itself.
                Test.Call("ExchangeLoad", Path.Combine(Folder, "missing.pdata"));
                Assert.Contains(Text(21), Test.Messages.Last());
                Test.Answer("OK");
                // 5000 generated bytes stand for a file that is not an archive.
                Test.Call("ExchangeLoad", Test.MakeFile("other.pdata", TestWindow.Bytes(5000, 2)));
                Assert.Contains(Text(22), Test.Messages.Last());
            }, Folder);
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void ArchiveWithoutIdentifierAsksBeforeOpening()
        {
            string Folder = NewFolder();
            string Archive = null;
            // Saved with an empty password and UseFileKey off, which is the case where the window
            // asks before opening.
            TestWindow.Run(Test => Archive = SaveTree(Test, "", false), Folder);
            TestWindow.Run(Test =>
            {
                // With "No", the question must be the first message and nothing may be loaded.
                Test.Answer("No");
                Test.Call("ExchangeLoad", Archive);
                Assert.Contains(Text(23), Test.Messages[0]);
                Assert.Empty(Test.FolderControl.RootList);
                Test.Answer("Yes");
                // After "Yes", the empty password is answered with OK.
                Test.AnswerText("", "OK");
                Test.Call("ExchangeLoad", Archive);
                Test.WaitExchange();
                Assert.Equal(Big, Test.Extract("Docs\\Sub\\big.bin"));
            }, Folder);
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void SplitSaveWritesPartsOfTheChosenSizeAndOpensAgain()
        {
            string Folder = NewFolder();
            string Archive = Path.Combine(Folder, "Split.pdata");
            TestWindow.Run(Test =>
            {
                Test.MakeFile("Big/a.bin", TestWindow.Bytes(2500000, 3));
                Test.Insert("", Path.Combine(Test.Folder, "Big"));
                TDProtectedSaveArgs Args = Test.Field<TDProtectedSaveArgs>("MySaveArgs");
                Args.FilePath = Archive;
                Args.Password = "pw";
                Test.Answer("Save", Dialog =>
                {
                    // The dialog callback sets the first numeric field to 1 and clicks the check
                    // item labelled SaveWindowText[17]; the assertions below expect the first part
                    // to be exactly 1048576 bytes.
                    TestWindow.All(Dialog).OfType<NumericUpDown>().First().Value = 1;
                    TestWindow.CallOn(TestWindow.All(Dialog).OfType<TDDrawUser.TDCheckedControl>().First(C => C.Text == TDProtectedLanguage.SaveWindowText[17]), "OnClickItem");
                });
                Test.Call("ToolSave");
                Test.WaitExchange();
            }, Folder);
            // 2500000 bytes do not fit into two 1048576-byte parts, so a part ending in .003 must
            // exist.
            Assert.Equal(1048576, new FileInfo(Archive).Length);
            Assert.True(File.Exists(Archive + ".003"));
            TestWindow.Run(Test =>
            {
                Test.AnswerText("pw", "OK");
                // Loading only the first part has to give back the whole 2500000-byte file.
                Test.Call("ExchangeLoad", Archive);
                Test.WaitExchange();
                Assert.Equal(TestWindow.Bytes(2500000, 3), Test.Extract("Big\\a.bin"));
            }, Folder);
            Directory.Delete(Folder, true);
        }
    }
}
