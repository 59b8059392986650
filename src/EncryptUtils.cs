/*
 * Produces uppercase hexadecimal MD5 digests and, from them, the signature of a base-service
 * request: GetSignStr builds one string from the request's properties and passes it to SignMd5.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CommonService.Utils.Crypto
{
    /// <summary>
    /// 签名
    /// </summary>
    public class EncryptUtils
    {
        /// <summary>
        /// MD5签名，返回32位大写十六进制
        /// </summary>
        /// <param name="encoding">编码</param>
        /// <param name="text">签名串</param>
        /// <returns></returns>
        public static string SignMd5(Encoding encoding, string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                // Each of the 16 hash bytes becomes two uppercase hex digits, so the result is
                // always 32 characters; byte 0x0A gives "0A".
                foreach (byte b in md5.ComputeHash(encoding.GetBytes(text)))
                    sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// 基础服务参数签名：secretkey + 除sign、secretkey外非空字段按名称序数排序的“名称值” + secretkey，再UTF-8 MD5
        /// </summary>
        /// <param name="param">请求参数</param>
        /// <returns></returns>
        public static string GetSignStr(PubData.BaseParamInfo param)
        {
            StringBuilder sb = new StringBuilder(param.secretkey);
            // Ordinal order puts capitals first, so fields go Params_json, companyCode, format,
            // sys_key, timestamp, version. With secretkey "K", sys_key "A" and timestamp "1" the
            // only ones set, the signed text is "Ksys_keyAtimestamp1K".
            foreach (var p in typeof(PubData.BaseParamInfo).GetProperties().OrderBy(p => p.Name, System.StringComparer.Ordinal))
            {
                string value = p.GetValue(param) as string;
                if (p.Name != "sign" && p.Name != "secretkey" && !string.IsNullOrEmpty(value))
                    sb.Append(p.Name).Append(value);
            }
            sb.Append(param.secretkey);
            return SignMd5(Encoding.UTF8, sb.ToString());
        }
    }
}
