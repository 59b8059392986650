/*
 * Holds shared helpers for request ids and the configured AuthId, plus the data shapes for
 * interface settings and for base-service requests and replies.
 */
using System;

namespace CommonService.PubData
{
    /// <summary>
    /// 公共数据
    /// </summary>
    public class GlobalData
    {
        /// <summary>
        /// 新的请求号
        /// </summary>
        public static string GetRequestId()
        {
            // Format N gives 32 hex digits with no hyphens.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 授权号（appSettings AuthId），未配置返回空
        /// </summary>
        public static string GetAuthid()
        {
            return Utils.Common.ConfigUtils.GetConfigValue("AuthId");
        }
    }

    /// <summary>
    /// 接口配置
    /// </summary>
    public class InterfaceParamBase
    {
        public string Url { get; set; }
        public string Appkey { get; set; }
        public string Appsecret { get; set; }
    }

    /// <summary>
    /// 基础服务请求参数
    /// </summary>
    public class BaseParamInfo
    {
        /// <summary>
        /// GetSignStr reads these properties by reflection under their exact names, so renaming,
        /// adding or removing a string property here changes every signature.
        /// </summary>
        public string sys_key { get; set; }
        public string secretkey { get; set; }
        public string timestamp { get; set; }
        public string format { get; set; }
        public string version { get; set; }
        public string Params_json { get; set; }
        public string companyCode { get; set; }
        public string sign { get; set; }
    }

    /// <summary>
    /// 基础服务返回
    /// </summary>
    public class ResultInfo<T>
    {
        public string Code { get; set; }
        public T Data { get; set; }
    }
}
