// 替身（stand-in）：本机测试和示例用的HTTP服务器，代替本机访问不到的中台、POS基础服务和微信jscode2session，
// 不是真实服务。按InterfaceParam.xml里的appkey/appsecret验签，按请求计算应答。
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Utils.Common;
using CommonService.Utils.Crypto;
using Newtonsoft.Json.Linq;

namespace CommonService.Stubs
{
    /// <summary>
    /// 替身服务器：/platform（中台）、/service/{method}（POS基础服务）、/sns/jscode2session（微信）、/echo（原样返回收到的请求）
    /// </summary>
    public class StubServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> secrets = new Dictionary<string, string>();
        private readonly HashSet<string> usedCodes = new HashSet<string>();

        /// <summary>
        /// 收到的请求：method、path、query、authorization、contentType、body
        /// </summary>
        public readonly List<JObject> Received = new List<JObject>();

        /// <summary>
        /// 启动时读取程序目录下InterfaceParam.xml的appkey和appsecret，在prefix上监听
        /// </summary>
        public StubServer(string prefix)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InterfaceParam.xml"));
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("InterfaceParam"))
                secrets[XmlUtils.GetChildNodeValue(node, "Appkey")] = XmlUtils.GetChildNodeValue(node, "Appsecret");
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch { return; }
                try { Handle(ctx); }
                catch { ctx.Response.StatusCode = 500; }
                ctx.Response.Close();
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            string path = req.Url.AbsolutePath;
            JObject got = new JObject { ["method"] = req.HttpMethod, ["path"] = path, ["query"] = req.Url.Query, ["authorization"] = req.Headers["Authorization"], ["contentType"] = req.ContentType, ["body"] = body };
            lock (Received) Received.Add(got);
            JObject answer;
            if (path == "/echo")
                answer = got;
            else if (path == "/platform")
                answer = Platform(req.QueryString, body);
            else if (path.StartsWith("/service/"))
                answer = Service(body);
            else if (path == "/sns/jscode2session")
                answer = Session(req.QueryString);
            else
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        //中台：verifycode = MD5(appsecret + 请求体 + appsecret)
        private JObject Platform(NameValueCollection query, string body)
        {
            string secret;
            if (!secrets.TryGetValue(query["source"] ?? "", out secret))
                return new JObject { ["RetCode"] = "1", ["RetMsg"] = "未知的source：" + query["source"] };
            if (EncryptUtils.SignMd5(Encoding.UTF8, secret + body + secret) != query["verifycode"])
                return new JObject { ["RetCode"] = "2", ["RetMsg"] = "verifycode校验失败" };
            return new JObject
            {
                ["RetCode"] = "0",
                ["RetMsg"] = "成功",
                ["Data"] = new JObject { ["op"] = query["op"], ["dest"] = query["dest"], ["m_authId"] = query["m_authId"], ["data"] = JObject.Parse(body)["data"] }
            };
        }

        //POS基础服务：sign = GetSignStr(参数 + sys_key对应的secretkey)
        private JObject Service(string body)
        {
            BaseParamInfo param = JsonHelper.FromJson<BaseParamInfo>(body);
            string secret;
            if (!secrets.TryGetValue(param.sys_key ?? "", out secret))
                return new JObject { ["Code"] = "1", ["Msg"] = "未知的sys_key：" + param.sys_key };
            param.secretkey = secret;
            if (EncryptUtils.GetSignStr(param) != param.sign)
                return new JObject { ["Code"] = "2", ["Msg"] = "sign校验失败" };
            return new JObject { ["Code"] = "0", ["Data"] = JToken.Parse(param.Params_json) };
        }

        //微信：由appid、secret和js_code算出会话，js_code只能用一次
        private JObject Session(NameValueCollection query)
        {
            string appid = query["appid"], secret = query["secret"], code = query["js_code"];
            if (string.IsNullOrEmpty(appid) || string.IsNullOrEmpty(secret) || string.IsNullOrEmpty(code))
                return new JObject { ["errcode"] = 41002, ["errmsg"] = "appid, secret or js_code missing" };
            if (!usedCodes.Add(code))
                return new JObject { ["errcode"] = 40163, ["errmsg"] = "code been used" };
            // WeChat keeps a user's openid for an app the same across logins, and returns unionid
            // only when the app is bound to an open-platform account. This stub, unlike WeChat,
            // derives a new openid from every code and always returns a unionid.
            return new JObject
            {
                ["openid"] = "o" + EncryptUtils.SignMd5(Encoding.UTF8, appid + code),
                ["session_key"] = EncryptUtils.SignMd5(Encoding.UTF8, secret + code),
                ["unionid"] = "u" + EncryptUtils.SignMd5(Encoding.UTF8, code)
            };
        }
    }

    /// <summary>
    /// 把发往 https://api.weixin.qq.com/ 的请求按同一路径和查询转到Target（替身服务器）
    /// </summary>
    public class WeiXinPrefix : IWebRequestCreate
    {
        public static string Target;

        public static void Register(string target)
        {
            Target = target;
            WebRequest.RegisterPrefix("https://api.weixin.qq.com/", new WeiXinPrefix());
        }

        public WebRequest Create(Uri uri)
        {
            return WebRequest.Create(Target + uri.PathAndQuery);
        }
    }
}
