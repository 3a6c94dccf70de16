/*
 * Describes one display group of file rows in an image-group list. It defines the group IDs for
 * nine file categories, index constants for tool columns, images, list entries and thumbnails, and
 * default and bounding values for image size and count. Each instance carries its own flags for
 * sorting, column updates, visibility and image quality, plus a horizontal and vertical image
 * count. MakeControlFlagsArray converts a group ID into its TDProtectedFileGroupFlags value by
 * array lookup.
 */
using System;
using System.Windows.Forms;

using IOSystem;
using TDDraw;
using TDDrawUser;
using TDMedia;

namespace TDFileProtected
{
    public class TDProtectedFileGroup : TDImageGroupItem
    {
        //ID
        public const byte IDImage = 0;
        public const byte IDSymbol = 1;
        public const byte IDAnimate = 2;
        public const byte IDAudio = 3;
        public const byte IDVideo = 4;
        public const byte IDDocument = 5;
        public const byte IDExecute = 6;
        public const byte IDLibrary = 7;
        /// <summary>
        /// The IDs run without gaps from 0 to 8, with IDVarious last. MakeControlFlagsArray sizes
        /// its table as IDVarious + 1 and uses each ID directly as an index, so a new ID needs a
        /// slot there as well.
        /// </summary>
        public const byte IDVarious = 8;


        //ToolColumnIndex
        public const Int32 ToolColumnIndexOpen = 0;
        public const Int32 ToolColumnIndexSymbol = 1;
        public const Int32 ToolColumnIndexName = 2;
        public const Int32 ToolColumnIndexExtension = 3;
        public const Int32 ToolColumnIndexSize = 4;
        

        //ToolImageIndex
        public const Int32 ToolImageIndexEmpty = -1;
        public const Int32 ToolImageIndexSize = 0;
        public const Int32 ToolImageIndexCount = 1;
        public const Int32 ToolImageIndexHighQuality = 2;
        public const Int32 ToolImageIndexLowQuality = 3;


        //ToolListIndex
        public const Int32 ToolListIndexPreview = 0;
        public const Int32 ToolListIndexOpen = 1;


        //ToolThumbnailIndex
        public const Int32 ToolThumbnailIndexPreview = 0;
        public const Int32 ToolThumbnailIndexOpen = 1;
        public const Int32 ToolThumbnailIndexTitle = 2;


        //ImageSize
        public const Int32 ImageSize = 100;
        /// <summary>
        /// The default ImageSize of 100 lies inside this 50 to 600 range.
        /// </summary>
        public const Int32 ImageMinSize = 50;
        public const Int32 ImageMaxSize = 600;
        
        
        //ImageCount
        public const Int32 ImageCount = 2;
        /// <summary>
        /// The default ImageCount of 2 lies inside this 1 to 6 range.
        /// </summary>
        public const Int32 ImageMinCount = 1;
        public const Int32 ImageMaxCount = 6;


        //ImageQuality
        public const Boolean ImageQuality = false;


        //UpdateSort
        public Boolean UpdateSort { get; set; }

        //UpdateColumn
        public Boolean UpdateColumn { get; set; }


        //Visible
        public Boolean Visible { get; set; }
        

        //UseMultiImageQuality
        public Boolean UseMultiImageQuality { get; set; }


        //UseImageQuality
        public Boolean UseImageQuality { get; set; }

        
        //Horizontal ImageCount
        public Int32 ImageCountX { get; set; }
        
        //Vertical ImageCount
        public Int32 ImageCountY { get; set; }
        

        //ID
        public Byte ID { get; set; }


        /// <summary>
        /// One ImageCount value sets both axes, so a count of 2 gives ImageCountX = 2 and
        /// ImageCountY = 2. The two axes can differ only after later assignment through the
        /// properties. The sort, column and visibility flags keep their default of false.
        /// </summary>
        public TDProtectedFileGroup(Boolean UseImageQuality, 
            Boolean UseMultiImageQuality, Byte ID, Int32 ImageCount)
        {
            this.UseImageQuality = UseImageQuality;
            this.UseMultiImageQuality = UseMultiImageQuality;
            this.ID = ID;
            this.ImageCountX = ImageCount;
            this.ImageCountY = ImageCount;
        }


        /// <summary>
        /// Returns a new nine-element table each time it is called, so callers may modify their
        /// copy. Every slot from IDImage (0) to IDVarious (8) is assigned, which means any group ID
        /// in that range resolves to its flag, e.g. table[IDAudio] gives
        /// TDProtectedFileGroupFlags.Audio.
        /// </summary>
        public static TDProtectedFileGroupFlags[] MakeControlFlagsArray()
        {
            TDProtectedFileGroupFlags[] FlagsArray =
                new TDProtectedFileGroupFlags[IDVarious + 1];

            FlagsArray[IDVarious] = TDProtectedFileGroupFlags.Various;
            FlagsArray[IDExecute] = TDProtectedFileGroupFlags.Execute;
            FlagsArray[IDLibrary] = TDProtectedFileGroupFlags.Library;
            FlagsArray[IDImage] = TDProtectedFileGroupFlags.Image;
            FlagsArray[IDSymbol] = TDProtectedFileGroupFlags.Symbol;
            FlagsArray[IDAnimate] = TDProtectedFileGroupFlags.Animate;
            FlagsArray[IDAudio] = TDProtectedFileGroupFlags.Audio;
            FlagsArray[IDVideo] = TDProtectedFileGroupFlags.Video;
            FlagsArray[IDDocument] = TDProtectedFileGroupFlags.Document;

            return FlagsArray;
        }
    }
}
