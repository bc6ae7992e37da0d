/*
 * Contract for a decryptor: a settable position plus decryption of a byte range.
 */
using Com.Pelvitia.Lib.Secure.Zip.Structure;

namespace Com.Pelvitia.Lib.Secure.Zip.Ciphers
{
    interface IDecryptor
    {
        long Position { get; set; }

        void Decrypt(byte[] data, int offset, int len);
    }
}
