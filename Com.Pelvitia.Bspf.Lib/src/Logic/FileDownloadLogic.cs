/*
 * Downloads a URL over HTTP into a file on disk and returns that file. The string overload only
 * parses the URL and hands off to the Uri overload, which does all the work. It picks a
 * destination directory, sends the request through the system proxy with the optional shared
 * cookie container, and chooses a file name. It then streams the response body into a newly
 * created file. The CookieContainer and FileName properties are read on each call, so set them
 * before calling Download.
 */
namespace Com.Pelvitia.Bspf.Lib.Logic
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;
    using System.Net.Http;
    using Com.Pelvitia.Bspf.Lib.Util;
    public class FileDownloadLogic : AbsBspfLogic
    {
        public CookieContainer CookieContainer { get; set; }
        public string FileName { get; set; }
        public FileDownloadLogic(IBspfContext context) : base(context) { }
        public Task<FileInfo> Download(string url, DirectoryInfo dstDir = null)
        {
            // new Uri throws for a malformed or relative string before any request is made.
            return this.Download(new Uri(url), dstDir);
        }
        public async Task<FileInfo> Download(Uri uri, DirectoryInfo dstDir = null)
        {
            if (dstDir == null)
            {
                // With no directory given, the file goes to the temporary directory from the
                // context settings.
                dstDir = this.Context.Settings.GetPathOfTemporaryDirectory();
            }
            using (HttpClientHandler handler = new HttpClientHandler() { Proxy = WebRequest.GetSystemWebProxy()})
            {
                // The handler's own cookie container is replaced only when one was assigned, so
                // cookies can be shared across calls.
                if (this.CookieContainer != null)
                {
                    handler.CookieContainer = this.CookieContainer;
                }
                using (HttpClient client = HttpUtil.CreateClient(handler))
                {
                    using (HttpResponseMessage response = await client.GetAsync(uri)) // Not necessary to call Dispose twice(inner using statement), but to avoid warnings
                    {
                        // A non-success status throws here, so no file is created for an error
                        // response.
                        response.EnsureSuccessStatusCode();
                        System.Net.Http.Headers.ContentDispositionHeaderValue contentDispositionHeaderValue = response.Content.Headers.ContentDisposition;
                        string filename = this.FileName;
                        if(string.IsNullOrEmpty(filename))
                        { 
                            if (contentDispositionHeaderValue != null && !string.IsNullOrEmpty(contentDispositionHeaderValue.FileName))
                            {
                                filename = contentDispositionHeaderValue.FileName;
                            }
                            else
                            {
                                filename = uri.LocalPath;
                            }
                        }
                        if (!string.IsNullOrEmpty(filename))
                        {
                            // Support Apache mod_security.
                            filename = filename.Replace("\"", string.Empty);
                        }
                        // Only the base name and extension are kept, so any directory part of the
                        // chosen name is dropped.
                        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
                        string extension = Path.GetExtension(filename);
                        FileInfo temporary = FileSystemUtil.CreateTemporaryFile(dstDir, fileNameWithoutExtension, extension);
                        // File.Create overwrites anything already at the returned path before the
                        // body is copied.
                        using (FileStream fs = System.IO.File.Create(temporary.FullName))
                        {
                            await response.Content.CopyToAsync(fs);
                        }
                        return temporary;
                    }
                }
            }
        }
    }
}
