/*
 * Defines the request sent to the middle platform, a payload object plus a token, and its reply,
 * whose codes and messages come in main and sub pairs with the result in Data.
 */
namespace PlatformService.Data.PlatformDataBase
{
    /// <summary>
    /// 中台请求
    /// </summary>
    public class PlatformRequestInfo
    {
        public object data { get; set; }
        public string token { get; set; }
    }

    /// <summary>
    /// 中台返回
    /// </summary>
    public class PlatformResultInfo
    {
        public string RetCode { get; set; }
        public string SubRetCode { get; set; }
        public string RetMsg { get; set; }
        public string SubRetMsg { get; set; }
        public object Data { get; set; }
    }
}
