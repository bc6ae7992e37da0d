/*
 * Opens an encrypted package file and hands out readable streams for named entries inside it. The
 * reader and the stream factory are created together by InitAsync, on first need, from the stored
 * path and key, and are reused after that. OpenAsync does this setup at once, but IsEpkg and
 * OpenStreamForReadAsync also call InitAsync, so both work on an instance that has not been set
 * up. Failures while opening an entry come back as IOException with the cause kept as the inner
 * exception; FileNotFoundException is the exception passed through unchanged. Dispose releases
 * only the reader.
 */
using System.IO;
using System.Threading.Tasks;
using Com.Pelvitia.Lib.Secure.Zip.Structure;
using Com.Pelvitia.Lib.Secure.Zip.Keys;
using Com.Pelvitia.Lib.Secure.Zip.Streams;
using System;

namespace Com.Pelvitia.Lib.Secure.Zip
{
    public class EpkgDecoder : IDisposable
    {
        private string _file;
        private EpkgFileReader _reader;
        private EpkgStreamFactory _streamFactory;
        private AppKey _appKey;
        private bool _disposed;

        /// <summary>
        /// Private, so callers get instances through OpenAsync, which finishes the asynchronous
        /// setup before returning.
        /// </summary>
        private EpkgDecoder(string file, AppKey appKey)
        {
            _file = file;
            _appKey = appKey;
            _disposed = false;
        }

        public static async Task<EpkgDecoder> OpenAsync(string epkgFile, AppKey appKey)
        {
            var decoder = new EpkgDecoder(epkgFile, appKey);
            await decoder.InitAsync();
            return decoder;
        }

        public async Task<bool> IsEpkg()
        {
            await InitAsync();
            // Covers a reader creation that yields null, which is reported as not a package.
            if (_reader == null) return false;
            return await _reader.IsEpkg();
        }

        public async Task<Stream> OpenStreamForReadAsync(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("target file is empty");
            }
            try
            {
                await InitAsync();
                return await _streamFactory.Create(name);
            }
            catch (FileNotFoundException)
            {
                // Rethrown as is, so callers can still tell a missing entry apart from a damaged
                // one.
                throw;
            }
            catch (CryptException ex)
            {
                // CryptException derives from EpkgFileException, so it must be caught first; C#
                // rejects a catch for a base type placed before one for a type derived from it.
                throw new System.IO.IOException("failed to decrypt target contents", ex);
            }
            catch (EpkgFileException ex)
            {
                throw new System.IO.IOException("format is invalid", ex);
            }
            catch (Exception ex)
            {
                throw new System.IO.IOException("failed to read target data", ex);
            }
        }

        /// <summary>
        /// Reader and factory are set as a pair, so a non-null reader means the factory exists as
        /// well.
        /// </summary>
        private async Task InitAsync()
        {
            if (_reader == null)
            {
                _reader = await EpkgFileReader.CreateEpkgFileReader(_file);
                _streamFactory = new EpkgStreamFactory(_reader, _appKey);
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_reader != null)
                    {
                        _reader.Dispose();
                        _reader = null;
                    }
                }
                _disposed = true;
            }
        }
    }
}
