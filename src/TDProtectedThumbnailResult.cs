/*
 * Bundles the thumbnail outputs for one file row: image, icon, player item, text items and file
 * type. The constructor copies the row's Type once, so a later reassignment of RowItem.Type is not
 * reflected. All other members stay null until assigned.
 */
using System;
using TDMedia;
using TDDrawUser;

namespace TDFileProtected
{
    public class TDProtectedThumbnailResult
    {
        //RowItem
        public TDProtectedFileRow RowItem { get; set; }

        //ImageItem        
        public TDImageGroupImageItem ImageItem { get; set; }

        //FileIcon
        public TDImageGroupImageItem FileIcon { get; set; }

        //FileType
        public TDFileType FileType { get; set; }

        //PlayerItem
        public TDImageGroupPlayerItem PlayerItem { get; set; }

        //TextItemArray
        public TDImageGroupTextItem[] TextItemArray { get; set; }


        public TDProtectedThumbnailResult(TDProtectedFileRow RowItem)
        {
            this.FileType = RowItem.Type;            
            this.RowItem = RowItem;
        }
    }
}
