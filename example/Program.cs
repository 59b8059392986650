using System;
using CommonService.Stubs;
using CommonService.Utils;
using CommonService.Utils.Common;
using CommonService.WeiXinApi;

namespace CommonService.Example
{
    /// <summary>
    /// 示例：对本机替身服务器调用中台、POS基础服务和微信小程序登录
    /// </summary>
    class Program
    {
        static void Main()
        {
            using (new StubServer("http://127.0.0.1:18090/"))
            {
                // Registered before the login call, so that call's request to api.weixin.qq.com
                // reaches the local server.
                WeiXinPrefix.Register("http://127.0.0.1:18090");

                string msg;
                object goods = NetUtils.PlatformBase_Util("0001", "SO0001", "GetGoods", new { code = "6901234567890" }, out msg);
                Console.WriteLine("中台: " + JsonHelper.ToJson(goods) + " " + msg);

                object stock;
                bool ok = NetUtils.PostTrans_NewService("0001", "GetStock", new { code = "6901234567890", qty = 2 }, out stock);
                Console.WriteLine("POS基础服务: " + ok + " " + JsonHelper.ToJson(stock));

                WeiXinXcxSessionInfo session;
                ok = NetUtils.GetWeiXinXcxSessionInfo("wx0001", "secret0001", "code0001", out session, out msg);
                Console.WriteLine("微信会话: " + ok + " " + JsonHelper.ToJson(session) + " " + msg);
            }
        }
    }
}
