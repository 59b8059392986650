/*
 * Small static helpers that build XmlDocument elements and read a direct child's text by element
 * name as a string, a Y flag, an int or a double. The readers scan only parentNode.ChildNodes, not
 * deeper descendants. They take the first child whose Name matches exactly, with case counting,
 * and fall back to a default when no child matches.
 */
using System;
using System.Globalization;
using System.Xml;

namespace CommonService.Utils.Common
{
    public class XmlUtils
    {
        /// <summary>
        /// 添加字节点
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="nodeName"></param>
        /// <param name="nodeText"></param>
        /// <returns></returns>
        public static XmlNode AppendChildNode(XmlDocument doc, string nodeName, string nodeText)
        {
            // Creates the element in doc's context without attaching it anywhere, so the caller
            // must append it. InnerText escapes the text, so characters such as < or & are stored
            // as text, not markup.
            var node = doc.CreateElement(nodeName);
            node.InnerText = nodeText;
            return node;
        }

        /// <summary>
        /// 添加根节点
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elementName"></param>
        /// <param name="elementText"></param>
        /// <returns></returns>
        public static XmlElement AppendElement(XmlDocument doc, string elementName, string elementText)
        {
            var element = doc.CreateElement(elementName);
            // A null or empty text leaves the element with no children, so it serializes as a
            // self-closing element.
            if (!string.IsNullOrEmpty(elementText))
                element.InnerText = elementText;
            return element;
        }

        /// <summary>
        /// 遍历父节点下子节点对应的值，找不到返回空
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="targetName"></param>
        /// <param name="isDigital">子节点是否为数值类型</param>
        /// <returns></returns>
        public static string GetChildNodeValue(XmlNode parentNode, string targetName, bool isDigital = false)
        {
            // Name includes any namespace prefix, so targetName must include it too: a child named
            // a:Price does not match Price.
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                if (targetName.Equals(node.Name))
                    return node.InnerText;
            }
            // isDigital changes only the not-found default to "0"; a matching child with empty
            // text still returns an empty string.
            if (isDigital)
                return "0";
            else
                return "";
        }

        /// <summary>
        /// 遍历父节点下子节点对应的布尔值，找不到返回false
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="targetName"></param>
        /// <returns></returns>
        public static bool GetChildNodeValueBool(XmlNode parentNode, string targetName)
        {
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                if (targetName.Equals(node.Name))
                {
                    // Only an exact Y gives true; y or true read as false.
                    return node.InnerText.Equals("Y");
                }
            }
            return false;
        }

        /// <summary>
        /// 遍历父节点下子节点对应的整形值，找不到返回0
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="targetName"></param>
        /// <returns></returns>
        public static int GetChildNodeValueInt(XmlNode parentNode, string targetName)
        {
            int r = 0;
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                if (targetName.Equals(node.Name))
                {
                    // An empty or non-numeric value leaves r at 0, because TryParse sets r to 0 on
                    // failure. For example, 12.5 returns 0.
                    if (!string.IsNullOrEmpty(node.InnerText))
                    {
                        int.TryParse(node.InnerText, out r);
                    }
                    // Stops at the first matching child, even if later children have the same
                    // name.
                    break;
                }
            }
            return r;
        }

        /// <summary>
        /// 遍历父节点下子节点对应的数值类型，找不到返回0（Double会长度确认，自动返回Int）
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="targetName"></param>
        /// <returns></returns>
        public static double GetChildNodeValueDouble(XmlNode parentNode, string targetName)
        {
            double r = 0;
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                if (targetName.Equals(node.Name))
                {
                    if (!string.IsNullOrEmpty(node.InnerText))
                    {
                        string str = node.InnerText;
                        double sR;
                        // The dot is the decimal separator whatever the current culture.
                        double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sR);
                        // Compares the whole value with its integer part. For 12.00, sR and sRR
                        // are both 12, so r takes sRR; for 12.5 they are 12.5 and 12, so r stays
                        // 12.5. The number returned is the same either way and remains a double.
                        var strs = str.Split('.');
                        r = sR;
                        if (strs.Length >= 2)
                        {
                            double sRR;
                            double.TryParse(strs[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sRR);
                            if (sR == sRR)
                            {
                                r = sRR;
                            }
                        }
                    }
                    break;
                }
            }
            return r;
        }
    }
}
