// Stand-in for TDThread of the maker's library (not available), written from its callers in
// src/: one reusable worker thread per object, jobs queued by Run, events posted to the thread
// that created the object, messages delivered inside the worker's Application.DoEvents().
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace TDMedia
{
    public abstract class TDThread
    {
        public delegate void TDThreadEventHandler(TDThread Sender, object Object);

        /// <summary>After OnThreadWork, when ThreadObject is not null; on the creating (UI) thread.</summary>
        public event TDThreadEventHandler ResultEvent;
        /// <summary>Raised by Update; on the creating (UI) thread.</summary>
        public event TDThreadEventHandler UpdateEvent;

        /// <summary>Receives the objects given to Send, on the worker thread, inside its Application.DoEvents().</summary>
        protected Action<object> MyMessageHandle;

        /// <summary>Input of the job; what is left in it after OnThreadWork is the result.</summary>
        protected object ThreadObject { get; set; }

        /// <summary>One job: its object, whether it is still wanted, and the messages sent to it.</summary>
        private sealed class TDThreadRun
        {
            public object Object;
            public volatile bool Wanted = true;
            public readonly Queue<object> Messages = new Queue<object>();
        }

        private readonly object MyLock = new object();
        private readonly List<TDThreadRun> MyQueue = new List<TDThreadRun>();
        private volatile TDThreadRun MyCurrent;
        private bool MyClose;
        private readonly Thread MyThread;
        /// <summary>
        /// A control of the creating thread carries the events there (Mono's
        /// WindowsFormsSynchronizationContext posts to the first thread that used it).
        /// </summary>
        private readonly Control MyOwner = new Control();
        private volatile Control MyMessageControl;

        protected TDThread()
        {
            IntPtr OwnerHandle = MyOwner.Handle;
            MyThread = new Thread(ThreadLoop);
            MyThread.IsBackground = true;
            MyThread.Start();
        }

        /// <summary>
        /// On the worker: whether the current job is still wanted. On other threads: whether a
        /// wanted job is running or waiting.
        /// </summary>
        public bool StateRun
        {
            get
            {
                if (Thread.CurrentThread == MyThread)
                {
                    TDThreadRun Current = MyCurrent;
                    return Current != null && Current.Wanted;
                }
                lock (MyLock)
                {
                    if (MyCurrent != null && MyCurrent.Wanted) return true;
                    foreach (TDThreadRun Run in MyQueue) if (Run.Wanted) return true;
                    return false;
                }
            }
        }

        /// <summary>Queues a job; it starts once the jobs before it have returned.</summary>
        public void Run(object Object)
        {
            lock (MyLock)
            {
                if (MyClose) return;
                MyQueue.Add(new TDThreadRun { Object = Object });
                Monitor.PulseAll(MyLock);
            }
        }

        /// <summary>Asks the current and the waiting jobs to stop; their results and updates are dropped.</summary>
        public void Stop()
        {
            lock (MyLock)
            {
                if (MyCurrent != null) MyCurrent.Wanted = false;
                foreach (TDThreadRun Run in MyQueue) Run.Wanted = false;
            }
        }

        /// <summary>Stops and waits until the worker is idle.</summary>
        public void StopWait()
        {
            lock (MyLock)
            {
                Stop();
                while ((MyCurrent != null || MyQueue.Count > 0) && MyThread.IsAlive) Monitor.Wait(MyLock, 100);
            }
        }

        /// <summary>Stops and ends the worker for good; OnThreadClose runs once, on the worker.</summary>
        public void Close()
        {
            lock (MyLock)
            {
                Stop();
                MyClose = true;
                Monitor.PulseAll(MyLock);
            }
        }

        /// <summary>Sends a message to the newest job (dropped when there is none).</summary>
        public void Send(object Message)
        {
            TDThreadRun Run;
            lock (MyLock)
            {
                Run = (MyQueue.Count > 0) ? MyQueue[MyQueue.Count - 1] : MyCurrent;
                if (Run == null || !Run.Wanted) return;
                lock (Run.Messages) Run.Messages.Enqueue(Message);
            }
            PostMessages();
        }

        private void PostMessages()
        {
            Control MessageControl = MyMessageControl;
            if (MessageControl == null) return;
            try
            {
                MessageControl.BeginInvoke(new MethodInvoker(DeliverMessages));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>On the worker (inside DoEvents): hands the current job's messages to MyMessageHandle.</summary>
        private void DeliverMessages()
        {
            TDThreadRun Run = MyCurrent;
            while (Run != null)
            {
                object Message;
                lock (Run.Messages)
                {
                    if (Run.Messages.Count == 0) return;
                    Message = Run.Messages.Dequeue();
                }
                if (MyMessageHandle != null) MyMessageHandle(Message);
            }
        }

        /// <summary>Raises UpdateEvent on the UI thread (asynchronously) unless the job was stopped meanwhile.</summary>
        protected void Update(object Object)
        {
            Post(MyCurrent, false, Object);
        }

        private void Post(TDThreadRun Run, bool Result, object Object)
        {
            if (Run == null) return;
            try
            {
                MyOwner.BeginInvoke(new MethodInvoker(delegate
                {
                    if (!Run.Wanted) return;
                    TDThreadEventHandler Handler = Result ? ResultEvent : UpdateEvent;
                    if (Handler != null) Handler(this, Object);
                }));
            }
            catch (Exception)
            {
            }
        }

        private void ThreadLoop()
        {
            MyMessageControl = new Control();
            IntPtr Handle = MyMessageControl.Handle;
            while (true)
            {
                TDThreadRun Run;
                lock (MyLock)
                {
                    MyCurrent = null;
                    Monitor.PulseAll(MyLock);
                    while (MyQueue.Count == 0 && !MyClose) Monitor.Wait(MyLock);
                    if (MyClose) break;
                    Run = MyQueue[0];
                    MyQueue.RemoveAt(0);
                    if (!Run.Wanted) continue;
                    MyCurrent = Run;
                }
                lock (Run.Messages) if (Run.Messages.Count > 0) PostMessages();
                ThreadObject = Run.Object;
                try
                {
                    OnThreadWork();
                }
                catch (Exception Error)
                {
                    // The job still ends in a result, so a caller waiting for it never stalls.
                    Console.Error.WriteLine(GetType().Name + ": " + Error);
                    if (ThreadObject == null) ThreadObject = Run.Object;
                }
                object Result = ThreadObject;
                ThreadObject = null;
                if (Result != null) Post(Run, true, Result);
            }
            try
            {
                OnThreadClose();
            }
            catch (Exception Error)
            {
                Console.Error.WriteLine(GetType().Name + ": " + Error);
            }
            MyMessageControl.Dispose();
            MyMessageControl = null;
            lock (MyLock)
            {
                MyQueue.Clear();
                MyCurrent = null;
                Monitor.PulseAll(MyLock);
            }
        }

        protected virtual void OnThreadWork()
        {
        }

        protected virtual void OnThreadClose()
        {
        }
    }
}
