using System;
using System.Windows.Forms;
using System.Drawing;

namespace TDFileProtected
{
    /// <summary>
    /// Вид возможного обновления
    /// </summary>
    public enum TDProtectedSaveUpdateType : int
    {
        /// <summary>
        /// The numbers are explicit, so reordering or inserting members does not change existing
        /// values.
        /// </summary>
        Install = 0,
        Format = 1,
        Refresh = 2
    }
    /// <summary>
    /// Вид воспроизведения
    /// </summary>
    public enum TDProtectedSaveDefault : int
    {
        Documents = 0, 
        Music = 1,
        Pictures = 2,
        File = 3
    }

    /// <summary>
    /// Состояние проигрывателя
    /// </summary>
    public enum TDProtectedPlayerUpdateType : int
    {
        /// <summary>
        /// Frame, audio, video and picture states share one numbering. New states should take
        /// unused numbers rather than shift these.
        /// </summary>
        FrameBegin = 0,
        FrameRun = 1,
        FrameEnded = 2,
        AudioBegin = 3,
        AudioImage = 4,
        VideoBegin = 5,
        VideoRun = 6,
        VideoError = 7,
        VideoAudioEnded = 8,
        VideoAudioRun = 9,
        PictureAudioBegin = 10,
        PictureBegin = 11,
        PictureRun = 12
    }
    /// <summary>
    /// Сообщения состояний проигрывателя
    /// </summary>
    public enum TDProtectedPlayerMessageType : int
    {
        /// <summary>
        /// Each member names what a player message reports.
        /// </summary>
        State = 0,
        Volume = 1,
        Time = 2,
        Size = 3,
        Repeat = 4,
        Zoom = 5,
        Position = 6,
        OrginalSize = 7
    }

    /// <summary>
    /// Распределение файла по расширению
    /// </summary>
    [Flags]
    public enum TDProtectedFileGroupFlags : ushort
    {
        /// <summary>
        /// Nothing is zero, so a flag test against it always succeeds; check for it by equality
        /// instead.
        /// </summary>
        Nothing = 0,
        /// <summary>
        /// Each group is a separate bit, so one extension can belong to several groups, such as
        /// Image | Animate.
        /// </summary>
        Image = 1,
        Symbol = 2,
        Animate = 4,
        Audio = 8,
        Video = 16,
        Execute = 32,
        Library = 64,
        Various = 128,
        Document = 256,
        /// <summary>
        /// All sets every one of the 16 bits of the ushort, not just the named groups, so it also
        /// matches any bit added later.
        /// </summary>
        All = 65535
    }

    /// <summary>
    /// Выполнение действия в менеджере
    /// </summary>
    public enum TDExchangeSystemAction : int
    {
        /// <summary>
        /// Загрузить файл в менеджер
        /// </summary>
        Insert = 0,
        /// <summary>
        /// Переименовать файл в менеджере
        /// </summary>
        Move = 1,
        /// <summary>
        /// Сохранить файл
        /// </summary>
        Save = 2,
        /// <summary>
        /// Открыть файл
        /// </summary>
        Load = 3,
        /// <summary>
        /// Удалить файл или папку
        /// </summary>
        Shredder = 4
    }
    /// <summary>
    /// Результат действия в менеджере
    /// </summary>
    public enum TDExchangeSystemResult : int
    {
        /// <summary>
        /// Nothing is zero and so is also the default value of this enum.
        /// </summary>
        Nothing = 0,
        ExitsAsFile = 1,
        ExitsAsFolder = 2
    }

    /// <summary>
    /// Интерфейс класса элемента сейфа
    /// </summary>
    public interface ITDProtectedItem
    {
        /// <summary>
        /// Значение указывает, что это файл
        /// </summary>
        Boolean IsFile { get; }
        /// <summary>
        /// Значение указывает, что это Папка
        /// </summary>
        Boolean IsMemory { get; }
        /// <summary>
        /// Значение показывает новый элемент
        /// Новый элемент сохраняется при сохранении сейфа
        /// </summary>
        Boolean IsNew { get; set; }
        /// <summary>
        /// Значение указывает имя элемента
        /// </summary>
        String Name { get; set; }
        /// <summary>
        /// Значение указывает размер элемена
        /// </summary>
        Int64 Size { get; set; }
        /// <summary>
        /// Значение указывает размер элемена после сохранения
        /// </summary>
        Int64 SaveSize {  get; }
    }
}
