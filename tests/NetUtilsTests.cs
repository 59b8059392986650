/*
 * xUnit tests run the NetUtils calls against the StubServer on port 18090 and check both what each
 * call returns and what the server recorded. Stand starts that server once and points
 * api.weixin.qq.com at it, and each test class instance touches Stand.Server first. Parallel runs
 * are turned off because the tests share the server, its Received list, WeiXinPrefix.Target and
 * InterfaceParam.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using CommonService.Pos_Interface;
using CommonService.Stubs;
using CommonService.Utils.Common;
using CommonService.Utils.Crypto;
using Newtonsoft.Json.Linq;
using PlatformService.Data.PlatformDataBase;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommonService.Tests
{
    /// <summary>
    /// The stand-in server of stubs/, started once, with WeChat's address pointed at it.
    /// </summary>
    static class Stand
    {
        public const string Url = "http://127.0.0.1:18090/";
        /// <summary>
        /// The static initializer runs once per application domain, on the first access to Server.
        /// </summary>
        public static readonly StubServer Server = Start();

        static StubServer Start()
        {
            WeiXinPrefix.Register(Url.TrimEnd('/'));
            return new StubServer(Url);
        }

        /// <summary>The requests the stand-in got for a path and query.</summary>
        public static List<JObject> Got(string pathAndQuery)
        {
            // Locks the same list the server thread locks when recording. Matching joins path and
            // query, e.g. "/missing" + "?retry", so each test's own query keeps its counts apart.
            lock (Server.Received)
                return Server.Received.Where(r => (string)r["path"] + r["query"] == pathAndQuery).ToList();
        }
    }

    public class NetUtilsTests
    {
        public NetUtilsTests()
        {
            Assert.NotNull(Stand.Server);
        }

        [Fact]
        public void CallsStopBeforeTheNetworkWithoutSettingsOrCode()
        {
            string msg;
            // Store 9999 is expected to have no settings, so this call returns early. An empty
            // code makes the login call below return early in the same way.
            Assert.Null(NetUtils.PlatformBase_Util("9999", "", "GetGoods", new { }, out msg));
            Assert.Equal("未找到请求相关配置！", msg);

            object response;
            Assert.False(NetUtils.PostTrans_NewService("9999", "GetGoods", new { }, out response));
            Assert.Null(response);

            WeiXinApi.WeiXinXcxSessionInfo session;
            Assert.False(NetUtils.GetWeiXinXcxSessionInfo("wx1", "s1", "", out session, out msg));
            Assert.Null(session);
            Assert.Equal("参数appId、appSecret、code都不能为空", msg);
        }

        [Fact]
        public void PostTrans_JsonPostsJsonWithTheToken()
        {
            string response = "";
            // The /echo route returns the request it received, so the reply shows the method, the
            // Authorization header, the content type and the body that were sent.
            Assert.True(NetUtils.PostTrans_Json(Stand.Url + "echo", "{\"a\":1}", ref response, "Bearer T1", 5000));
            JObject got = JObject.Parse(response);
            Assert.Equal("POST", (string)got["method"]);
            Assert.Equal("Bearer T1", (string)got["authorization"]);
            Assert.Equal("application/json", (string)got["contentType"]);
            Assert.Equal("{\"a\":1}", (string)got["body"]);
            // The call is expected to leave the process-wide ServicePointManager protocol set to
            // TLS 1.2.
            Assert.Equal(SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol);
        }

        [Fact]
        public void PostTrans_JsonTriesAFailedCallOnceMoreUnlessOffline()
        {
            string response = "";
            // The server has no /missing route and answers 404. The call is therefore sent twice,
            // the second time with the same token, and ends with the retry message.
            Assert.False(NetUtils.PostTrans_Json(Stand.Url + "missing?retry", "{}", ref response, "Bearer T2"));
            Assert.StartsWith("接口网络再次访问异常：", response);
            Assert.All(Stand.Got("/missing?retry"), r => Assert.Equal("Bearer T2", (string)r["authorization"]));
            Assert.Equal(2, Stand.Got("/missing?retry").Count);

            // appSettings can't be changed at run time: the offline call runs in a domain of its own config.
            string config = Path.Combine(Path.GetTempPath(), "CommonService.offline.config");
            File.WriteAllText(config, "<configuration><appSettings><add key=\"isOffline\" value=\"y\" /></appSettings></configuration>");
            // Same base directory, so the new domain finds the assemblies and InterfaceParam.xml,
            // but with its own config file.
            AppDomain domain = AppDomain.CreateDomain("offline", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // DoCallBack runs a static method with no captured state in the other domain. The
            // result comes back through domain data because the callback cannot return a value.
            domain.DoCallBack(PostOffline);
            response = (string)domain.GetData("response");
            AppDomain.Unload(domain);
            Assert.StartsWith("接口访问异常：", response);
            Assert.Single(Stand.Got("/missing?offline"));
        }

        /// <summary>
        /// Uses only the constant Stand.Url, which is compiled in, so the other domain does not
        /// start a second server on the same port.
        /// </summary>
        static void PostOffline()
        {
            string response = "";
            NetUtils.PostTrans_Json(Stand.Url + "missing?offline", "{}", ref response);
            AppDomain.CurrentDomain.SetData("response", response);
        }

        [Fact]
        public void PostTrans_valuePostsAForm()
        {
            string response = "";
            // PostTrans_value sends its text unchanged as a UTF-8 form body.
            Assert.True(NetUtils.PostTrans_value(Stand.Url + "echo", "a=1&b=2", ref response));
            JObject got = JObject.Parse(response);
            Assert.Equal("application/x-www-form-urlencoded;charset=UTF-8", (string)got["contentType"]);
            Assert.Equal("a=1&b=2", (string)got["body"]);
        }

        [Fact]
        public void PostTransKeyAndValu1PostsTheSortedFields()
        {
            string resp = "";
            var fields = new SortedDictionary<string, string> { { "b", "2" }, { "a", "x&y=z" }, { "c", null } };
            Assert.True(NetUtils.PostTransKeyAndValu1(Stand.Url + "echo", fields, ref resp));
            JObject got = JObject.Parse(resp);
            Assert.Equal("POST", (string)got["method"]);
            // Each value is URL-encoded, null becomes empty, and the pairs join in key order.
            // "x&y=z" becomes x%26y%3Dz, giving a=x%26y%3Dz&b=2&c=.
            Assert.Equal("a=x%26y%3Dz&b=2&c=", (string)got["body"]);
        }

        [Fact]
        public void PostTransKeyAndValuGetsWithTheFieldsInTheQuery()
        {
            string resp = "";
            var fields = new SortedDictionary<string, string> { { "b", "2" }, { "a", "x&y=z" }, { "c", null } };
            Assert.True(NetUtils.PostTransKeyAndValu(Stand.Url + "echo", fields, ref resp));
            JObject got = JObject.Parse(resp);
            Assert.Equal("GET", (string)got["method"]);
            Assert.Equal("?a=x%26y%3Dz&b=2&c=", (string)got["query"]);

            // An error status is a failed call too.
            Assert.False(NetUtils.PostTransKeyAndValu(Stand.Url + "missing", fields, ref resp));
            Assert.StartsWith("访问失败：", resp);

            // Nothing listens on this port: a transport failure is a failed call.
            Assert.False(NetUtils.PostTransKeyAndValu("http://127.0.0.1:18099/echo", fields, ref resp));
            Assert.StartsWith("访问失败：", resp);
        }

        [Fact]
        public void GetHelpersReadTheAnswer()
        {
            string resStr = "";
            // Get puts the reply body in resStr; on a transport failure it puts the fixed text
            // "发送失败" there instead.
            Assert.True(NetUtils.Get(Stand.Url + "echo?by=Get", ref resStr));
            Assert.Equal("?by=Get", (string)JObject.Parse(resStr)["query"]);
            Assert.False(NetUtils.Get("http://127.0.0.1:18099/echo", ref resStr));
            Assert.Equal("发送失败", resStr);

            string response = "";
            // buildHttpRequestGet takes the query separately, leading "?" included, and sends a
            // JSON content type even on a GET.
            Assert.True(NetUtils.buildHttpRequestGet(Stand.Url + "echo", "?by=build", "", ref response));
            JObject got = JObject.Parse(response);
            Assert.Equal("?by=build", (string)got["query"]);
            Assert.Equal("application/json", (string)got["contentType"]);

            string msg, getData;
            Assert.True(NetUtils.SendHttpGetRequest(out msg, Stand.Url + "echo?by=Send", out getData));
            Assert.Equal("", msg);
            Assert.Equal("?by=Send", (string)JObject.Parse(getData)["query"]);
        }

        [Fact]
        public void PostTrans_NewServiceSendsASignedCall()
        {
            object response;
            // The server answers with the signed parameters as Data, so the returned object is the
            // JObject of the sent anonymous object.
            Assert.True(NetUtils.PostTrans_NewService("0001", "GetGoods", new { code = "A1" }, out response));
            Assert.Equal("A1", (string)((JObject)response)["code"]);
            Assert.Single(Stand.Got("/service/GetGoods"));

            // A wrong secret on the caller's side: the server refuses the sign.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InterfaceParam.xml");
            string xml = File.ReadAllText(file);
            string msg;
            // The caller's secret for store 0001 and type "2" is read so that its text can be
            // replaced in the file.
            string secret = PosInterfaceProc.GetInterfaceParamBase("0001", "2", out msg).Appsecret;
            try
            {
                // The server loaded its secrets once at start, so only the caller now signs with
                // "wrong". The test relies on NetUtils reading the file on each call, and the
                // server answers Code "2".
                File.WriteAllText(file, xml.Replace(secret, "wrong"));
                Assert.False(NetUtils.PostTrans_NewService("0001", "GetGoods", new { code = "A2" }, out response));
                Assert.Equal("2", (string)JObject.Parse((string)response)["Code"]);
            }
            finally
            {
                File.WriteAllText(file, xml);
            }
        }

        [Fact]
        public void PlatformBase_UtilSendsASignedCallAndRecordsIt()
        {
            // A fresh order number singles out this run's lines in a day log that keeps growing
            // across runs.
            string msg, orderNo = Guid.NewGuid().ToString("N");
            var res = (JObject)NetUtils.PlatformBase_Util("0001", orderNo, "GetGoods", new { code = "A1" }, out msg, writejl: true);
            Assert.Equal("", msg);
            Assert.Equal("GetGoods", (string)res["op"]);
            // The server copies op, dest and m_authId from the query into Data. These checks
            // therefore show what the call sent: the method, BFPLAT as the default dest, and A001.
            Assert.Equal("BFPLAT", (string)res["dest"]);
            Assert.Equal("A001", (string)res["m_authId"]);
            Assert.Equal("A1", (string)res["data"]["code"]);

            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            var records = File.ReadAllLines(log).Where(l => l.Contains("接口记录") && l.Contains(orderNo)).Select(l => JObject.Parse(l.Substring(l.IndexOf('{')))).ToList();
            // With writejl two records appear, sharing one requestId: status -1 before the
            // request, then status 1 with code "0" after it.
            Assert.Equal(2, records.Count);
            Assert.Equal(-1, (int)records[0]["status"]);
            Assert.Equal(1, (int)records[1]["status"]);
            Assert.Equal("0", (string)records[1]["code"]);
            Assert.Equal((string)records[0]["requestId"], (string)records[1]["requestId"]);

            // ztappsecret overrides the configured secret, so the verifycode differs. The call
            // returns null and the server's RetMsg comes back as msg.
            Assert.Null(NetUtils.PlatformBase_Util("0001", "", "GetGoods", new { }, out msg, ztappsecret: "wrong"));
            Assert.Equal("verifycode校验失败", msg);
        }

        [Fact]
        public void PlatformBase_UtilHTSendsToItsDestAndReturnsTheWholeResult()
        {
            string msg;
            // retrunBase returns the whole PlatformResultInfo instead of Data alone, and dest
            // replaces the default BFPLAT.
            var res = (PlatformResultInfo)NetUtils.PlatformBase_UtilHT("0001", "", "GetStock", new { code = "B1" }, out msg, retrunBase: true, token: "T3", dest: "SHOP");
            Assert.Equal("0", res.RetCode);
            JObject data = (JObject)res.Data;
            Assert.Equal("SHOP", (string)data["dest"]);
            Assert.Equal("B1", (string)data["data"]["code"]);
            // The token travels as a field of the JSON body, not as a header.
            Assert.Equal("T3", (string)JObject.Parse((string)Stand.Server.Received.Last()["body"])["token"]);
        }

        [Fact]
        public void GetWeiXinXcxSessionInfoTurnsACodeIntoASession()
        {
            WeiXinApi.WeiXinXcxSessionInfo session;
            string msg, code = Guid.NewGuid().ToString("N");
            Assert.True(NetUtils.GetWeiXinXcxSessionInfo("wx1", "s1", code, out session, out msg));
            Assert.Equal("o" + EncryptUtils.SignMd5(Encoding.UTF8, "wx1" + code), session.openid);
            Assert.Equal(EncryptUtils.SignMd5(Encoding.UTF8, "s1" + code), session.session_key);
            Assert.Equal("u" + EncryptUtils.SignMd5(Encoding.UTF8, code), session.unionid);

            Assert.False(NetUtils.GetWeiXinXcxSessionInfo("wx1", "s1", code, out session, out msg));
            Assert.Null(session);
            // The second use of a code fails, and msg holds the server's errcode with no separator
            // before the number.
            Assert.Contains("errcode40163", msg);

            // An answer with an openid and no session_key is a failure too.
            var listener = new HttpListener();
            // A second listener on port 18091 answers exactly one request with an openid and no
            // session_key.
            listener.Prefixes.Add("http://127.0.0.1:18091/");
            listener.Start();
            listener.BeginGetContext(ar =>
            {
                HttpListenerResponse answer = listener.EndGetContext(ar).Response;
                byte[] body = Encoding.UTF8.GetBytes("{\"openid\":\"o1\"}");
                answer.OutputStream.Write(body, 0, body.Length);
                answer.Close();
            }, null);
            // WeiXinPrefix reads Target on every request, so changing it redirects the next login
            // call without registering again.
            WeiXinPrefix.Target = "http://127.0.0.1:18091";
            try
            {
                Assert.False(NetUtils.GetWeiXinXcxSessionInfo("wx1", "s1", "c1", out session, out msg));
                Assert.Null(session);
            }
            finally
            {
                WeiXinPrefix.Target = Stand.Url.TrimEnd('/');
                listener.Close();
            }
        }
    }
}
