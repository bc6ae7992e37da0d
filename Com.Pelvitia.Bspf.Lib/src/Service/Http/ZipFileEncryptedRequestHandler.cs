/*
 * Serves a requested path from inside an archive file, decrypting it when the archive is an EPKG
 * package and otherwise handing it to the plain zip handling of the base class. The password comes
 * from the optional resolver, and the archive is opened with an EpkgDecoder. Entries of archives
 * up to ThresholdLengthAllArchiveInMemory bytes are read fully into a byte array. Larger archives
 * go through CreateResponseByArchiveNotInMemory, which either buffers the entry or streams it with
 * range support. The response's content type is then set from the entry's file name.
 */
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Lib.Secure;
using Com.Pelvitia.Lib.Secure.Zip;
using Com.Pelvitia.Lib.Secure.Zip.Keys;
using log4net;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Service.Http
{
    public class ZipFileEncryptedRequestHandler : ZipFileRequestHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ZipFileEncryptedRequestHandler));

        /// <summary>
        /// Optional; when it is null or returns null, the archive is opened with an empty password.
        /// </summary>
        public IPasswordResolver PasswordResolver
        {
            get;
            set;
        }

        /// <summary>
        /// Compared against the length of the whole archive file, not the length of the requested
        /// entry.
        /// </summary>
        public long ThresholdLengthAllArchiveInMemory
        {
            get;
            set;
        }

        public ZipFileEncryptedRequestHandler()
        {
            // 4096 * 8192 = 33,554,432 bytes, so archives of exactly 32 MiB or less take the
            // in-memory path.
            ThresholdLengthAllArchiveInMemory = 4096 * 8192; // about 32Mbytes;
        }

        protected override async Task<HttpContent> CreateResponseContentFromArchive(HttpRequestMessage req, HttpResponseMessage res, ScrambledPathInfo info, string relPath)
        {
            try
            {
                IPasswordResolver resolver = PasswordResolver;
                byte[] password = resolver == null ? null : resolver.GetPassword(info.File as FileInfo, this);
                if (password == null)
                {
                    password = new byte[0];
                }
                // The decoder is disposed once the response content has been built, on either
                // branch.
                using (EpkgDecoder decoder = await EpkgDecoder.OpenAsync(info.File.FullName, new AppKey(password)))
                {
                    // A file that is not EPKG is still a valid target: it is served by the base
                    // zip logic.
                    if (!(await decoder.IsEpkg()))
                    {
                        Logger.Debug(string.Concat("'", info.File.FullName, "' is not encrypted so process normal zip."));
                        return await base.CreateResponseContentFromArchive(req, res, info, relPath);
                    }
                    else
                    {
                        return await ProcessEpkg(req, res, info, relPath, decoder);
                    }
                }
            }
            catch (FileNotFoundException fe)
            {
                Logger.Warn("In ZipFileEncryptedRequestHandler#CreateResponseContent, The file is not found. (" + info.File + " [" + relPath + "]) " + fe.Message);
                throw;
            }
            catch (Exception e)
            {
                Logger.Warn("In ZipFileEncryptedRequestHandler#CreateResponseContent, unexpected error has occurred. (" + info.File + " [" + relPath + "]) " + e.Message + Environment.NewLine + e.StackTrace);
                throw;
            }
        }

        private async Task<HttpContent> ProcessEpkg(HttpRequestMessage req, HttpResponseMessage res, ScrambledPathInfo info, string relPath, EpkgDecoder decoder)
        {
            Logger.Debug("'" + info.File.FullName + "' is encrypted so process EPKG.");
            FileInfo f = info.File as FileInfo;
            HttpContent result;
            if (f.Length <= ThresholdLengthAllArchiveInMemory)
            {
                using (BufferedStream s = new BufferedStream(await decoder.OpenStreamForReadAsync(relPath), 0x2000))
                {
                    byte[] bufArchive = new byte[s.Length];
                    // Read may return fewer bytes than asked, so the loop repeats until the buffer
                    // is full or the stream returns zero.
                    for (int n, read = 0; read < bufArchive.Length && (n = s.Read(bufArchive, read, bufArchive.Length - read)) > 0; read += n) { }
                    s.Dispose();
                    result = new ByteArrayContent(bufArchive);
                    result.Headers.ContentLength = bufArchive.Length;
                }
            }
            else
            {
                result = await CreateResponseByArchiveNotInMemory(req, res, relPath, decoder);
            }
            string name = Path.GetFileName(relPath);
            MediaTypeHeaderValue fileType;
            // When the type from GetContentType does not parse, the client receives
            // application/octet-stream.
            if (!MediaTypeHeaderValue.TryParse(GetContentType(name), out fileType))
                fileType = new MediaTypeHeaderValue(@"application/octet-stream");
            result.Headers.ContentType = fileType;
            return result;
        }

        private async Task<HttpContent> CreateResponseByArchiveNotInMemory(HttpRequestMessage req, HttpResponseMessage res, string relPath, EpkgDecoder decoder)
        {
            // The stream is not wrapped in a using, because the streaming branch gives it to the
            // content it returns.
            Stream stream = await decoder.OpenStreamForReadAsync(relPath);
            BufferedStream bStream = new BufferedStream(stream, 0x2000);
            long length = stream.Length;
            bool needForcePartContent = false;
            HttpContent result;
            // Entries above ThresholdLengthUseStream are streamed; an entry at or below it is
            // buffered like the in-memory path.
            if (length > ThresholdLengthUseStream)
            {
                result = HttpUtil.CreateStreamContentAndSetupRangeResponseTo(req, bStream, length, SizeForcePart, out needForcePartContent, ThresholdLengthUseStream);
            }
            else
            {
                byte[] bufArchive = new byte[length];
                for (int n, read = 0; read < bufArchive.Length && (n = bStream.Read(bufArchive, read, bufArchive.Length - read)) > 0; read += n) { }
                bStream.Dispose();
                result = new ByteArrayContent(bufArchive);
            }
            // The full entry length is set first; when the helper requires a forced partial
            // response, it is replaced by SizeForcePart and the status becomes 206 Partial
            // Content.
            result.Headers.ContentLength = length;
            if (needForcePartContent)
            {
                result.Headers.ContentLength = SizeForcePart;
                res.StatusCode = HttpStatusCode.PartialContent;
            }
            return result;
        }
    }
}
