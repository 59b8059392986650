namespace CommonService.Utils.Common
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public class CommonUtils
    {
        /// <summary>
        /// 保存接口记录（写入接口日志），请求前状态-1，请求后按requestId对应
        /// </summary>
        /// <param name="storeId">门店编号</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="interfaceType">接口类型</param>
        /// <param name="interfaceName">接口名称</param>
        /// <param name="request">请求：JSON串或请求对象</param>
        /// <param name="response">响应</param>
        /// <param name="code">返回码</param>
        /// <param name="msg">返回说明</param>
        /// <param name="status">状态</param>
        /// <param name="requestId">请求号</param>
        public static void SaveIntetfaceInfo(string storeId, string orderNo, string interfaceType, string interfaceName, object request, string response, string code, string msg, int status, string requestId)
        {
            string requestStr = request as string ?? JsonHelper.ToJson(request);
            LogHelper.InfoInterface("接口记录", JsonHelper.ToJson(new { storeId, orderNo, interfaceType, interfaceName, request = requestStr, response, code, msg, status, requestId }));
        }
    }
}
