/*
 * Pairs a group ID byte with a file type. The parameterless constructor allows both values to be
 * set later through the properties.
 */
using System;
using TDMedia;

namespace TDFileProtected
{
    public class TDProtectedFileGroupType
    {
        //ID
        public byte ID { get; set; }

        //Type
        public TDFileType Type { get; set; }

        public TDProtectedFileGroupType() { }

        public TDProtectedFileGroupType(byte ID, TDFileType Type)
        {
            this.ID = ID;
            this.Type = Type;
        }
    }
}
