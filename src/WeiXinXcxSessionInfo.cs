/*
 * Carries the openid, session_key and unionid returned by a WeChat mini-program login.
 */
namespace CommonService.WeiXinApi
{
    /// <summary>
    /// 微信小程序登录会话信息
    /// </summary>
    public class WeiXinXcxSessionInfo
    {
        public string openid { get; set; }
        public string session_key { get; set; }
        public string unionid { get; set; }
    }
}
