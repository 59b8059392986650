using CommonService.Utils.Common;
using Xunit;

namespace CommonService.Tests
{
    public class NetUtilsTests
    {
        [Fact]
        public void CallsStopBeforeTheNetworkWithoutSettingsOrCode()
        {
            string msg;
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
    }
}
