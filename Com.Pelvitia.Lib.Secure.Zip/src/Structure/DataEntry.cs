/*
 * Parses one data entry of an EPKG file. Starting at the offset a LocalTable gives, it checks the
 * entry's signature and size, reads the salt, auth code and trailing MAC, and records where the
 * payload starts and how long it is. The payload itself is not read. The read-only properties are
 * filled only once ReadDataEntry has completed.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Com.Pelvitia.Lib.Secure.Zip.Keys;

namespace Com.Pelvitia.Lib.Secure.Zip.Structure
{
    /// <summary>
    /// Data entry in EPKG file
    /// </summary>
    sealed class DataEntry
    {
        #region SIZE_VALUE

        public const int SIGNATURE_OFFSET = 0;
        public const int SALT_OFFSET_CALC_VAL = 26;

        public const int SIGNATURE_SIZE = 4;
        public const int SALT_SIZE = 16;
        public const int AUTH_CODE_SIZE = 2;
        public const int MAC_SIZE = 10;

        #endregion

        public const int SIGNATURE_VALUE = 0x65706B02;

        #region member variable

        private uint _signature;
        private byte[] _salt;
        private byte[] _authCode;
        private byte[] _mac;
        /// <summary>
        /// Absolute file offset of the first payload byte, which comes right after the auth code.
        /// </summary>
        private ulong _dataPositionOfSource;
        /// <summary>
        /// Payload length: the entry's DataSize minus the 28 bytes taken by the salt, auth code and
        /// MAC.
        /// </summary>
        private ulong _dataLength;

        private bool _deflated;
        #endregion

        #region constructor

        public DataEntry() { }
        #endregion

        #region property
        public uint Signature { get { return _signature; } }
        public byte[] Salt { get { return _salt; } }
        public byte[] AuthCode { get { return _authCode; } }
        public byte[] Mac { get { return _mac; } }
        public ulong DataPositionOfSource { get { return _dataPositionOfSource; } }
        public ulong DataLength { get { return _dataLength; } }

        #endregion

        #region public

        /// <summary>
        /// Read data entry
        /// </summary>
        /// <param name="epkgReader">epkg file reader</param>
        /// <param name="localTbl">local table that specifies the target data(compression object) getting from epkg file</param>
        /// <param name="appKey">application key</param>
        /// <returns></returns>
        public async Task ReadDataEntry(EpkgFileReader epkgReader, LocalTable localTbl, AppKey appKey)
        {
            ulong ptr = localTbl.DataOffset;
            try
            {
                _signature = await epkgReader.BinaryReadUInt32(ptr);
                if (this._signature != DataEntry.SIGNATURE_VALUE)
                    throw new FormatOfEpkgFileException("Signature(DataEntry) is disagreement.");

                // Entries shorter than 28 bytes are rejected here, which keeps the unsigned
                // subtractions below from wrapping around.
                if (localTbl.DataSize < DataEntry.SALT_SIZE + DataEntry.AUTH_CODE_SIZE + DataEntry.MAC_SIZE)
                    throw new FormatOfEpkgFileException("Size(DataEntry) is out of range.");

                // Forward the pointer to salt position
                ptr += (ulong)(30 + localTbl.FileNameLen + localTbl.ExtFieldLen);
                // Example: DataOffset 1000, FileNameLen 8, ExtFieldLen 0 and DataSize 100 put the
                // salt at 1038, the auth code at 1054, a 72-byte payload at 1056 and the MAC at
                // 1128.
                _salt = await epkgReader.BinaryRead(ptr, DataEntry.SALT_SIZE);
                ptr += DataEntry.SALT_SIZE;
                _authCode = await epkgReader.BinaryRead(ptr, DataEntry.AUTH_CODE_SIZE);

                ptr += DataEntry.AUTH_CODE_SIZE;
                _dataPositionOfSource = ptr;
                _dataLength = localTbl.DataSize - DataEntry.SALT_SIZE - DataEntry.AUTH_CODE_SIZE - DataEntry.MAC_SIZE;


                // Skips over the payload so the pointer lands on the MAC that follows it.
                ptr += localTbl.DataSize - DataEntry.SALT_SIZE - DataEntry.AUTH_CODE_SIZE - DataEntry.MAC_SIZE;

                _mac = await epkgReader.BinaryRead(ptr, DataEntry.MAC_SIZE);

                // Only a CompStat of 0x08 marks the entry as deflated.
                _deflated = localTbl.CompStat == 0x08 ? true : false;
            }
            catch (DecryptOfEpkgFileException)
            {
                // Format and decryption errors pass through unchanged; any other failure, such as
                // a read error, is wrapped in an IOException.
                throw;
            }
            catch (FormatOfEpkgFileException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new IOException("DataEntry read error.", e);
            }
        }

        #endregion

        #region private

        #endregion
    }
}
