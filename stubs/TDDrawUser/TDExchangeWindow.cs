// Stand-in for TDExchangeWindow of the maker's TDDrawUser library (not available), written from
// its callers in src/: drives a list of exchange items on the UI thread in short timer slices,
// shows their progress in a small window, asks what to do with failed items, shreds folders.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using IOSystem;

namespace TDDrawUser
{
    public static class TDExchangeWindow
    {
        /// <summary>Starts the run and returns at once; the progress window shows after DelayMs.</summary>
        public static bool Run(int DelayMs, TDWindowDevice Device, ITDExchange Exchange, List<TDExchangeItem> Items)
        {
            if (Items.Count == 0) return false;
            new TDExchangeProgress(DelayMs, Control.FromHandle(Device.Handle) as Form, Exchange, Items);
            return true;
        }

        public static bool Run(int DelayMs, TDWindowUser Window, ITDExchange Exchange, List<TDExchangeItem> Items)
        {
            return Run(DelayMs, Window.Device, Exchange, Items);
        }
    }

    /// <summary>The progress window and the driver of one run.</summary>
    internal class TDExchangeProgress : Form
    {
        private enum Step { Start, Begin, Next, Working, End, Ask, Done }

        private const int SliceMs = 40;
        private readonly ITDExchange MyExchange;
        private readonly List<TDExchangeItem> MyItems;
        private readonly int MyDelay;
        private readonly Stopwatch MyClock = Stopwatch.StartNew();
        private readonly Timer MyTimer = new Timer();
        private readonly Label MyNameLabel, MyStatusLabel, MyBarLabel, MyMessageLabel;
        private readonly ProgressBar MyBar;
        private readonly TextBox MyPathBox;
        private readonly Button MyRetryButton, MyKindButton, MySkipButton, MyCancelButton;
        private Step MyStep;
        private int MyIndex, MyInsertAt;
        private TDExchangeItem MyItem;
        private ITDExchangeSystem MySystem;
        private bool MyCombine, MyOverride, MyBroken, MyTextMode, MyCancel, MyFinished;
        private long MyBarMax, MyBarValue;
        private string MyName, MyStatus, MyBarText;

        public TDExchangeProgress(int Delay, Form Owner, ITDExchange Exchange, List<TDExchangeItem> Items)
        {
            MyDelay = Delay;
            MyExchange = Exchange;
            MyItems = Items;
            this.Owner = Owner;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowIcon = ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = Owner != null ? Owner.Text : "";
            ClientSize = new Size(480, 112);
            MyNameLabel = AddLabel(10, 18);
            MyStatusLabel = AddLabel(30, 18);
            MyBar = new ProgressBar { Bounds = new Rectangle(12, 54, 400, 18), Maximum = 1000 };
            Controls.Add(MyBar);
            MyBarLabel = AddLabel(54, 18);
            MyBarLabel.Bounds = new Rectangle(416, 54, 52, 18);
            MyMessageLabel = AddLabel(80, 48);
            MyPathBox = new TextBox { Bounds = new Rectangle(12, 130, 456, 22) };
            Controls.Add(MyPathBox);
            string[] Language = TDDrawControlLanguage.ControlText;
            MyRetryButton = AddButton(120, Language[TDDrawControlLanguage.ButtonRetry], (Sender, Args) => Retry(false, false));
            MyKindButton = AddButton(218, "", (Sender, Args) => Retry(!MyItem.Cancel, MyItem.Cancel));
            MySkipButton = AddButton(316, Language[TDDrawControlLanguage.ButtonSkip], (Sender, Args) => Skip());
            MyCancelButton = AddButton(394, Language[TDDrawControlLanguage.ButtonCancel], (Sender, Args) => MyCancel = true);
            ShowQuestion(false);
            MyTimer.Interval = 15;
            MyTimer.Tick += (Sender, Args) => Tick();
            MyTimer.Start();
        }

        private Label AddLabel(int Top, int Height)
        {
            Label Result = new Label { Bounds = new Rectangle(12, Top, 456, Height), AutoEllipsis = true };
            Controls.Add(Result);
            return Result;
        }

        private Button AddButton(int Left, string Text, EventHandler Click)
        {
            Button Result = new Button { Bounds = new Rectangle(Left, 80, 74, 24), Text = Text, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            Result.Click += Click;
            Controls.Add(Result);
            return Result;
        }

        /// <summary>
        /// One timer tick: about SliceMs of handler calls, then the view. The timer restarts after
        /// the work, so Mono's message loop gets time to paint between ticks.
        /// </summary>
        private void Tick()
        {
            MyTimer.Stop();
            long Stop = MyClock.ElapsedMilliseconds + SliceMs;
            try
            {
                while (!MyCancel && MyStep != Step.Ask && MyStep != Step.Done && MyClock.ElapsedMilliseconds < Stop) DoStep();
            }
            catch (Exception Error)
            {
                // A handler that throws ends its item as a final error, so the run can go on.
                MyItem.Error = IOSystemErrorType.Error;
                MyItem.Message = Error.Message;
                MyBroken = true;
                MyStep = Step.End;
            }
            if (MyCancel || MyStep == Step.Done)
            {
                Finish();
                return;
            }
            if (!Visible && (MyStep == Step.Ask || MyClock.ElapsedMilliseconds >= MyDelay))
            {
                if (Owner != null) Location = new Point(Owner.Left + (Owner.Width - Width) / 2, Owner.Top + (Owner.Height - Height) / 2);
                Show();
            }
            if (MyStep == Step.Ask && !MySkipButton.Visible) Ask();
            if (Visible) UpdateView();
            MyTimer.Start();
        }

        /// <summary>One handler call, as API.md's driver loop.</summary>
        private void DoStep()
        {
            switch (MyStep)
            {
                case Step.Start:
                    if (MyIndex == MyItems.Count)
                    {
                        MyStep = Step.Done;
                        return;
                    }
                    MyItem = MyItems[MyIndex];
                    MyInsertAt = MyIndex + 1;
                    MyName = MyItem.Name;
                    MyStatus = MyBarText = "";
                    MyBarMax = MyBarValue = 0;
                    MyTextMode = MyBroken = MyCombine = MyOverride = false;
                    // An item that arrives with an error (from TDExchangeUpdateItem) asks first.
                    MyStep = MyItem.Error != IOSystemErrorType.None ? Step.Ask : Step.Begin;
                    break;
                case Step.Begin:
                    MySystem = MyItem.Tag ?? new TDExchangeShredder();
                    MyItem.Error = IOSystemErrorType.None;
                    MyItem.Message = null;
                    MySystem.Message = null;
                    bool More = MySystem.Begin(MyCombine, MyOverride, false, MyItem);
                    Apply(MySystem.Message);
                    MyStep = More ? Step.Next : Step.End;
                    break;
                case Step.Next:
                    MySystem.Message = null;
                    MyStep = MySystem.Next() ? Step.Working : Step.End;
                    Apply(MySystem.Message);
                    break;
                case Step.Working:
                    MySystem.Message = null;
                    if (!MySystem.Working()) MyStep = Step.Next;
                    Apply(MySystem.Message);
                    break;
                case Step.End:
                    if (MyItem.Error != IOSystemErrorType.None)
                    {
                        MyStep = Step.Ask;
                        return;
                    }
                    NextItem();
                    break;
            }
        }

        private void NextItem()
        {
            MyExchange.FileExchangeUpdate(MyItem);
            MyIndex++;
            MyStep = Step.Start;
        }

        private void Apply(TDExchangeUpdate Update)
        {
            TDExchangeUpdateInfo Info = Update as TDExchangeUpdateInfo;
            if (Info != null)
            {
                if (Info.Whole) MyName = Info.Path;
                else MyStatus = ActionText(Info.Action) + Info.Path;
            }
            if (Update is TDExchangeUpdateInfoTextMaxSize)
            {
                MyTextMode = true;
                MyBarText = ((TDExchangeUpdateInfoTextMaxSize)Update).MinText;
                MyBarValue = 0;
            }
            else if (Update is TDExchangeUpdateInfoMaxSize) SetBar(true, ((TDExchangeUpdateInfoMaxSize)Update).MaxSize);
            else if (Update is TDExchangeUpdateInfoSize) SetBar(false, ((TDExchangeUpdateInfoSize)Update).Size);
            else if (Update is TDExchangeUpdateSize) SetBar(((TDExchangeUpdateSize)Update).IsMax, ((TDExchangeUpdateSize)Update).Size);
            else if (Update is TDExchangeUpdateTextSize)
            {
                double Percent;
                MyTextMode = true;
                MyBarText = ((TDExchangeUpdateTextSize)Update).Text;
                if (double.TryParse(MyBarText.TrimEnd('%'), NumberStyles.Float, CultureInfo.CurrentCulture, out Percent)) MyBarValue = (long)(Percent * 10);
            }
            else if (Update is TDExchangeUpdateItem)
            {
                // Run after the producing item has finished, never beside it.
                MyItems.Insert(MyInsertAt++, ((TDExchangeUpdateItem)Update).Item);
            }
        }

        private void SetBar(bool IsMax, long Size)
        {
            MyTextMode = false;
            if (IsMax) MyBarMax = Size;
            MyBarValue = IsMax ? 0 : Size;
        }

        private static string ActionText(IOSystemAction Action)
        {
            switch (Action)
            {
                case IOSystemAction.Create: return TDDrawControlLanguage.ControlText[TDDrawControlLanguage.ActionCreate];
                case IOSystemAction.CopyFolder: return TDDrawControlLanguage.ControlText[TDDrawControlLanguage.ActionCopy];
                case IOSystemAction.Shredder: return TDDrawControlLanguage.ControlText[TDDrawControlLanguage.ActionShred];
                default: return "";
            }
        }

        private void UpdateView()
        {
            int Value = MyTextMode ? (int)MyBarValue : MyBarMax > 0 ? (int)(MyBarValue * 1000 / MyBarMax) : 0;
            MyBar.Value = Math.Max(0, Math.Min(1000, Value));
            MyNameLabel.Text = MyName;
            MyStatusLabel.Text = MyStatus;
            MyBarLabel.Text = MyTextMode ? MyBarText : MyBar.Value / 10 + "%";
        }

        /// <summary>The editable path: the source for the Load item (second flag), else the destination.</summary>
        private string ItemPath
        {
            get { return MyItem.Pause ? MyItem.Source : MyItem.Destination; }
            set
            {
                if (MyItem.Pause) MyItem.Source = value;
                else MyItem.Destination = value;
            }
        }

        /// <summary>The error handler of the project (TDExchangeSystemError) and failed shreds cannot be retried.</summary>
        private bool IsFinal
        {
            get { return MyBroken || MyItem.Tag == null || MyItem.Tag.GetType().Name == "TDExchangeSystemError"; }
        }

        private void Ask()
        {
            bool Final = IsFinal;
            ShowQuestion(true);
            MyMessageLabel.Text = MyItem.Message + (Final ? Environment.NewLine + ItemPath : "");
            MyPathBox.Text = ItemPath;
            MyPathBox.Visible = MyRetryButton.Visible = MyKindButton.Visible = MyCancelButton.Visible = !Final;
            MySkipButton.Text = TDDrawControlLanguage.ControlText[Final ? TDDrawControlLanguage.ButtonOK : TDDrawControlLanguage.ButtonSkip];
            MyKindButton.Text = TDDrawControlLanguage.ControlText[MyItem.Cancel ? TDDrawControlLanguage.ButtonOverride : TDDrawControlLanguage.ButtonCombine];
            Activate();
        }

        private void ShowQuestion(bool Show)
        {
            ClientSize = new Size(480, Show ? 194 : 112);
            MyMessageLabel.Text = "";
            MyMessageLabel.Visible = MyPathBox.Visible = MyRetryButton.Visible = MyKindButton.Visible = MySkipButton.Visible = Show;
            MyCancelButton.Visible = true;
        }

        /// <summary>Runs Begin again with the flags set by the button, on the path in the box if it is accepted.</summary>
        private void Retry(bool Combine, bool Override)
        {
            string Path = MyPathBox.Text.Trim();
            if (Path != ItemPath)
            {
                if (!MyItem.Tag.CanChanged(Path))
                {
                    MyMessageLabel.Text = MyItem.Message + Environment.NewLine + TDDrawControlLanguage.ControlText[TDDrawControlLanguage.PathRefused] + Path;
                    return;
                }
                ItemPath = Path;
            }
            ShowQuestion(false);
            MyCombine = Combine;
            MyOverride = Override;
            MyStep = Step.Begin;
        }

        private void Skip()
        {
            ShowQuestion(false);
            NextItem();
        }

        /// <summary>Closes the window, then reports the run once.</summary>
        private void Finish()
        {
            if (MyFinished) return;
            MyFinished = true;
            MyTimer.Dispose();
            Close();
            Dispose();
            MyExchange.FileExchangeResult(MyCancel, MyItems);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (MyFinished) return;
            e.Cancel = true;
            MyCancel = true;
        }

        /// <summary>
        /// The Shredder item: overwrites every file of the folder in Source with zeros, then deletes
        /// the folder tree. Symbolic links are deleted, not followed.
        /// </summary>
        private class TDExchangeShredder : ITDExchangeSystem
        {
            private static readonly byte[] MyZeros = new byte[262144];
            private readonly List<string> MyFiles = new List<string>();
            private string MyFolder;
            private int MyIndex = -1;
            private long MySize;
            private FileStream MyStream;

            public TDExchangeUpdate Message { get; set; }

            public bool CanChanged(string Path)
            {
                return false;
            }

            public bool Begin(bool CombineDirectory, bool OverrideFile, bool MaxFreeSize, TDExchangeItem Item)
            {
                MyFolder = Item.Source;
                Message = new TDExchangeUpdateInfoMaxSize(IOSystemAction.Shredder, MyFolder, Collect(new DirectoryInfo(MyFolder)));
                return true;
            }

            /// <summary>Lists the files below Folder and returns their size; Mono's own recursion would follow links.</summary>
            private long Collect(DirectoryInfo Folder)
            {
                long Size = 0;
                foreach (FileSystemInfo Info in Folder.EnumerateFileSystemInfos())
                {
                    if ((Info.Attributes & FileAttributes.ReparsePoint) != 0) continue;
                    if (Info is DirectoryInfo)
                    {
                        Size += Collect((DirectoryInfo)Info);
                        continue;
                    }
                    MyFiles.Add(Info.FullName);
                    Size += ((FileInfo)Info).Length;
                }
                return Size;
            }

            public bool Next()
            {
                if (++MyIndex == MyFiles.Count)
                {
                    Directory.Delete(MyFolder, true);
                    return false;
                }
                File.SetAttributes(MyFiles[MyIndex], FileAttributes.Normal);
                MyStream = new FileStream(MyFiles[MyIndex], FileMode.Open, FileAccess.Write);
                Message = new TDExchangeUpdateInfo(IOSystemAction.Shredder, MyFiles[MyIndex]);
                return true;
            }

            public bool Working()
            {
                int Length = (int)Math.Min(MyZeros.Length, MyStream.Length - MyStream.Position);
                MyStream.Write(MyZeros, 0, Length);
                MySize += Length;
                Message = new TDExchangeUpdateSize(false, MySize);
                if (MyStream.Position < MyStream.Length) return true;
                MyStream.Flush(true);
                MyStream.Dispose();
                return false;
            }
        }
    }
}
