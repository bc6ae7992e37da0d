/*
 * Async handler given an HTTP request, the matching response and an optional web context.
 */
using System.Threading.Tasks;
using System.Net.Http;

namespace Com.Pelvitia.Bspf.Lib.Service.Http
{
    /// <summary>
    /// リクエスト受信時のハンドラ動作定義
    /// </summary>
    public interface IBspfWebRequestHandler
    {
        Task Handle(HttpRequestMessage req, HttpResponseMessage res, IBspfWebContext context = null);      
    }
}
