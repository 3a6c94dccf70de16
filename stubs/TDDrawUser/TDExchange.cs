// Stand-in for the exchange types of the maker's TDDrawUser library (not available), written from
// their callers in src/: the handler interface, the item list entry and the progress messages
// that TDExchangeWindow drives.
using System;
using System.Collections.Generic;
using IOSystem;

namespace TDDrawUser
{
    /// <summary>The program side of an exchange: told once when a run ends.</summary>
    public interface ITDExchange
    {
        void FileExchangeResult(bool Cancel, List<TDExchangeItem> ItemList);
        void FileExchangeUpdate(TDExchangeItem Item);
    }

    /// <summary>One job of an exchange, driven by Begin, then Next and Working until done.</summary>
    public interface ITDExchangeSystem
    {
        TDExchangeUpdate Message { get; set; }
        bool CanChanged(string Path);
        bool Begin(bool CombineDirectory, bool OverrideFile, bool MaxFreeSize, TDExchangeItem Item);
        bool Next();
        bool Working();
    }

    /// <summary>
    /// One row of an exchange list. The three leading flags, by use: Cancel is set for file-like
    /// items (a clash offers Override), Pause when Source is the path a retry may change, and
    /// ConfirmPause when an error stops to ask.
    /// </summary>
    public class TDExchangeItem
    {
        public bool Cancel { get; set; }
        public bool Pause { get; set; }
        public bool ConfirmPause { get; set; }
        public IOSystemAction Action { get; set; }
        public IOSystemErrorType Error { get; set; }
        public string Name { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public string Message { get; set; }
        public ITDExchangeSystem Tag { get; set; }

        public TDExchangeItem(bool Cancel, bool Pause, bool ConfirmPause, IOSystemAction Action, string Name, string Source, string Destination, ITDExchangeSystem Tag)
        {
            this.Cancel = Cancel;
            this.Pause = Pause;
            this.ConfirmPause = ConfirmPause;
            this.Action = Action;
            this.Name = Name;
            this.Source = Source;
            this.Destination = Destination;
            this.Tag = Tag;
        }

        public TDExchangeItem(bool Cancel, bool Pause, IOSystemAction Action, string Name, string Path, ITDExchangeSystem Tag)
            : this(Cancel, Pause, false, Action, Name, Path, null, Tag)
        {
        }

        public TDExchangeItem(bool Cancel, bool Pause, bool ConfirmPause, IOSystemError Error, string Message, ITDExchangeSystem Tag)
            : this(Cancel, Pause, ConfirmPause, Error.Action, Error.Name, Error.Source, Error.Destination, Tag)
        {
            this.Error = Error.ErrorType;
            this.Message = Message;
        }

        /// <summary>Source carries the display name, Destination the source path and Origin the destination path.</summary>
        public TDExchangeItem(bool Cancel, bool Pause, bool ConfirmPause, IOSystemAction Action, IOSystemErrorType Error, string Source, string Destination, string Origin, string Message, ITDExchangeSystem Tag)
            : this(Cancel, Pause, ConfirmPause, Action, Source, Destination, Origin, Tag)
        {
            this.Error = Error;
            this.Message = Message;
        }
    }

    /// <summary>Base of the progress messages a handler leaves in its Message.</summary>
    public abstract class TDExchangeUpdate
    {
    }

    /// <summary>Progress bar: IsMax sets the maximum, else the current value.</summary>
    public class TDExchangeUpdateSize : TDExchangeUpdate
    {
        public bool IsMax { get; private set; }
        public long Size { get; private set; }
        public TDExchangeUpdateSize(bool IsMax, long Size) { this.IsMax = IsMax; this.Size = Size; }
    }

    /// <summary>A new error or conflict item, with its own handler as Tag.</summary>
    public class TDExchangeUpdateItem : TDExchangeUpdate
    {
        public TDExchangeItem Item { get; private set; }
        public TDExchangeUpdateItem(TDExchangeItem Item) { this.Item = Item; }
    }

    /// <summary>Status line: action and path.</summary>
    public class TDExchangeUpdateInfo : TDExchangeUpdate
    {
        public bool Whole { get; private set; }
        public IOSystemAction Action { get; private set; }
        public string Path { get; private set; }
        public TDExchangeUpdateInfo(IOSystemAction Action, string Path) : this(false, Action, Path) { }
        public TDExchangeUpdateInfo(bool Whole, IOSystemAction Action, string Path) { this.Whole = Whole; this.Action = Action; this.Path = Path; }
    }

    /// <summary>Status line and the current progress value.</summary>
    public class TDExchangeUpdateInfoSize : TDExchangeUpdateInfo
    {
        public long Size { get; private set; }
        public TDExchangeUpdateInfoSize(IOSystemAction Action, string Path, long Size) : this(false, Action, Path, Size) { }
        public TDExchangeUpdateInfoSize(bool Whole, IOSystemAction Action, string Path, long Size) : base(Whole, Action, Path) { this.Size = Size; }
    }

    /// <summary>Status line and the progress maximum.</summary>
    public class TDExchangeUpdateInfoMaxSize : TDExchangeUpdateInfo
    {
        public long MaxSize { get; private set; }
        public TDExchangeUpdateInfoMaxSize(IOSystemAction Action, string Path, long MaxSize) : this(false, Action, Path, MaxSize) { }
        public TDExchangeUpdateInfoMaxSize(bool Whole, IOSystemAction Action, string Path, long MaxSize) : base(Whole, Action, Path) { this.MaxSize = MaxSize; }
    }

    /// <summary>Progress given as a text such as "37%".</summary>
    public class TDExchangeUpdateTextSize : TDExchangeUpdate
    {
        public bool Whole { get; private set; }
        public string Text { get; private set; }
        public TDExchangeUpdateTextSize(bool Whole, string Text) { this.Whole = Whole; this.Text = Text; }
    }

    /// <summary>Starts a stage whose progress is shown as text between MinText and MaxText.</summary>
    public class TDExchangeUpdateInfoTextMaxSize : TDExchangeUpdateInfo
    {
        public string MinText { get; private set; }
        public string MaxText { get; private set; }
        public TDExchangeUpdateInfoTextMaxSize(bool Whole, IOSystemAction Action, string Info, string MinText, string MaxText) : base(Whole, Action, Info) { this.MinText = MinText; this.MaxText = MaxText; }
    }
}
