/*
 * Represents one protected file as a row in the image-group list. A row's data comes either from a
 * path or from an offset into memory. It holds the name, extension, size and type, and it parses a
 * numeric "(n)" in the name so that numbered copies can be matched. The MakeRow factories build
 * the row and then fill its name, extension, size and full-name text items. IsNew and ChangedState
 * depend on those filled items to recolor the text. SaveSize estimates the number of bytes the
 * entry needs when stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using IOSystem;
using TDDrawUser;
using TDMedia;

namespace TDFileProtected
{
    public class TDProtectedFileRow : 
        TDImageGroupRowItem, ITDProtectedItem
    {
        //TextIndex
        public const Int32 TextIndexName = 0;
        public const Int32 TextIndexExtension = 1;
        public const Int32 TextIndexSize = 2;
        public const Int32 TextIndexFullName = 3;
        /// <summary>
        /// MakeRow fills only indexes 0 to 3. TextIndexVarious and the rest of the eight
        /// TextMaxCount slots stay null until other code assigns them.
        /// </summary>
        public const Int32 TextIndexVarious = 4;


        //TextCount
        public const Int32 TextCountGroupImage = 2;
        public const Int32 TextCountGroupAudio = 5;
        public const Int32 TextCountGroupVideo = 3;
        public const Int32 TextCountGroupSymbol = 3;
        public const Int32 TextCountGroupAnimate = 3;
        public const Int32 TextCountGroupExecute = 5;
        public const Int32 TextCountGroupLibrary = 5;
        public const Int32 TextMaxCount = 8;


        //ImageIndex
        public const Int32 ImageIndexSymbol = 0;
        public const Int32 ImageIndexThumbnail = 1;
        public const Int32 ImageMaxCount = 2;
        

        //TextColor
        public const UInt32 TextColor = 0xFF000000;
        /// <summary>
        /// Rows marked new show their name and full name in NewTextColor. All other rows use
        /// TextColor.
        /// </summary>
        public const UInt32 NewTextColor = 0xFF008000;

        //New
        private Boolean MyIsNew;


        //Path
        public String Path { get; set; }

        
        //EqualName
        public String EqualName { get; set; }


        //EqualIndex
        public Int32 EqualIndex { get; set; }

        
        //UpdateID
        public Byte UpdateID { get; set; }


        //Extension
        public String Extension { get; set; }


        //Type
        public TDFileType Type { get; set; }


        //MemoryOffset
        public UInt64 MemoryOffset { get; set; }

        //Memory
        public IOFileMemory Memory { get; set; }


        //GroupID
        public Byte GroupID { get; set; }


        //Image Size
        public Int64 ImageSize { get; set; }

        //Image Original Size
        public Size ImageOriginalSize { get; set; }

        
        //New
        public Boolean IsNew
        {
            get
            {
                return MyIsNew;
            }
            set
            {
                // The early return skips recoloring when the value is unchanged. Both the name
                // slot and the full-name slot must already hold text items, so this setter works
                // only on rows whose TextArray has been filled, as MakeRow does.
                if ( MyIsNew == value ) return;
                
                UInt32 Color = value ? NewTextColor : TextColor;

                TextArray[TextIndexName].Color = Color;
                TextArray[TextIndexFullName].Color = Color;
                MyIsNew = value;
            }
        }


        //IsMemory
        public Boolean IsMemory
        {
            get
            {
                return Memory != null;
            }
        }


        //IsFile
        public Boolean IsFile
        {
            get
            {
                // The result is true for every row, whether or not Memory is set.
                return true;
            }
        }


        //Name
        public String Name { get; set; }

        
        //Size
        public Int64 Size { get; set; }

        //SaveSize
        public Int64 SaveSize
        {
            get
            {
                Boolean Valid = false;
                // The Valid flag that GetStringLength reports is not checked, so its length is
                // used in every case.
                Int64 NameLength = IOFileProtectedMemory.GetStringLength(Name, ref Valid);

                // Base overhead is 8 bytes, plus the name length, plus 1. For example, a 10-byte
                // name gives 19.
                Int64 Save = 8 + NameLength + 1;

                Int64 Common = Size;
                // Adds bytes according to how wide Size is. Above 0xFF it adds 1, above 0xFFFF it
                // adds 3, and above 0xFFFFFFFF it adds 7. For example, Size 300 with a 10-byte
                // name gives 19 + 1 = 20 overhead, and SaveSize returns 320.
                if (Common > 0xFF)
                {
                    if (Common > 0xFFFF)
                    {
                        if (Common > 0xFFFFFFFF) Save += 7;
                        else Save += 3;
                    }
                    else Save += 1;
                }

                if (NameLength > 0xFF) Save += 1;


                // When the overhead alone exceeds 0xFFFF, only the raw Size is reported.
                if (Save > 0xFFFF) return Size;

                return Save + Size;
            }
        }

        
        public TDProtectedFileRow(Boolean IsNew, 
            String Name, String Path, Int64 Size)
        {
            // Every new row starts in the IDVarious group, whichever constructor creates it.
            GroupID = TDProtectedFileGroup.IDVarious;

            this.Name = Name;
            Extension = IOFile.GetExtension(Name);
            this.Path = Path;
            this.Size = Size;

            // The backing field is set here, not the IsNew setter. The setter writes into
            // TextArray, which is still unallocated at this point and has no items until MakeRow
            // fills it.
            this.MyIsNew = IsNew;
            SetEqualValues();

            //Image
            ImageArray = new TDImageGroupImageItem[ImageMaxCount];

            //Text
            TextArray = new TDImageGroupTextItem[TextMaxCount];
        }


        public TDProtectedFileRow(Boolean IsNew, 
            String Name, UInt64 MemoryOffset, Int64 Size)
        {
            GroupID = TDProtectedFileGroup.IDVarious;

            this.Name = Name;
            Extension = IOFile.GetExtension(Name);
            this.MemoryOffset = MemoryOffset;
            this.Size = Size;

            this.MyIsNew = IsNew;
            SetEqualValues();

            //Image
            ImageArray = new TDImageGroupImageItem[ImageMaxCount];

            //Text
            TextArray = new TDImageGroupTextItem[TextMaxCount];
        }


        /// <summary>
        /// Detects a numbered name such as "photo (3).jpg". The '(' sits at index 6, so Left = 7,
        /// and ')' sits at index 8, so Length = 1. "3" parses, so EqualIndex becomes 3, and
        /// EqualName becomes the lowercased result of IOFile.GetNameWithoutExtension("photo
        /// ().jpg"). If there is no '(', if ')' comes first, or if the text between them is not an
        /// Int32, EqualName stays null and EqualIndex stays 0. A null Name throws.
        /// </summary>
        private void SetEqualValues()
        {
            EqualName = null;
            EqualIndex = 0;

            Int32 Left = Name.IndexOf('(') + 1;
            if (Left > 0)
            {
                Int32 Length = Name.IndexOf(')') - Left;
                if (Length > 0)
                {
                    Int32 Index;
                    if (Int32.TryParse(Name.Substring(Left, Length), out Index))
                    {
                        EqualName = IOFile.GetNameWithoutExtension(
                            Name.Remove(Left, Length)).ToLower();
                        EqualIndex = Index;
                    }
                }
            }
        }


        /// <summary>
        /// Only Name, Extension and the equality values are refreshed. The text items already in
        /// TextArray keep showing the old name.
        /// </summary>
        public void ChangedName(String Name)
        {
            this.Name = Name;
            this.Extension = IOFile.GetFileNameExtension(Name);
            SetEqualValues();            
        }


        /// <summary>
        /// The IsNew setter already recolors when the state changes. The two assignments after it
        /// reapply the color even when the state is unchanged.
        /// </summary>
        public void ChangedState(Boolean IsNew)
        {
            UInt32 Color = IsNew ? NewTextColor : TextColor;

            this.IsNew = IsNew;
            TextArray[TextIndexName].Color = Color;
            TextArray[TextIndexFullName].Color = Color;
        }


        /// <summary>
        /// Uses 1024-based steps. 0 gives "0 Byte", 1023 gives "1023 Bytes", 1536 gives 1536 / 1024
        /// = 1.5, shown as "1.5 KB", and 3 * 1024^3 gives "3.0 GB". Group separators from "#,#.0"
        /// appear from 1,000 units up, following the current culture.
        /// </summary>
        public static String GetFileSize(Int64 ByteSize)
        {
            if (ByteSize < 1024)
            {
                if (ByteSize == 0) return "0 Byte";

                return ByteSize.ToString() + " Bytes";
            }

            if (ByteSize < 1024 * 1024)
            {
                Double Size = ((Double)ByteSize) / 1024;
                return Size.ToString("#,#.0") + " KB";
            }

            if (ByteSize < 1024 * 1024 * 1024)
            {
                Double Size = ((Double)ByteSize) / (1024 * 1024);
                return Size.ToString("#,#.0") + " MB";

            }

            Double GBSize = ((Double)ByteSize) / (1024 * 1024 * 1024);
            return GBSize.ToString("#,#.0") + " GB";
        }


        /// <summary>
        /// Builds a path-based row and fills its four display texts. The name slot holds the name
        /// without extension, and the extension slot holds the extension without its leading dot.
        /// Only the name and full-name slots get the new or normal color, and the size slot is
        /// always created with false as its first argument. ImageArray stays empty.
        /// </summary>
        public static TDProtectedFileRow MakeRow(Boolean IsNew, 
            Boolean UseChangedName, String Name, String Path, Int64 Size)
        {
            TDProtectedFileRow RowItem = new TDProtectedFileRow(IsNew, Name, Path, Size);

            UInt32 Color = IsNew ? 
                TDProtectedFileRow.NewTextColor : TDProtectedFileRow.TextColor;

            String TypeString = RowItem.Extension.TrimStart('.');

            RowItem.TextArray[TextIndexName] = new TDImageGroupTextItem(UseChangedName,
                IOFile.GetNameWithoutExtension(RowItem.Name), Color);
            RowItem.TextArray[TextIndexExtension] = new TDImageGroupTextItem(UseChangedName, TypeString);
            RowItem.TextArray[TextIndexSize] = new TDImageGroupTextItem(false,
                GetFileSize(Size), TDTextAlignment.CenterWithoutSpace);
            RowItem.TextArray[TextIndexFullName] = new TDImageGroupTextItem(UseChangedName,
                RowItem.Name, Color);

            return RowItem;
        }


        /// <summary>
        /// Same as the path overload, but the row refers to data at MemoryOffset.
        /// </summary>
        public static TDProtectedFileRow MakeRow(Boolean IsNew,
            Boolean UseChangedName, String Name, UInt64 MemoryOffset, Int64 Size)
        {
            TDProtectedFileRow RowItem = new TDProtectedFileRow(IsNew, Name, MemoryOffset, Size);

            UInt32 Color = IsNew ?
                TDProtectedFileRow.NewTextColor : TDProtectedFileRow.TextColor;

            String TypeString = RowItem.Extension.TrimStart('.');

            RowItem.TextArray[TextIndexName] = new TDImageGroupTextItem(UseChangedName,
                IOFile.GetNameWithoutExtension(RowItem.Name), Color);
            RowItem.TextArray[TextIndexExtension] = new TDImageGroupTextItem(UseChangedName, TypeString);
            RowItem.TextArray[TextIndexSize] = new TDImageGroupTextItem(false,
                GetFileSize(Size), TDTextAlignment.CenterWithoutSpace);
            RowItem.TextArray[TextIndexFullName] = new TDImageGroupTextItem(UseChangedName,
                RowItem.Name, Color);

            return RowItem;
        }
    }

}
