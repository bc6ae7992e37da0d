/*
 * Defines the internal exception types raised when a package cannot be read or decrypted.
 * EpkgFileException is the abstract root for every package failure, and CryptException is an
 * abstract branch under it for decryption and integrity failures. The three sealed crypt types
 * fall under that branch. EpkgDecoder turns anything in the crypt branch into an IOException
 * saying decryption failed, and any other package failure into one saying the format is invalid.
 */
using System;

namespace Com.Pelvitia.Lib.Secure.Zip
{
    internal abstract class EpkgFileException : Exception
    {
        public EpkgFileException() : base() { }
        public EpkgFileException(string message) : base(message) { }
        public EpkgFileException(string message, Exception inner) : base(message, inner) { }
    }
    internal abstract class CryptException : EpkgFileException
    {
        public CryptException() : base() { }
        public CryptException(string message) : base(message) { }
        public CryptException(string message, Exception inner) : base(message, inner) { }
    }
    internal sealed class DecryptFailedException : CryptException
    {
        public DecryptFailedException() : base() { }
        public DecryptFailedException(string message) : base(message) { }
        public DecryptFailedException(string message, Exception inner) : base(message, inner) { }
    }
    internal sealed class InvalidAuthCodeException : CryptException
    {
        public InvalidAuthCodeException() : base() { }
        public InvalidAuthCodeException(string message) : base(message) { }
        public InvalidAuthCodeException(string message, Exception inner) : base(message, inner) { }
    }
    internal sealed class InvalidMacException : CryptException
    {
        public InvalidMacException() : base() { }
        public InvalidMacException(string message) : base(message) { }
        public InvalidMacException(string message, Exception inner) : base(message, inner) { }
    }
    /// <summary>
    /// Derives straight from EpkgFileException, not from CryptException, so the decoder reports it
    /// as a format error rather than a decryption error. It has no constructor that takes only a
    /// message.
    /// </summary>
    internal sealed class DecryptOfEpkgFileException : EpkgFileException
    {
        public DecryptOfEpkgFileException() : base() { }
        public DecryptOfEpkgFileException(string message, Exception inner) : base(message, inner) { }
    }
}
