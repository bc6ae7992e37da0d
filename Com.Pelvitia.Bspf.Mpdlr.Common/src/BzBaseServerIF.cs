/*
 * Builds an XML request envelope from a ServerRequestArgument, sends it through a BzWebClient as a
 * post, an upload or a download, and turns the XML reply into a BzResponse. CreateRequestXml
 * assembles a header, the command name, a device cmn block and the request data, which comes
 * either from reflection over the RequestData object's properties or from the RequestDic entries.
 * ParseResponseXML reads the status block and marks the response failed on any status_code other
 * than 200. Only a successful response goes on to MappingResponseData, which walks
 * /responseData/rs_body/result and fills ResultData by reflection, attribute names and
 * snake/Pascal name matching, as selected by ResponseDataType. Errors are logged and recorded on
 * the returned BzResponse instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Net;


namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
    /// <summary>
    /// すべてのソフトで共通で利用するサーバIFプログラムです。
    /// XMLを組み立て、サーバにリクエストを送信し、サーバからの戻りデータをBzResponseに設定して返します。
    /// </summary>
    /// <remarks>
    /// このクラスは、Logの設定がされていることが想定されているので、Application_StartUpでLogの設定を行っておいてください。
    /// </remarks>
    public class BzBaseServerIF
    {
        //プロトコルバージョン
        static string PROTCOL_VERSION = "1.0";
        //呼出元ID
        static string CALL_ID = "com.pelvitia.bspf.mpdlr";
        /// <summary>
        /// Selects both the object that CreateResponseDataInstance places in ResultData and the
        /// branch the mapping loop takes for each payload element. STRING and GENERIC keep only the
        /// first payload element, the list kinds append one entry per element, DATA_CLASS merges
        /// every element into one instance, HASHTABLE nests elements as Hashtables, and NONE leaves
        /// ResultData untouched.
        /// </summary>
        public enum ResponseDataType
        {
            /// <summary>
            /// 戻りデータなし
            /// </summary>
            NONE,
            /// <summary>
            /// ResultData にプロパティを設定したインスタンスを作る
            /// </summary>
            GENERIC,
            /// <summary>
            /// ResultData にStringを返す
            /// </summary>
            STRING,
            /// <summary>
            /// ResultData にプロパティを設定したインスタンスのリストを作る
            /// </summary>
            GENERIC_LIST,
            /// <summary>
            /// ResultData にクラスを作り、プロパティへ値をSetする
            /// </summary>
            DATA_CLASS,
            /// <summary>
            /// ResultData にクラスのリストを作り、プロパティへ値をSetする
            /// </summary>
            DATA_CLASS_LIST,
            /// <summary>
            /// ResultData にHashtableを返す
            /// </summary>
            HASHTABLE
        };

        /// <summary>
        /// PortalのパッケージID
        /// </summary>
        public string PackageName { get; set; }

        //HTTP通信する前提のため、WebClientは継承しない
        /// <summary>
        /// HTTP通信するクラス
        /// </summary>
        private BzWebClient webClient = new BzWebClient();

        /// <summary>
        /// モデル
        /// </summary>
        private string model;
        /// <summary>
        /// MACアドレス
        /// </summary>
        private string macAddress;
        /// <summary>
        /// シリアルNo
        /// </summary>
        private string serianNo;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BzBaseServerIF()
        {
            // The hardware identifiers are read once, when the object is built, and reused in the
            // cmn block of every request: device_id is the serial number and the MAC address
            // joined by a comma, and model is sent as it is.
            this.model = HardwareUtil.GetModel();
            this.macAddress = HardwareUtil.GetFirstMacAddress();
            this.serianNo = HardwareUtil.GetSerialNo();
        }

        /// <summary>
        /// 初期化パラメータを設定する
        /// </summary>
        /// <param name="serverUrl">サーバURL</param>
        /// <param name="httpTimeout">HTTPリクエストのタイムアウト(ms)</param>
        /// <param name="proxy">Proxy情報(nullの場合はInternetExplorerの設定を参照する)</param>
        /// <param name="packageName">PortalのパッケージID</param>
        public void Initialize(string serverUrl, int httpTimeout, IWebProxy proxy,string packageName)
        {
            // Passes the URL, timeout and proxy to the one web client that every request method of
            // this instance uses, so this call comes before any request.
            webClient.InitializeParameter(serverUrl, httpTimeout, proxy);
            this.PackageName = packageName;
        }

        /// <summary>
        ///　SetServerURL
        /// </summary>
        /// <param name="serverUrl"></param>
        public void SetServerURL( string serverUrl)
        {
            // Changes only the target URL. The timeout, the proxy and PackageName keep the values
            // that Initialize gave them.
            webClient.SetServerURL(serverUrl);
        }

        /// <summary>
        /// HTTPリクエストを送信する
        /// Applicationから呼ばれることを想定しているので例外はBzResponseの中に格納し、エラーはBzResponseのResultを0にして返す
        /// </summary>
        /// <param name="argument">サーバへのリクエスト情報</param>
        /// <returns>レスポンス情報</returns>
        public BzResponse HttpRequest(ServerRequestArgument argument)
        {
            MethodBase currentMethod = MethodBase.GetCurrentMethod();
            XmlDocument responseXml = null;
            // A null upload list makes HttpRequestByXml take the plain post path.
            BzResponse response = this.HttpRequestByXml(argument, null, out responseXml);
            if (response.IsSuccess())
            {//型変換
                // Mapping runs only while Result is still true, that is, the transport succeeded,
                // the reply parsed and status_code was 200. Any other outcome returns with
                // ResultData unset and the error details on the response.
                this.MappingResponseData(argument.ResponseDataType, argument.DataType, ref response, ref responseXml);
            }
            return response;
        }

        /// <summary>
        /// ファイルをアップロードする
        /// </summary>
        /// <param name="argument"></param>
        /// <param name="uploadFileList"></param>
        /// <returns></returns>
        public BzResponse HttpUpload(ServerRequestArgument argument, List<string> uploadFileList)
        {
            MethodBase currentMethod = MethodBase.GetCurrentMethod();
            XmlDocument responseXml = null;
            // A non-empty list selects the multipart upload path in HttpRequestByXml. A null or
            // empty list falls back to a plain post with the same request XML.
            BzResponse response = this.HttpRequestByXml(argument, uploadFileList, out responseXml);
            if (response.IsSuccess())
            {//型変換
                this.MappingResponseData(argument.ResponseDataType, argument.DataType, ref response, ref responseXml);
            }
            return response;
        }

        /// <summary>
        /// ダウンロードを行う
        /// </summary>
        /// <param name="argument"></param>
        /// <param name="downloadFileName"></param>
        /// <returns></returns>
        public BzResponse HttpDownload(ServerRequestArgument argument, String downloadFileName)
        {
            MethodBase currentMethod = MethodBase.GetCurrentMethod();
            XmlDocument requestXml = this.CreateRequestXml(argument);
            BzResponse response = new BzResponse();
            String responseXml = null;
            try
            {
                // argument.Range is handed to the web client as the byte offset to start from. The
                // XML reply text comes back separately from the file body.
                bool ret = webClient.HttpDownload(argument.FunctionName, requestXml, downloadFileName, argument.Range, ref response, out responseXml);
                // The reply is parsed only when the web client reports success and actually
                // returned XML text, so a download without XML keeps the response exactly as the
                // web client filled it.
                if (ret && !String.IsNullOrEmpty(responseXml))
                {
                    // ParseResponseXML can set Result to false on a non-200 status_code, or throw
                    // BzServerException, which the catch below records as a failure.
                    ParseResponseXML(responseXml, ref response);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                response.SetException(e);
            }
            return response;
        }

        /// <summary>
        /// ダウンロード再開
        /// </summary>
        /// <remarks>
        /// argument.Rangeは無効な値となり、内部で設定する。
        /// </remarks>
        /// <param name="argument"></param>
        /// <param name="downloadFileName"></param>
        /// <returns></returns>
        public BzResponse HttpDownloadResume(ServerRequestArgument argument, String downloadFileName)
        {
            //ダウンロード途中ファイルがあれば、再開
            if (File.Exists(downloadFileName))
            {
                // Any Range supplied by the caller is overwritten with the length of the partial
                // file, so the server resumes at that byte. For example, a 4096-byte partial file
                // gives Range 4096.
                argument.Range = (int)new FileInfo(downloadFileName).Length;
                Logger.Information("Range={0}からダウンロード再開",argument.Range);
            }
            BzResponse response = HttpDownload(argument, downloadFileName);
            //初期化されている場合はダウンロードを行わない。途中中の場合はダウンロードを再試行
            if((argument.Range != 0) && (response.HttpStatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)){
                File.Delete(downloadFileName);
                argument.Range = 0;
                Logger.Information("HttpStatusCode=416なので、0からダウンロードを実行");
                response = HttpDownload(argument, downloadFileName);
            }
            return response;
        }

        /// <summary>
        /// Starts the download without waiting and returns the web client's result for starting it.
        /// Completion and progress arrive only through the handlers, and no BzResponse is produced.
        /// An exception while starting is logged and reported as false.
        /// </summary>
        public Boolean HttpDownloadAsync(ServerRequestArgument argument, String downloadFileName, DownloadCompletedHandler completedHandler, DownloadProgressHandler progressHandler)
        {
            XmlDocument requestXml = this.CreateRequestXml(argument);

            try
            {
                return webClient.HttpDownloadAsync(argument.FunctionName, requestXml, downloadFileName, completedHandler, progressHandler);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return false;
        }

        /// <summary>
        /// リクエストを送信し、レスポンスXMLを返す
        /// </summary>
        /// <param name="argument"></param>
        /// <param name="uploadFileList"></param>
        /// <param name="responseXml"></param>
        /// <returns></returns>
        public BzResponse HttpRequestByXml(ServerRequestArgument argument, List<string> uploadFileList, out XmlDocument responseXml)
        {
            // responseXml stays null on every failure path, so callers that use it directly check
            // the returned response first.
            responseXml = null;
            XmlDocument requestXml = this.CreateRequestXml(argument);
            BzResponse response = new BzResponse();
            String tmpResponseXml = null;
            try
            {
                bool ret;
                // The upload path is chosen only for a non-empty list. Both paths fill the same
                // response and return the raw reply text through tmpResponseXml.
                if ((uploadFileList != null) && (uploadFileList.Count > 0))
                {
                    ret = webClient.HttpUpload(argument.FunctionName, requestXml, uploadFileList, ref response, out tmpResponseXml);
                }
                else
                {
                    ret = webClient.HttpPost(argument.FunctionName, requestXml, ref response, out tmpResponseXml);
                }
                if (ret)
                {
                    // The parsed document is handed back to the caller so that MappingResponseData
                    // can read the payload without parsing the text a second time.
                    responseXml = this.ParseResponseXML(tmpResponseXml, ref response);

                }
            }
            catch (Exception e)
            {
                // Transport errors, XmlException from malformed reply text and BzServerException
                // from a bad status block all end here. SetException clears Result and records the
                // WebException status when there is one.
                Logger.Error(e);
                response.SetException(e);
            }
            return response;
        }

        /// <summary>
        /// サーバから送信されたレスポンスデータを型に反映する
        /// </summary>
        /// <param name="responseDataType"></param>
        /// <param name="dataType"></param>
        /// <param name="response"></param>
        /// <param name="responseXml"></param>
        protected virtual void MappingResponseData(ResponseDataType responseDataType, Type dataType, ref BzResponse response, ref XmlDocument responseXml)
        {
            // Wraps the mapping so that a conversion or reflection failure does not escape to the
            // caller. Being virtual, a subclass can replace the mapping step.
            try
            {
                MappingResponseDataBody(responseDataType, dataType, ref response, ref responseXml);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // AFTER_RECEIVE marks that the server finished its work but the client could not
                // map the reply. ResultData may already be partly filled when this happens.
                response.ClientSideError = BzResponse.ClientError.AFTER_RECEIVE;
                response.Result = false;
            }
        }

        /// <summary>
        /// サーバから送信されたレスポンスデータを型に反映する
        /// </summary>
        /// <param name="responseDataType"></param>
        /// <param name="dataType"></param>
        /// <param name="response"></param>
        /// <param name="responseXml"></param>
        private void MappingResponseDataBody(ResponseDataType responseDataType, Type dataType, ref BzResponse response, ref XmlDocument responseXml)
        {
            MethodBase currentMethod = MethodBase.GetCurrentMethod();
            // With NONE, ResultData keeps its default, which is null for a new BzResponse.
            if (ResponseDataType.NONE == responseDataType)
            {
                return;
            }
            //戻りデータのインスタンス生成
            object resultData = CreateResponseDataInstance(responseDataType, dataType);
            // STRING is the only kind with a payload that yields null here, so its ResultData is
            // assigned later from the element text.
            if (resultData != null)
            {
                //response.ResultDataを事前にnewしておくことで、currentProperty.SetValue(resultData, mappingValue,null)が不要
                //(getterが設定されているため)
                response.ResultData = resultData;
            }
            //戻りデータの該当するデータがあれば格納する
            XmlNode resultNode = responseXml.SelectSingleNode("/responseData/rs_body/result");
            IEnumerator nodeList = resultNode.ChildNodes.GetEnumerator();
            bool unmatchData = false;
            while (nodeList.MoveNext())
            {
                XmlNode node = (XmlNode)(nodeList.Current);
                // cmn and command_name hold the status block that ParseResponseXML has already
                // read, so only the remaining elements count as payload.
                if (node.NodeType == XmlNodeType.Element && node.Name != "cmn" && node.Name != "command_name")
                {
                    String text = node.InnerText;
                    switch (responseDataType)
                    {
                        // Takes the text of the first payload element only. unmatchData then stops
                        // the loop, so any later elements are ignored.
                        case ResponseDataType.STRING:
                            //String
                            response.ResultData = text;
                            unmatchData = true;
                            break;
                        // Converts only the first payload element. For example, text "42" with
                        // dataType Int32 gives the boxed integer 42, which replaces the instance
                        // created earlier.
                        case ResponseDataType.GENERIC:
                            if (text != null)
                            {
                                try
                                {
                                    response.ResultData = ChangeType(text, dataType);
                                }
                                catch (Exception)
                                {
                                    Logger.Error("データ[{0}]を指定された型[{1}]に変換できません：{0}", text, dataType);
                                    throw;
                                }
                            }
                            unmatchData = true;
                            break;
                        // unmatchData stays false, so every payload element is converted and
                        // appended. For example, <id>1</id><id>2</id> with Int32 gives a
                        // List<Int32> holding 1 and 2.
                        case ResponseDataType.GENERIC_LIST:
                            //プリミティブ型のリスト
                            Object item = null;
                            if (text != null)
                            {
                                try
                                {
                                    item = ChangeType(text, dataType);
                                }
                                catch (Exception)
                                {
                                    Logger.Error("データ[{0}]を指定された型[{1}]に変換できません：{0}", text, dataType);
                                    throw;
                                }
                            }
                            ((IList)response.ResultData).Add(item);
                            break;
                        // Every payload element is mapped onto the single instance created
                        // earlier. ResultData already references that object, so the properties
                        // set here appear in the response without any reassignment.
                        case ResponseDataType.DATA_CLASS:
                            if (text != null)
                            {
                                SetPropertyAsRecursive(node, dataType, ref resultData);
                            }
                            break;
                        // Each payload element becomes a new dataType instance filled from its
                        // child elements and is then appended. This needs a public parameterless
                        // constructor on dataType.
                        case ResponseDataType.DATA_CLASS_LIST:
                            Object listItemData = Activator.CreateInstance(dataType);
                            IEnumerator childNodeList = node.GetEnumerator();
                            while (childNodeList.MoveNext())
                            {
                                XmlNode childNode = (XmlNode)(childNodeList.Current);
                                if (childNode.NodeType == XmlNodeType.Element)
                                {
                                    SetPropertyAsRecursive(childNode, dataType, ref listItemData);
                                }
                            }
                            ((IList)response.ResultData).Add(listItemData);
                            break;
                        // Each payload element is added to the Hashtable that
                        // CreateResponseDataInstance placed in ResultData. Same-named elements
                        // overwrite earlier entries.
                        case ResponseDataType.HASHTABLE:
                            //Hashtableは引数で渡して基本的にはコピーなしのはず
                            Hashtable hashData = (Hashtable)response.ResultData;
                            AppendToHashtable(hashData, node);
                            break;
                        default:
                            break;
                    }
                    // Set only by the single-value kinds, so the loop ends after their first
                    // payload element.
                    if (unmatchData)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 指定されたノードのプロパティをセットする
        /// </summary>
        /// <param name="node"></param>
        /// <param name="dataType"></param>
        /// <param name="resultData"></param>
        private void SetPropertyAsRecursive(XmlNode node, Type dataType, ref object resultData)
        {
            MethodBase currentMethod = MethodBase.GetCurrentMethod();
            //親ノードでは無くて、子ノードが存在している場合
            if (this.HasChildElement(node))
            {
                // A node with child elements maps to a property whose value is itself an object,
                // or a list marked with ResponseXmlList. An unmatched node is warned about and
                // skipped together with all of its children.
                PropertyInfo info = GetMappingPropertyInfo(node, dataType);
                if (info == null)
                {//プロパティ情報なし
                    Logger.Warning("要素[{0}]に該当するプロパティが存在しません", node.Name);
                    return;
                }
                //指定したデータ型（dataType）の通常の再帰処理
                Type infoType = info.PropertyType;
                //子クラスのインスタンスが無かったら作る
                Object childInstance = info.GetValue(resultData, null);
                // An existing child object is reused, so repeated elements that map to the same
                // non-list property merge into one object.
                if (childInstance == null)
                {
                    childInstance = Activator.CreateInstance(infoType);
                    info.SetValue(resultData, childInstance, null);
                }
                //子クラスがListの場合は、Listに追加する
                Object childListInstance = null;
                Type listItemType = null;
                // For a ResponseXmlList property, the property type is taken to be a generic list,
                // and its first type argument is the item type.
                if (IsXmlListAttributeProperty(info))
                {
                    listItemType = infoType.GetGenericArguments()[0];
                    // Every occurrence of a list-attributed element adds one new item, and that
                    // element's children fill that item. For example, two sibling <item> elements
                    // produce two list entries, each built from its own children.
                    childListInstance = Activator.CreateInstance(infoType.GetGenericArguments()[0]);
                    //子クラスのリストは親クラスの直下ではリストを作らないで、この(listItemType型の)childListInstanceのListに追加される仕様
                    ((IList)childInstance).Add(childListInstance);

                }
                IEnumerator nodelist = node.GetEnumerator();
                while (nodelist.MoveNext())
                {
                    XmlNode childNode = (XmlNode)(nodelist.Current);
                    // Child elements whose text is empty are skipped, and so are elements whose
                    // descendants are all empty.
                    if (childNode.NodeType == XmlNodeType.Element && !String.IsNullOrEmpty(childNode.InnerText))
                    {
                        if (childListInstance != null)
                        {
                            SetPropertyAsRecursive(childNode, listItemType, ref childListInstance);
                        }
                        else
                        {
                            SetPropertyAsRecursive(childNode, infoType, ref childInstance);

                        }
                    }
                }
            }
            else
            {
                // Leaf elements, those with no element children, are written onto the current
                // target object by SetProperty.
                SetProperty(node, dataType, ref resultData);
            }

        }

        /// <summary>
        /// 指定されたノードのプロパティをセットする
        /// </summary>
        /// <param name="node"></param>
        /// <param name="dataType"></param>
        /// <param name="resultData"></param>
        private void SetProperty(XmlNode node, Type dataType, ref object resultData)
        {
            MethodBase currentMethod = MethodBase.GetCurrentMethod();
            //ノードが empty の場合はスキップ
            if (String.IsNullOrEmpty(node.InnerText))
            {
                Logger.Trace("要素[{0}]はnullなので、スキップ", node.Name);
                return;
            }
            //Dictionaryはプロパティを持たないので特別処理
            if (dataType.GetInterface(typeof(IDictionary).Name) != null)
            {
                if (resultData == null)
                {
                    resultData = Activator.CreateInstance(dataType);
                }
                try
                {
                    ((IDictionary)resultData).Add(node.Name, node.InnerText);
                }
                catch (Exception)
                {
                    Logger.Error("要素[{0}]のデータ[{1}]をDictionaryに追加できませんでした", node.Name, node.InnerText);
                    throw;
                }
                return;
            }
            PropertyInfo info = GetMappingPropertyInfo(node, dataType);
            if (info != null)
            {
                Type infoType = info.PropertyType;
                // For a generic list property, each occurrence appends one converted value. For
                // example, <tag>a</tag><tag>b</tag> into a List<string> gives a list holding a and
                // b.
                if (infoType.GetInterface(typeof(IList).Name) != null && infoType.IsGenericType)
                {
                    //Listの場合は要素を追加する
                    Object listObj = info.GetValue(resultData, null);
                    if (listObj == null)
                    {
                        listObj = Activator.CreateInstance(infoType);
                        info.SetValue(resultData, listObj, null);
                    }
                    try
                    {
                        ((IList)listObj).Add(ChangeType(node.InnerText, infoType.GetGenericArguments()[0]));
                    }
                    catch (Exception)
                    {
                        Logger.Error("要素[{0}]のデータ[{1}]をリストに追加できませんでした", node.Name, node.InnerText);
                        throw;
                    }
                }
                else
                {
                    try
                    {
                        // For a scalar property, a later element with the same name overwrites the
                        // value set by an earlier one.
                        info.SetValue(resultData, ChangeType(node.InnerText, info.PropertyType), null);
                    }
                    catch (Exception)
                    {
                        Logger.Error("要素[{0}]のデータ[{1}]をプロパティにセットできませんでした", node.Name, node.InnerText);
                        throw;
                    }
                }
            }
            else
            {
                // An element with no matching property is only warned about, so extra fields in a
                // reply do not fail the mapping.
                Logger.Warning("要素[{0}]に該当するプロパティが存在しません", node.Name);
            }

        }

        /// <summary>
        /// 指定された型にInnerText部分を変換して返す
        /// </summary>
        /// <param name="text"></param>
        /// <param name="propertyType"></param>
        /// <returns></returns>
        private Object ChangeType(String text, Type propertyType)
        {
            // Enum values are parsed by member name regardless of case, so "red" and "Red" give
            // the same member; a numeric string is also accepted.
            if (propertyType.IsEnum)
            {
                return Enum.Parse(propertyType, text, true);
            }
            // Convert.ChangeType formats with the current culture and throws when the text cannot
            // be converted. Every caller logs that and rethrows.
            return Convert.ChangeType(text, propertyType);
        }

        /// <summary>
        /// オブジェクト(WebIF Request用)のプロパティーをDictionaryに変換します
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Dictionary<string, Object> ConvertPropertyToDictionary(Object request)
        {
            var dic = new Dictionary<string, Object>();

            Type type = request.GetType();
            PropertyInfo[] propertyList = type.GetProperties();

            // Properties whose value is null are left out. The key is the RequestXmlAttribute
            // name, or else the snake-case form of the property name. Two properties that resolve
            // to the same key make Dictionary.Add throw.
            foreach (PropertyInfo info in propertyList)
            {
                //プロパティーにデータが設定されてい場合 
                if (info.GetValue(request, null) != null) {
                    //UI要素名
                    String uiElementName = null;

                    //カスタム属性取得
                    object[] attributes = info.GetCustomAttributes(typeof(RequestXmlAttribute), false);
                    //属性定義がある場合は、属性名をタグ名として使用
                    if (attributes.Length > 0)
                    {
                        uiElementName = ((RequestXmlAttribute)attributes[0]).Name;
                    }
                    //属性定義がない場合は、プロパティ名からタグ名を作成
                    else
                    {
                        uiElementName = ServerIFUtil.ConvertPascalToSnake(info.Name);
                    }
                    dic.Add(uiElementName, info.GetValue(request, null));
                }           
            }
            return dic;
        }

        /// <summary>
        /// BzResponse.ResultDataに代入するオブジェクトを生産する
        /// </summary>
        /// <param name="responseDataType"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        private object CreateResponseDataInstance(ResponseDataType responseDataType, Type dataType)
        {
            // The list kinds get a List<dataType>; for example, Int32 gives a List<Int32>. STRING
            // and NONE get null.
            switch (responseDataType)
            {
                case ResponseDataType.GENERIC:
                    return Activator.CreateInstance(dataType);
                case ResponseDataType.GENERIC_LIST:
                    Type listType1 = typeof(List<object>).GetGenericTypeDefinition().MakeGenericType(dataType);
                    return Activator.CreateInstance(listType1);
                case ResponseDataType.DATA_CLASS:
                    return Activator.CreateInstance(dataType);
                case ResponseDataType.DATA_CLASS_LIST:
                    Type listType2 = typeof(List<object>).GetGenericTypeDefinition().MakeGenericType(dataType);
                    return Activator.CreateInstance(listType2);
                case ResponseDataType.HASHTABLE:
                    return new Hashtable();
                default:
                    return null;
            }
        }

        /// <summary>
        /// ノードの名称で使用するプロパティ情報を取得する
        /// </summary>
        /// <remarks>
        /// 名称が一致するもの優先で、それ以外は「_」を取り除くものも検索する
        /// </remarks>
        /// <param name="node"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        private PropertyInfo GetMappingPropertyInfo(XmlNode node, Type dataType)
        {
            //ResponseXml属性が付与されているものに、
            //ノードの名前と一致するものがあったら、そのプロパティに格納する
            PropertyInfo info = GetXmlAttributeProperty(node, dataType);
            // Lookup order: first a ResponseXml or ResponseXmlList attribute whose name matches,
            // then the element name used as it is, then its name after
            // ServerIFUtil.ConvertSnakeToPascal.
            if (info == null)
            {
                //プロパティ名称とXmlノード名称が一致しない場合は変換なしを優先的に取得
                info = dataType.GetProperty(node.Name);
                //変換なしのプロパティがない場合は、SnakeからPascalに変換して取得
                if (info == null)
                {
                    info = dataType.GetProperty(ServerIFUtil.ConvertSnakeToPascal(node.Name));
                }
            }
            return info;
        }

        /// <summary>
        /// ResponseXml属性が付与されているプロパティを検索し、ノードの名前と一致するものがあったら、そのプロパティを返す
        /// </summary>
        /// <param name="node"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        private PropertyInfo GetXmlAttributeProperty(XmlNode node, Type dataType)
        {
            // Returns the first property, in reflection order, that carries a ResponseXml or
            // ResponseXmlList attribute whose Name equals the element name exactly. The comparison
            // is ordinal and case-sensitive.
            PropertyInfo[] propertyInfoList = dataType.GetProperties();
            foreach (PropertyInfo info in propertyInfoList)
            {
                //プロパティ毎にのXMLタグ書き出し名
                object[] pAttributes = info.GetCustomAttributes(typeof(ResponseXmlAttribute), false);
                foreach (ResponseXmlAttribute attribute in pAttributes)
                {
                    if (attribute.Name == node.Name)
                    {
                        return info;
                    }
                }
                object[] listAttributes = info.GetCustomAttributes(typeof(ResponseXmlListAttribute), false);
                foreach (ResponseXmlListAttribute attribute in listAttributes)
                {
                    if (attribute.Name == node.Name)
                    {
                        return info;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// PropertyInfoにResponseXmlList属性があるか
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private Boolean IsXmlListAttributeProperty(PropertyInfo info)
        {
            // Only the presence of the attribute counts here; its Name is not checked.
            object[] pAttributes = info.GetCustomAttributes(typeof(ResponseXmlListAttribute), false);
            return (pAttributes.Length > 0);
        }

        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="xmlData"></param>
        /// <param name="response"></param>
        private XmlDocument ParseResponseXML(String xmlData, ref BzResponse response)
        {
            MethodBase currentMethod = MethodBase.GetCurrentMethod();
            XmlDocument responseXml = new XmlDocument();
            // A null XmlResolver stops LoadXml from fetching external DTDs or entities. Malformed
            // text makes LoadXml throw XmlException.
            responseXml.XmlResolver = null;
            responseXml.LoadXml(xmlData);
            String date = GetNodeInnerText(responseXml, "/responseData/rs_header/date");
            String locale = GetNodeInnerText(responseXml, "/responseData/rs_header/locale");
            String version = GetNodeInnerText(responseXml, "/responseData/rs_header/version");
            Logger.Trace("Response XML date:{0} locale:{1} version:{2}", date, locale, version);
            // The date element is optional. When it is missing or empty, ServerDateTime stays
            // null.
            if (!String.IsNullOrEmpty(date))
            {
                response.ServerDateTime = ServerIFUtil.ConvertStringToDateTime(date);
            }
            //ステータスコード
            String statusCodeText = GetNodeInnerText(responseXml, "/responseData/rs_body/result/cmn/status_code");
            // status_code is required and must parse as an integer. Otherwise BzServerException is
            // thrown, and the calling request method turns it into Result false.
            if (String.IsNullOrEmpty(statusCodeText))
            {
                Logger.Error("status_codeがありません");
                throw new BzServerException("status_code is null");
            }
            int statusCode;
            if (!int.TryParse(statusCodeText, out statusCode))
            {
                Logger.Error("status_code({0})が不正", statusCodeText);
                throw new BzServerException("invalid status_code");
            }
            response.StatusCode = statusCode;
            // Any code other than 200 marks the call failed. The detail code and the messages are
            // still read, so the caller can report them.
            if (response.StatusCode != 200)
            {
                response.Result = false;
            }
            //詳細ステータスコード
            String detailStatusCodeText = GetNodeInnerText(responseXml, "/responseData/rs_body/result/cmn/detail_status_code");
            int detailStatusCode;
            // detail_status_code is optional. When it is present it must be an integer; when it is
            // missing, DetailStatusCode keeps its default of 0.
            if (!String.IsNullOrEmpty(detailStatusCodeText))
            {
                if (!int.TryParse(detailStatusCodeText, out detailStatusCode))
                {
                    Logger.Error("detail_status_code({0})が不正", detailStatusCodeText);
                    throw new BzServerException("invalid detail_status_code");
                }
                response.DetailStatusCode = detailStatusCode;
            }
            //メッセージ
            XmlNodeList messages = responseXml.SelectNodes("/responseData/rs_body/result/cmn/message");
            // Every message element is collected in document order, and empty ones are dropped.
            foreach (XmlNode node in messages)
            {
                if (!String.IsNullOrEmpty(node.InnerText))
                {
                    response.MessageList.Add(node.InnerText);
                }
            }
            Logger.Information("Response XML status_code:{0} detail_status_code:{1} message:{2}", statusCodeText, detailStatusCodeText, response.GetMessages());
            return responseXml;
        }

        /// <summary>
        /// ノードをHashtableに追加する
        /// </summary>
        /// <param name="hashTable"></param>
        /// <param name="node"></param>
        private void AppendToHashtable(Hashtable hashTable, XmlNode node)
        {
            // Nested elements become nested Hashtables keyed by element name. For example,
            // <user><name>a</name><addr><city>b</city></addr></user> gives user mapped to a table
            // holding name=a and addr, which in turn holds city=b. Repeated names overwrite
            // earlier entries.
            if (HasChildElement(node))
            {
                Hashtable childHash = new Hashtable();
                hashTable[node.Name] = childHash;
                XmlNodeList list = node.ChildNodes;
                IEnumerator nodelist = list.GetEnumerator();
                while (nodelist.MoveNext())
                {
                    XmlNode childNode = (XmlNode)(nodelist.Current);
                    if (HasChildElement(childNode))
                    {
                        //hashの子供もハッシュ
                        AppendToHashtable(childHash, childNode);
                    }
                    else if (node.NodeType == XmlNodeType.Element)
                    {
                        childHash[childNode.Name] = childNode.InnerText;
                    }
                }
            }
            else if (node.NodeType == XmlNodeType.Element)
            {
                hashTable[node.Name] = node.InnerText;
            }
        }

        /// <summary>
        /// 子ノードがあるかを、子ノードのNodeTypeから判定する
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private Boolean HasChildElement(XmlNode node)
        {
            // Looks only at direct children. An element holding only text, or nothing at all,
            // counts as a leaf.
            IEnumerator childNodeList = node.GetEnumerator();
            while (childNodeList.MoveNext())
            {
                XmlNode childNode = (XmlNode)(childNodeList.Current);
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// XPathで取得したノードのInnerTextを取得する
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="xpath"></param>
        /// <returns></returns>
        private String GetNodeInnerText(XmlDocument doc, String xpath)
        {
            // Returns null for a missing node, which callers check for together with empty text.
            XmlNode node = doc.SelectSingleNode(xpath);
            if (node == null)
            {
                return null;
            }
            return node.InnerText;
        }

        /// <summary>
        /// サーバへ送信するXMLを作成する
        /// </summary>
        /// <returns></returns>
        private XmlDocument CreateRequestXml(ServerRequestArgument argument)
        {
            XmlDocument doc = new XmlDocument();

            // The resulting shape is agentRequest containing rq_header with call_id, date, locale
            // and version, then rq_body with command_name and data, where data starts with cmn and
            // is followed by the request payload.
            XmlDeclaration xec = doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            doc.AppendChild(xec);
            XmlElement root = doc.CreateElement("agentRequest");
            doc.AppendChild(root);

            this.CreateRequestHeader(doc, root);
            this.CreateRequestBody(doc, root, argument);

            return doc;
        }

        /// <summary>
        /// ヘッダ情報XMLを作成し、親要素に追加する
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="root"></param>
        /// <returns>作成したXMLElementを返す</returns>
        private XmlElement CreateRequestHeader(XmlDocument doc, XmlElement root)
        {
            XmlElement header = AppendElement(doc, root, "rq_header");
            AppendElement(doc, header, "call_id", CALL_ID);
            AppendElement(doc, header, "date", ServerIFUtil.ConvertDateTimeToString(DateTime.Now));
            AppendElement(doc, header, "locale", ServerIFUtil.GetLocaleString());
            AppendElement(doc, header, "version", PROTCOL_VERSION);
            return header;
        }

        /// <summary>
        /// リクエスト情報XMLを作成し、親要素に追加する
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="root"></param>
        /// <param name="argument"></param>
        /// <returns></returns>
        private XmlElement CreateRequestBody(XmlDocument doc, XmlElement root, ServerRequestArgument argument)
        {
            XmlElement body = AppendElement(doc, root, "rq_body");
            // command_name is always written, as an empty element if CommandName is null or empty.
            AppendElement(doc, body, "command_name", argument.CommandName);
            //データ
            XmlElement data = AppendElement(doc, body, "data");
            AppendRequestBodyCmn(doc, data, argument);
            //カスタムデータ
            if (argument.RequestData != null)
            {
                // RequestData takes precedence. RequestDic is used only when RequestData is null.
                this.AppendElementAsRecursive(doc, data, argument.RequestData);
            }
            else if (argument.RequestDic != null)
            {
                //変換前に通常使わないDictionaryにも対応する
                foreach (String key in argument.RequestDic.Keys)
                {
                    var value = argument.RequestDic[key];
                    //Listだった場合は
                    if (value is IList)
                    {
                        IList list = (IList)value;
                        foreach (Object item in list)
                        {
                            AppendElementAsObject(doc, data, key, item);
                        }
                    }
                    else
                    {
                        AppendElementAsObject(doc, data, key, value);
                    }
                }
            }

            return body;
        }

        /// <summary>
        /// Writes each non-null property of data as child elements of parent. A RequestXml
        /// attribute with HasChild produces nested elements, one per item for lists, and without
        /// the attribute the snake-case property name is used and lists become repeated leaf
        /// elements.
        /// </summary>
        private void AppendElementAsRecursive(XmlDocument doc, XmlElement parent, Object data)
        {
            MethodBase currentMethod = MethodBase.GetCurrentMethod();
            Type type = data.GetType();
            PropertyInfo[] infos = type.GetProperties();
            foreach (PropertyInfo info in infos)
            {
                Object childItem = info.GetValue(data, null);
                //プロパティじゃなくて設定されていなかった場合は出力しない、ただし空を送らないといけない場合もある
                if (childItem != null)
                {
                    String childElementName = null;
                    //属性を確認して、属性があったら、
                    object[] pAttributes = info.GetCustomAttributes(typeof(RequestXmlAttribute), false);
                    if (pAttributes.Length > 0)
                    {
                        RequestXmlAttribute attribute = ((RequestXmlAttribute)pAttributes[0]);
                        childElementName = attribute.Name;
                        //プロパティの属性が親クラスの場合は再帰処理を行い、XMLに突っ込む
                        if (attribute.HasChild)
                        {
                            //リスト
                            if (childItem is IList)
                            {
                                // Each item of a HasChild list gets its own element named after
                                // the attribute, filled recursively from that item's properties.
                                foreach (Object listItem in (IList)childItem)
                                {
                                    var listItemNode = AppendElement(doc, parent, childElementName);
                                    AppendElementAsRecursive(doc, listItemNode, listItem);
                                }
                            }
                            else
                            {
                                var childElement = AppendElement(doc, parent, childElementName);
                                AppendElementAsRecursive(doc, childElement, childItem);
                            }
                        }
                        else
                        {
                            AppendElementAsObject(doc, parent, childElementName, childItem);
                        }
                    }
                    else
                    {
                        //プロパティの属性がない場合は、名称を大文字から、スネークに変換してXMLに突っ込む
                        childElementName = ServerIFUtil.ConvertPascalToSnake(info.Name);
                        //リスト
                        if (childItem is IList)
                        {
                            // Without an attribute, list items are written as repeated leaf
                            // elements through their ToString text.
                            foreach (Object listItem in (IList)childItem)
                            {
                                AppendElementAsObject(doc, parent, childElementName, listItem);
                            }
                        }
                        else
                        {
                            AppendElementAsObject(doc, parent, childElementName, childItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// オブジェクトを親ノードに追加する
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void AppendElementAsObject(XmlDocument doc, XmlElement parent, String name, object value)
        {
            //データがあるときのみタグを作る
            if (value != null)
            {
                XmlElement element = null;
                if (value.GetType() == typeof(DateTime))
                {
                    // DateTime.MinValue is treated as unset, and no element is written for it at
                    // all.
                    if (((DateTime)value) != DateTime.MinValue)
                    {
                        //Date
                        element = doc.CreateElement(name);
                        element.InnerText = ServerIFUtil.ConvertDateTimeToString((DateTime)value);
                    }
                }
                else
                {
                    element = doc.CreateElement(name);
                    //big(大文字)になるのを回避
                    String text = value.ToString();
                    if (value.GetType() == typeof(Boolean))
                    {
                        // Boolean ToString gives "True" or "False"; lowering it sends "true" or
                        // "false".
                        text = text.ToLower();
                    }
                    else if (value.GetType().IsEnum)
                    {
                        // Enums are sent as their numeric value, for example a member with value 3
                        // becomes "3". Unboxing to Int32 needs an enum whose underlying type is
                        // int.
                        text = ((Int32)value).ToString();
                    }
                    element.InnerText = text;
                }
                if (element != null)
                {
                    parent.AppendChild(element);
                }
            }
        }

        /// <summary>
        /// 必須のcmn要素を構築する
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="body"></param>
        /// <param name="argument"></param>
        /// <returns></returns>
        private XmlElement AppendRequestBodyCmn(XmlDocument doc, XmlElement body, ServerRequestArgument argument)
        {
            XmlElement cmn = AppendElement(doc, body, "cmn");
            // device_id joins the serial number and the MAC address read in the constructor, in
            // the form serial,mac.
            String deviceIdd = String.Format("{0},{1}", this.serianNo, this.macAddress);
            AppendElement(doc, cmn, "device_id", deviceIdd);
            // os_kind is always the constant "0".
            AppendElement(doc, cmn, "os_kind", "0");
            AppendElement(doc, cmn, "os_version", Environment.OSVersion.ToString());
            AppendElement(doc, cmn, "model", this.model);

            return cmn;
        }

        /// <summary>
        /// A null or empty value still adds an empty element, so the tag is present in the XML.
        /// </summary>
        private XmlElement AppendElement(XmlDocument doc, XmlElement parent, String name, String value)
        {
            XmlElement element = doc.CreateElement(name);
            if (!String.IsNullOrEmpty(value))
            {
                element.InnerText = value;
            }
            parent.AppendChild(element);
            return element;
        }
        private XmlElement AppendElement(XmlDocument doc, XmlElement parent, String name)
        {
            return AppendElement(doc, parent, name, null);
        }
    }
}
