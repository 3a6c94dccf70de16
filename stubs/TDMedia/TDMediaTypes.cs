// Stand-in for the maker's TDMedia library (not available): the enums and small types that the
// callers in src/ name, written from those callers.
using System;

namespace TDMedia
{
    /// <summary>
    /// The type of a file row. The file view, the thumbnail thread and the player each name the
    /// values in their own words; names on one line are one value.
    /// </summary>
    public enum TDFileType
    {
        Unknown = 0, None = 0,
        Folder = 1, CarcassProtected = 1, PictureAnimation = 1,
        IconFormat = 2, Icon32 = 2, PNG = 2,
        Icon = 3,
        Cursor = 4, SymbolBinary = 4,
        Resource = 5, Carcass = 5, SymbolText = 5,
        ResourceGroup = 6, CarcassIcon = 6, Macromedia = 6,
        Image = 7, Bitmap = 7, Picture = 7,
        File = 8, Audio16 = 8, Thumbnail = 8,
        Animate = 9,
        AnimateGroup = 10, Animate16 = 10,
        Audio = 11, MPEGAudio = 11,
        Video = 12, MPEGVideo = 12,
        Encode = 13, Video16 = 13, AVI = 13,
        Document = 14
    }

    /// <summary>What the first bytes of a file say it is. The player and the thumbnail thread use two name sets.</summary>
    public enum TDHeaderType
    {
        Unknown = 0,
        RIFF = 1, Avi = 1,
        MPEG_TS = 2, Mpeg = 2,
        Matroska = 3,
        Wmv = 4,
        Macromedia = 5,
        Swf = 6,
        SymbolText = 7,
        SymbolBinary = 8, Cur = 8,
        Icon = 9, Ico = 9,
        Document = 10, Pdf = 10,
        Archive = 11,
        Media = 12,
        APNG = 13,
        Gif = 14,
        Bmp = 15,
        Png = 16,
        Doc = 17,
        Xls = 18,
        Ppt = 19,
        Svg = 20
    }

    /// <summary>State of a player. Close stops it, like Stop.</summary>
    public enum TDPlayerState
    {
        Stop = 0, Close = 0,
        Play = 1,
        Pause = 2
    }

    /// <summary>Result of a player's MakeFrame.</summary>
    public enum TDFrameState
    {
        Idle = 0,
        Success = 1,
        Ended = 2,
        AudioOnly = 3,
        Error = 4,
        Run = 5
    }
}
