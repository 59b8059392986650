/*
 * Looks up the URL, key and secret for a store and interface type by reading InterfaceParam.xml
 * from the program directory on every call. When the file or a matching entry is missing, it
 * returns null and puts a reason in msg.
 */
using System;
using System.IO;
using System.Xml;
using CommonService.PubData;
using CommonService.Utils.Common;

namespace CommonService.Pos_Interface
{
    /// <summary>
    /// POS接口配置
    /// </summary>
    public class PosInterfaceProc
    {
        /// <summary>
        /// 从程序目录下InterfaceParam.xml读取门店对应类型的接口配置，找不到返回null
        /// </summary>
        /// <param name="storeId">门店编号</param>
        /// <param name="interfaceType">接口类型</param>
        /// <param name="msg">失败说明</param>
        /// <returns></returns>
        public static InterfaceParamBase GetInterfaceParamBase(string storeId, string interfaceType, out string msg)
        {
            msg = "";
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InterfaceParam.xml");
            if (!File.Exists(file))
            {
                msg = "未找到接口配置文件InterfaceParam.xml！";
                return null;
            }
            XmlDocument doc = new XmlDocument();
            // Load throws on a malformed file, and nothing here catches it, so the exception
            // reaches the caller.
            doc.Load(file);
            // Only direct InterfaceParam children of the root are scanned. The first entry
            // matching both keys wins, so later duplicates are ignored.
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("InterfaceParam"))
            {
                if (XmlUtils.GetChildNodeValue(node, "StoreId") == storeId && XmlUtils.GetChildNodeValue(node, "InterfaceType") == interfaceType)
                {
                    return new InterfaceParamBase
                    {
                        Url = XmlUtils.GetChildNodeValue(node, "Url"),
                        Appkey = XmlUtils.GetChildNodeValue(node, "Appkey"),
                        Appsecret = XmlUtils.GetChildNodeValue(node, "Appsecret")
                    };
                }
            }
            msg = "未找到门店" + storeId + "类型" + interfaceType + "的接口配置！";
            return null;
        }
    }
}
