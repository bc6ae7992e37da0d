/*
 * Decodes one entry record from the table buffer at a given start offset. ReadLocalTbl checks the
 * leading signature, then reads fixed-offset size, length and data-offset fields in host byte
 * order via BitConverter. It decodes the UTF-8 file name, reads a two-byte value placed after the
 * name, and computes the record's total length so FatTable can find the next record. All fields
 * keep default values until ReadLocalTbl is called.
 */
using System;
using System.Text;

namespace Com.Pelvitia.Lib.Secure.Zip.Structure
{
    public sealed class LocalTable
    {
        /// <summary>
        /// Byte offsets relative to the record start; the fixed header spans 46 bytes, and the file
        /// name begins right after it.
        /// </summary>
        private const int SIGNATURE_OFFSET = 0;
        private const int COMP_TYPE_OFFSET = 10;
        private const int DATA_SIZE_OFFSET = 20;
        private const int DATA_SIZE_OFFSET2 = 24;
        private const int FILE_NAME_LEN_OFFSET = 28;
        private const int EXT_FIELD_LEN_OFFSET = 30;
        private const int FILE_COMMENT_LEN_OFFSET = 32;
        private const int DATA_OFFSET_OFFSET = 42;
        private const int FILE_NAME_OFFSET = 46;
        /// <summary>
        /// Unlike the other offsets, this one counts from the first byte after the file name, not
        /// from the record start.
        /// </summary>
        private const int EXT_FILED_COMP_STAT_OFFSET = 9;

        /// <summary>
        /// Required value of the record's first four bytes, read in host byte order.
        /// </summary>
        private const int SIGNATURE_VALUE = 33639248;

        private readonly int index;

        private uint signature;
        private ushort compType;
        private uint dataSize;
        private uint dataSize_after_uncompress;
        private ushort fileNameLen;
        private ushort extFieldLen;
        private ushort fileCommentLen;
        private uint dataOffset;
        private string fileName;
        private ushort compStat;

        /// <summary>
        /// Total record length in bytes, also exposed through LocalTblLen and set by ReadLocalTbl.
        /// </summary>
        public uint localTblLen;

        public LocalTable(int index)
        {
            this.index = index;
        }

        internal int Index
        {
            get
            {
                return index;
            }
        }

        internal uint Signature
        {
            get
            {
                return this.signature;
            }
        }

        internal ushort CompType
        {
            get
            {
                return this.compType;
            }
        }

        internal uint DataSize
        {
            get
            {
                return this.dataSize;
            }
        }

        internal uint DataSize_after_uncompress
        {
            get
            {
                return this.dataSize_after_uncompress;
            }
        }

        internal ushort FileNameLen
        {
            get
            {
                return this.fileNameLen;
            }
        }

        internal ushort ExtFieldLen
        {
            get
            {
                return this.extFieldLen;
            }
        }

        internal uint DataOffset
        {
            get
            {
                return this.dataOffset;
            }
        }

        internal string FileName
        {
            get
            {
                return this.fileName;
            }
        }

        internal ushort CompStat
        {
            get
            {
                return this.compStat;
            }
        }

        internal uint LocalTblLen
        {
            get
            {
                return this.localTblLen;
            }
        }

        internal void ReadLocalTbl(byte[] fatTbl, ulong startPos)
        {
            // Each read casts startPos plus the offset to int; BitConverter throws if too few
            // bytes remain at that position.
            this.signature = BitConverter.ToUInt32(fatTbl, (int)(startPos + SIGNATURE_OFFSET));
            // A mismatch stops parsing before any other field is set.
            if (this.signature != SIGNATURE_VALUE)
            {
                throw new FormatOfEpkgFileException("Signature(Local table) is disagreement.");
            }

            this.compType = BitConverter.ToUInt16(fatTbl, (int)(startPos + COMP_TYPE_OFFSET));
            this.dataSize = BitConverter.ToUInt32(fatTbl, (int)(startPos + DATA_SIZE_OFFSET));
            this.dataSize_after_uncompress = BitConverter.ToUInt32(fatTbl, (int)(startPos + DATA_SIZE_OFFSET2));
            this.fileNameLen = BitConverter.ToUInt16(fatTbl, (int)(startPos + FILE_NAME_LEN_OFFSET));
            this.extFieldLen = BitConverter.ToUInt16(fatTbl, (int)(startPos + EXT_FIELD_LEN_OFFSET));
            this.fileCommentLen = BitConverter.ToUInt16(fatTbl, (int)(startPos + FILE_COMMENT_LEN_OFFSET));
            this.dataOffset = BitConverter.ToUInt32(fatTbl, (int)(startPos + DATA_OFFSET_OFFSET));
            // The name bytes are decoded as UTF-8; a length of zero yields an empty string.
            this.fileName = Encoding.UTF8.GetString(fatTbl, (int)(startPos + FILE_NAME_OFFSET), this.fileNameLen);

            // First byte after the name; e.g. startPos 0 with a 10-byte name gives 56, so compStat
            // is read from bytes 65 and 66.
            int pos = (int)(startPos + FILE_NAME_OFFSET + this.fileNameLen);

            // "0"の場合、圧縮なしを表す。
            // "8"の場合、deflate圧縮を表す。[RFC1951参照]
            // "N"の場合、NONE方式を表す。
            this.compStat = BitConverter.ToUInt16(fatTbl, pos + EXT_FILED_COMP_STAT_OFFSET);

            // Header plus the variable parts; e.g. a 10-byte name, a 36-byte extension field and
            // no comment give 46 + 10 + 36 + 0 = 92.
            this.localTblLen = (uint)(FILE_NAME_OFFSET + this.fileNameLen + this.extFieldLen + this.fileCommentLen);
        }
    }
}
