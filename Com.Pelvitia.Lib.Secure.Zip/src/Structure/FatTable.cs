/*
 * Parses the table block held by an EndOfFatTable into LocalTable entries keyed by file name.
 * ReadFatTbl first reads the end-of-table record to learn the entry count. It then walks that many
 * records back to back from offset zero, each starting where the previous record's computed length
 * ends. EndOfTbl and LocalTableMap stay null until ReadFatTbl has run.
 */
using System;
using System.Collections.Generic;

using Com.Pelvitia.Lib.Secure.Zip;

namespace Com.Pelvitia.Lib.Secure.Zip.Structure
{
    public class FatTable
    {
        private EndOfTable endOfTbl;

        public IDictionary<string, LocalTable> _localTableMap;

        public FatTable()
        {
        }

        public EndOfTable EndOfTbl
        {
            get
            {
                return endOfTbl;
            }
        }

        public IDictionary<string, LocalTable> LocalTableMap
        {
            get
            {
                return _localTableMap;
            }
        }

        public void ReadFatTbl(EndOfFatTable endOfFatTbl)
        {
            try
            {
                this.endOfTbl = new EndOfTable();
                endOfTbl.ReadEndOfTbl(endOfFatTbl.FatTbl);

                _localTableMap = new Dictionary<string, LocalTable>();

                // Running offset into the table; e.g. a first record of length 92 puts the second
                // at 92.
                uint startPos = 0;
                for (int i = 0; i < endOfTbl.TotalTblNum; i++)
                {
                    // Local table.
                    LocalTable localTbl = new LocalTable(i);

                    localTbl.ReadLocalTbl(endOfFatTbl.FatTbl, startPos);
                    // Add throws on a duplicate file name, which ends the read and leaves the
                    // entries parsed so far in the map.
                    _localTableMap.Add(localTbl.FileName, localTbl);

                    startPos = startPos + localTbl.LocalTblLen;
                }

            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so failures reach the caller unchanged.
                throw;
            }
        }
    }
}
