/*
 * Data objects for a protected media player: update objects carry an image, a playback position
 * and audio text lines, message objects each carry one command, and a start object describes the
 * file to open. Each command constructor sets Type to the command it builds. A receiver should
 * read Type first and then only the fields that command fills, since the rest keep their defaults.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using TDDraw;
using IOSystem;
using TDDrawUser;
using TDMedia;

namespace TDFileProtected
{
    /// <summary>
    /// The constructor sets only UpdateType, so the image, positions and text array stay null or
    /// zero unless the sender fills them.
    /// </summary>
    public class TDProtectedPlayerUpdate
    {
        public Boolean UseAlpha { get; set; }
        public Boolean OrginalSize { get; set; }
        public TDProtectedPlayerUpdateType UpdateType { get; set; }
        public TDDraw.TDDrawImage Image { get; set; }
        public Int64 Position { get; set; }
        public Point ImagePosition { get; set; }
        public string[] AudioTextArray { get; set; }

        public TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType Type)
        {
            UpdateType = Type;
        }
    }

    /// <summary>
    /// The parameterless constructor leaves Type at its default, so its caller must set Type and
    /// the matching fields itself.
    /// </summary>
    public class TDProtectedPlayerMessage
    {
        public Boolean Repeat { get; set; }
        public Boolean Zoom { get; set; }
        public Boolean OrginalSize { get; set; }
        public TDPlayerState State { get; set; }
        public TDProtectedPlayerMessageType Type { get; set; }
        public TDImageGroupAction PositionType { get; set; }
        public Int64 PositionTime { get; set; }
        public Point Position { get; set; }
        public Size Size { get; set; }
        public Double Volume { get; set; }

        public TDProtectedPlayerMessage()
        {
        }
        public TDProtectedPlayerMessage(Boolean Repeat)
        {
            Type = TDProtectedPlayerMessageType.Repeat;
            this.Repeat = Repeat;
        }
        public TDProtectedPlayerMessage(TDPlayerState State)
        {
            Type = TDProtectedPlayerMessageType.State;
            this.State = State;
        }
        public TDProtectedPlayerMessage(Double Volume)
        {
            Type = TDProtectedPlayerMessageType.Volume;
            this.Volume = Volume;
        }
        public TDProtectedPlayerMessage(Size Size)
        {
            Type = TDProtectedPlayerMessageType.Size;
            this.Size=Size;
        }
        /// <summary>
        /// Zoom and Position messages share the Position field and are told apart only by Type.
        /// </summary>
        public TDProtectedPlayerMessage(Boolean Zoom, Point Position)
        {
            Type = TDProtectedPlayerMessageType.Zoom;
            this.Zoom = Zoom;
            this.Position = Position;
        }
        public TDProtectedPlayerMessage(TDProtectedPlayerMessageType Type,Boolean OrginalSize)
        {
            this.Type = TDProtectedPlayerMessageType.OrginalSize;
            this.OrginalSize = OrginalSize;
        }
        /// <summary>
        /// Time and Position messages share PositionType: a Time message fills PositionTime, a
        /// Position message fills the Point.
        /// </summary>
        public TDProtectedPlayerMessage(TDImageGroupAction PositionType, Int64 PositionTime)
        {
            Type = TDProtectedPlayerMessageType.Time;
            this.PositionType = PositionType;
            this.PositionTime = PositionTime;
        }
        public TDProtectedPlayerMessage(TDImageGroupAction PositionType, Point Position)
        {
            Type = TDProtectedPlayerMessageType.Position;
            this.PositionType = PositionType;
            this.Position = Position;
        }
    }

    /// <summary>
    /// Holds what is needed to open one entry: the memory object, offset and size taken from a file
    /// row, plus its type, its path, whether to play and the requested image size.
    /// </summary>
    public class TDProtectedPlayerStart
    {
        public Boolean Play { get;set;}
        public TDFileType FileType { get; set; }
        public string FilePath { get; set; }
        public Size ImageSize { get; set; }

        public IOFileMemory Memory { get; set; }
        public UInt64 MemorySize { get; set; }
        public UInt64 MemoryOffset { get; set; }

        /// <summary>
        /// Copies values out of RowItem rather than keeping the row, and a null RowItem throws
        /// here.
        /// </summary>
        public TDProtectedPlayerStart(Boolean Play, TDProtectedFileRow RowItem,Size ImageSize)
        {
            this.Play = Play;
            Memory = RowItem.Memory;
            MemoryOffset = RowItem.MemoryOffset;
            MemorySize = (UInt64)RowItem.Size;

            FileType = RowItem.Type;
            FilePath = RowItem.Path;

            this.ImageSize = ImageSize;
        }
    }
}
