// Stand-in for TDCommandLine, TDMultiLanguage, TDDrawControlLanguage and TDFileThumbnailLanguage
// of the maker's TDDrawUser library (not available), written from their callers in src/: the
// command line, the language XML (kept in the user's configuration folder, next to the settings)
// and the texts of this library's own windows and controls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace TDDrawUser
{
    /// <summary>The program's arguments: a file path first, then Key=Value or Key.</summary>
    public class TDCommandLine
    {
        private readonly Dictionary<string, string> MyValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public TDCommandLine()
        {
            string[] Args = Environment.GetCommandLineArgs();
            for (int i = 1; i < Args.Length; i++)
            {
                string Arg = Args[i];
                int Pos = Arg.IndexOf('=');
                if (i == 1 && (File.Exists(Arg) || (Pos < 0 && Arg.IndexOfAny(new char[] { '.', '/', '\\' }) >= 0))) FilePath = Arg;
                else if (Pos > 0) MyValues[Arg.Substring(0, Pos).Trim()] = Arg.Substring(Pos + 1).Trim();
                else MyValues[Arg.Trim()] = null;
            }
        }

        /// <summary>The file to open, or null.</summary>
        public string FilePath { get; private set; }

        public string GetValueString(string Key, string Default)
        {
            string Value;
            return MyValues.TryGetValue(Key, out Value) && Value != null ? Value : Default;
        }

        public bool ContainsValue(string Key)
        {
            return MyValues.ContainsKey(Key);
        }
    }

    /// <summary>
    /// Writes and reads the language XML: for each language class, every public static string[]
    /// property, one Text element per index with one attribute per language.
    /// </summary>
    public static class TDMultiLanguage
    {
        private static XmlDocument MyDocument;
        private static string[] MyLanguages;

        /// <summary>The language file, in the user's configuration folder next to the settings.</summary>
        internal static string FilePath
        {
            get { return Path.Combine(Path.GetDirectoryName(TDGlobalSetting.SettingPath), "MultiLanguage.xml"); }
        }

        private static IEnumerable<PropertyInfo> TextProperties(Type Module)
        {
            foreach (PropertyInfo Property in Module.GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (Property.PropertyType == typeof(string[]) && Property.CanRead) yield return Property;
            }
        }

        private static void SetLanguage(Type Module, string Language)
        {
            Module.GetProperty("TwoLetterISOLanguageName", BindingFlags.Public | BindingFlags.Static).SetValue(null, Language, null);
        }

        public static void SaveBeginXml(string Languages, string Default)
        {
            MyLanguages = Languages.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            MyDocument = new XmlDocument();
            MyDocument.AppendChild(MyDocument.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement Root = MyDocument.CreateElement("MultiLanguage");
            Root.SetAttribute("Languages", Languages);
            Root.SetAttribute("Default", Default);
            MyDocument.AppendChild(Root);
        }

        public static void SaveModule(Type Module)
        {
            XmlElement ModuleElement = MyDocument.CreateElement("Module");
            ModuleElement.SetAttribute("Name", Module.FullName);
            MyDocument.DocumentElement.AppendChild(ModuleElement);
            Dictionary<string, XmlElement> Elements = new Dictionary<string, XmlElement>();
            foreach (string Language in MyLanguages)
            {
                string Iso = Language.Trim();
                SetLanguage(Module, Iso);
                foreach (PropertyInfo Property in TextProperties(Module))
                {
                    XmlElement Texts;
                    if (!Elements.TryGetValue(Property.Name, out Texts))
                    {
                        Texts = MyDocument.CreateElement("Texts");
                        Texts.SetAttribute("Name", Property.Name);
                        ModuleElement.AppendChild(Texts);
                        Elements[Property.Name] = Texts;
                    }
                    string[] Array = (string[])Property.GetValue(null, null);
                    for (int i = 0; i < Array.Length; i++)
                    {
                        if (Array[i] == null) continue;
                        string Key = Property.Name + "/" + i;
                        XmlElement Text;
                        if (!Elements.TryGetValue(Key, out Text))
                        {
                            Text = MyDocument.CreateElement("Text");
                            Text.SetAttribute("Index", i.ToString(CultureInfo.InvariantCulture));
                            Texts.AppendChild(Text);
                            Elements[Key] = Text;
                        }
                        Text.SetAttribute(Iso, Array[i]);
                    }
                }
            }
        }

        public static void SaveEndXml()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            MyDocument.Save(FilePath);
            MyDocument = null;
        }

        /// <summary>Opens the language XML; false if there is none (or it cannot be read).</summary>
        public static bool LoadBeginXml()
        {
            MyDocument = null;
            if (!File.Exists(FilePath)) return false;
            try
            {
                MyDocument = new XmlDocument();
                MyDocument.Load(FilePath);
                return true;
            }
            catch (Exception)
            {
                MyDocument = null;
                return false;
            }
        }

        /// <summary>Sets the module's language, then overwrites its texts in place from the XML (the default language where the XML lacks Language).</summary>
        public static void LoadModule(Type Module, string Language)
        {
            SetLanguage(Module, Language);
            string Default = MyDocument.DocumentElement.GetAttribute("Default");
            foreach (XmlElement ModuleElement in MyDocument.DocumentElement.GetElementsByTagName("Module"))
            {
                if (ModuleElement.GetAttribute("Name") != Module.FullName) continue;
                foreach (XmlElement Texts in ModuleElement.GetElementsByTagName("Texts"))
                {
                    PropertyInfo Property = Module.GetProperty(Texts.GetAttribute("Name"), BindingFlags.Public | BindingFlags.Static);
                    if (Property == null || Property.PropertyType != typeof(string[])) continue;
                    string[] Array = (string[])Property.GetValue(null, null);
                    foreach (XmlElement Text in Texts.GetElementsByTagName("Text"))
                    {
                        int Index;
                        if (!int.TryParse(Text.GetAttribute("Index"), NumberStyles.Integer, CultureInfo.InvariantCulture, out Index) || Index < 0 || Index >= Array.Length) continue;
                        XmlAttribute Value = Text.Attributes[Language] ?? Text.Attributes[Default];
                        if (Value != null) Array[Index] = Value.Value;
                    }
                }
            }
        }

        public static void LoadEndXml()
        {
            MyDocument = null;
        }
    }

    /// <summary>The texts of this library's windows, frames and controls (German for "de", else English).</summary>
    public static class TDDrawControlLanguage
    {
        internal const int FieldHelp = 0, FieldHelpTip = 1, FieldShred = 2, FieldShredTip = 3, TitleError = 4, TitleInformation = 5,
            TitleQuestion = 6, ButtonOK = 7, ButtonYes = 8, ButtonNo = 9, PasswordLabel = 10, TitleInfo = 11, InfoFileTypes = 12,
            HelpNoFile = 13, HelpTopic = 14, TitleCommandLine = 15, HelpUsage = 16, HelpFile = 17, HelpLanguageSave = 18, HelpLanguage = 19,
            HelpHelp = 20, SpliterTip = 21, ButtonRetry = 22, ButtonOverride = 23, ButtonCombine = 24, ButtonSkip = 25, ButtonCancel = 26,
            ActionCreate = 27, ActionCopy = 28, ActionShred = 29, PathRefused = 30;

        private static readonly string[] MyGerman =
        {
            "Hilfe", "Hilfe öffnen", "Temporären Ordner zerstören und beenden", "Zerstört auf Wunsch den temporären Ordner und beendet das Programm.",
            "Fehler", "Information", "Frage", "OK", "Ja", "Nein", "Kennwort:", "Programminformation", "Dateitypen:",
            "Die Hilfedatei {0} ist nicht vorhanden.", "Thema: {0}", "Befehlszeile", "Aufruf: {0}{1} [MultiLanguage=Save|de|en] [Help]",
            "{0}  öffnet eine Datei mit der Endung {1}", "MultiLanguage=Save  schreibt die Sprachdatei {0}", "MultiLanguage=de  zeigt die Texte auf Deutsch (en: Englisch)",
            "Help  zeigt dieses Fenster", "Ziehen ändert die Breite, Doppelklick blendet links aus oder ein.",
            "Wiederholen", "Ersetzen", "Zusammenführen", "Überspringen", "Abbrechen", "Erstellen: ", "Kopieren: ", "Zerstören: ",
            "Dieser Pfad kann nicht verwendet werden: "
        };

        private static readonly string[] MyEnglish =
        {
            "Help", "Open help", "Shred temporary folder and exit", "Destroys the temporary folder if wanted, then exits.",
            "Error", "Information", "Question", "OK", "Yes", "No", "Password:", "Program information", "File types:",
            "The help file {0} is not available.", "Topic: {0}", "Command line", "Usage: {0}{1} [MultiLanguage=Save|de|en] [Help]",
            "{0}  opens a file with the extension {1}", "MultiLanguage=Save  writes the language file {0}", "MultiLanguage=de  shows the texts in German (en: English)",
            "Help  shows this window", "Drag to change the width, double-click to hide or show the left side.",
            "Retry", "Override", "Combine", "Skip", "Cancel", "Create: ", "Copy: ", "Shred: ", "This path cannot be used: "
        };

        private static string MyTwoLetterISOLanguageName = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        private static string[] MyControlText;

        public static string TwoLetterISOLanguageName
        {
            get { return MyTwoLetterISOLanguageName; }
            set { MyTwoLetterISOLanguageName = value; MyControlText = null; }
        }

        /// <summary>The cached texts; the language XML overwrites its elements in place.</summary>
        public static string[] ControlText
        {
            get
            {
                if (MyControlText == null) MyControlText = (string[])(MyTwoLetterISOLanguageName == "de" ? MyGerman : MyEnglish).Clone();
                return MyControlText;
            }
        }
    }

    /// <summary>The texts of the file and folder dialogs (German for "de", else English).</summary>
    public static class TDFileThumbnailLanguage
    {
        internal const int OpenFile = 0, OpenFiles = 1, InsertFolder = 2, TempFolder = 3, SelectFolder = 4, AllFiles = 5;

        private static readonly string[] MyGerman = { "Datei öffnen", "Dateien auswählen", "Ordner zum Einfügen auswählen", "Ordner für die entpackte Datei auswählen", "Ordner auswählen", "Alle Dateien" };
        private static readonly string[] MyEnglish = { "Open file", "Select files", "Select the folder to insert", "Select a folder for the extracted file", "Select folder", "All files" };

        private static string MyTwoLetterISOLanguageName = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        private static string[] MyDialogText;

        public static string TwoLetterISOLanguageName
        {
            get { return MyTwoLetterISOLanguageName; }
            set { MyTwoLetterISOLanguageName = value; MyDialogText = null; }
        }

        public static string[] DialogText
        {
            get
            {
                if (MyDialogText == null) MyDialogText = (string[])(MyTwoLetterISOLanguageName == "de" ? MyGerman : MyEnglish).Clone();
                return MyDialogText;
            }
        }
    }
}
