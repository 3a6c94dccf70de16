using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TDDrawUser;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TDFileProtected.Tests
{
    /// <summary>
    /// The program's main window, run on an STA thread for one test: reaches its handlers, pumps
    /// its message loop and answers its dialogs in the order the test queued the answers.
    /// </summary>
    public sealed class TestWindow
    {
        public readonly TDProtectedWindow Window;
        public readonly string Folder;
        /// <summary>The texts of the dialogs answered so far.</summary>
        public readonly List<string> Messages = new List<string>();
        private readonly Queue<Func<Form, bool>> MyAnswers = new Queue<Func<Form, bool>>();
        private readonly System.Windows.Forms.Timer MyTimer = new System.Windows.Forms.Timer();

        private readonly bool MyOwnFolder;

        private TestWindow(string Folder)
        {
            MyOwnFolder = Folder == null;
            this.Folder = Folder ?? Path.Combine(Path.GetTempPath(), "TDFileProtectedTest", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            Window = new TDProtectedWindow();
            Window.Install(null);
            Window.WindowUser.Show();
            MyTimer.Interval = 50;
            MyTimer.Tick += Timer_Tick;
            MyTimer.Start();
            Pump(300);
        }

        /// <summary>
        /// Runs Body with a new window on an STA thread and closes the window after it. The test
        /// folder is removed then, unless it was given to share it with a later window.
        /// </summary>
        public static void Run(Action<TestWindow> Body, string Folder = null)
        {
            Exception Error = null;
            Thread Thread = new Thread(() =>
            {
                TestWindow Test = null;
                try
                {
                    Test = new TestWindow(Folder);
                    Body(Test);
                }
                catch (Exception Ex)
                {
                    Error = Ex;
                }
                if (Test != null) Test.Close();
            });
            Thread.SetApartmentState(ApartmentState.STA);
            Thread.Start();
            Thread.Join();
            if (Error != null) throw new TargetInvocationException(Error.Message, Error);
        }

        private void Close()
        {
            MyTimer.Stop();
            Window.WindowUser.Close();
            Pump(100);
            if (!MyOwnFolder) return;
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (Exception)
            {
            }
        }

        public object Call(string Name, params object[] Args)
        {
            return CallOn(Window, Name, Args);
        }

        public static object CallOn(object Target, string Name, params object[] Args)
        {
            MethodInfo Method = Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(M => M.Name == Name && M.GetParameters().Length == Args.Length);
            try
            {
                return Method.Invoke(Target, Args);
            }
            catch (TargetInvocationException Ex)
            {
                throw Ex.InnerException;
            }
        }

        public T Field<T>(string Name)
        {
            return Field<T>(Window, Name);
        }

        public static T Field<T>(object Target, string Name)
        {
            return (T)Target.GetType().GetField(Name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Target);
        }

        public TDProtectedFolderControl FolderControl { get { return Field<TDProtectedFolderControl>("MyFolder"); } }
        public TDProtectedFileControl FileControl { get { return Field<TDProtectedFileControl>("MyFile"); } }

        public void Pump(int Milliseconds)
        {
            DateTime End = DateTime.Now.AddMilliseconds(Milliseconds);
            while (DateTime.Now < End)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>Pumps until Done is true; fails after the timeout.</summary>
        public void WaitFor(Func<bool> Done, string What)
        {
            DateTime End = DateTime.Now.AddSeconds(60);
            while (!Done())
            {
                if (DateTime.Now > End) throw new TimeoutException(What + "; dialogs: " + string.Join(" | ", Messages));
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>Waits until the running exchange has ended and the window is unlocked.</summary>
        public void WaitExchange()
        {
            WaitFor(() => !Window.WindowUser.Device.UseModal && MyAnswers.Count == 0, "exchange");
            Pump(100);
        }

        /// <summary>Queues an answer: the next dialog that shows a button with this text gets it pressed.</summary>
        public void Answer(string Button, Action<Form> Before = null)
        {
            MyAnswers.Enqueue(Dialog =>
            {
                Control Target = Find(Dialog, Button);
                if (Target == null) return false;
                if (Before != null) Before(Dialog);
                Messages.Add(string.Join(" ", All(Dialog).Where(C => C is Label || C is TDLabelControl).Select(C => C.Text)));
                // Pressed after this tick, so the answer has left the queue when the press opens the next dialog.
                Dialog.BeginInvoke((Action)(() => Press(Target)));
                return true;
            });
        }

        /// <summary>Queues typing a text into the dialog's first text box before pressing the button.</summary>
        public void AnswerText(string Text, string Button)
        {
            Answer(Button, Dialog => All(Dialog).OfType<TextBox>().First(C => C.Visible).Text = Text);
        }

        /// <summary>
        /// Gives the next queued answer to the dialog it fits. A modal dialog that no answer fits
        /// for five seconds is noted as unexpected and closed, so a test fails instead of hanging.
        /// </summary>
        private void Timer_Tick(object Sender, EventArgs Args)
        {
            foreach (Form Hidden in MySeen.Keys.Where(F => !F.Visible).ToList()) MySeen.Remove(Hidden);
            foreach (Form Dialog in Application.OpenForms.Cast<Form>().ToList())
            {
                if (Dialog == Window.WindowUser || !Dialog.Visible) continue;
                if (MyAnswers.Count > 0 && MyAnswers.Peek()(Dialog))
                {
                    MyAnswers.Dequeue();
                    return;
                }
                if (!Dialog.Modal) continue;
                if (!MySeen.ContainsKey(Dialog)) MySeen[Dialog] = DateTime.Now;
                if (DateTime.Now - MySeen[Dialog] < TimeSpan.FromSeconds(5)) continue;
                Messages.Add("Unexpected: " + Dialog.Text + " " + string.Join(" ", All(Dialog).Select(C => C.Text)));
                Dialog.Close();
            }
        }

        private readonly Dictionary<Form, DateTime> MySeen = new Dictionary<Form, DateTime>();

        public static IEnumerable<Control> All(Control Parent)
        {
            foreach (Control Child in Parent.Controls)
            {
                yield return Child;
                foreach (Control Grandchild in All(Child)) yield return Grandchild;
            }
        }

        public static Control Find(Control Parent, string Text)
        {
            return All(Parent).FirstOrDefault(C => C.Visible && C.Text == Text && (C is Button || C is TDButtonControl));
        }

        /// <summary>Presses a Windows Forms button or a drawn button.</summary>
        public static void Press(Control Target)
        {
            Button Button = Target as Button;
            if (Button != null) Button.PerformClick();
            else CallOn(Target, "OnClickItem");
        }

        /// <summary>Writes a file under the test folder, making its folders.</summary>
        public string MakeFile(string RelativePath, byte[] Content)
        {
            string FilePath = Path.Combine(Folder, RelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllBytes(FilePath, Content);
            return FilePath;
        }

        public static byte[] Bytes(int Count, int Seed)
        {
            byte[] Result = new byte[Count];
            new Random(Seed).NextBytes(Result);
            return Result;
        }

        /// <summary>Inserts disk paths into an archive folder ("" = root) through the window's own handler.</summary>
        public void Insert(string ArchiveFolder, params string[] Paths)
        {
            Call("ExchangeInsert", ArchiveFolder, Paths);
            WaitExchange();
        }

        public ITDProtectedItem Item(string ArchivePath)
        {
            return FolderControl.GetProtectedItem(ArchivePath);
        }

        /// <summary>The bytes of an archive file, extracted through the window's own SaveFile.</summary>
        public byte[] Extract(string ArchivePath)
        {
            string Target = Path.Combine(Folder, "extract-" + Guid.NewGuid().ToString("N"));
            if (!(bool)Call("SaveFile", Target, (TDProtectedFileRow)Item(ArchivePath))) return null;
            return File.ReadAllBytes(Target);
        }
    }
}
