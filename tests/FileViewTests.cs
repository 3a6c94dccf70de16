/*
 * Builds one file of each kind in memory (JPEG, PNG, GIF, ICO, MP3 with tags, AVI and WAV headers,
 * PDF, EXE, text, empty), inserts them as the Media folder, and checks each row's group, type,
 * thumbnail and texts, once from disk and once after saving and opening the archive. Other tests
 * cover size text, sorting, renaming, thumbnail tools, the selection panel and removal, and then
 * preview, the player buttons and opening a file through xdg-open. The helpers reach the file
 * control's private view and groups by reflection. They find click points by scanning the view's
 * hit test and treat an empty MyThumbnailList as the sign that thumbnails are done.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TDDrawUser;
using TDMedia;
using Xunit;

namespace TDFileProtected.Tests
{
    /// <summary>The file view, its thumbnails, preview and player, and opening a file (jobs 9-12).</summary>
    public class FileViewTests
    {
        /// <summary>Each kind: group, type, thumbnail drawn, texts.</summary>
        private const string Kinds = "a.jpg|0|Image|1|64 x 48,Фото.png|0|Image|1|48 x 48,c.gif|2|AnimateGroup|1|x3|1 x 1,d.ico|1|Icon|1,e.mp3|3|Audio|1|My Title|The Artist|1999," +
            "f.avi|4|AVI|1|32 x 24,g.wav|3|Audio|1,h.pdf|5|Document|0,i.exe|6|Carcass|0,j.txt|8|None|0,k.dat|8|None|0";

        /// <summary>
        /// Each Kinds entry is split into name, group id, type name, thumbnail flag and expected
        /// texts from TextArray[4] on, and the row is joined into the same form. For
        /// "a.jpg|0|Image|1|64 x 48", group 0, type Image, a drawn thumbnail and TextArray[4] "64 x
        /// 48" are expected; one string comparison shows every mismatch at once.
        /// </summary>
        private static void CheckThumbnails(TestWindow Test)
        {
            Open(Test, "Media");
            foreach (string[] Value in Kinds.Split(',').Select(Line => Line.Split('|')))
            {
                TDProtectedFileRow Row = FileViewTests.Row(Test, Value[0]);
                // When the type differs, its number is printed instead of its name, so the diff
                // shows the actual type.
                string Type = Row.Type == (TDFileType)Enum.Parse(typeof(TDFileType), Value[2]) ? Value[2] : "" + (int)Row.Type;
                Assert.Equal(string.Join("|", Value), string.Join("|", new[] { Row.Name, "" + Row.GroupID, Type, Row.ImageArray[1] == null ? "0" : "1" }.Concat(Value.Skip(4).Select((V, i) => Row.TextArray[4 + i]?.Text))));
            }
            // The PNG drawn with alpha 99 must keep its transparency in the thumbnail.
            Assert.Equal(TDDraw.TDDrawMode.Alpha, Row(Test, "Фото.png").ImageArray[1].Mode);
        }

        [Fact]
        public void EveryKindGetsItsGroupAndThumbnailFromDiskAndFromTheArchive()
        {
            // The first lambda runs before saving and checks rows made from disk; CheckThumbnails
            // runs again on the opened archive.
            WithArchive(Test =>
            {
                MakeMedia(Test);
                CheckThumbnails(Test);
            }, CheckThumbnails);
        }

        [Fact]
        public void SizeTextSortingRenameToolsSelectionPanelAndRemove()
        {
            TestWindow.Run(Test =>
            {
                // The invariant culture fixes the decimal point in texts such as "1.5 KB".
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                // 1536 / 1024 gives 1.5 KB, 1048576 gives 1.0 MB, and 3221225472 = 3 × 1024³ gives
                // 3.0 GB; 0 takes the singular "Byte".
                Assert.Equal("0 Byte|1023 Bytes|1.5 KB|1.0 MB|3.0 GB", string.Join("|", new long[] { 0, 1023, 1536, 1048576, 3221225472 }.Select(TDProtectedFileRow.GetFileSize)));
                // Each height is 120 minus ten per name character: c(10) 70, c(2) 80, b 110, d
                // 110.
                foreach (string Name in "c(10) c(2) b d".Split(' ')) Test.MakeFile("P/" + Name + ".bmp", Picture(ImageFormat.Bmp, 300, 120 - Name.Length * 10));
                Open(Test, "P", true);
                TDProtectedFileGroup Group = Groups(Test)[0];
                Func<string> Names = () => string.Concat(Group.ItemList.Select(R => " " + ((TDProtectedFileRow)R).Name));
                // The default order compares numbers in names by value, putting c(2) before c(10).
                Assert.Equal(" b.bmp c(2).bmp c(10).bmp d.bmp", Names());
                // Column layout is switched on so that header cells exist for the hit test.
                Group.Type = TDImageGroupType.Column;
                View(Test).UpdateList();
                Test.Pump(100);
                // Header 4 gives c(10), c(2), b, d, which follows the heights 70, 80, 110, 110;
                // header 2 brings back the name order.
                Click(Test, "Header", 4);
                Assert.Equal(" c(10).bmp c(2).bmp b.bmp d.bmp", Names());
                Click(Test, "Header", 2);
                Assert.Equal(" b.bmp c(2).bmp c(10).bmp d.bmp", Names());

                // Renames of b.bmp, true when refused; + commits.
                TextBox Editor = TestWindow.Field<TextBox>(View(Test), "MyEditor");
                // Each name is typed into b.bmp's editor and MyEditError is read before EndEdit; a
                // trailing "+" commits. "b" keeps the name and passes, "d" and "D" clash with
                // d.bmp regardless of case, and "new+" renames.
                Assert.Equal("False True True False", string.Join(" ", "b d D new+".Split(' ').Select(Name =>
                {
                    TestWindow.CallOn(View(Test), "BeginEdit", Group, Group.ItemList.IndexOf(Row(Test, "b.bmp")), 0);
                    Editor.Text = "";
                    Editor.Text = Name.TrimEnd('+');
                    bool Error = TestWindow.Field<bool>(View(Test), "MyEditError");
                    TestWindow.CallOn(View(Test), "EndEdit", Name.EndsWith("+"));
                    return Error;
                })));
                // The renamed row keeps its extension as new.bmp, sorts last, and its first text
                // shows the name without extension.
                Assert.Equal(" c(2).bmp c(10).bmp d.bmp new.bmp new", Names() + " " + Row(Test, "new.bmp").TextArray[0].Text);

                // Thumbnail layout with the tool strip expanded makes the Tool parts hittable.
                Group.Type = TDImageGroupType.Thumbnail;
                Group.ExpandedTool = true;
                View(Test).UpdateList();
                Click(Test, "Tool", 3);
                // Wait returns once the thumbnail queue is empty, so the width is read from the
                // remade thumbnail.
                Wait(Test);
                Assert.Equal(50, Row(Test, "c(10).bmp").ImageArray[1].Image.Width);
                // A refresh of the Documents group keeps a picture row that waits for its thumbnail.
                Row(Test, "d.bmp").ImageArray[1] = null;
                TestWindow.Field<List<TDProtectedFileRow>>(Test.FileControl, "MyThumbnailList").Add(Row(Test, "d.bmp"));
                TestWindow.CallOn(Test.FileControl, "UpdateGroupImages", Groups(Test)[5]);
                // The wait only ends once the queue drains, which needs d.bmp's thumbnail to be
                // drawn again.
                Wait(Test);
                Assert.NotNull(Row(Test, "d.bmp").ImageArray[1]);

                // The panel is shown only when missing, since the labels are read from it.
                if (View(Test).Panel == null) Test.Call("ToolFilePanel", true);
                Func<string, string> Label = Name => TestWindow.Field<TDLabelControl>(Test.FileControl, "MyLabel" + Name).Text;
                string[] Words = TDProtectedLanguage.FileControlText;
                // After clicking the first row and ToolFileSelect, the panel has to report 4 rows
                // and 3 selected.
                Click(Test, "Row", 0);
                Test.Call("ToolFileSelect");
                Assert.Equal("4 " + Words[25] + " 3 " + Words[23], Label("Count") + " " + Label("SelectCount"));
                Test.Call("ToolFileRemove");
                // Removal must leave c(2).bmp alone in both the group list and the folder row's
                // ItemDictionary, with a count of 1.
                Assert.Equal(" c(2).bmp c(2).bmp 1 " + Words[25], Names() + " " + string.Join(" ", ((TDProtectedFolderRow)Test.Item("P")).ItemDictionary.Keys) + " " + Label("Count"));
            });
        }

        [Fact]
        public void ArchiveFilesPreviewPlayAndOpenWithTheSystemProgram()
        {
            // The original PATH is kept so it can be restored after the fake xdg-open is put in
            // front.
            string SystemPath = Environment.GetEnvironmentVariable("PATH");
            WithArchive(MakeMedia, Test =>
            {
                Open(Test, "Media");
                TDImageGroupControl View = FileViewTests.View(Test);
                Func<string> State = () => View.PlayerState + " " + View.PlayerPosition + "/" + View.PlayerDuration + " " + View.PlayerImage?.Width + "x" + View.PlayerImage?.Height;
                // The preview is done once its width equals the group's ImageWidth.
                Click(Test, "RowPreview", Groups(Test)[0].ItemList.IndexOf(Row(Test, "a.jpg")));
                Test.WaitFor(() => View.PlayerImage?.Width == Groups(Test)[0].ImageWidth, "preview");
                Play(Test, "a.jpg");
                // Button 9 is expected to show the picture at its own 64 x 48 size.
                Player(Test, 9);
                Test.WaitFor(() => State().EndsWith(" 64x48") && View.PlayerOrginalSize, "original size");
                // A wheel delta of 120 at the view's centre area zooms past the original width.
                TestWindow.CallOn(View, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 300, 300, 120));
                Test.WaitFor(() => View.PlayerImage.Width > 64, "zoom");

                // The AVI header gives 20 frames at 10 frames per second, which is 2 s or 20000000
                // ticks of 100 ns.
                Assert.Equal(20000000, Play(Test, "f.avi").PlayerDuration);
                Player(Test, 3);
                Test.WaitFor(() => View.PlayerPosition > 0, "play");
                Player(Test, 4);
                Test.WaitFor(() => State().StartsWith("Stopped 0/"), "stop");
                // 8000 data bytes at 8000 bytes per second make 1 s, or 10000000 ticks.
                Assert.Equal(10000000, Play(Test, "g.wav").PlayerDuration);
                // Seen.Add is false for a repeated state, so each wait ends after three new
                // distinct states per file, one for each frame of the GIF and the icon.
                HashSet<string> Seen = new HashSet<string>();
                foreach (string Name in new[] { "c.gif", "d.ico" })
                {
                    Play(Test, Name);
                    Player(Test, 3);
                    Test.WaitFor(() => Seen.Add(State()) && Seen.Count % 3 == 0, Name);
                }
                // Sorted, and with "Playing " removed, the states must show frames 0 to 2 of 3 at
                // 10x10 for the GIF and 16x16, 32x32, 48x48 for the icon.
                Assert.Equal("0/3 10x10 0/3 16x16 1/3 10x10 1/3 32x32 2/3 10x10 2/3 48x48", string.Join(" ", Seen.OrderBy(S => S)).Replace("Playing ", ""));
                // The repeat button reaches the playing icon: off, it stops at its end; on, it loops again.
                Player(Test, 7);
                Test.WaitFor(() => View.PlayerState == TDImageGroupPlayerState.Stopped, "repeat off");
                Player(Test, 3);
                Player(Test, 7);
                // Pumping for 1.5 s gives the icon time to pass its end, yet it must still be
                // playing with repeat on.
                Test.Pump(1500);
                Assert.Equal(TDImageGroupPlayerState.Playing + " " + true, View.PlayerState + " " + View.PlayerRepeat);
                // An icon whose type is not known yet is told by its header.
                Row(Test, "d.ico").Type = TDFileType.None;
                Play(Test, "d.ico");
                // A duration of 3 means the icon's three entries were found from its header.
                Test.WaitFor(() => View.PlayerDuration == 3, "icon told by its header");
                // A PDF has no picture to play, so opening the player must end in PlayerError.
                Assert.True(Play(Test, "h.pdf").PlayerError);
                Player(Test, 0);

                // Extracted to the temp folder and handed to xdg-open, here a script.
                string Bin = Test.Folder + "/bin";
                // The script writes its first argument into bin/log; putting Bin first on PATH
                // makes it the xdg-open that gets found.
                Test.MakeFile("bin/xdg-open", Encoding.ASCII.GetBytes("#!/bin/sh\necho $1 > " + Bin + "/log"));
                System.Diagnostics.Process.Start("chmod", "+x " + Bin + "/xdg-open").WaitForExit();
                Environment.SetEnvironmentVariable("PATH", Bin + ":" + SystemPath);
                TDProtectedSettingArgs Args = Test.Field<TDProtectedSettingArgs>("MySettingArgs");
                // Temp extraction and its question are enabled with Bin as the temp folder; "Yes"
                // answers that question.
                Args.UseTempActived = Args.UseTempMessage = true;
                Args.TempPath = Bin;
                Test.Answer("Yes");
                Click(Test, "RowOpen", Groups(Test)[0].ItemList.IndexOf(Row(Test, "Фото.png")));
                // The log has to end in a newline, so echo has finished writing before it is read.
                Test.WaitFor(() => File.Exists(Bin + "/log") && File.ReadAllText(Bin + "/log").EndsWith("\n"), "xdg-open");
                Environment.SetEnvironmentVariable("PATH", SystemPath);
                // The path handed over must hold the same bytes as the original Фото.png on disk.
                Assert.Equal(File.ReadAllBytes(Test.Folder + "/Media/Фото.png"), File.ReadAllBytes(File.ReadAllText(Bin + "/log").Trim()));
            });
        }

        private static TDImageGroupControl View(TestWindow Test) => TestWindow.Field<TDImageGroupControl>(Test.FileControl, "MyImageGroup");

        private static TDProtectedFileGroup[] Groups(TestWindow Test) => TestWindow.Field<TDProtectedFileGroup[]>(Test.FileControl, "MyImageGroupArray");

        /// <summary>
        /// Single throws when a name is missing or appears in two groups.
        /// </summary>
        private static TDProtectedFileRow Row(TestWindow Test, string Name) => Groups(Test).SelectMany(G => G.ItemList).Cast<TDProtectedFileRow>().Single(R => R.Name == Name);

        /// <summary>
        /// Reads a public field of the hit test result by name.
        /// </summary>
        private static object Get(object Target, string Name) => Target.GetType().GetField(Name).GetValue(Target);

        /// <summary>
        /// Thumbnail work counts as finished once MyThumbnailList is empty.
        /// </summary>
        private static void Wait(TestWindow Test) => Test.WaitFor(() => TestWindow.Field<List<TDProtectedFileRow>>(Test.FileControl, "MyThumbnailList").Count == 0, "thumbnails");

        private static void Open(TestWindow Test, string Folder, bool Insert = false)
        {
            if (Insert) Test.Insert("", Path.Combine(Test.Folder, Folder));
            // The first six groups are switched to thumbnails before the folder is opened, so
            // their rows get thumbnails drawn.
            foreach (TDProtectedFileGroup Group in Groups(Test).Take(6)) Group.Type = TDImageGroupType.Thumbnail;
            // Raising the folder update event fills the file view with the folder's rows.
            Test.Call("Folder_UpdateEvent", (TDProtectedFolderRow)Test.Item(Folder));
            Wait(Test);
        }

        /// <summary>A click where the hit test finds this part (and index) in the first group.</summary>
        private static void Click(TestWindow Test, string Part, int Index)
        {
            // Scans every second pixel from the top left and clicks the first point whose hit has
            // this part; an Index below 0 accepts any index.
            for (int y = 0; y < View(Test).Height; y += 2)
                for (int x = 0; x < View(Test).Width; x += 2)
                {
                    object Hit = TestWindow.CallOn(View(Test), "HitTest", new Point(x, y));
                    if (Get(Hit, "Type").ToString() == Part && (Index < 0 || (int)Get(Hit, "Index") == Index))
                    {
                        Mouse(Test, x, y);
                        return;
                    }
                }
            // Throws when no scanned point hits the part, for example when it is scrolled out or
            // its layout is not active.
            throw new InvalidOperationException(Part + " not shown");
        }

        private static void Mouse(TestWindow Test, int X, int Y)
        {
            // Down and up at the same point make one left click; Pump lets the work the click
            // posts run.
            MouseEventArgs Args = new MouseEventArgs(MouseButtons.Left, 1, X, Y, 0);
            TestWindow.CallOn(View(Test), "OnMouseDown", Args);
            TestWindow.CallOn(View(Test), "OnMouseUp", Args);
            Test.Pump(50);
        }

        private static void Player(TestWindow Test, int Button)
        {
            // PlayerRects is indexed by button number, and the click goes to the button's centre.
            Rectangle Rect = ((Rectangle[])TestWindow.CallOn(View(Test), "PlayerRects"))[Button];
            Mouse(Test, Rect.X + Rect.Width / 2, Rect.Y + Rect.Height / 2);
        }

        private static TDImageGroupControl Play(TestWindow Test, string Name)
        {
            // The row's GroupID picks its group; the wait ends when the player is ready or has
            // failed.
            TestWindow.CallOn(View(Test), "OpenPlayer", false, Groups(Test)[Row(Test, Name).GroupID], Row(Test, Name));
            Test.WaitFor(() => View(Test).PlayerEnable || View(Test).PlayerError, Name);
            return View(Test);
        }

        /// <summary>Make fills a window and saves the tree; Check runs after opening it.</summary>
        private static void WithArchive(Action<TestWindow> Make, Action<TestWindow> Check)
        {
            // No password is set, so the archive opens again without a password answer.
            string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), Archive = Folder + "/Test.pdata";
            TestWindow.Run(Test =>
            {
                Make(Test);
                Test.Field<TDProtectedSaveArgs>("MySaveArgs").FilePath = Archive;
                Test.Answer("Save");
                Test.Call("ToolSave");
                Test.WaitExchange();
            }, Folder);
            TestWindow.Run(Test =>
            {
                Test.Window.Install(Archive);
                Test.WaitExchange();
                Check(Test);
            }, Folder);
            Directory.Delete(Folder, true);
        }
        /// <summary>
        /// A byte array is kept as is, a string becomes ASCII, a short two bytes and anything else
        /// is unboxed as an int into four bytes in BitConverter's order; for example Cat("ID",
        /// (short)1) gives 'I', 'D', 1, 0, and a long would throw.
        /// </summary>
        private static byte[] Cat(params object[] Parts) => Parts.SelectMany(P => P as byte[] ?? (P is string ? Encoding.ASCII.GetBytes((string)P) : P is short ? BitConverter.GetBytes((short)P) : BitConverter.GetBytes((int)P))).ToArray();

        /// <summary>
        /// Writes the id, then the body's length as four bytes, then the body; Chunk("data", new
        /// byte[8000]) is 8008 bytes.
        /// </summary>
        private static byte[] Chunk(string Id, params object[] Parts) => Cat(Id, Cat(Parts).Length, Cat(Parts));

        /// <summary>
        /// A solid colour, with alpha 99 when Alpha is set, saved in the given format.
        /// </summary>
        private static byte[] Picture(ImageFormat Format, int Width, int Height, bool Alpha = false)
        {
            using (Bitmap Image = new Bitmap(Width, Height))
            using (MemoryStream Stream = new MemoryStream())
            {
                Graphics.FromImage(Image).Clear(Color.FromArgb(Alpha ? 99 : 255, 200, 99, 0));
                Image.Save(Stream, Format);
                return Stream.ToArray();
            }
        }

        private static void MakeMedia(TestWindow Test)
        {
            // ICO of three PNG entries; GIF of three 1x1 frames, 100 ms, no loop block (codes: clear, colour, end).
            byte[][] Png = new[] { 16, 32, 48 }.Select(S => Picture(ImageFormat.Png, S, S, true)).ToArray();
            // Each directory entry gives size, planes 1, 32 bits, the PNG length and its offset;
            // 54 is the 6-byte header plus three 16-byte entries, so the second offset is 54 plus
            // the first PNG's length.
            byte[] Icon = Cat(new object[] { (short)0, (short)1, (short)3 }.Concat(Png.SelectMany((P, i) => new object[] { new byte[] { (byte)(16 * i + 16), (byte)(16 * i + 16), 0, 0 }, (short)1, (short)32, P.Length, 54 + Png.Take(i).Sum(Q => Q.Length) })).Concat(Png).ToArray());
            byte[] Gif = Cat("GIF89a", new byte[] { 1, 0, 1, 0, 0x81, 0, 0, 0, 0, 0, 255, 0, 0, 0, 255, 0, 0, 0, 255 }, Enumerable.Range(1, 3).SelectMany(c => new byte[] { 0x21, 0xF9, 4, 0, 10, 0, 0, 0, 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, (byte)(0x44 + 8 * c), 1, 0 }).ToArray(), ";");
            // ID3v2.2 tags and cover, 40 silent MPEG-1 layer III frames.
            Func<string, byte[], byte[]> Frame = (Id, Data) => Cat(Id, new byte[] { 0, (byte)(Data.Length >> 8), (byte)Data.Length }, Data);
            // Each ID3v2.2 frame is a three-letter id, a three-byte big-endian size and the data;
            // the leading zero byte of each text marks its encoding.
            byte[] Tag = Cat(Frame("TT2", Cat("\0My Title")), Frame("TP1", Cat("\0The Artist")), Frame("TYE", Cat("\0" + "1999")), Frame("PIC", Cat("\0PNG\u0003\0", Picture(ImageFormat.Png, 20, 20))));
            // The order must match the Kinds entries, because each file is named by the entry at
            // the same index.
            byte[][] Files = { Picture(ImageFormat.Jpeg, 64, 48), Picture(ImageFormat.Png, 48, 48, true), Gif, Icon, Cat("ID3", new byte[] { 2, 0, 0, 0, 0, (byte)(Tag.Length >> 7), (byte)(Tag.Length & 127) }, Tag, Enumerable.Repeat(Cat(0x90FBFF, new byte[413]), 40).SelectMany(F => F).ToArray()),
                // AVI headers: 32x24, 10 frames/s, 20 frames; WAV: one second of 8 kHz mono.
                Chunk("RIFF", "AVI ", Chunk("LIST", "hdrl", Chunk("avih", 100000, 0, 0, 0, 20, 0, 1, 0, 32, 24, new byte[16]), Chunk("LIST", "strl", Chunk("strh", "vids", new byte[16], 1, 10, 0, 20, new byte[20])))),
                Chunk("RIFF", "WAVE", Chunk("fmt ", (short)1, (short)1, 8000, 8000, (short)1, (short)8), Chunk("data", new byte[8000])), Cat("%PDF-1.4\n%%EOF\n"), Cat("MZ no program"), Cat("notes"), new byte[0] };
            // The last entry, an empty array, becomes k.dat.
            for (int i = 0; i < Files.Length; i++) Test.MakeFile("Media/" + Kinds.Split(',')[i].Split('|')[0], Files[i]);
            Open(Test, "Media", true);
        }
    }
}
