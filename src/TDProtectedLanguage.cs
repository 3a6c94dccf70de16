using System;
using System.Linq;
using System.Globalization;

namespace TDFileProtected
{
    /// <summary>
    /// Enthält den Text und deren Einstellungen zur Sprache.
    /// </summary>
    public class TDProtectedLanguage
    {
        //  Beschreibung
        //
        //  Ausgabe der Texte, die für deutsche (de) Systeme geeignet sind. Ist der Text für das aktuelle System
        //  nicht vorgesehen, werden die Texte für amerikanische (en) System ausgegeben.

        /// <summary>
        /// Text für Protected.cs zur Anzeige des Namen des Fensters.
        /// </summary>
        public const int ProtectedWindowTitel = 0;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolOpenTip = 1;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolSaveTip = 2;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolSettingTip = 3;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolFolderOpenTip = 4;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolFolderCopyTip = 5;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolFolderInsertTip = 6;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolFolderNewTip = 7;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolFolderPanelTip = 8;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolFolderRemoveTip = 9;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolFileOpenTip = 10;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolFileCopyTip = 11;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolFileInsertTip = 12;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolFileSelectTip = 13;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolFileShowPlayTip = 14;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolFilePanelTip = 15;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolFileRemoveTip = 16;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolTextFolder = 17;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowToolTextFile = 18;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowExchangeFileSytem = 19;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowExchangeProtectedFile = 20;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowMessageErrorFileOpen = 21;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowMessageErrorFileHeader = 22;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowMessageQuestionFileKey = 23;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowMessageQuestionFileMemory = 24;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowMessageErrorFileSave = 25;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowMessageErrorPassword = 26;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowMessageErrorFileLoad = 27;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowMessageErrorVersion = 28;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowMessageErrorExecuteOpen = 29;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowMessageErrorExecuteSave = 30;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowMessageQuestionExecuteSave = 31;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowMessageQuestionTempShredder = 32;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowSaveFormatDescription = 33;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowSaveBackupText = 34;
        /// <summary>
        /// Text für Protected.cs zur Anzeige der Hilfsinformationen.
        /// </summary>
        public const int ProtectedWindowSaveDefaultFileName = 35;

        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlDataTipName = 0;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlNewFolderName = 1;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelFolderSelectCount = 2;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelFileSelectCount = 3;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelFolderNewCount = 4;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelFileNewCount = 5;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelFolderCount = 6;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelFileCount = 7;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelUseMem = 8;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelFreeMem = 9;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelCacheMem = 10;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelSysMem = 11;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelArchivMem = 12;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelTipMemory = 13;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelTipUseMem = 14;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelTipFreeMem = 15;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelTipCacheMem = 16;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelTipSysMem = 17;
        /// <summary>
        /// Text für den Ordner.
        /// </summary>
        public const int FolderControlPanelTipArchivMem = 18;

        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlColumnName = 0;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlColumnSize = 1;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlToolTipHidePlayerButton = 2;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlToolTipHideExecuteButton = 3;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlToolTipHideTitleText = 4;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlToolTipShowPlayerButton = 5;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlToolTipShowExecuteButton = 6;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlToolTipShowTitleText = 7;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlToolTipImageSize = 8;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlToolTipImageCount = 9;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlToolTipVideoHigh = 10;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlToolTipVideoLow = 11;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlToolTipImageHigh = 12;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlToolTipImageLow = 13;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlGroupImage = 14;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlGroupSymbol = 15;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlGroupAnimate = 16;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlGroupAudio = 17;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlGroupVideo = 18;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlGroupExecute = 19;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlGroupLibrary = 20;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlGroupVarious = 21;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlGroupDocument = 22;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelSelectCount = 23;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelNewCount = 24;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelCount = 25;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelUseMem = 26;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelFreeMem = 27;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelCacheMem = 28;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelSysMem = 29;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelImageMem = 30;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelTipSelectCount = 31;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelTipNewCount = 32;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelTipCount = 33;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelTipSelectSize = 34;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelTipNewSize = 35;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelTipSize = 36;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelTipMemory = 37;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelTipUseMem = 38;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelTipFreeMem = 39;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelTipCacheMem = 40;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelTipSysMem = 41;
        /// <summary>
        /// Text für die Datei.
        /// </summary>
        public const int FileControlPanelTipImageMem = 42;

        /// <summary>
        /// Text für den Abspieler.
        /// </summary>
        public const int PlayerThreadAudioTitel = 0;
        /// <summary>
        /// Text für den Abspieler.
        /// </summary>
        public const int PlayerThreadAudioArtist = 1;
        /// <summary>
        /// Text für den Abspieler.
        /// </summary>
        public const int PlayerThreadAudioAlbum = 2;
        /// <summary>
        /// Text für den Abspieler.
        /// </summary>
        public const int PlayerThreadAudioBand = 3;
        /// <summary>
        /// Text für den Abspieler.
        /// </summary>
        public const int PlayerThreadAudioGenre = 4;
        /// <summary>
        /// Text für den Abspieler.
        /// </summary>
        public const int PlayerThreadAudioYear = 5;
        /// <summary>
        /// Text für den Abspieler.
        /// </summary>
        public const int PlayerThreadAudioTrack = 6;
        /// <summary>
        /// Text für den Abspieler.
        /// </summary>
        public const int PlayerThreadAudioCopyright = 7;

        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowGroupTip = 0;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowGroupFilePath = 1;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowGroupFileName = 2;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowGroupProtected = 3;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowGroupFileSize = 4;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowGroupBackup = 5;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowButtonFolderTip = 6;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowButtonFileTip = 7;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowButtonPasswordTip = 8;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowButtonRefreshTip = 9;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowButtonSave = 10;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowButtonCancel = 11;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowColumnName = 12;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowColumnDescription = 13;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowCheckedPassword = 14;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowCheckedFileKey = 15;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowCheckedFileKeyTip = 16;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowCheckedSplit = 17;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowCheckedSplitTip = 18;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowCheckedBackup = 19;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowCheckedBackupTip = 20;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowLabelSizeUnknown = 21;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowLabelSizeTip = 22;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowLabelBackup = 23;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowLabelBackupTip = 24;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowNewDocument = 25;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowNewMusic = 26;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowNewPictures = 27;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowNewFile = 28;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowBackupName = 29;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowBackupError = 30;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowWarningMessagePasswordShort = 31;
        /// <summary>
        /// Text für das Sicherungsfenster.
        /// </summary>
        public const int SaveWindowWarningMessagePasswordLetter = 32;

        /// <summary>
        /// Text für das Einstellungsfenster.
        /// </summary>
        public const int SettingWindowGroupTip = 0;
        /// <summary>
        /// Text für das Einstellungsfenster.
        /// </summary>
        public const int SettingWindowGroupSetting = 1;
        /// <summary>
        /// Text für das Einstellungsfenster.
        /// </summary>
        public const int SettingWindowGroupFolder = 2;
        /// <summary>
        /// Text für das Einstellungsfenster.
        /// </summary>
        public const int SettingWindowCheckedTempActived = 3;
        /// <summary>
        /// Text für das Einstellungsfenster.
        /// </summary>
        public const int SettingWindowCheckedTempDelete = 4;
        /// <summary>
        /// Text für das Einstellungsfenster.
        /// </summary>
        public const int SettingWindowCheckedTempMessage = 5;
        /// <summary>
        /// Text für das Einstellungsfenster.
        /// </summary>
        public const int SettingWindowCheckedMemory = 6;
        /// <summary>
        /// Text für das Einstellungsfenster.
        /// </summary>
        public const int SettingWindowCheckedArchiveLoad = 7;
        /// <summary>
        /// Text für das Einstellungsfenster.
        /// </summary>
        public const int SettingWindowCheckedArchiveSave = 8;
        /// <summary>
        /// Text für das Einstellungsfenster.
        /// </summary>
        public const int SettingWindowCheckedFolderInsert = 9;
        /// <summary>
        /// Text für das Einstellungsfenster.
        /// </summary>
        public const int SettingWindowCheckedFileInsert = 10;
        /// <summary>
        /// Text für das Einstellungsfenster.
        /// </summary>
        public const int SettingWindowButtonTempFolderTip = 11;
        /// <summary>
        /// Text für das Einstellungsfenster.
        /// </summary>
        public const int SettingWindowButtonApply = 12;

        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowSaveSystemError = 0;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowSaveBeginFileNoCreate = 1;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowSaveBeginFileNoCreateFull = 2;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowSaveNextHeader = 3;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowSaveNextCodeValue = 4;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowSaveNextCodeMemory = 5;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowSaveNextPageMemory = 6;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowSaveWorkFileNoOpen = 7;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowSaveWorkFileNoWriteFull = 8;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowSaveWorkFileNoRead = 9;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadBeginFileNoExists = 10;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadBeginFileNoRead = 11;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadBeginFileNoOpen = 12;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadBeginWrongPass = 13;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadBeginUnknown = 14;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadNextCodeValue = 15;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadNextCodeMemory = 16;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadNextPageMemory = 17;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadWorkWrongPass = 18;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadWorkNoArchiv = 19;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadWorkNoOpenFiles = 20;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadFileSystem = 21;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadWorkItemError = 22;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadWorkFolderError = 23;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadWorkFileError = 24;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadWorkFileNoRead = 25;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowLoadWrongVersion = 26;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowInsertFolderCombine = 27;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowInsertFileNoExists = 28;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowInsertFileOverride = 29;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowInsertFolderExistsAsFile = 30;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowInsertFileExistsAsFolder = 31;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowInsertFolderNoExists = 32;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowCopyFolderOutOfMemory = 33;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowCopyFileOutOfMemory = 34;
        /// <summary>
        /// Text für den Datenaustausch.
        /// </summary>
        public const int ExchangeWindowCopyFileNoComplete = 35;

        /// <summary>
        /// Holds the two-letter code that picks the language. Only "de" selects German; any other
        /// value, including null or an empty string, falls through to the English texts in every
        /// Set method.
        /// </summary>
        private static string MyTwoLetterISOLanguageName;
        /// <summary>
        /// The seven group arrays are indexed by the int constants above. Each group numbers its
        /// constants from zero, so an index is only meaningful with its own group's array:
        /// FolderControlDataTipName and FileControlColumnName are both 0.
        /// </summary>
        private static string[] MyFolderControlText;
        private static string[] MyFileControlText;
        private static string[] MyPlayerThreadText;
        private static string[] MyProtectedWindowText;
        private static string[] MyExchangeWindowText;
        private static string[] MySaveWindowText;
        private static string[] MySettingWindowText;

        /// <summary>
        /// Die Sprache des Textes muss mit zwei Buchstaben angegeben werden.
        /// </summary>
        /// <remarks>Der Text wird im Quellcode verfasst. Es ist keine externe Sprachdatei verfügbar.</remarks>
        public static string TwoLetterISOLanguageName
        {
            get { return MyTwoLetterISOLanguageName; }
            set
            {
                // Each group array is dropped here so that the next read of any group property
                // rebuilds it in the new language. Without this, texts already built would keep
                // the old language until the program restarts.
                MyTwoLetterISOLanguageName = value;
                // The arrays are only rebuilt on the next property read. Callers that kept a
                // reference to an earlier array keep the old language and must read the property
                // again after a change.
                MyFolderControlText = null;
                MyFileControlText = null;
                MyPlayerThreadText = null;
                MyProtectedWindowText = null;
                MyExchangeWindowText = null;
                MySaveWindowText = null;
                MySettingWindowText = null;
            }
        }

        /// <summary>
        /// Die Texte für das Ordner Steuerelement.
        /// </summary>
        public static string[] FolderControlText
        {
            get
            {
                // Builds the array on first read and after every language change. The getter
                // returns the cached array itself, so every caller shares one instance and an
                // element written by one caller is seen by all.
                if (MyFolderControlText == null) SetFolderControlText();
                return MyFolderControlText;
            }
        }

        /// <summary>
        /// Die Texte für das Datei Steuerelement.
        /// </summary>
        public static string[] FileControlText
        {
            get
            {
                if (MyFileControlText == null) SetFileControlText();
                return MyFileControlText;
            }
        }

        /// <summary>
        /// Die Texte für den Abspieler.
        /// </summary>
        public static string[] PlayerThreadText
        {
            get
            {
                if (MyPlayerThreadText == null) SetPlayerThreadText();
                return MyPlayerThreadText;
            }
        }

        /// <summary>
        /// Die Texte für das Hauptfenster.
        /// </summary>
        public static string[] ProtectedWindowText
        {
            get
            {
                // Builds the main window texts on demand, in the same way as the other group
                // properties.
                if (MyProtectedWindowText == null) SetProtectedWindowText();
                return MyProtectedWindowText;
            }
        }

        /// <summary>
        /// Die Texte für den Datenaustausch.
        /// </summary>
        public static string[] ExchangeWindowText
        {
            get
            {
                // Builds the load, save and insert messages on demand. Like the other getters, it
                // returns the shared cached array.
                if (MyExchangeWindowText == null) SetExchangeWindowText();
                return MyExchangeWindowText;
            }
        }

        /// <summary>
        /// Die Texte für das Sicherungsfenster.
        /// </summary>
        public static string[] SaveWindowText
        {
            get
            {
                if (MySaveWindowText == null) SetSaveWindowText();
                return MySaveWindowText;
            }
        }

        /// <summary>
        /// Die Texte für das Einstellungsfenster.
        /// </summary>
        public static string[] SettingWindowText
        {
            get
            {
                if (MySettingWindowText == null) SetSettingWindowText();
                return MySettingWindowText;
            }
        }

        /// <summary>
        /// Initialisiert die Eigenschaft Sprache mit der aktuellen Sprache.
        /// </summary>
        static TDProtectedLanguage()
        {
            // Runs once, on the first use of the class, so later changes to the thread culture are
            // not picked up automatically. Setting TwoLetterISOLanguageName is the only way to
            // switch the language afterwards.
            MyTwoLetterISOLanguageName = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        }

        private static void SetFolderControlText()
        {
            // This method is only called while the field is null, so a new array is always
            // allocated here. The reuse branch would only matter if the method were called with an
            // array already present.
            string[] Text = MyFolderControlText;
            if (Text == null)
            {
                // The array has 25 slots, but only indexes 0 to 18 have constants. The slots from
                // 19 to 24 stay null. A new FolderControl constant must stay below 25 and must get
                // a text in both branches; otherwise reading it returns null.
                Text = new string[25];
                MyFolderControlText = Text;
            }

            string Culture = MyTwoLetterISOLanguageName;
            // A switch on a string matches by ordinal comparison, so "DE" or "de-DE" do not match
            // "de" and get the English texts.
            switch (Culture)
            {
                case "de":
                    Text[FolderControlDataTipName] = "Name ändern";
                    Text[FolderControlNewFolderName] = "Neuer Ordner";
                    Text[FolderControlPanelFolderSelectCount] = "Ausgewählte Ordner";
                    Text[FolderControlPanelFileSelectCount] = "Ausgewählte Dateien";
                    Text[FolderControlPanelFolderNewCount] = "Neue Ordner";
                    Text[FolderControlPanelFileNewCount] = "Neue Dateien";
                    Text[FolderControlPanelFolderCount] = "Ordner";
                    Text[FolderControlPanelFileCount] = "Dateien";
                    Text[FolderControlPanelUseMem] = "Belegter Speicher";
                    Text[FolderControlPanelFreeMem] = "Freier Speicher";
                    Text[FolderControlPanelCacheMem] = "Auslagerungsbereich";
                    Text[FolderControlPanelSysMem] = "Systemspeicher";
                    Text[FolderControlPanelArchivMem] = "Archivspeicher";
                    Text[FolderControlPanelTipMemory] = "Arbeitsspeicherdiagramm, die linke Maustaste erneuert die Darstellung.";
                    Text[FolderControlPanelTipUseMem] = "Arbeitsspeicher, der zur Zeit nicht zur Verfügung steht.";
                    Text[FolderControlPanelTipFreeMem] = "Arbeitsspeicher, der zur Zeit genutzt werden kann.";
                    Text[FolderControlPanelTipCacheMem] = "Ausschnitt des Speichers, der auf die Festplatte ausgelagert wird.";
                    Text[FolderControlPanelTipSysMem] = "Gelangt der belegte Arbeitsspeicher in den Systemspeicher, versucht das Betriebssystem nicht benötigen Speicher freizugeben.";
                    // Both parts are constant strings, so the compiler joins them into one
                    // literal. Note the space at the end of the first part, which keeps the two
                    // sentences apart.
                    Text[FolderControlPanelTipArchivMem] = "Arbeitsspeicher, der vom geladen Archiv benötigt wird. " +
                    "(siehe: Einstellung, Dateisystem in den Speicher laden)";

                    break;

                // The default branch is the fallback for every language other than German, so it
                // must set the same indexes as the "de" branch.
                default:
                    Text[FolderControlDataTipName] = "Change name";
                    Text[FolderControlNewFolderName] = "New folder";
                    Text[FolderControlPanelFolderSelectCount] = "Selected folders";
                    Text[FolderControlPanelFileSelectCount] = "Selected files";
                    Text[FolderControlPanelFolderNewCount] = "New folder";
                    Text[FolderControlPanelFileNewCount] = "New files";
                    Text[FolderControlPanelFolderCount] = "Folder";
                    Text[FolderControlPanelFileCount] = "Files";
                    Text[FolderControlPanelUseMem] = "Used memory";
                    Text[FolderControlPanelFreeMem] = "Free memory";
                    Text[FolderControlPanelCacheMem] = "Swap area";
                    Text[FolderControlPanelSysMem] = "System memory";
                    Text[FolderControlPanelArchivMem] = "Archive memory";
                    Text[FolderControlPanelTipMemory] = "Memory diagram, the left mouse button refreshes the display.";
                    Text[FolderControlPanelTipUseMem] = "Memory that is not currently available.";
                    Text[FolderControlPanelTipFreeMem] = "Memory that can be used at this time.";
                    Text[FolderControlPanelTipCacheMem] = "Extract of memory that is swapped out to disk.";
                    Text[FolderControlPanelTipSysMem] = "If used memory reaches the system memory, the operating system tries to free memory.";
                    Text[FolderControlPanelTipArchivMem] = "Memory that is required by the loaded archive " +
                    "(see: Setting, file system in the working memory)";

                    break;
            }
        }

        private static void SetFileControlText()
        {
            string[] Text = MyFileControlText;
            if (Text == null)
            {
                // The array has 45 slots for the FileControl constants 0 to 42. Slots 43 and 44
                // stay null.
                Text = new string[45];
                MyFileControlText = Text;
            }

            string Culture = MyTwoLetterISOLanguageName;
            switch (Culture)
            {
                // Every index from 0 to 42 is assigned in both branches. A constant that is added
                // to only one branch reads as null in the other language.
                case "de":
                    Text[FileControlColumnName] = "Name";
                    Text[FileControlColumnSize] = "Größe";
                    Text[FileControlToolTipHidePlayerButton] = "Taste zum Abspielen der Datei ausblenden";
                    Text[FileControlToolTipHideExecuteButton] = "Taste zum Öffnen der Datei ausblenden";
                    Text[FileControlToolTipHideTitleText] = "Titeltext ausblenden";
                    Text[FileControlToolTipShowPlayerButton] = "Taste zum Abspielen der Datei anzeigen";
                    Text[FileControlToolTipShowExecuteButton] = "Taste zum Öffnen der Datei anzeigen";
                    Text[FileControlToolTipShowTitleText] = "Titeltext anzeigen";
                    Text[FileControlToolTipImageSize] = "Bildgröße ändern";
                    Text[FileControlToolTipImageCount] = "Anzahl der Videobilder ändern";
                    Text[FileControlToolTipVideoHigh] = "Videobilder mit hoher Qualität erstellen";
                    Text[FileControlToolTipVideoLow] = "Videobilder mit geringer Qualität erstellen";
                    Text[FileControlToolTipImageHigh] = "Bilder mit hoher Qualität erstellen";
                    Text[FileControlToolTipImageLow] = "Bilder mit geringer Qualität erstellen";
                    Text[FileControlGroupImage] = "Bilder";
                    Text[FileControlGroupSymbol] = "Symbole";
                    Text[FileControlGroupAnimate] = "Animationen";
                    Text[FileControlGroupAudio] = "Audios";
                    Text[FileControlGroupVideo] = "Videos";
                    Text[FileControlGroupExecute] = "Ausführbare";
                    Text[FileControlGroupLibrary] = "Bibliotheken";
                    Text[FileControlGroupVarious] = "Verschiedene";
                    Text[FileControlGroupDocument] = "Dokumente";
                    Text[FileControlPanelSelectCount] = "Ausgewählte Dateien";
                    Text[FileControlPanelNewCount] = "Neue Dateien";
                    Text[FileControlPanelCount] = "Dateien";
                    Text[FileControlPanelUseMem] = "Belegter Speicher";
                    Text[FileControlPanelFreeMem] = "Freier Speicher";
                    Text[FileControlPanelCacheMem] = "Auslagerungsbereich";
                    Text[FileControlPanelSysMem] = "Systemspeicher";
                    Text[FileControlPanelImageMem] = "Bildspeicher";
                    Text[FileControlPanelTipSelectCount] = "Die Anzahl der ausgewählten Dateien";
                    Text[FileControlPanelTipNewCount] = "Die Anzahl der neuen Dateien";
                    Text[FileControlPanelTipCount] = "Die Anzahl aller Dateien im Ordner";
                    Text[FileControlPanelTipSelectSize] = "Die Größe aller ausgewählten Dateien";
                    Text[FileControlPanelTipNewSize] = "Die Größe aller neuen Dateien";
                    Text[FileControlPanelTipSize] = "Die Größe aller Dateien im Ordner";
                    Text[FileControlPanelTipMemory] = "Arbeitsspeicherdiagramm, die linke Maustaste erneuert die Darstellung.";
                    Text[FileControlPanelTipUseMem] = "Arbeitsspeicher, der zur Zeit nicht zur Verfügung steht.";
                    Text[FileControlPanelTipFreeMem] = "Arbeitsspeicher, der zur Zeit genutzt werden kann.";
                    Text[FileControlPanelTipCacheMem] = "Ausschnitt des Speichers, der auf die Festplatte ausgelagert wird.";
                    Text[FileControlPanelTipSysMem] = "Gelangt der belegte Arbeitsspeicher in den Systemspeicher, versucht das Betriebssystem nicht benötigen Speicher freizugeben.";
                    Text[FileControlPanelTipImageMem] = "Arbeitsspeicher, der für die Darstellung der Dateien benötigt wird.";

                    break;

                // This is the English fallback for every non-"de" code. It has to cover all 43
                // indexes, as the German branch does.
                default:
                    Text[FileControlColumnName] = "Name";
                    Text[FileControlColumnSize] = "Size";
                    Text[FileControlToolTipHidePlayerButton] = "Hide button to play the file";
                    Text[FileControlToolTipHideExecuteButton] = "Hide button to open the file";
                    Text[FileControlToolTipHideTitleText] = "Hide title text";
                    Text[FileControlToolTipShowPlayerButton] = "Show button to play the file";
                    Text[FileControlToolTipShowExecuteButton] = "Show button to open the file";
                    Text[FileControlToolTipShowTitleText] = "Show title text";
                    Text[FileControlToolTipImageSize] = "Change image resolution";
                    Text[FileControlToolTipImageCount] = "Number of video images change";
                    Text[FileControlToolTipVideoHigh] = "Create video of high quality";
                    Text[FileControlToolTipVideoLow] = "Create video images with low quality";
                    Text[FileControlToolTipImageHigh] = "Create images of high quality";
                    Text[FileControlToolTipImageLow] = "Create images with low quality";
                    Text[FileControlGroupImage] = "Pictures";
                    Text[FileControlGroupSymbol] = "Symbole";
                    Text[FileControlGroupAnimate] = "Animations";
                    Text[FileControlGroupAudio] = "Audios";
                    Text[FileControlGroupVideo] = "Videos";
                    Text[FileControlGroupExecute] = "Executable";
                    Text[FileControlGroupLibrary] = "Library";
                    Text[FileControlGroupVarious] = "Various";
                    Text[FileControlGroupDocument] = "Documents";
                    Text[FileControlPanelSelectCount] = "Selected files";
                    Text[FileControlPanelNewCount] = "New files";
                    Text[FileControlPanelCount] = "Files";
                    Text[FileControlPanelUseMem] = "Used memory";
                    Text[FileControlPanelFreeMem] = "Free memory";
                    Text[FileControlPanelCacheMem] = "Swap area";
                    Text[FileControlPanelSysMem] = "System memory";
                    Text[FileControlPanelImageMem] = "Image memory";
                    Text[FileControlPanelTipSelectCount] = "The number of selected files";
                    Text[FileControlPanelTipNewCount] = "The number of new files";
                    Text[FileControlPanelTipCount] = "Number of files in the folder";
                    Text[FileControlPanelTipSelectSize] = "The size of all selected files";
                    Text[FileControlPanelTipNewSize] = "The size of all new files";
                    Text[FileControlPanelTipSize] = "The size of all files in the folder";
                    Text[FileControlPanelTipMemory] = "Memory diagram, the left mouse button refreshes the display.";
                    Text[FileControlPanelTipUseMem] = "Memory that is not currently available.";
                    Text[FileControlPanelTipFreeMem] = "Memory that can be used at this time.";
                    Text[FileControlPanelTipCacheMem] = "Extract of memory that is swapped out to disk.";
                    Text[FileControlPanelTipSysMem] = "If used memory reaches the system memory, the operating system tries to free memory.";
                    Text[FileControlPanelTipImageMem] = "Memory that is required for the display of files.";

                    break;
            }
        }

        private static void SetPlayerThreadText()
        {
            string[] Text = MyPlayerThreadText;
            if (Text == null)
            {
                // The array has 10 slots for the PlayerThread constants 0 to 7. Slots 8 and 9 stay
                // null.
                Text = new string[10];
                MyPlayerThreadText = Text;
            }

            string Culture = MyTwoLetterISOLanguageName;
            switch (Culture)
            {
                case "de":
                    Text[PlayerThreadAudioTitel] = "Titel";
                    Text[PlayerThreadAudioArtist] = "Künstler";
                    Text[PlayerThreadAudioAlbum] = "Album";
                    Text[PlayerThreadAudioBand] = "Band";
                    Text[PlayerThreadAudioGenre] = "Genre";
                    Text[PlayerThreadAudioYear] = "Jahr";
                    Text[PlayerThreadAudioTrack] = "Track";
                    Text[PlayerThreadAudioCopyright] = "Copyright";

                    break;

                // This is the English fallback for the eight tag labels of the audio player.
                default:
                    Text[PlayerThreadAudioTitel] = "Title";
                    Text[PlayerThreadAudioArtist] = "Artist";
                    Text[PlayerThreadAudioAlbum] = "Album";
                    Text[PlayerThreadAudioBand] = "Band";
                    Text[PlayerThreadAudioGenre] = "Genre";
                    Text[PlayerThreadAudioYear] = "Year";
                    Text[PlayerThreadAudioTrack] = "Track";
                    Text[PlayerThreadAudioCopyright] = "Copyright";

                    break;
            }
        }

        private static void SetProtectedWindowText()
        {
            string[] Text = MyProtectedWindowText;
            if (Text == null)
            {
                // The array has 40 slots for the ProtectedWindow constants 0 to 35. Slots 36 to 39
                // stay null.
                Text = new string[40];
                MyProtectedWindowText = Text;
            }

            string Culture = MyTwoLetterISOLanguageName;
            switch (Culture)
            {
                case "de":
                    Text[ProtectedWindowTitel] = "Geschütztes Dateisystem";
                    Text[ProtectedWindowToolOpenTip] = "Dateiarchiv öffnen";
                    Text[ProtectedWindowToolSaveTip] = "Dateiarchiv speichern unter";
                    Text[ProtectedWindowToolSettingTip] = "Einstellungen öffnen";
                    Text[ProtectedWindowToolFolderOpenTip] = "Ordner zum Hinzufügen auswählen";
                    Text[ProtectedWindowToolFolderCopyTip] = "Ordner in die Zwischenablage kopieren";
                    Text[ProtectedWindowToolFolderInsertTip] = "Ordner aus der Zwischenablage einfügen";
                    Text[ProtectedWindowToolFolderNewTip] = "Neuer Ordner erstellen";
                    Text[ProtectedWindowToolFolderPanelTip] = "Ordnerinformationen anzeigen";
                    Text[ProtectedWindowToolFolderRemoveTip] = "Ordner entfernen";
                    Text[ProtectedWindowToolFileOpenTip] = "Dateien zum Hinzufügen auswählen";
                    Text[ProtectedWindowToolFileCopyTip] = "Dateien in die Zwischenablage kopieren";
                    Text[ProtectedWindowToolFileInsertTip] = "Dateien und Ordner aus der Zwischenablage einfügen";
                    Text[ProtectedWindowToolFileSelectTip] = "Dateien ummarkieren";
                    Text[ProtectedWindowToolFileShowPlayTip] = "Abspielersteuerung anzeigen";
                    Text[ProtectedWindowToolFilePanelTip] = "Dateiinformationen anzeigen";
                    Text[ProtectedWindowToolFileRemoveTip] = "Dateien entfernen";
                    Text[ProtectedWindowToolTextFolder] = "Ordner";
                    Text[ProtectedWindowToolTextFile] = "Dateien";
                    Text[ProtectedWindowExchangeFileSytem] = "Dateisystem";
                    Text[ProtectedWindowExchangeProtectedFile] = "Geschütztes Dateiarchiv";
                    Text[ProtectedWindowMessageErrorFileOpen] = "Die Archivdatei konnte nicht geöffnet werden.";
                    Text[ProtectedWindowMessageErrorFileHeader] = "Der Dateikopf ist beschädigt. Das Dateisystem kann nicht geladen werden.";
                    // The question texts are phrased so that they can be answered with yes or no.
                    Text[ProtectedWindowMessageQuestionFileKey] = "Die Dateikennzeichnung ist nicht vorhanden. Soll die Datei dennoch geöffnet werden?";
                    Text[ProtectedWindowMessageQuestionFileMemory] = "Der benötigte Arbeitsspeicher ist nicht frei. Soll das Dateiarchiv trotzdem vollständig in den Speicher geladen werden?";
                    Text[ProtectedWindowMessageErrorFileSave] = "Das Dateiarchiv wurde nicht ordnungsgemäß gespeichert.";
                    Text[ProtectedWindowMessageErrorPassword] = "Das Dateiarchiv wurde nicht geladen. Es wurde ein falsches Passwort eingegeben.";
                    Text[ProtectedWindowMessageErrorFileLoad] = "Das Dateiarchiv wurde nicht geladen. Der aufgetretende Fehler konnte nicht behoben werden.";
                    Text[ProtectedWindowMessageErrorVersion] = "Das Archiv hat eine höhere Dateiversion und kann mit diesem Programm nicht gelesen werden.";
                    Text[ProtectedWindowMessageErrorExecuteOpen] = "Die Datei konnte nicht geöffnet werden.";
                    Text[ProtectedWindowMessageErrorExecuteSave] = "Die Datei konnte nicht gespeichert werden.";
                    Text[ProtectedWindowMessageQuestionExecuteSave] = "Soll die ungeschützte Datei auf die Festplatte gespeichert und geöffnet werden?";
                    Text[ProtectedWindowMessageQuestionTempShredder] = "Soll der temporäre Ordner zerstört werden?";
                    Text[ProtectedWindowSaveFormatDescription] = "Geschütztes Dateiarchiv";
                    Text[ProtectedWindowSaveBackupText] = "Kopie";
                    Text[ProtectedWindowSaveDefaultFileName] = "Neues Archiv";

                    break;

                // This is the English fallback. It sets the same 36 indexes as the German branch.
                default:
                    Text[ProtectedWindowTitel] = "Protected Filesystem";
                    Text[ProtectedWindowToolOpenTip] = "Open file archive";
                    Text[ProtectedWindowToolSaveTip] = "Save file archive under";
                    Text[ProtectedWindowToolSettingTip] = "Open settings";
                    Text[ProtectedWindowToolFolderOpenTip] = "Choose folder to add";
                    Text[ProtectedWindowToolFolderCopyTip] = "Copy the folder to the clipboard";
                    Text[ProtectedWindowToolFolderInsertTip] = "Insert folder from the clipboard";
                    Text[ProtectedWindowToolFolderNewTip] = "Create new folder";
                    Text[ProtectedWindowToolFolderPanelTip] = "Show folder information";
                    Text[ProtectedWindowToolFolderRemoveTip] = "Remove folder";
                    Text[ProtectedWindowToolFileOpenTip] = "Choose files to add";
                    Text[ProtectedWindowToolFileCopyTip] = "Copy files to the clipboard";
                    Text[ProtectedWindowToolFileInsertTip] = "Paste files and folders from the clipboard";
                    Text[ProtectedWindowToolFileSelectTip] = "Invert Selection";
                    Text[ProtectedWindowToolFileShowPlayTip] = "View player control";
                    Text[ProtectedWindowToolFilePanelTip] = "Show file information";
                    Text[ProtectedWindowToolFileRemoveTip] = "Remove files";
                    Text[ProtectedWindowToolTextFolder] = "Folder";
                    Text[ProtectedWindowToolTextFile] = "Files";
                    Text[ProtectedWindowExchangeFileSytem] = "Filesystem";
                    Text[ProtectedWindowExchangeProtectedFile] = "Protected file archive";
                    Text[ProtectedWindowMessageErrorFileOpen] = "The archive file could not be opened.";
                    Text[ProtectedWindowMessageErrorFileHeader] = "The file header is corrupt. The file system can not be loaded.";
                    Text[ProtectedWindowMessageQuestionFileKey] = "The file identifier is not available. If the file is still open?";
                    Text[ProtectedWindowMessageQuestionFileMemory] = "The memory needed is not free. If the file archive still be fully loaded into memory?";
                    Text[ProtectedWindowMessageErrorFileSave] = "The file archive was not properly saved.";
                    Text[ProtectedWindowMessageErrorPassword] = "The file archive was not loaded. You entered an incorrect password.";
                    Text[ProtectedWindowMessageErrorFileLoad] = "The file archive was not loaded up the passing errors could not be fixed.";
                    Text[ProtectedWindowMessageErrorVersion] = "The archive has a higher file version and can not be read with this program.";
                    Text[ProtectedWindowMessageErrorExecuteOpen] = "The file could not be opened.";
                    Text[ProtectedWindowMessageErrorExecuteSave] = "The file could not be saved.";
                    Text[ProtectedWindowMessageQuestionExecuteSave] = "If the unprotected file is saved to disk and open?";
                    Text[ProtectedWindowMessageQuestionTempShredder] = "If the temporary folders are destroyed?";
                    Text[ProtectedWindowSaveFormatDescription] = "Protected file archive";
                    Text[ProtectedWindowSaveBackupText] = "Copy";
                    Text[ProtectedWindowSaveDefaultFileName] = "New Archive";

                    break;
            }
        }

        private static void SetExchangeWindowText()
        {
            string[] Text = MyExchangeWindowText;
            if (Text == null)
            {
                // The array has 40 slots for the ExchangeWindow constants 0 to 35. Slots 36 to 39
                // stay null.
                Text = new string[40];
                MyExchangeWindowText = Text;
            }

            string Culture = MyTwoLetterISOLanguageName;
            switch (Culture)
            {
                case "de":
                    Text[ExchangeWindowSaveSystemError] = "Es ist ein Systemfehler aufgetreten. Dieser Fehler kann nicht behoben werden.";
                    Text[ExchangeWindowSaveBeginFileNoCreate] = "Die Zieldatei konnte nicht erstellt werden. Das Ziel kann geändert werden.";
                    // The two parts are joined at compile time. The space at the end of the first
                    // part separates the sentences.
                    Text[ExchangeWindowSaveBeginFileNoCreateFull] = "Die Zieldatei konnte nicht erstellt werden. " +
                    "Es ist nicht genug Speicherplatz vorhanden. Das Ziel kann geändert werden.";
                    Text[ExchangeWindowSaveNextHeader] = "Berechne Codegröße";
                    Text[ExchangeWindowSaveNextCodeValue] = "Erstelle Codewert";
                    Text[ExchangeWindowSaveNextCodeMemory] = "Erstelle Codespeicher";
                    Text[ExchangeWindowSaveNextPageMemory] = "Erstelle erweiterten Codespeicher";
                    Text[ExchangeWindowSaveWorkFileNoOpen] = "Die Quelldatei konnte nicht geöffnet werden. Der Vorgang kann wiederholt werden, nachdem die Quelldatei geschlossen wurde.";
                    Text[ExchangeWindowSaveWorkFileNoWriteFull] = "Es konnten keine weiteren Daten gespeichert werden. " +
                    "Es ist nicht genug Speicherplatz vorhanden. Dieser Fehler kann nicht behoben werden.";
                    Text[ExchangeWindowSaveWorkFileNoRead] = "Die Quelldatei konnte nicht gelesen werden. Dieser Fehler kann nicht behoben werden.";
                    Text[ExchangeWindowLoadBeginFileNoExists] = "Die Quelldatei ist nicht vorhanden. Die Quelle kann geändert werden.";
                    Text[ExchangeWindowLoadBeginFileNoRead] = "Die Quelldatei ist kein gültiges Archiv. Die Quelle kann geändert werden.";
                    Text[ExchangeWindowLoadBeginFileNoOpen] = "Die Quelldatei konnte nicht geöffnet werden. Die Quelle kann geändert werden.";
                    Text[ExchangeWindowLoadBeginWrongPass] = "Es wurde ein falsches Passwort eingegeben. Das Archiv kann beschädigt sein.";
                    Text[ExchangeWindowLoadBeginUnknown] = "Die Quelldatei konnte nicht geöffnet werden. Das Archiv kann beschädigt sein.";
                    Text[ExchangeWindowLoadNextCodeValue] = "Erstelle Codewert";
                    Text[ExchangeWindowLoadNextCodeMemory] = "Erstelle Codespeicher";
                    Text[ExchangeWindowLoadNextPageMemory] = "Erstelle erweiterten Codespeicher";
                    Text[ExchangeWindowLoadWorkWrongPass] = "Es wurde ein falsches Passwort angegeben oder das Archiv ist beschädigt.";
                    Text[ExchangeWindowLoadWorkNoArchiv] = "Die Quelldatei ist kein gültiges Archiv oder das Archiv ist beschädigt.";
                    Text[ExchangeWindowLoadWorkNoOpenFiles] = "Die Quelldatei konnte nicht geöffnet werden. " +
                    "Die Quelldatei muss vorhanden und darf nicht zum Schreiben geöffnet sein.";
                    Text[ExchangeWindowLoadFileSystem] = "Dateisystem";
                    Text[ExchangeWindowLoadWorkItemError] = "Ordner oder Dateiinformationen konnten nicht gelesen werden. Das Archiv ist beschädigt.";
                    Text[ExchangeWindowLoadWorkFolderError] = "Ein Ordner konnte nicht erstellt werden. Das Archiv ist beschädigt.";
                    Text[ExchangeWindowLoadWorkFileError] = "Eine Datei konnte nicht erstellt werden. Das Archiv ist beschädigt.";
                    Text[ExchangeWindowLoadWorkFileNoRead] = "Die Quelldatei konnte nicht gelesen werden. Das Archiv ist beschädigt.";
                    Text[ExchangeWindowLoadWrongVersion] = "Falsche Dateiversion";
                    Text[ExchangeWindowInsertFolderCombine] = "Der Zielordner ist vorhanden, er kann kombiniert werden. Das Ziel kann geändert werden.";
                    Text[ExchangeWindowInsertFileNoExists] = "Die Quelldatei ist nicht mehr vorhanden. Die Datei muss neu erzeugt werden.";
                    Text[ExchangeWindowInsertFileOverride] = "Die Zieldatei ist schon vorhanden, sie kann überschrieben werden. Das Ziel kann geändert werden.";
                    Text[ExchangeWindowInsertFolderExistsAsFile] = "Der Zielordner ist als Datei vorhanden. Das Ziel kann geändert werden.";
                    Text[ExchangeWindowInsertFileExistsAsFolder] = "Die Zieldatei ist als Ordner vorhanden. Das Ziel kann geändert werden.";
                    Text[ExchangeWindowInsertFolderNoExists] = "Der Zielordner ist nicht vorhanden. Das Ziel kann geändert werden.";
                    // This text and the next one end with "mindestens " and a trailing space. The
                    // caller has to append the required amount, so the space must stay.
                    Text[ExchangeWindowCopyFolderOutOfMemory] = "Der Arbeitsspeicher wird knapp. Es werden benötigt mindestens ";
                    Text[ExchangeWindowCopyFileOutOfMemory] = "Der Arbeitsspeicher wird knapp. Die Datei benötigt mindestens ";
                    Text[ExchangeWindowCopyFileNoComplete] = "Die Datei konnte nicht komplett kopiert werden.";

                    break;

                // This is the English fallback. It sets the same 36 indexes as the German branch.
                default:
                    Text[ExchangeWindowSaveSystemError] = "There was a system error. This error can not be corrected.";
                    Text[ExchangeWindowSaveBeginFileNoCreate] = "The destination file could not be created, the target can be changed.";
                    // The space at the end of the first part keeps the words apart after the join.
                    Text[ExchangeWindowSaveBeginFileNoCreateFull] = "The destination file could not be created, " +
                    "it is not enough disk space available, the target can be changed.";
                    Text[ExchangeWindowSaveNextHeader] = "Calculate code size";
                    Text[ExchangeWindowSaveNextCodeValue] = "Create code value";
                    Text[ExchangeWindowSaveNextCodeMemory] = "Create code memory";
                    Text[ExchangeWindowSaveNextPageMemory] = "Create extended code memory";
                    Text[ExchangeWindowSaveWorkFileNoOpen] = "The source file could not be opened. The process can be repeated after the source file has been closed.";
                    Text[ExchangeWindowSaveWorkFileNoWriteFull] = "There were no other data is stored, it is not enough disk space. " +
                    "This error can not be corrected.";
                    Text[ExchangeWindowSaveWorkFileNoRead] = "The source file could not be read. This error can not be corrected.";
                    Text[ExchangeWindowLoadBeginFileNoExists] = "The source file is not available, the source can be changed.";
                    Text[ExchangeWindowLoadBeginFileNoRead] = "The source file is not a valid archive, the source can be changed.";
                    Text[ExchangeWindowLoadBeginFileNoOpen] = "The source file could not be opened, the source can be changed.";
                    Text[ExchangeWindowLoadBeginWrongPass] = "There was an incorrect password is entered, the archiv can be damaged.";
                    Text[ExchangeWindowLoadBeginUnknown] = "The source file could not be opened. The archiv can be damaged.";
                    Text[ExchangeWindowLoadNextCodeValue] = "Create code value";
                    Text[ExchangeWindowLoadNextCodeMemory] = "Create code memory";
                    Text[ExchangeWindowLoadNextPageMemory] = "Create extended code memory";
                    Text[ExchangeWindowLoadWorkWrongPass] = "There was an incorrect password or the archive is corrupt.";
                    Text[ExchangeWindowLoadWorkNoArchiv] = "The source file is not a valid archive or the archive is corrupt.";
                    Text[ExchangeWindowLoadWorkNoOpenFiles] = "The source file could not be opened, " +
                    "the source file must exist and must not be opened for writing.";
                    Text[ExchangeWindowLoadFileSystem] = "Filesystem";
                    Text[ExchangeWindowLoadWorkItemError] = "Folder or file information could not be read. The Archive is damaged.";
                    Text[ExchangeWindowLoadWorkFolderError] = "The folder could not be created. The archive is damaged.";
                    Text[ExchangeWindowLoadWorkFileError] = "A file could not be created. The archive is damaged.";
                    Text[ExchangeWindowLoadWorkFileNoRead] = "The source file could not be read. The Archive is damaged.";
                    Text[ExchangeWindowLoadWrongVersion] = "Wrong file version";
                    Text[ExchangeWindowInsertFolderCombine] = "The destination folder exists, it can be combined, the target can be changed.";
                    Text[ExchangeWindowInsertFileNoExists] = "The source file is not present. The file must be regenerated.";
                    Text[ExchangeWindowInsertFileOverride] = "The target file already exists, you can overwrite or the target can be changed.";
                    Text[ExchangeWindowInsertFolderExistsAsFile] = "The destination folder exists as a file, the target can be changed.";
                    Text[ExchangeWindowInsertFileExistsAsFolder] = "The target file exists as a folder, the target can be changed.";
                    Text[ExchangeWindowInsertFolderNoExists] = "The destination folder does not exist, the target can be changed.";
                    // The English counterparts also end with a trailing space, so the amount the
                    // caller appends follows directly after "at least".
                    Text[ExchangeWindowCopyFolderOutOfMemory] = "The memory is scarce. You need at least ";
                    Text[ExchangeWindowCopyFileOutOfMemory] = "The memory is scarce. The file requires at least ";
                    Text[ExchangeWindowCopyFileNoComplete] = "The file could not be copied completely.";

                    break;
            }
        }

        private static void SetSaveWindowText()
        {
            string[] Text = MySaveWindowText;
            if (Text == null)
            {
                // The array has 35 slots for the SaveWindow constants 0 to 32. Slots 33 and 34
                // stay null.
                Text = new string[35];
                MySaveWindowText = Text;
            }

            string Culture = MyTwoLetterISOLanguageName;
            switch (Culture)
            {
                case "de":
                    Text[SaveWindowGroupTip] = "Hilfe öffnen";
                    Text[SaveWindowGroupFilePath] = "Dateipfad";
                    Text[SaveWindowGroupFileName] = "Dateiname";
                    Text[SaveWindowGroupProtected] = "Sicherheit";
                    Text[SaveWindowGroupFileSize] = "Dateigröße";
                    Text[SaveWindowGroupBackup] = "Sicherungskopie";
                    Text[SaveWindowButtonFolderTip] = "Einen Ordner auswählen oder erstellen";
                    Text[SaveWindowButtonFileTip] = "Eine Datei auswählen";
                    Text[SaveWindowButtonPasswordTip] = "Passwort eingeben oder ändern";
                    Text[SaveWindowButtonRefreshTip] = "Die Dateigröße anzeigen";
                    Text[SaveWindowButtonSave] = "Speichern";
                    Text[SaveWindowButtonCancel] = "Abbrechen";
                    Text[SaveWindowColumnName] = "Name";
                    Text[SaveWindowColumnDescription] = "Beschreibung";
                    Text[SaveWindowCheckedPassword] = "Passwort verwenden";
                    Text[SaveWindowCheckedFileKey] = "Dateikennzeichen verwenden";
                    // The tooltip names the file identifier shown to the user. The text only
                    // describes it and is not used to check files.
                    Text[SaveWindowCheckedFileKeyTip] = "Das Dateikennzeichen (PDAT) identifiziert die Datei als geschütztes Archiv";
                    Text[SaveWindowCheckedSplit] = "aufteilen";
                    Text[SaveWindowCheckedSplitTip] = "Die Datei wird in die angegebenen Megabytes aufgeteilt";
                    Text[SaveWindowCheckedBackup] = "erstellen";
                    Text[SaveWindowCheckedBackupTip] = "Die vorhandene Datei umbenennen";
                    Text[SaveWindowLabelSizeUnknown] = "unbekannt";
                    Text[SaveWindowLabelSizeTip] = "Voraussichtliche Dateigröße";
                    Text[SaveWindowLabelBackup] = "Bezeichnung";
                    Text[SaveWindowLabelBackupTip] = "Der Dateiname wird um die Bezeichnung erweitert";
                    Text[SaveWindowNewDocument] = "Neues Dokument";
                    Text[SaveWindowNewMusic] = "Neue Musik";
                    Text[SaveWindowNewPictures] = "Neues Bild";
                    Text[SaveWindowNewFile] = "Neue Datei";
                    Text[SaveWindowBackupName] = "Kopie";
                    Text[SaveWindowBackupError] = "Die vorhandene Datei konnte nicht umbenannt werden.";
                    // This text states the password rule shown to the user: the password may be
                    // empty, or else it must have at least four characters. The check itself is
                    // done where the text is shown.
                    Text[SaveWindowWarningMessagePasswordShort] = "Das eingegebene Passwort kann leer sein oder muss mindestens vier Zeichen haben.";
                    Text[SaveWindowWarningMessagePasswordLetter] = "Das eingegebene Passwort ist nicht sicher, es enthält keine Sonderzeichen.";

                    break;

                // This is the English fallback. It sets the same 33 indexes as the German branch.
                default:
                    Text[SaveWindowGroupTip] = "Open help";
                    Text[SaveWindowGroupFilePath] = "File path";
                    Text[SaveWindowGroupFileName] = "File name";
                    Text[SaveWindowGroupProtected] = "Safety";
                    Text[SaveWindowGroupFileSize] = "File size";
                    Text[SaveWindowGroupBackup] = "Backup copy";
                    Text[SaveWindowButtonFolderTip] = "Choose or create a folder";
                    Text[SaveWindowButtonFileTip] = "Choose a file";
                    Text[SaveWindowButtonPasswordTip] = "Enter or change password";
                    Text[SaveWindowButtonRefreshTip] = "Show file size";
                    Text[SaveWindowButtonSave] = "Save";
                    Text[SaveWindowButtonCancel] = "Cancel";
                    Text[SaveWindowColumnName] = "Name";
                    Text[SaveWindowColumnDescription] = "Description";
                    Text[SaveWindowCheckedPassword] = "use password";
                    Text[SaveWindowCheckedFileKey] = "use file identifier";
                    Text[SaveWindowCheckedFileKeyTip] = "The file identifier (PDAT) identifies the file as protected archive";
                    Text[SaveWindowCheckedSplit] = "split up";
                    Text[SaveWindowCheckedSplitTip] = "The file is split into specified megabytes";
                    Text[SaveWindowCheckedBackup] = "create";
                    Text[SaveWindowCheckedBackupTip] = "Renames the existing file";
                    Text[SaveWindowLabelSizeUnknown] = "unknown";
                    Text[SaveWindowLabelSizeTip] = "Estimated file size";
                    Text[SaveWindowLabelBackup] = "Designation";
                    Text[SaveWindowLabelBackupTip] = "The file name will be extended by the designation";
                    Text[SaveWindowNewDocument] = "New Document";
                    Text[SaveWindowNewMusic] = "New Music";
                    Text[SaveWindowNewPictures] = "New Picture";
                    Text[SaveWindowNewFile] = "New File";
                    Text[SaveWindowBackupName] = "Copy";
                    Text[SaveWindowBackupError] = "The existing file could not be renamed.";
                    Text[SaveWindowWarningMessagePasswordShort] = "The password can be empty or must have at least four characters.";
                    Text[SaveWindowWarningMessagePasswordLetter] = "The password you entered is not sure it does not contain any special characters.";

                    break;
            }
        }

        private static void SetSettingWindowText()
        {
            string[] Text = MySettingWindowText;
            if (Text == null)
            {
                // The array has 15 slots for the SettingWindow constants 0 to 12. Slots 13 and 14
                // stay null.
                Text = new string[15];
                MySettingWindowText = Text;
            }

            string Culture = MyTwoLetterISOLanguageName;
            switch (Culture)
            {
                case "de":
                    Text[SettingWindowGroupTip] = "Hilfe öffnen";
                    Text[SettingWindowGroupSetting] = "Einstellungen";
                    Text[SettingWindowGroupFolder] = "Ordnerpfad beibehalten";
                    Text[SettingWindowCheckedTempActived] = "Temporärer Ordner";
                    Text[SettingWindowCheckedTempDelete] = "Temporärer Ordner nach Beenden des Programms löschen";
                    Text[SettingWindowCheckedTempMessage] = "Meldung beim Speichern einer temporären Datei anzeigen";
                    Text[SettingWindowCheckedMemory] = "Beim Öffnen das gesamte Archiv in den Speicher laden";
                    Text[SettingWindowCheckedArchiveLoad] = "Zuletzt geöffnetes Archiv";
                    Text[SettingWindowCheckedArchiveSave] = "Zuletzt gespeichertes Archiv";
                    Text[SettingWindowCheckedFolderInsert] = "Zuletzt eingefügter Ordner";
                    Text[SettingWindowCheckedFileInsert] = "Zuletzt eingefügte Datei";
                    Text[SettingWindowButtonTempFolderTip] = "Ordner wechseln";
                    Text[SettingWindowButtonApply] = "Übernehmen";

                    break;

                // This is the English fallback. It sets the same 13 indexes as the German branch.
                default:
                    Text[SettingWindowGroupTip] = "Open help";
                    Text[SettingWindowGroupSetting] = "Settings";
                    // This English text keeps a trailing space; it is shown as it stands.
                    Text[SettingWindowGroupFolder] = "Folder path maintain ";
                    Text[SettingWindowCheckedTempActived] = "Temporary folder";
                    Text[SettingWindowCheckedTempDelete] = "Delete temporary folder after exiting the program";
                    Text[SettingWindowCheckedTempMessage] = "Show message when saving a temporary file";
                    Text[SettingWindowCheckedMemory] = "When opening load the entire archives in the memory";
                    Text[SettingWindowCheckedArchiveLoad] = "Last opened archive";
                    Text[SettingWindowCheckedArchiveSave] = "Last saved archive";
                    Text[SettingWindowCheckedFolderInsert] = "Last inserted folder";
                    Text[SettingWindowCheckedFileInsert] = "Last inserted file";
                    Text[SettingWindowButtonTempFolderTip] = "Change folder";
                    Text[SettingWindowButtonApply] = "Apply";

                    break;
            }
        }
    }
}
