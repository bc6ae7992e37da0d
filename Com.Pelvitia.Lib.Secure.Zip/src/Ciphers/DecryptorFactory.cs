/*
 * Picks the decryptor for a key from one process-wide static flag: a NullDecryptor when the flag
 * is set, otherwise an AesCtrDecryptor.
 */
namespace Com.Pelvitia.Lib.Secure.Zip.Ciphers
{
    internal class DecryptorFactory
    {
        private static bool _useNullDecryptor;

        internal static void SetUseNullDecryptor(bool useNullDecryptor)
        {
            _useNullDecryptor = useNullDecryptor;
        }

        internal static IDecryptor CreateDecryptor(byte[] key)
        {
            if (_useNullDecryptor)
            {
                return new NullDecryptor(key);
            }
            return new AesCtrDecryptor(key);
        }
    }

}
