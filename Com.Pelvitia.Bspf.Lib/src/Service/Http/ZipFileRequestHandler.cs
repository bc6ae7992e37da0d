/*
 * Serves files out of a folder or a zip archive that a key stands for, where the key is taken from
 * the request path by GetDocumentRoot and resolved through ScrambleManager. The public Handle
 * answers the status key, then tries cached content and common resources, and only then calls the
 * protected Handle. The protected Handle strips the key from the path to get a relative path and
 * chooses the folder or archive branch by the entry's directory attribute. Small files and entries
 * are served differently from large ones, and every failure becomes a 404 or 500 response in the
 * outer Handle.
 */
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Util;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Service.Http
{
    /// <summary>
    /// Request handler of Zip or Folder
    /// </summary>
    public class ZipFileRequestHandler : AbsBspfWebRequestHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ZipFileRequestHandler));

        /// <summary>
        /// Object handling temp path and raw path
        /// </summary>
        public ScrambledPathInfoManager ScrambleManager { get; set; }

        /// <summary>
        /// Length threshold of using stream as content
        /// </summary>
        public long ThresholdLengthUseStream { get; set; }

        /// <summary>
        /// Cache Header
        /// </summary>
        public string CacheHeaderValue { get; set; }

        /// <summary>
        /// SizeForcepart default
        /// </summary>
        public long SizeForcePart { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ZipFileRequestHandler() : base()
        {
            // The defaults are 1048576 bytes as the stream threshold, 1000000000 bytes passed to
            // the range helper as the part size, and a max-age of 86400 seconds, which is one day.
            this.ThresholdLengthUseStream = 1048576;
            this.SizeForcePart = 1000000000; //1GB
            this.CacheHeaderValue = "max-age=86400";
        }


        /// <summary>
        /// Handling request
        /// </summary>
        /// <param name="req">request</param>
        /// <param name="res">response</param>
        /// <returns>Task</returns>
        public override async Task Handle(HttpRequestMessage req, HttpResponseMessage res, IBspfWebContext context)
        {
            Uri uri = req.RequestUri;
            string path = uri.LocalPath;
            // The key selects the registered folder or archive, and the rest of the path names a
            // file inside it.
            string key = this.GetDocumentRoot(path);

            // The reserved "__status" key is answered before any lookup, so it never reaches
            // ScrambleManager.
            if (key == "__status")
            {
                this.ResponseStatus(req, res, context);
                return;
            }

            try
            {
                // The indexer returns null for an unregistered key instead of throwing, and the
                // cache lookup just below is still called with that null info.
                var info = this.ScrambleManager[key];

                var cachedContent = await this.ResponseContentCacheManager.LoadCachedContent(req, info, path);
                if (cachedContent != null)
                {
                    res.Content = cachedContent;
                    return;
                }

                // This exception is caught by the outer KeyNotFoundException handler, which logs
                // the key as not registered and answers 404.
                if(info == null)
                {
                    throw new KeyNotFoundException(key);
                }

                if (info.File == null)
                {
                    Logger.Warn("The target file is null (" + key + ")");
                    this.ResponseNotFound(req, res, context);
                    return;
                }

                // Content found here returns before the Cache-Control header is added below.
                var content = await this.CommonResourceManager.LoadContent(req, info, path);
                if (content != null)
                {
                    res.Content = content;
                    return;
                }
                // This inner try lets a KeyNotFoundException from a missing archive entry be
                // logged apart from an unregistered key, though both end in 404.
                try
                {
                    await this.Handle(req, res, context, info);

                    // The header is added only after the protected Handle returns without
                    // throwing, and an empty CacheHeaderValue turns it off.
                    if (!string.IsNullOrEmpty(this.CacheHeaderValue))
                    {
                        if (PathUtil.IsLocalNativePage(uri))
                        {
                            res.Headers.Add("Cache-Control", "no-cache");
                        }
                        else
                        {
                            res.Headers.Add("Cache-Control", this.CacheHeaderValue);
                        }
                    }
                }
                catch (KeyNotFoundException notFoundEx)
                {
                    //file not found 
                    Logger.Warn("The target is not found. " + notFoundEx.Message);
                    // A KeyNotFoundException from here means a missing archive entry.
                    this.ResponseNotFound(req, res, context);
                }
                catch (AggregateException ae)
                {
                    // The inner exception is thrown again from this catch block, so it skips the
                    // sibling handler above and is matched by the outer catch clauses by its own
                    // type; an aggregate with no inner exception goes on to the 500 handler.
                    var innerEx = ae.InnerException;
                    if (innerEx != null)
                    {
                        throw ae.InnerException;
                    }
                    throw;
                }
            }
            catch (KeyNotFoundException)
            {
                Logger.Warn("The key '" + key + "' is not registered.");
                this.ResponseNotFound(req, res, context);
            }
            catch (FileNotFoundException fileNotFoundEx)
            {
                //invalid path
                Logger.Warn("Uri is not valid. " + req.RequestUri);
                // The folder branch throws this when the relative path leaves the folder or names
                // no existing file.
                this.ResponseNotFound(req, res, context);
            }
            catch (Exception ex)
            {
                //Unexpected error
                Logger.Error("Unexpected error has occurred in ZipFileRequestHandler." + Environment.NewLine + ex.StackTrace);
                // Anything not handled above becomes a 500, and only the message text and stack
                // trace are logged.
                this.ResponseInternalServerError(req, res, context);
            }
        }

        /// <summary>
        /// Handling request
        /// </summary>
        /// <param name="req">request</param>
        /// <param name="res">response</param>
        /// <returns>Task</returns>
        protected virtual async Task Handle(HttpRequestMessage req, HttpResponseMessage res, IBspfWebContext context, ScrambledPathInfo info)
        {
            // Exists is checked on the FileSystemInfo, so it covers a folder as well as a zip
            // file.
            if (!info.File.Exists)
            {
                Logger.Warn("The target file or directory is not found (" + info.File.FullName + ")");
                this.ResponseNotFound(req, res, context);
                return;
            }

            var key = info.Key;
            var path = req.RequestUri.LocalPath;

            // Every occurrence of the key is removed from the path: for key "a123" and path
            // "/a123/img/x.png" this gives "/img/x.png", and the step below makes it "img/x.png".
            var relPath = path.Replace(path.StartsWith("/") ? "/" + key : key, string.Empty);

            // A relative path that is only "/" keeps its slash, because the length check leaves
            // one-character paths alone.
            if (relPath.StartsWith("/") && relPath.Length > 1)
            {
                relPath = relPath.Substring(1);
            }

            res.Content = await this.CreateResponseContent(req, res, info, relPath);
        }

        /// <summary>
        /// Create response content
        /// </summary>
        /// <param name="req">HttpRequestMessage object</param>
        /// <param name="res">HttpResponseMessage object</param>
        /// <param name="info">Scrambled path information</param>
        /// <param name="relPath">Relative path</param>
        /// <returns></returns>
        virtual protected Task<HttpContent> CreateResponseContent(HttpRequestMessage req, HttpResponseMessage res, ScrambledPathInfo info, string relPath)
        {
            // Any entry without the directory attribute is opened as a zip archive.
            if ((info.File.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                return this.CreateResponseContentFromFolder(req, res, info, relPath);
            }
            else
            {
                return this.CreateResponseContentFromArchive(req, res, info, relPath);
            }
        }

        /// <summary>
        /// Create content from folder
        /// </summary>
        /// <param name="info">Scrambled path information</param>
        /// <param name="relPath">Relative path</param>
        /// <returns></returns>
        virtual protected async Task<HttpContent> CreateResponseContentFromFolder(HttpRequestMessage req, HttpResponseMessage res, ScrambledPathInfo info,
            string relPath)
        {
            System.IO.DirectoryInfo di = info.File as System.IO.DirectoryInfo;
            // A trailing separator is added so the prefix check below cannot accept a sibling
            // folder, such as "root2" when the base is "root".
            string basePath = System.IO.Path.GetFullPath(di.FullName);
            if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                basePath += System.IO.Path.DirectorySeparatorChar;
            }
            // GetFullPath resolves ".." segments, so a path that climbs out of the base folder
            // fails the prefix check and ends in a 404; the comparison ignores case.
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, relPath));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new System.IO.FileNotFoundException(relPath);
            }
            System.IO.FileInfo fi = new System.IO.FileInfo(fullPath);
            if (!fi.Exists)
            {
                throw new System.IO.FileNotFoundException(relPath);
            }
            long fileSize = fi.Length;

            // The content type comes from the file name, and a value that does not parse falls
            // back to application/octet-stream.
            string fileName = System.IO.Path.GetFileName(relPath);
            MediaTypeHeaderValue mediaValue;
            if (!MediaTypeHeaderValue.TryParse(this.GetContentType(fileName), out mediaValue))
            {
                mediaValue = new MediaTypeHeaderValue("application/octet-stream");
            }

            // For example, a 500000-byte file is at or under the 1048576-byte default, so it is
            // read wholly into memory and sent as a byte array.
            if (fileSize <= this.ThresholdLengthUseStream)
            {
                byte[] buff = new byte[fileSize];
                using (Stream fs = new BufferedStream(fi.OpenRead()))
                {
                    await fs.ReadAsync(buff, 0, buff.Length);
                }
                ByteArrayContent content = new ByteArrayContent(buff);
                content.Headers.ContentLength = buff.Length;
                content.Headers.ContentType = mediaValue;

                return content;
            }
            else
            {
                Logger.Info("The content in the folder size is over " + this.ThresholdLengthUseStream + " bytes, so StreamContent is used.");

                // The open file stream is handed to the content and is not disposed in this
                // method.
                StreamContent content = new StreamContent(fi.OpenRead());
                content.Headers.ContentLength = fileSize;
                content.Headers.ContentType = mediaValue;

                return content;
            }
        }

        /// <summary>
        /// Create content from zip archive
        /// </summary>
        /// <param name="req">request</param>
        /// <param name="res">response</param>
        /// <param name="info">Scrambled path information</param>
        /// <param name="relPath">Relative path</param>
        /// <returns></returns>
        virtual protected async Task<HttpContent> CreateResponseContentFromArchive(HttpRequestMessage req, HttpResponseMessage res, ScrambledPathInfo info, string relPath)
        {
            try
            {
                // A null content after the using block means the entry was over the threshold and
                // must be served from a second archive instance.
                HttpContent content = null;
                System.IO.FileInfo fi = info.File as System.IO.FileInfo;
                // This archive is used to find the entry and to serve small entries, and it is
                // disposed when the using block ends.
                using (ZipArchive archive = new ZipArchive(new BufferedStream(fi.OpenRead())))
                {
                    var entry = archive.GetEntry(relPath);
                    // The thrown exception is logged and thrown again by the catch below, and the
                    // inner handler in the public Handle turns it into a 404.
                    if (entry == null) { throw new KeyNotFoundException("'" + relPath + "' is not found."); }
                    // For a small entry the content is built while the entry stream is open, and
                    // that stream and the archive are disposed once CreateHttpContent returns.
                    if (entry.Length <= this.ThresholdLengthUseStream)
                    {
                        using (Stream zs = entry.Open())
                        {
                            content = CreateHttpContent(req, res, entry, zs, this.SizeForcePart, this.ThresholdLengthUseStream);
                        }
                    }
                }

                if (content == null)
                {
                    Logger.Info("The content size is over " + this.ThresholdLengthUseStream + " bytes, so StreamContent is used.");

                    // This archive is not disposed here, because the returned stream content still
                    // reads from the entry; the entry's stream disposes it with the content.
                    ZipArchive archive = new ZipArchive(new BufferedStream(fi.OpenRead()));
                    // The entry's existence was already checked against the first archive
                    // instance.
                    var entry = archive.GetEntry(relPath);
                    bool isPartial = false;
                    Stream zs = new BufferedStream(new ArchiveEntryStream(archive, entry.Open()));
                    // The range helper is given the entry length and SizeForcePart and reports
                    // through isPartial whether it set up a partial response.
                    content = Com.Pelvitia.Bspf.Lib.Util.HttpUtil.CreateStreamContentAndSetupRangeResponseTo(req, zs, entry.Length, this.SizeForcePart, out isPartial,
                        this.ThresholdLengthUseStream);
                    if (isPartial)
                    {
                        res.StatusCode = HttpStatusCode.PartialContent;
                    }
                    // A partial response declares the part size, as CreateHttpContent does.
                    content.Headers.ContentLength = isPartial ? this.SizeForcePart : entry.Length;
                }
                // Both branches set the content type in the same way, with
                // application/octet-stream as the fallback.
                string fileName = System.IO.Path.GetFileName(relPath);
                MediaTypeHeaderValue mediaValue;
                if (!MediaTypeHeaderValue.TryParse(this.GetContentType(fileName), out mediaValue))
                {
                    mediaValue = new MediaTypeHeaderValue("application/octet-stream");
                }
                content.Headers.ContentType = mediaValue;
                return content;
            }
            catch (Exception ex)
            {
                Logger.Warn("In CreateResponseContent, unexpected error has occurred. (" + info.File + " [" + relPath + "]) "+ex.Message+ Environment.NewLine + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// ContentLength is first set to the whole entry length and replaced by partialSize when
        /// the helper reports a partial response, which also sets status 206.
        /// </summary>
        private static HttpContent CreateHttpContent(HttpRequestMessage req, HttpResponseMessage res, ZipArchiveEntry entry, Stream zs,
            long partialSize, long thresholdLengthUseStream)
        {
            bool isPartial = false;
            var content = Com.Pelvitia.Bspf.Lib.Util.HttpUtil.CreateStreamContentAndSetupRangeResponseTo(req, zs, entry.Length, partialSize, out isPartial,
                thresholdLengthUseStream);
            content.Headers.ContentLength = entry.Length;
            if (isPartial)
            {
                content.Headers.ContentLength = partialSize;
                res.StatusCode = HttpStatusCode.PartialContent;
            }
            return content;
        }

        /// <summary>
        /// Stream of an archive entry that disposes its archive with it
        /// </summary>
        private class ArchiveEntryStream : Stream
        {
            /// <summary>
            /// The wrapper is forward-only and read-only: Length, Position and Seek throw, so
            /// consumers must read it from start to end.
            /// </summary>
            private readonly ZipArchive archive;
            private readonly Stream stream;

            public ArchiveEntryStream(ZipArchive archive, Stream stream)
            {
                this.archive = archive;
                this.stream = stream;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            /// <summary>
            /// Reads go straight to the entry stream without any buffering of their own.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) { return stream.Read(buffer, offset, count); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

            /// <summary>
            /// Only on explicit disposal is the entry stream disposed first and then its archive,
            /// which keeps the archive open while the content is still being read.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    stream.Dispose();
                    archive.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
