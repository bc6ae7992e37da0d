/*
 * Defines the payload of event notifications. It carries the originating context, a MessageId
 * taken from the string constants declared here, an arbitrary Argument and a Completed flag.
 * Receivers compare MessageId with the constants to decide what to do. Cordova messages use
 * MSG_CORDOVA with a BspfCordovaMessageDto as the Argument. CreateCordovaMessage builds that
 * pairing, and IsCordovaMessage lets receivers separate these from native status messages.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using System;
using EventHandler = System.EventHandler;

namespace Com.Pelvitia.Bspf.Lib.Dto
{
    /**
     * イベント通知 EventArgs オブジェクト。
     */
    public class BspfMessageArgs : EventArgs
    {
        /**
         * Cordova メッセージ受信を意味する。
         * 
         * 具体的には 「cordova.js」による fetch という URLスキーマによるリソース要求をキャッチした。…
         */
        public const string MSG_CORDOVA = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_CORDOVA";

        /**
         * サーバ変更通知を意味する。
         */
        public const string MSG_SERVER_CHANGED = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_SERVER_CHANGED";

        /**
         * ログイン終了通知を意味する。
         */
        public const string MSG_LOGIN_FINISHED = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_LOGIN_FINISHED";

        /** 情報メッセージ表示 */
        public const string MSG_SHOW_MESSAGE = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_SHOW_MESSAGE";

        /** トーストメッセージ表示 */
        public const string MSG_SHOW_TOAST = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_SHOW_TOAST";

        /** 通知インストール */
        public const string MSG_NOTIFICATION = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_NOTIFICATION";

        /**
         * 新しいブラウザを開く
         */
        public const string MSG_NEW_BROWSER = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_NEW_BROWSER";

        /**
         * コンテキストの選択を要求
         */
        public const string MSG_CONTEXT_SELECTION = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_CONTEXT_SELECTION";

        /**
         * コンテキストの削除を要求。
         */
        public const string MSG_CONTEXT_DELETION = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_CONTEXT_DELETION";

        /**
         * アップデートが利用可能であることを通知
         */
        public const string MSG_UPDATE_AVAILABLE = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_UPDATE_AVAILABLE";

        /**
         * ライセンスキーの更新を要求。
         */
        public const string MSG_UPDATE_APIKEY = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_UPDATE_APIKEY";

        /**
         * ダウンロードキューが空になったことを通知
         */
        public const string MSG_DOWNLOAD_QUEUE_EMPTY = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_DOWNLOAD_QUEUE_EMPTY";

        /**
         * settings に関する通知
         */
        public const string MSG_SAVE_SETTING = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_SAVE_SETTING";

        /**
         * ログイン情報を受け取って、サーバ（非ローカル）にログインする。
         */
        public const string MSG_REQUEST_LOGIN_SERVER = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_REQUEST_LOGIN_SERVER";

        /**
         * ログイン情報を受け取って、サーバ（非ローカル）にログインする。（「ログイン中」は表示しない。）
         */
        public const string MSG_REQUEST_LOGIN_SERVER_NOLOAD = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_REQUEST_LOGIN_SERVER_NOLOAD";
        
        /** 【外部】com.pelvitia.bspf.open クエリに必要なパラメータ。 */
        public const string MSG_OPEN_CONTENT = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_OPEN_CONTENT";

        /**
         * ログインユーザの接続数制限による拒否
         */
        public const string MSG_LOGIN_USER_TOO_MANY_REQUESTS = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_LOGIN_USER_TOO_MANY_REQUESTS";

        /** 恒常的な通知用UIの状態更新要求 */
        public const string MSG_UPDATE_ACTIONBAR_STATUS_REQUEST = "Com.Pelvitia.Bspf.Lib.Dto.BspfMessageArgs.MSG_UPDATE_ACTIONBAR_STATUS_REQUEST";

        /** 多数リクエストによる拒絶 */
        public const string SC_TOO_MANY_REQUESTS = "error-too-many-request";

        /**
         * アプリケーションコンテキスト（Activity）。
         */
        public readonly IBspfContext Context;

        /**
         * イベント（メッセージ）
         */
        public virtual string MessageId { get; protected set; }

        /**
         * 任意のデータ参照。
         */
        public object Argument { get; set; }

        /**
         * 終了フラグ。
         */
        public bool Completed { get; set; }

        /**
         * WebViewへの通知を、ネイティブアプリ側などの他のコンポーネントへの状態通知のための
         * 各種メッセージから切り分けるために利用する。（受信側でフィルタにかける。）
         */
        public bool IsCordovaMessage => MessageId == MSG_CORDOVA;

        /// <summary>
        /// MessageId can only be set here or by a derived class. Argument and Completed stay
        /// publicly settable after construction, and Completed starts false.
        /// </summary>
        public BspfMessageArgs(IBspfContext c, string msgId, object arg = null)
        {
            Context = c;
            MessageId = msgId;
            // Argument defaults to null when no value is given.
            Argument = arg;
        }

        /**
         * cordova メッセージを直感的に作る静的メソッド。
         */
        public static BspfMessageArgs CreateCordovaMessage(IBspfContext c, string id, object data = null)
        {
            // The result always satisfies IsCordovaMessage, and its Argument is a
            // BspfCordovaMessageDto holding the given id and data.
            return new BspfMessageArgs(c, MSG_CORDOVA, new BspfCordovaMessageDto(id, data));
        }
    }

    /**
    * Cordova Message
    */
    public class BspfCordovaMessageDto
    {
        /** CordovaPluginのID */
        public readonly string Id;

        /** CordovaPluginに渡すデータ */
        public readonly object Data;

        /// <summary>
        /// Both fields are readonly, so a message's plugin id and data cannot change after
        /// construction; data defaults to null.
        /// </summary>
        public BspfCordovaMessageDto(string id, object data = null)
        {
            Id = id;
            Data = data;
        }
    }
}
