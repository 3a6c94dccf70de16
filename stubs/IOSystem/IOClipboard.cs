// Stand-in for IOClipboard of the maker's IOSystem library (not available), written from its callers
// in src/: the program's own data on the Windows Forms clipboard, and file lists from other programs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using TDDrawUser;

namespace IOSystem
{
    public static class IOClipboard
    {
        /// <summary>The data this program put on the clipboard; its payloads live until Release.</summary>
        private static IODragData MyData;

        /// <summary>The window handle stored under Format ("TDProtectHandle"), or zero.</summary>
        public static IntPtr GetHandle(string Format)
        {
            long Value;
            return long.TryParse(GetData(Format) as string, out Value) ? new IntPtr(Value) : IntPtr.Zero;
        }

        /// <summary>Whether data under Format can be read: Mono lists every format that an owner answers.</summary>
        public static bool ContainsData(string Format)
        {
            return GetData(Format) != null;
        }

        /// <summary>
        /// The data under Format, or null. An owner that answers every format (xclip) gives Mono
        /// bytes under this program's formats that it cannot deserialize: that content counts as absent.
        /// </summary>
        private static object GetData(string Format)
        {
            try
            {
                return Clipboard.GetData(Format);
            }
            catch (SerializationException)
            {
                return null;
            }
        }

        public static void SetDataObject(IODragData Data)
        {
            if (MyData != Data) Release();
            MyData = Data;
            Clipboard.SetDataObject(Data);
            TDWindowDevice.RaiseClipboardChanged();
        }

        public static void Clear()
        {
            Clipboard.Clear();
            TDWindowDevice.RaiseClipboardChanged();
        }

        /// <summary>Drops the payloads of this program's clipboard data.</summary>
        public static void Release()
        {
            if (MyData == null) return;
            MyData.ReleaseAll();
            MyData = null;
        }

        /// <summary>
        /// The file list on the clipboard, or null. Mono gives a file list copied in a file manager
        /// (text/uri-list) as text: it counts when every line is a file URI or an existing absolute path.
        /// </summary>
        public static string[] GetFileDrop()
        {
            object Data = GetData(DataFormats.FileDrop);
            if (Data is string[]) return (string[])Data;
            StringCollection Collection = Data as StringCollection;
            if (Collection != null)
            {
                string[] Array = new string[Collection.Count];
                Collection.CopyTo(Array, 0);
                return Array;
            }
            string Text = GetData(DataFormats.UnicodeText) as string ?? "";
            List<string> List = new List<string>();
            foreach (string Line in Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string Path = Line.Trim();
                Uri Link;
                if (Path.StartsWith("file://") && Uri.TryCreate(Path, UriKind.Absolute, out Link)) Path = Link.LocalPath;
                else if (!System.IO.Path.IsPathRooted(Path) || !(File.Exists(Path) || Directory.Exists(Path))) return null;
                if (Path.Length > 1) Path = Path.TrimEnd(System.IO.Path.DirectorySeparatorChar);
                List.Add(Path);
            }
            return List.Count == 0 ? null : List.ToArray();
        }
    }
}
