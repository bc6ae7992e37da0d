using System;
using System.IO;
using System.Threading.Tasks;
using Com.Pelvitia.Lib.Secure.Zip.Keys;

namespace Com.Pelvitia.Lib.Secure.Zip.Structure
{
    /// <summary>
    /// 
    /// FAT table header
    /// 
    /// [signature](4byte)
    /// [salt]=ESD.Salt(16byte)
    /// [iv][chk_iv](4+4byte)
    /// AES-256 sized(8byte)
    /// [authcode]=ESD.AuthCode(2byte)
    /// [mac]=ESD.MAC(10byte)
    /// FAT aes 256byte(aes256 length)
    /// 
    /// FAT table
    /// [start_signature](4byte)
    /// [Local hdr1](64byte)
    ///     [fileOffset](8 byte) = localtable = "data entry" resource offset.(next data entry header offset)
    ///     
    /// [Local hdr2](64byte)
    ///
    ///  :
    ///  
    /// [Local hdrN](64byte)
    ///
    /// End table
    /// [TotalTblNum](2byte) = Entry number
    /// [tableSzie](4byte) = FAT table size (this length)
    /// [startTblPos](4byte) = Local Table start position from collection start position
    /// [End signature](4byte)
    /// 
    /// </summary>
    public sealed class EndOfFatTable
    {
        #region SIZE_VALUE

        public const int END_SIG_EOF_OFFSET = 4;
        private const int AES_256_SIZE_EOF_OFFSET = 4 + AES_256_SIZE_SIZE;// END_SIG_SIZE + AES_256_SIZE_SIZE;
        private const int MAC_EOF_OFFSET = 4 + AES_256_SIZE_SIZE + MAC_SIZE; // END_SIG_SIZE + AES_256_SIZE_SIZE + MAC_SIZE;

        private const int START_SIG_SIZE = 4;
        private const int SALT_SIZE = 16;
        private const int AUTH_CODE_SIZE = 2;
        private const int MAC_SIZE = 10;
        private const int AES_256_SIZE_SIZE = 8;   // ******* aes padding buffer size 8 *********
        private const int END_SIG_SIZE = 4;
        #endregion

        public const int SIGNATURE_VALUE = 0x65706B02;

        #region member variable
        private uint sSignature;
        private byte[] salt;
        private byte[] authCode;
        private byte[] aes256FatTbl;
        private byte[] fatTbl;
        private byte[] mac;
        private ulong aes256Size;
        private uint eSignature;
        #endregion

        #region property
        internal uint StartSignature { get { return sSignature; } }
        internal byte[] Salt { get { return salt; } }
        internal byte[] AuthCode { get { return authCode; } }
        internal byte[] Aes256FatTbl { get { return aes256FatTbl; } }
        internal byte[] FatTbl { get { return fatTbl; } }
        internal byte[] Mac { get { return mac; } }
        internal ulong Aes256Size { get { return aes256Size; } }
        internal uint EndSignature { get { return eSignature; } }

        #endregion

        #region public

        /// <summary>
        /// Read end of FAT table
        /// </summary>
        /// <param name="epkgReader">epkg reader</param>
        /// <param name="appKey">application key</param>
        /// <returns></returns>
        internal async Task ReadEndOfFatTbl(EpkgFileReader epkgReader, AppKey appKey)
        {
            try
            {

                // START [end signature]  (4 byte)
                eSignature = await epkgReader.BinaryReadUInt32(epkgReader.FileSize - EndOfFatTable.END_SIG_EOF_OFFSET);


                // AES-256 -> READ [aes 256 encrypt buffer size]
                aes256Size = await epkgReader.BinaryReadUInt64(epkgReader.FileSize - AES_256_SIZE_EOF_OFFSET);

                ulong fatHeaderSize = START_SIG_SIZE + SALT_SIZE + AUTH_CODE_SIZE;
                // These checks keep every later unsigned subtraction from wrapping. The file must
                // hold at least 12 trailer bytes plus the 22-byte header. aes256Size must fit
                // between that header and the trailer, and the cipher length must fit the uint
                // read size.
                if (aes256Size < MAC_SIZE ||
                    aes256Size - MAC_SIZE > uint.MaxValue ||
                    epkgReader.FileSize < AES_256_SIZE_EOF_OFFSET + fatHeaderSize ||
                    aes256Size > epkgReader.FileSize - AES_256_SIZE_EOF_OFFSET - fatHeaderSize)
                    throw new FormatOfEpkgFileException("Size(End of FAT table) is out of range.");

                // READ [mac]
                mac = await epkgReader.BinaryRead(epkgReader.FileSize - MAC_EOF_OFFSET, MAC_SIZE); // 10byte

                // For example, with FileSize 1000 and aes256Size 110, ptr is 878. The cipher is
                // 100 bytes (878 to 977) and the MAC is 978 to 987. The auth code is then at 876,
                // the salt at 860 and the start signature at 856.
                ulong ptr = epkgReader.FileSize - AES_256_SIZE_EOF_OFFSET - aes256Size;

                // READ [aes 256 encrypt buffer]
                aes256FatTbl = await epkgReader.BinaryRead(ptr, (uint)(aes256Size - MAC_SIZE));

                // The header fields are laid out before the cipher, so the pointer steps back by
                // each size in turn.
                ptr -= AUTH_CODE_SIZE;
                // READ [authcode]
                authCode = await epkgReader.BinaryRead(ptr, AUTH_CODE_SIZE); // 2byte

                ptr -= SALT_SIZE;
                // READ [salt]
                salt = await epkgReader.BinaryRead(ptr, SALT_SIZE); // 16byte

                ptr -= START_SIG_SIZE;
                // READ [start signature]
                sSignature = await epkgReader.BinaryReadUInt32(ptr);

                // Both signatures are checked before decrypting, so a file that is not in this
                // format fails with a format error rather than a crypto error.
                if (sSignature != SIGNATURE_VALUE || 
                    eSignature != SIGNATURE_VALUE)
                    throw new FormatOfEpkgFileException("Signature(End of FAT table) is disagreement.");

                fatTbl = CryptUtil.DecryptAesZip(appKey, new Salt(salt), authCode, mac, aes256FatTbl);
            }
            catch (CryptException e)
            {
                throw new DecryptOfEpkgFileException("FAT table decryption error.", e);
            }
            catch (FormatOfEpkgFileException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new IOException("End of FAT table read error.", e);
            }
        }

        #endregion

        #region private

        #endregion
    }
}
