using System;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
    /// <summary>
    /// サーバリクエスト用引数クラス
    /// </summary>
    public class ServerRequestArgument
    {
        /// <summary>
        /// 機能名
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// コマンド名
        /// </summary>
        public string CommandName { get; set; }

        /// <summary>
        /// リクエスト用Dictionary
        /// </summary>
        public Dictionary<string, object> RequestDic { get; set; }

        /// <summary>
        /// リクエスト用データ
        /// </summary>
        public object RequestData { get; set; }

        /// <summary>
        /// レスポンスのデータ種別
        /// </summary>
        public BzBaseServerIF.ResponseDataType ResponseDataType { get; set; }

        /// <summary>
        /// RequestDataから生成されるリクエスト用XMLのデータ型(未指定時は RequestDataから取得する)
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>
        /// 資産ID
        /// </summary>
        public string AssetId { get; set; }

        /// <summary>
        /// オンデマンドダウンロードの際のRange（ゼロは未指定）
        /// </summary>
        public int Range { get; set; }
    }
}
