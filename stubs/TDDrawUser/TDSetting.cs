// Stand-in for TDGlobalSetting and TDSetting of the maker's TDDrawUser library (not available),
// written from their callers in src/: zoom helpers for the screen's DPI, and settings kept per
// module in a file in the user's configuration folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TDDraw;

namespace TDDrawUser
{
    public static class TDGlobalSetting
    {
        private static double MyZoom;

        /// <summary>Screen zoom: 1 at 96 DPI, 1.5 at 144, 2 at 192.</summary>
        internal static double Zoom
        {
            get
            {
                if (MyZoom == 0)
                {
                    MyZoom = 1;
                    try
                    {
                        using (Graphics G = Graphics.FromHwnd(IntPtr.Zero)) MyZoom = Math.Max(1, Math.Round(G.DpiX / 96 * 2) / 2);
                    }
                    catch (Exception)
                    {
                    }
                }
                return MyZoom;
            }
        }

        /// <summary>The settings file; the folder follows the program's name.</summary>
        internal static string SettingPath
        {
            get
            {
                Assembly Entry = Assembly.GetEntryAssembly();
                string Name = Entry == null ? "TDDrawUser" : Entry.GetName().Name;
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Name), "Settings.txt");
            }
        }

        public static TDDrawImage ZoomImage(Bitmap Small, Bitmap Middle, Bitmap Large, int Width, int Height)
        {
            Bitmap Source = Zoom >= 2 ? Large : Zoom >= 1.5 ? Middle : Small;
            return TDDrawImage.FromImage(Source);
        }

        public static int ZoomInt32(int Value)
        {
            return (int)Math.Round(Value * Zoom);
        }

        public static int ZoomInt32Min(int Value)
        {
            return Math.Max(Value, ZoomInt32(Value));
        }

        public static Size ZoomSize(int Width, int Height)
        {
            return new Size(ZoomInt32(Width), ZoomInt32(Height));
        }

        public static Padding ZoomPadding(int Left, int Top, int Right, int Bottom)
        {
            return new Padding(ZoomInt32(Left), ZoomInt32(Top), ZoomInt32(Right), ZoomInt32(Bottom));
        }

        public static Padding ZoomPaddingMin(int Left, int Top, int Right, int Bottom)
        {
            return new Padding(ZoomInt32Min(Left), ZoomInt32Min(Top), ZoomInt32Min(Right), ZoomInt32Min(Bottom));
        }

        public static Rectangle ZoomRectangle(int X, int Y, int Width, int Height)
        {
            return new Rectangle(ZoomInt32(X), ZoomInt32(Y), ZoomInt32(Width), ZoomInt32(Height));
        }

        /// <summary>Start mode that shows the program's info window first.</summary>
        public static bool ShowWindow
        {
            get { return TDSetting.GetModuleAlways("TDGlobalSetting").GetBoolean("ShowWindow", false); }
        }

        /// <summary>Whether the info window asks the program to close and start again.</summary>
        public static bool UseRestart
        {
            get { return TDSetting.GetModuleAlways("TDGlobalSetting").GetBoolean("UseRestart", false); }
        }

        public static string DisplayISOLanguage
        {
            get { return TDSetting.GetModuleAlways("TDGlobalSetting").GetString("DisplayISOLanguage", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName); }
        }

        public static void LoadValues()
        {
            TDSetting.Load();
        }

        public static void SaveValues()
        {
            TDSetting.Save();
        }
    }

    /// <summary>One module's section of the settings file.</summary>
    public class TDSetting
    {
        private static Dictionary<string, TDSetting> MyModules;
        private readonly Dictionary<string, string> MyValues = new Dictionary<string, string>();

        internal static void Load()
        {
            MyModules = new Dictionary<string, TDSetting>();
            string FilePath = TDGlobalSetting.SettingPath;
            if (!File.Exists(FilePath)) return;
            foreach (string Line in File.ReadAllLines(FilePath))
            {
                string[] Part = Line.Split('\t');
                if (Part.Length != 3) continue;
                GetModuleAlways(Uri.UnescapeDataString(Part[0])).MyValues[Uri.UnescapeDataString(Part[1])] = Uri.UnescapeDataString(Part[2]);
            }
        }

        internal static void Save()
        {
            if (MyModules == null) return;
            List<string> Lines = new List<string>();
            foreach (KeyValuePair<string, TDSetting> Module in MyModules)
            {
                foreach (KeyValuePair<string, string> Value in Module.Value.MyValues)
                {
                    if (Value.Value == null) continue;
                    Lines.Add(Uri.EscapeDataString(Module.Key) + "\t" + Uri.EscapeDataString(Value.Key) + "\t" + Uri.EscapeDataString(Value.Value));
                }
            }
            string FilePath = TDGlobalSetting.SettingPath;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, Lines.ToArray());
        }

        public static TDSetting GetModuleAlways(string Module)
        {
            if (MyModules == null) Load();
            TDSetting Setting;
            if (!MyModules.TryGetValue(Module, out Setting))
            {
                Setting = new TDSetting();
                MyModules[Module] = Setting;
            }
            return Setting;
        }

        private bool TryGet(string Key, out string Value)
        {
            return MyValues.TryGetValue(Key, out Value) && Value != null;
        }

        public bool GetBoolean(string Key, bool Default)
        {
            string Text;
            bool Value;
            return TryGet(Key, out Text) && bool.TryParse(Text, out Value) ? Value : Default;
        }

        public string GetString(string Key, string Default)
        {
            string Text;
            return TryGet(Key, out Text) ? Text : Default;
        }

        public int GetInt32(string Key, int Min, int Max, int Default)
        {
            string Text;
            int Value;
            if (!TryGet(Key, out Text) || !int.TryParse(Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out Value)) return Default;
            return Math.Min(Max, Math.Max(Min, Value));
        }

        public double GetDouble(string Key, double Min, double Max, double Default)
        {
            string Text;
            double Value;
            if (!TryGet(Key, out Text) || !double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out Value)) return Default;
            return Math.Min(Max, Math.Max(Min, Value));
        }

        public byte GetByte(string Key, byte Min, byte Max, byte Default)
        {
            return (byte)GetInt32(Key, Min, Max, Default);
        }

        public void SetBoolean(string Key, bool Value) { MyValues[Key] = Value.ToString(); }
        public void SetString(string Key, string Value) { MyValues[Key] = Value; }
        public void SetInt32(string Key, int Value) { MyValues[Key] = Value.ToString(CultureInfo.InvariantCulture); }
        public void SetDouble(string Key, double Value) { MyValues[Key] = Value.ToString("R", CultureInfo.InvariantCulture); }
        public void SetByte(string Key, byte Value) { SetInt32(Key, Value); }
        public void RemoveItem(string Key) { MyValues.Remove(Key); }
    }
}
