// Stand-in for the maker's TDDrawUser library (not available): the enums and small types that the
// callers in src/ name, written from those callers.
using System;

namespace TDDrawUser
{
    public enum TDControlStyle { None = 0, Normal = 1, Text = 2, Dark = 3, Pressed = 4 }

    public enum TDButtonColor { White = 0, Scroll = 1 }

    public enum TDHorizontalAlignment { None = 0, Left = 1, Middle = 2, Right = 3 }

    public enum TDVerticalAlignment { None = 0, Top = 1, Center = 2, Bottom = 3 }

    public enum TDTextAlignment { Left = 0, CenterWithoutSpace = 1 }

    /// <summary>The fields of a window frame that raise ClickEvent.</summary>
    public enum TDWindowFieldType { None = 0, ClientIcon = 1, Help = 2, HStatus2 = 3, HStatus5 = 4 }

    [Flags]
    public enum TDFileThumbnailAction
    {
        None = 0,
        SelectOpen = 1,
        DirectoryMode = 2,
        MultiSelect = 4,
        SelectFolderTemp = 8,
        OpenFolderSelected = 16
    }

    public enum TDImageGroupAction { Begin = 0, Run = 1, End = 2 }

    /// <summary>How a group shows its rows; stored as a byte 0..2.</summary>
    public enum TDImageGroupType { Column = 0, List = 1, Thumbnail = 2 }

    public enum TDImageGroupToolAction { Button = 0, ScrollBar = 1, Opend = 2, Closed = 3, Pressed = 4 }

    public enum TDImageGroupToolType { Button = 0, ScrollBar = 1 }

    public enum TDImageGroupPlayerMode { Picture = 0, PictureAlpha = 1, PictureAudio = 2, Audio = 3, Video = 4 }

    public enum TDImageGroupPlayerState { None = 0, Stopped = 1, Paused = 2, Playing = 3 }

    /// <summary>The player buttons that raise PlayerButtonEvent.</summary>
    public enum TDImageGroupHoverType
    {
        None = 0,
        PlayerSkipBackward,
        PlayerPrevious,
        PlayerStateClose,
        PlayerStatePause,
        PlayerResize,
        PlayerNext,
        PlayerSkipForward,
        PlayerMute,
        PlayerVolumeValue,
        PlayerRepeat
    }

    /// <summary>Setup of an in-place text editor.</summary>
    public class TDValueArgs
    {
        public bool AllowEmpty { get; private set; }
        public string Text { get; private set; }
        public int MaxLength { get; private set; }
        public string ForbiddenChars { get; private set; }

        public void SetText(bool AllowEmpty, string Text, int MaxLength, string ForbiddenChars)
        {
            this.AllowEmpty = AllowEmpty;
            this.Text = Text;
            this.MaxLength = MaxLength;
            this.ForbiddenChars = ForbiddenChars;
        }
    }
}
