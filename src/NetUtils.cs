/*
 * Sends HTTP requests and reports each result as a success flag plus a ref or out string, so
 * callers see text rather than exceptions for most failures. PostTrans_Json is the core JSON POST,
 * with one retry after a WebException unless the isOffline setting is Y. PostTrans_NewService and
 * the two PlatformBase_Util methods build signed envelopes, fill missing endpoint settings from
 * the store's interface configuration, and send them through PostTrans_Json.
 * GetWeiXinXcxSessionInfo uses SendHttpGetRequest. Several methods write process-wide
 * ServicePointManager settings such as the TLS protocol and the certificate callback, so one call
 * changes how later requests behave in every other method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace CommonService.Utils.Common
{
    public class NetUtils
    {
        /// <summary>
        /// ACCEPT_TYPE, CONTENT_TYPE and DefaultUserAgent are the header values that
        /// buildHttpRequestGet sends.
        /// </summary>
        private static readonly string ACCEPT_TYPE = "application/json";
        private static readonly string CONTENT_TYPE = "application/json";
        private static readonly string DefaultUserAgent =
            "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";

        private static readonly Encoding encoding = Encoding.UTF8;


        //接口JSON格式通讯
        public static bool PostTrans_Json(string url, string data, ref string response, string accessToken = "",int timeout=60000)
        {
            // Returns true with the trimmed body in response. On failure it returns false, and
            // response holds an error text instead, so callers must check the flag before parsing
            // response as JSON. A non-empty accessToken is sent unchanged as the Authorization
            // header value, with no scheme prefix added.
            try
            {
                //增加中台配置TLS1.2
                string sVERSION_TLS12 = ConfigUtils.GetConfigValue("WEB_TLS12");
                // The TLS setting is process-wide on ServicePointManager. Once one call sets it,
                // every later request in the process uses it, not just this one. A missing config
                // value reads as empty and leaves the setting as it is.
                if (sVERSION_TLS12.Equals("Y"))
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Logs the whole request body as given.
                LogHelper.InfoInterface("接口发送 ", "[" + url + "]数据:" + data);
                // ContentLength is the UTF-8 byte count, not the string length. The two differ for
                // multibyte text: one Chinese character is three bytes.
                var stContent = Encoding.UTF8.GetBytes(data);
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // For https URLs this installs CheckValidationResult as the process-wide
                    // certificate callback. It stays installed for later requests, including ones
                    // made by other methods.
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                // A malformed url makes new Uri throw UriFormatException, which is not a
                // WebException. It therefore reaches the general catch at the end and is not
                // retried.
                var sub = WebRequest.Create(new Uri(url));
                System.GC.Collect();
                sub.Method = "POST";
                sub.ContentType = "application/json";
                // This must equal the number of bytes written to the request stream below, or the
                // request fails.
                sub.ContentLength = stContent.Length;
                LogHelper.InfoInterface("PostTrans_Json", "设置超时时间="+timeout);
                // The timeout is in milliseconds, so the 60000 default is one minute. It limits
                // both getting the request stream and getting the response.
                sub.Timeout = timeout;
                // A null proxy bypasses any system proxy, for the retry below too.
                sub.Proxy = null;

                //添加token
                if (!string.IsNullOrEmpty(accessToken))
                    sub.Headers.Add("Authorization", accessToken);

                // Closing the request stream at the end of the using block completes the body
                // before GetResponse is called.
                using (var stream = sub.GetRequestStream())
                {
                    stream.Write(stContent, 0, stContent.Length);
                }
                //接口返回参数
                using (var resStream = new StreamReader(sub.GetResponse().GetResponseStream()))
                {
                    // An error HTTP status makes GetResponse throw WebException, so this line runs
                    // only for a success status. The body is decoded with StreamReader's default
                    // UTF-8 and trimmed.
                    response = resStream.ReadToEnd().Trim();
                }

                // The reply is logged only after a successful read; failures are logged in the
                // catch blocks.
                LogHelper.InfoInterface("接口接收 ", "[" + url + "]数据:" + response);
                return true;
            }
            catch (WebException wex)
            {
                // A WebException covers timeouts, connection failures and error status codes. If
                // AppSettings isOffline is Y in either letter case, the method fails at once with
                // no retry.
                string sisOffline = System.Configuration.ConfigurationManager.AppSettings["isOffline"];
                if (!string.IsNullOrEmpty(sisOffline) && sisOffline.ToUpper() == "Y")
                {
                    response = "接口访问异常：" + wex.Message;
                    LogHelper.InfoInterface(response, "接口失败");
                    return false;
                }

                //再次发送
                {
                    // Makes one more attempt with the same setup as the first, using a new
                    // WebRequest because a used one cannot be sent again. There is no delay and no
                    // GC.Collect before it. A second failure of either kind returns false.
                    try
                    {
                        LogHelper.InfoInterface("接口异常再次发送 ", "[" + url + "]数据:" + data);
                        var stContent = Encoding.UTF8.GetBytes(data);
                        if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                        {
                            ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                        }
                        var sub = WebRequest.Create(new System.Uri(url));
                        sub.Method = "POST";
                        sub.ContentType = "application/json";
                        sub.ContentLength = stContent.Length;
                        sub.Timeout = timeout;
                        sub.Proxy = null;
                        if (!string.IsNullOrEmpty(accessToken))
                            sub.Headers.Add("Authorization", accessToken);
                        using (var stream = sub.GetRequestStream())
                        {
                            stream.Write(stContent, 0, stContent.Length);
                        }
                        //接口返回参数
                        using (var resStream = new StreamReader(sub.GetResponse().GetResponseStream()))
                        {
                            response = resStream.ReadToEnd().Trim();
                        }

                        LogHelper.InfoInterface("接口异常再次接收 ", "数据:" + response);
                        return true;
                    }
                    catch (WebException wex2)
                    {
                        // This prefix differs from the first-attempt prefix, so the text in
                        // response shows that the retry also failed.
                        response = "接口网络再次访问异常：" + wex2.Message;
                        LogHelper.InfoInterface(response, "接口网络访问失败");
                        return false;
                    }
                    catch (Exception ex2)
                    {
                        response = "接口再次访问异常：" + ex2.Message;
                        LogHelper.InfoInterface(response, "接口失败");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions other than WebException fail with no retry. Examples are a malformed
                // URI, a null url (StartsWith throws) and null data (GetBytes throws).
                response = "接口访问异常：" + ex.Message;
                LogHelper.InfoInterface(response, "接口失败");
                return false;
            }
        }

        /// <summary>
        /// 中台对接
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static bool PostTrans_value(string url, string data, ref string response)
        {
            // Posts data as a form-encoded body with no retry and no logging, through the default
            // proxy. data must already be form-encoded, because it is sent byte for byte as UTF-8.
            // Any exception returns false with an error text in response.
            try
            {
                //增加中台配置TLS1.2
                string sVERSION_TLS12 = ConfigUtils.GetConfigValue("WEB_TLS12");
                if (sVERSION_TLS12.Equals("Y"))
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                byte[] stContent = Encoding.UTF8.GetBytes(data);
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                WebRequest sub = WebRequest.Create(new System.Uri(url));
                sub.Method = "POST";
                sub.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                sub.ContentLength = stContent.Length;
                // A fixed one-minute timeout; this method takes no timeout parameter.
                sub.Timeout = 60000;
                using (var stream = sub.GetRequestStream())
                {
                    stream.Write(stContent, 0, stContent.Length);
                }

                //接口返回参数
                using (var resStream = new StreamReader(sub.GetResponse().GetResponseStream()))
                {
                    response = resStream.ReadToEnd().Trim();
                }
                return true;
            }
            catch (Exception ex)
            {
                response = "访问失败：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        ///  使用HttpWebRequest发送Post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="paramsMap"></param>
        /// <param name="resp"></param>
        /// <returns></returns>
        public static bool PostTransKeyAndValu1(string url, SortedDictionary<string, string> paramsMap, ref string resp)
        {
            // Builds a sorted, URL-encoded form body from paramsMap and POSTs it. With a null or
            // empty map, no body is written and the POST carries no content. Only WebException is
            // caught, so other exceptions reach the caller with resp unchanged.
            try
            {
                //创建HttpWebRequest对象
                StringBuilder buffer = new StringBuilder();//构建请求参数（拼接请求参数）
                //判断是否是https请求
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                WebRequest req = WebRequest.Create(new System.Uri(url));
                req.Method = "POST";
                // 50 seconds, shorter than the 60-second default used elsewhere.
                req.Timeout = 50 * 1000;
                req.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";

                if (paramsMap != null && paramsMap.Count > 0)
                {
                    // i only puts & before each pair after the first. Example: keys b=2 and a="x
                    // y" produce a=x%20y&b=2.
                    int i = 0;
                    //遍历字典,拼接请求参数
                    if (paramsMap != null)
                    {
                        // SortedDictionary yields keys in ordinal-sorted order, so the form string
                        // is deterministic. Keys and values are URL-encoded, so & or = in a value
                        // stays in that value, and a null value goes as empty.
                        foreach (string key in paramsMap.Keys)
                        {

                            if (i > 0)
                            {
                                buffer.AppendFormat("&{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(paramsMap[key] ?? ""));
                            }
                            else
                            {
                                buffer.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(paramsMap[key] ?? ""));
                            }
                            i++;
                        }
                    }
                    //设置请求的Body
                    byte[] data = Encoding.UTF8.GetBytes(buffer.ToString());
                    //发送请求
                    using (var stream = req.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }

                // Runs after the body is sent. With an empty map it logs an empty body.
                LogHelper.InfoInterface("接口发送 ", "[" + url + "]数据:" + buffer.ToString());
                //接收数据 
                using (HttpWebResponse webResp = (HttpWebResponse)req.GetResponse())
                {
                    //如果返回参数没有编码格式，默认使用UTF-8
                    string encoding = webResp.ContentEncoding;
                    // An empty or missing value falls back to UTF-8; any other value is passed to
                    // Encoding.GetEncoding as a name.
                    if (encoding == null || encoding.Length < 1)
                    {
                        encoding = "UTF-8"; //默认编码   
                    }
                    StreamReader reader = new StreamReader(webResp.GetResponseStream(),
                   Encoding.GetEncoding(encoding));
                    // Unlike PostTrans_Json, the body is returned untrimmed.
                    resp = reader.ReadToEnd();
                }
                LogHelper.InfoInterface("接口接收 ", "[" + url + "]数据:" + resp);
                return true;

            }
            catch (WebException wex)
            {
                // The log gets the full exception text, including its stack trace; resp gets only
                // the message.
                LogHelper.InfoInterface("接口接收 ", "[" + url + "]错误:" + wex); 
                resp = "访问失败：" + wex.Message;
                return false;
            }
        }

        /// <summary>
        ///  使用RestSharp发送请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="paramsMap"></param>
        /// <param name="resp"></param>
        /// <returns></returns>
        public static bool PostTransKeyAndValu(string url, SortedDictionary<string, string> paramsMap, ref string resp)
        {
            // Sends the parameters as a GET query string through RestSharp, not as a POST body.
            // The query is built the same way as the form body in PostTransKeyAndValu1.
            try
            {
                StringBuilder buffer = new StringBuilder();//构建请求参数（拼接请求参数）
                //创建RestClient对象
                if (paramsMap != null && paramsMap.Count > 0)
                {
                    int i = 0;
                    //遍历字典,拼接请求参数
                    if (paramsMap != null)
                    {
                        foreach (var key in paramsMap.Keys)
                        {

                            if (i > 0)
                            {
                                buffer.AppendFormat("&{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(paramsMap[key] ?? ""));
                            }
                            else
                            {
                                buffer.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(paramsMap[key] ?? ""));
                            }
                            i++;
                        }
                    }  
                }
                LogHelper.InfoInterface("接口发送 ", "[" + url + "]数据:" + buffer.ToString());
                // The parameters are joined to url after a literal ?, so url should carry no query
                // string of its own. With a null or empty map, the URL ends in a bare ?.
                var client = new RestSharp.RestClient(url+"?"+ buffer.ToString());   
                // A timeout of -1 sets no time limit, so a server that never answers keeps the
                // caller waiting.
                client.Timeout = -1;
                //创建请求
                var request = new RestSharp.RestRequest(RestSharp.Method.GET);   
                // RestSharp reports transport failures and error statuses in the response object
                // rather than throwing, so they are turned into a failed call here.
                RestSharp.IRestResponse iresp = client.Execute(request);
                if (!iresp.IsSuccessful)
                {
                    // When ErrorMessage is null, as it can be for an HTTP error status, the status
                    // text is used instead.
                    resp = "访问失败：" + (iresp.ErrorMessage ?? iresp.StatusDescription);
                    LogHelper.InfoInterface("接口接收 ", "[" + url + "]错误:" + resp);
                    return false;
                }
                // Content is the body as decoded by RestSharp, returned untrimmed.
                resp = iresp.Content;  
                LogHelper.InfoInterface("接口接收 ", "[" + url + "]数据:" + resp);
                return true;

            }
            catch (WebException wex)
            {
                // Exceptions of other types are not caught and reach the caller with resp
                // unchanged.
                LogHelper.InfoInterface("接口接收 ", "[" + url + "]错误:" + wex);
                resp = "访问失败：" + wex.Message;
                return false;
            }
        }

        //只用于获取云签名
        public static bool Get(string url, ref string resStr)
        {
            // Does a plain GET and reads the body as UTF-8. It returns true with the trimmed body,
            // or false with a fixed failure text in resStr and the exception logged.
            System.GC.Collect();

            HttpWebRequest webReq = null;
            HttpWebResponse webRes = null;
            try
            {
                //增加中台配置TLS1.2
                string sVERSION_TLS12 = ConfigUtils.GetConfigValue("WEB_TLS12");
                if (sVERSION_TLS12.Equals("Y"))
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Raises the default per-host connection limit to 200 for the whole process. The
                // limit applies to ServicePoints created after this call.
                ServicePointManager.DefaultConnectionLimit = 200;
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                LogHelper.InfoInterface("接口发送 ", "[" + url + "]");
                // The cast to HttpWebRequest throws for a non-http scheme; the catch below turns
                // that into a false result.
                webReq = (HttpWebRequest)WebRequest.Create(url);
                webReq.Method = "GET";
                //得到返回的HttpWebResponse
                webRes = (HttpWebResponse)webReq.GetResponse();
                //用一个StreamReader将字符流读入

                StreamReader sr1 = new StreamReader(webRes.GetResponseStream(), System.Text.Encoding.UTF8);
                resStr = sr1.ReadToEnd().Trim();
                sr1.Close();
                LogHelper.InfoInterface("接口接收 ", "数据:" +resStr);
            }
            catch (Exception ex)
            {
                resStr = "发送失败";
                // The message and stack trace go to the log; the caller sees only the fixed text.
                LogHelper.InfoInterface("接口失败", ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }
            finally
            {
                // The finally block runs on success and on failure. It closes the response and
                // aborts the request, freeing the connection even when the read threw.
                if (webRes != null)
                {
                    webRes.Close();
                }
                if (webReq != null)
                {
                    webReq.Abort();
                }
            }
            // Reached only when the try block completed, because the catch returns false first.
            return true;
        }

        /// <summary>
        /// uri,GET,POST
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static bool buildHttpRequestGet(string url, string data, string sign, ref string response)
        {
            try
            {
                // Installs the certificate callback for every URL here, http or https; the other
                // methods install it only for https.
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                HttpWebRequest request = WebRequest.Create(url + data) as HttpWebRequest;
                // HTTP/1.0 with KeepAlive off closes the connection after the response, so no
                // pooled connection is reused.
                request.ProtocolVersion = HttpVersion.Version10;
                request.KeepAlive = false;
                request.Method = "GET";
                request.ContentType = CONTENT_TYPE;
                request.UserAgent = DefaultUserAgent;
                // A 30-second limit on waiting for the response.
                request.Timeout = 30000;
                // Sent under the header name accept-type, which is separate from the standard
                // Accept header.
                request.Headers["accept-type"] = ACCEPT_TYPE;

                using (var resStream = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    response = resStream.ReadToEnd().Trim();
                }

                return true;
            }
            catch (Exception ex)
            {
                // The error text is logged with the url, and the same text is returned in
                // response.
                response = "访问失败：" + ex.Message;
                LogHelper.InfoInterface("接口访问异常", "[" + url + "]数据:" + response);
                return false;
            }

        }

        /// <summary>
        /// 调用中台服务的post请求
        /// </summary>
        /// <param name="methods">调用的方法名</param>
        /// <param name="data"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static bool PostTrans_NewService( string storeCode, string methods, object data, out object response,int timeout=60000 )
        {
            response = null;
            string msg;
            // Loads this store's endpoint settings for the POS_SERVICE interface type. If the URL,
            // key or secret is empty, the method returns false with response still null, and the
            // lookup's msg is not passed on.
            CommonService.PubData.InterfaceParamBase entity = CommonService.Pos_Interface.PosInterfaceProc.GetInterfaceParamBase(storeCode, ((int)PubGoutongInterfaceType.POS_SERVICE).ToString(), out msg);
            if (!(entity != null && !string.IsNullOrEmpty(entity.Url) && !string.IsNullOrEmpty(entity.Appkey) && !string.IsNullOrEmpty(entity.Appsecret)))
            {
                return false;
            }
            bool flag = false;
            string responseStr = "";
            try
            {
                PubData.BaseParamInfo baseParam = new PubData.BaseParamInfo();
                baseParam.sys_key = entity.Appkey;
                baseParam.secretkey = entity.Appsecret;
                // Local server time in 24-hour form, with no time zone.
                baseParam.timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                baseParam.format = "json";
                baseParam.version = "1.0";
                // The payload is serialized to a JSON string and carried inside the envelope as a
                // string field.
                baseParam.Params_json = JsonHelper.ToJson(data, 0);
                baseParam.companyCode = ""; //默认值
                baseParam.sign = CommonService.Utils.Crypto.EncryptUtils.GetSignStr(baseParam);//参数签名
                // secretkey holds the secret while GetSignStr computes the sign from the envelope.
                // It is then emptied before the envelope is serialized, so the body that is sent
                // carries an empty secretkey.
                baseParam.secretkey = "";

                // The caller's timeout is passed through. On a transport failure responseStr holds
                // error text rather than JSON, and the steps below end in a false return with that
                // text in response.
                PostTrans_Json(entity.Url + methods, JsonHelper.ToJson(baseParam), ref responseStr,"",timeout);
                PubData.ResultInfo<object> result = JsonHelper.FromJson<PubData.ResultInfo<object>>(responseStr);
                // Both 0 and 00 count as success codes.
                if (result.Code == "0" || result.Code == "00")
                {
                    response = result.Data;
                    flag = true;
                }
                else
                {
                    // The finally block still runs, so response becomes the raw reply string.
                    return false;
                }
                return flag;
            }
            catch (Exception ex)
            {
                // The exception message is appended to whatever reply text was received; the
                // finally block then copies it into response.
                responseStr += ex.Message;
                LogHelper.Error("PostTrans_NewService异常！", ex);
                return false;
            }
            finally
            {
                // A false return from inside the try replaces response with responseStr. On
                // failure, callers therefore get the raw reply or error text instead of data.
                if (!flag)
                {
                    response = responseStr;
                }
            }
        }
        
        /// <summary>
        /// 调用中新基础服务的POST请求
        /// </summary>
        /// <param name="storeId">门店编号</param>
        /// <param name="orderNo">用于存储请求日志的订单号</param>
        /// <param name="method">调用的方法名</param>
        /// <param name="paramInfo">请求参数</param>
        /// <param name="msg">返回响应说明(失败)</param>  
        /// <param name="ztipurl">中台的对应地址，存空则请求配置</param>
        /// <param name="ztappkey">中台的对应appkey，存空则请求配置</param>
        /// <param name="ztappsecret">中台的对应appsecret，存空则请求配置</param>
        /// <param name="retrunBase">是否返回基础返回类，否返回基础返回类Data中的值</param>
        /// <param name="writejl">是否写日志</param>
        /// <returns>接口返回的结果</returns>
        public static object PlatformBase_Util(string storeId,string orderNo, string method, object paramInfo, out string msg,string ztipurl= "",string ztappkey="", string ztappsecret = "",bool retrunBase=false, bool writejl = false,string token="")
        {
            // Returns the reply's Data on success, or null with msg set on failure. With
            // retrunBase true it returns the whole result envelope instead. A success with null
            // Data returns a new plain object, so a non-null result marks success.
            msg = "";
            object res = null;
            try
            {
                // Each of url, key and secret that the caller left empty is filled separately from
                // the store's POS_PLATFORM configuration, so a caller can override just one of
                // them.
                if (string.IsNullOrEmpty(ztipurl) || string.IsNullOrEmpty(ztappkey)||string.IsNullOrEmpty(ztappsecret))
                {
                    var entity = CommonService.Pos_Interface.PosInterfaceProc.GetInterfaceParamBase(storeId, ((int)PubGoutongInterfaceType.POS_PLATFORM).ToString(), out msg);
                    if (entity != null)
                    {
                        if (string.IsNullOrEmpty(ztipurl))
                        { ztipurl = entity.Url; }
                        if (string.IsNullOrEmpty(ztappkey))
                        { ztappkey = entity.Appkey; }
                        if (string.IsNullOrEmpty(ztappsecret))
                        { ztappsecret = entity.Appsecret; }
                    }
                }
                // Any value still empty after the fallback makes the method return null with a
                // configuration message.
                if (string.IsNullOrEmpty(ztipurl) || string.IsNullOrEmpty(ztappkey) || string.IsNullOrEmpty(ztappsecret))
                {
                    msg = "未找到请求相关配置！";
                    return res;
                }

                // The token goes inside the signed body next to data, not in a header.
                var request = new PlatformService.Data.PlatformDataBase.PlatformRequestInfo { data= paramInfo, token=token};
                //签名
                string verifycode = "";
                // The MD5 input is the secret, then the compact JSON of the request, then the
                // secret again. For secret S and body {…} the input is S{…}S. json below comes
                // from the same call with the same arguments, so the signed text matches the body
                // that is sent.
                string md5Str = ztappsecret + CommonService.Utils.JsonHelper.ToJson(request, 0) + ztappsecret;
                verifycode = CommonService.Utils.Crypto.EncryptUtils.SignMd5(Encoding.UTF8, md5Str);
                var json = JsonHelper.ToJson(request, 0);
                var response = string.Empty;
                // Query values are appended without URL escaping. dest is fixed to BFPLAT here;
                // PlatformBase_UtilHT lets the caller choose it.
                var url = ztipurl + "?source=" + ztappkey + "&dest=BFPLAT&op=" + method + "&verifycode="+ verifycode + "&requestId=" + CommonService.PubData.GlobalData.GetRequestId();
                // When GlobalData has an auth id, it is added to the query as m_authId;
                // PlatformBase_UtilHT does not add it.
                if (!string.IsNullOrEmpty(CommonService.PubData.GlobalData.GetAuthid()))
                {
                    url = url + "&m_authId=" + CommonService.PubData.GlobalData.GetAuthid();
                }
                // Format N gives 32 hex digits with no hyphens.
                string requestWebId = System.Guid.NewGuid().ToString("N");
                if (writejl)
                {
                    // The -1 status row is written before the call. The rows after the call reuse
                    // requestWebId, so the request and response entries can be matched.
                    CommonUtils.SaveIntetfaceInfo(storeId, orderNo, ((int)PubGoutongInterfaceType.POS_PLATFORM).ToString(), "中台接口!" + method, json.Replace(" ", ""), "", "", "", -1, requestWebId);
                }
                // Uses PostTrans_Json's defaults: no Authorization header, a 60-second timeout and
                // one retry after a WebException.
                var flag = PostTrans_Json(url, json, ref response);
                if (flag)
                {
                    var result = JsonHelper.FromJson<PlatformService.Data.PlatformDataBase.PlatformResultInfo>(response);
                    if (writejl)
                    {
                        CommonUtils.SaveIntetfaceInfo(storeId, orderNo, ((int)PubGoutongInterfaceType.POS_PLATFORM).ToString(), "中台接口" + method, request, response.Replace(" ", ""), result.RetCode + result.SubRetCode, result.RetMsg + " " + result.SubRetMsg, 1, requestWebId);
                    }
                    // Only RetCode decides success; SubRetCode is logged and included in msg but
                    // not checked.
                    if (result.RetCode == "0")
                    {
                        if (retrunBase)
                            res = result;
                        else
                        {
                            res = new object();
                            if(result.Data!=null)
                                res = result.Data;
                        }
                    }
                    else
                    {
                        // RetMsg and SubRetMsg are joined with no separator, while the log row
                        // puts a space between them.
                        msg = result.RetMsg + result.SubRetMsg;
                    }
                }
                else
                {
                    if (writejl)
                    {
                        CommonUtils.SaveIntetfaceInfo(storeId, orderNo, ((int)PubGoutongInterfaceType.POS_PLATFORM).ToString(), "中台接口" + method, request, response.Replace(" ", ""), "-1", "", 1, requestWebId);
                    }
                    // msg gets PostTrans_Json's error text.
                    msg = response;
                }
            }
            catch (Exception ex)
            {
                // A reply that fails to parse or a logging failure lands here. res stays null and
                // msg gets a fixed text, while the details go to the error log.
                LogHelper.Error("中台请求异常！方法：" + method, ex);

                msg = "中台请求异常！";
            }
            return res;
        }

        /// <summary>
        /// 调用中新基础服务的POST请求
        /// </summary>
        /// <param name="storeId">门店编号</param>
        /// <param name="orderNo">用于存储请求日志的订单号</param>
        /// <param name="method">调用的方法名</param>
        /// <param name="paramInfo">请求参数</param>
        /// <param name="msg">返回响应说明(失败)</param>  
        /// <param name="ztipurl">中台的对应地址，存空则请求配置</param>
        /// <param name="ztappkey">中台的对应appkey，存空则请求配置</param>
        /// <param name="ztappsecret">中台的对应appsecret，存空则请求配置</param>
        /// <param name="retrunBase">是否返回基础返回类，否返回基础返回类Data中的值</param>
        /// <param name="writejl">是否写日志</param>
        /// <param name="dest">接收方</param>
        /// <returns>接口返回的结果</returns>
        public static object PlatformBase_UtilHT(string storeId, string orderNo, string method, object paramInfo, out string msg, string ztipurl = "", string ztappkey = "", string ztappsecret = "", bool retrunBase = false, bool writejl = false, string token = "",string dest="")
        {
            // Follows the same flow as PlatformBase_Util, with three differences: the caller
            // chooses dest, the signature is written to the info log, and no m_authId is added to
            // the query.
            msg = "";
            object res = null;
            try
            {
                if (string.IsNullOrEmpty(ztipurl) || string.IsNullOrEmpty(ztappkey) || string.IsNullOrEmpty(ztappsecret))
                {
                    var entity = CommonService.Pos_Interface.PosInterfaceProc.GetInterfaceParamBase(storeId, ((int)PubGoutongInterfaceType.POS_PLATFORM).ToString(), out msg);
                    if (entity != null)
                    {
                        if (string.IsNullOrEmpty(ztipurl))
                        { ztipurl = entity.Url; }
                        if (string.IsNullOrEmpty(ztappkey))
                        { ztappkey = entity.Appkey; }
                        if (string.IsNullOrEmpty(ztappsecret))
                        { ztappsecret = entity.Appsecret; }
                    }
                }
                // With an empty dest, the URL matches PlatformBase_Util's except for the auth id.
                if (string.IsNullOrEmpty(dest))
                { dest = "BFPLAT"; }
                if (string.IsNullOrEmpty(ztipurl) || string.IsNullOrEmpty(ztappkey) || string.IsNullOrEmpty(ztappsecret))
                {
                    msg = "未找到请求相关配置！";
                    return res;
                }

                var request = new PlatformService.Data.PlatformDataBase.PlatformRequestInfo { data = paramInfo, token = token };
                //签名
                string verifycode = "";
                string md5Str = ztappsecret + CommonService.Utils.JsonHelper.ToJson(request, 0) + ztappsecret;

                verifycode = CommonService.Utils.Crypto.EncryptUtils.SignMd5(Encoding.UTF8, md5Str);
                LogHelper.Info("Platform请求", "加密串", verifycode);

                var json = JsonHelper.ToJson(request, 0);
                var response = string.Empty;
                var url = ztipurl + "?source=" + ztappkey + "&dest="+ dest +"&op=" + method + "&verifycode=" + verifycode + "&requestId=" + CommonService.PubData.GlobalData.GetRequestId();
                string requestWebId = System.Guid.NewGuid().ToString("N");
                if (writejl)
                {
                    CommonUtils.SaveIntetfaceInfo(storeId, orderNo, ((int)PubGoutongInterfaceType.POS_PLATFORM).ToString(), "中台接口!" + method, json.Replace(" ", ""), "", "", "", -1, requestWebId);
                }
                var flag = PostTrans_Json(url, json, ref response);
                if (flag)
                {
                    var result = JsonHelper.FromJson<PlatformService.Data.PlatformDataBase.PlatformResultInfo>(response);
                    if (writejl)
                    {
                        CommonUtils.SaveIntetfaceInfo(storeId, orderNo, ((int)PubGoutongInterfaceType.POS_PLATFORM).ToString(), "中台接口" + method, request, response.Replace(" ", ""), result.RetCode + result.SubRetCode, result.RetMsg + " " + result.SubRetMsg, 1, requestWebId);
                    }
                    if (result.RetCode == "0")
                    {
                        if (retrunBase)
                            res = result;
                        else
                        {
                            res = new object();
                            if (result.Data != null)
                                res = result.Data;
                        }
                    }
                    else
                    {
                        msg = result.RetMsg + result.SubRetMsg;
                    }
                }
                else
                {
                    if (writejl)
                    {
                        CommonUtils.SaveIntetfaceInfo(storeId, orderNo, ((int)PubGoutongInterfaceType.POS_PLATFORM).ToString(), "中台接口" + method, request, response.Replace(" ", ""), "-1", "", 1, requestWebId);
                    }
                    msg = response;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("中台请求异常！方法：" + method, ex);

                msg = "中台请求异常！";
            }
            return res;
        }

        /// <summary>
        /// 获取微信小程序登录会话信息
        /// </summary>
        /// <param name="appId">小程序ID</param>
        /// <param name="appSecret">小程序SECRET(小程序秘钥)</param>
        /// <param name="code">wx.login接口获取到请求后台的code值</param>
        /// <param name="rMsg">如果出错返回结果</param>
        /// <returns></returns>
        public static bool GetWeiXinXcxSessionInfo(string appId, string appSecret, string code, out WeiXinApi.WeiXinXcxSessionInfo sessionInfo, out string rMsg)
        {
            // Exchanges a login code for session data at the fixed jscode2session endpoint. It
            // returns true only when openid and session_key are both present; unionid is not
            // required.
            rMsg = string.Empty;
            sessionInfo = null;
            // All three inputs are required; if any is empty, the method fails before sending a
            // request.
            if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(appSecret))
            {
                rMsg = "参数appId、appSecret、code都不能为空";
                return false;
            }
            try
            {
                string getData = string.Empty;
                // string.Format inserts the values without escaping, so they must already be
                // URL-safe.
                string getUrl = string.Format("https://api.weixin.qq.com/sns/jscode2session?appid={0}&secret={1}&js_code={2}&grant_type=authorization_code",
                                              appId, appSecret, code);

                // Every occurrence of the secret's text is replaced with *** before the URL is
                // logged.
                CommonService.LogHelper.Info("微信小程序_地址", "url", getUrl.Replace(appSecret, "***"));
                bool flag = NetUtils.SendHttpGetRequest(out rMsg, getUrl, out getData);
                // SendHttpGetRequest reports failure through its flag and through a non-empty
                // rMsg; either one ends the call here.
                if (!flag || !string.IsNullOrEmpty(rMsg))
                {
                    rMsg = "获取微信小程序登录会话信息:" + rMsg;
                    CommonService.LogHelper.Info("微信小程序_获取手机号", "", rMsg);
                    return false;
                }
                // An error reply still parses as JSON, so failure is detected from the missing
                // fields below rather than from the parse.
                Newtonsoft.Json.Linq.JObject jo = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(getData);
                string openid = CommonService.Utils.JsonHelper.GetJObjectValue(jo, "openid");
                string session_key = CommonService.Utils.JsonHelper.GetJObjectValue(jo, "session_key");
                string unionid = CommonService.Utils.JsonHelper.GetJObjectValue(jo, "unionid");
                // A response lacking openid or session_key is a failure.
                if (string.IsNullOrEmpty(openid) || string.IsNullOrEmpty(session_key))
                {
                    string errcode = CommonService.Utils.JsonHelper.GetJObjectValue(jo, "errcode");
                    string errmsg = CommonService.Utils.JsonHelper.GetJObjectValue(jo, "errmsg");
                    rMsg = "获取微信小程序登录会话信息失败:errcode" + errcode + ";" + errmsg;
                    CommonService.LogHelper.Info("微信小程序_获取手机号", "", rMsg);
                    return false;
                }
                sessionInfo = new WeiXinApi.WeiXinXcxSessionInfo { openid = openid, session_key = session_key, unionid = unionid };
                return true;
            }
            catch (Exception ex)
            {
                // Parse errors, such as a body that is not JSON, land here and return false at the
                // end.
                rMsg = "获取微信小程序登录会话信息异常:" + ex.Message;
                CommonService.LogHelper.Info("获取微信小程序登录会话信息异常:", "", ex.Message);
            }
            return false;
        }
      
        /// <summary>
        /// The certificate callback that the methods above install. It accepts a server certificate
        /// only when the chain, the host name and the certificate's availability all report no SSL
        /// policy errors.
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }


        /// <summary>
        ///  发送HttpGet请求
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="getUrl"></param>
        /// <param name="getData"></param>
        /// <returns></returns>
        public static bool SendHttpGetRequest(out string msg, string getUrl, out string getData)
        {
            // Returns true with getData holding the body, or false with msg holding the exception
            // message and getData empty. The result depends only on whether msg stayed empty.
            msg = string.Empty;
            getData = string.Empty;
            System.Net.WebResponse webResp = null;
            Stream sm = null;
            StreamReader sr = null;
            try
            {
                if (getUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // For https this enables TLS 1.0, 1.1 and 1.2 for the whole process, replacing
                    // a TLS 1.2-only setting made by another method; a later call to one of those
                    // methods replaces it again.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                // No timeout is set, so the WebRequest default of 100 seconds applies.
                System.Net.WebRequest webReq = System.Net.WebRequest.Create(getUrl);
                webReq.Method = "GET";
                webResp = webReq.GetResponse();
                sm = webResp.GetResponseStream();
                sr = new StreamReader(sm);
                // Decoded with StreamReader's default UTF-8 unless the body starts with a byte
                // order mark, and not trimmed.
                getData = sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            finally
            {
                // Closes the reader, then the stream, then the response. Each null check covers a
                // failure that happened before that object was created.
                if (sr != null)
                {
                    sr.Close();
                }
                if (sm != null)
                {
                    sm.Close();
                }
                if (webResp != null)
                {
                    webResp.Close();
                }
            }
            if (msg.Length == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
