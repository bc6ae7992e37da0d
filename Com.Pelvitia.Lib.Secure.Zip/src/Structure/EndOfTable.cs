/*
 * Reads the end-of-table record from the tail of a decrypted FAT table. Each field is found by
 * counting back a fixed number of bytes from the array's end, and the signature is checked before
 * the entry count, table size and start position are stored.
 */
using System;

namespace Com.Pelvitia.Lib.Secure.Zip.Structure
{
    /// <summary>
    /// End of Table
    /// 
    /// [signature](4byte)
    /// [TotalTblNum](2byte)
    /// [tableSzie](4byte)
    /// [startTblPos](4byte)
    /// </summary>
    public sealed class EndOfTable
    {
        #region SIZE_VALUE
        /// <summary>
        /// Offsets count back from the array's end. For a 100-byte table the signature is at 78,
        /// the count at 88, the size at 90 and the start position at 94; the six bytes after the
        /// signature and the last two are not read.
        /// </summary>
        private const int SIGNATURE_EOT_OFFSET = 22,
                        TOTAL_TBL_NUM_EOT_OFFSET = 12,
                        TBL_SIZE_EOT_OFFSET = 10,
                        START_TBL_POS_EOT_OFFSET = 6;
        private const int SIGNATURE_SIZE = 4,
                        TOTAL_TBL_NUM_SIZE = 2,
                        TBL_SIZE_SIZE = 4,
                        START_TBL_POS_SIZE = 4;

        #endregion

        private const int SIGNATURE_VALUE = 0x06054b50;        
        #region member variable
        private uint signature;
        private ushort totalTblNum;
        private uint tblSize;
        private uint startTblPos;
        #endregion

        #region property
        internal uint Signature { get { return signature; } }
        internal ushort TotalTblNum { get { return totalTblNum; } }
        internal uint TblSize { get { return tblSize; } }
        internal uint StartTblPos { get { return startTblPos; } }
        #endregion

        #region public

        /// <summary>
        /// Read end of table
        /// </summary>
        /// <param name="fatTbl">decrypted FAT table</param>
        internal void ReadEndOfTbl(byte[] fatTbl)
        {
            int len = fatTbl.Length;

            // An array shorter than 22 bytes gives a negative index, which BitConverter rejects
            // with an exception. Values are decoded in the machine's byte order.
            signature = BitConverter.ToUInt32(fatTbl, len - SIGNATURE_EOT_OFFSET);
            if(signature != SIGNATURE_VALUE)
                throw new FormatOfEpkgFileException("Signature(End of Table) is disagreement.");

            totalTblNum = BitConverter.ToUInt16(fatTbl, len - TOTAL_TBL_NUM_EOT_OFFSET);
            tblSize = BitConverter.ToUInt32(fatTbl, len - TBL_SIZE_EOT_OFFSET);
            startTblPos = BitConverter.ToUInt32(fatTbl, len - START_TBL_POS_EOT_OFFSET);

        }


        #endregion

    }
}
