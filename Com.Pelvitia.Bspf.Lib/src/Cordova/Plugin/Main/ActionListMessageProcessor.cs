/*
 * Returns the cached message list for the current user and server without contacting the network.
 * The cache entry's Description holds JSON text, which ListMessageResult parses into an ETag and
 * an array of MessageDto, each built from one element of the "messages" array through JsonUtil's
 * optional getters. A missing cache entry gives a not-found status.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using Newtonsoft.Json.Linq;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    /// <summary>
    ///     Actionクラスの実装. メッセージの一覧を取得する動作を実現する.
    /// </summary>
    public class ActionListMessageProcessor : AbsActionProcessor
    {
        /// <summary>
        ///     actionの名称.
        /// </summary>
        public override string Name
        {
            get { return "listMessage"; }
        }

        /// <summary>
        ///     非同期の処理かどうか.
        /// </summary>
        public override bool IsAsync
        {
            get { return false; }
        }

        /// <summary>
        ///     アクションを実行する.
        /// </summary>
        /// <param name="callbackId">callbackId.</param>
        /// <param name="args">アクションの引数.</param>
        /// <returns>アクションの実行結果.</returns>
        public override IActionResponse Execute(string callbackId, string args)
        {
            var reqArgs = PluginUtil.ParseCommandOption<ListMessageArgument>(args);

            // The message JSON is kept in the Description field of the cached entry.
            var content = Context.PersistenceManager.ContentCacheManager.GetMessageJson(Context.LoginInfo.UserId, Context.Server.Id);
            if (content == null)
            {
                // Not-found when no message cache exists for this user and server.
                return new BasicActionResponse<int>(reqArgs)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_FOUND,
                        Message = "NOT FOUND"
                    }
                };
            }

            // The result's constructor does the parsing, so any parse error surfaces from this
            // line.
            var res = new ListMessageResult(content.Description);
            return new BasicActionResponse<ListMessageResult>(reqArgs) {
                Result = res,
            };
        }

        /// <summary>
        ///     Actionに渡される引数.
        /// </summary>
        [DataContract]
        internal class ListMessageArgument
        {
        }

        /// <summary>
        /// result.
        /// </summary>
        [DataContract]
        internal class ListMessageResult
        {
            /// <summary>
            ///     メッセージの配列.
            /// </summary>
            [DataMember(Name = "messages")]
            public MessageDto[] Messages { get; private set; }

            /// <summary>
            ///     ETag.
            /// </summary>
            [DataMember(Name = "etag")]
            public string ETag { get; private set; }

            public ListMessageResult(string json)
            {
                // Null or empty JSON leaves both ETag and Messages null.
                if (string.IsNullOrEmpty(json))
                {
                    return;
                }

                // JObject.Parse throws on text that is not a JSON object, and Execute does not
                // catch it.
                JObject jo = JObject.Parse(json);

                this.ETag = JsonUtil.OptString(jo, "etag");
                var messagesArray = JsonUtil.OptArray(jo, "messages");

                // A null array leaves Messages null while ETag has already been set.
                if (messagesArray == null)
                {
                    return;
                }

                // Capacity is preset to the element count, and elements keep their JSON array
                // order.
                var ret = new List<MessageDto>(messagesArray.Count);
                foreach (var elem in messagesArray)
                {
                    JObject jObject = JsonUtil.OptObject(elem);
                    ret.Add(new MessageDto(jObject));
                }

                // Messages is assigned only after every element has been converted.
                this.Messages = ret.ToArray();
            }
        }

        /// <summary>
        /// MessageDto.
        /// </summary>
        [DataContract]
        internal class MessageDto
        {
            /// <summary>
            /// id
            /// </summary>
            [DataMember(Name = "id")]
            public int Id { get; set; }

            /// <summary>
            /// title
            /// </summary>
            [DataMember(Name = "title")]
            public string Title { get; set; }

            /// <summary>
            /// description
            /// </summary>
            [DataMember(Name = "description")]
            public string Description { get; set; }

            /// <summary>
            /// publish start time
            /// </summary>
            [DataMember(Name = "publish_start_time")]
            public string PublishStartTime { get; set; }

            /// <summary>
            /// publish end time
            /// </summary>
            [DataMember(Name = "publish_end_time")]
            public string PublishEndTime { get; set; }


            /// <summary>
            /// created_at2
            /// </summary>
            [DataMember(Name = "created_at2")]
            public string CreatedAt2 { get; set; }

            /// <summary>
            /// Each property is read from the same JSON key its DataMember uses, so the response
            /// carries the cache's keys unchanged, e.g. "publish_start_time" in and out.
            /// </summary>
            public MessageDto(JObject jo)
            {
                this.Id = JsonUtil.OptInt(jo, "id");
                this.Title = JsonUtil.OptString(jo, "title");
                this.Description = JsonUtil.OptString(jo, "description");
                this.PublishStartTime = JsonUtil.OptString(jo, "publish_start_time");
                this.PublishEndTime = JsonUtil.OptString(jo, "publish_end_time");
                this.CreatedAt2 = JsonUtil.OptString(jo, "created_at2");
            }
        }
    }
}
