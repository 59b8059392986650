/*
 * Pins down how XmlUtils builds nodes and reads child values: exact-name lookup, empty or zero
 * defaults and culture-independent decimal parsing.
 */
using System.Globalization;
using System.Threading;
using System.Xml;
using CommonService.Utils.Common;
using Xunit;

namespace CommonService.Tests
{
    public class XmlUtilsTests
    {
        [Fact]
        public void BuildsNodesUnderARoot()
        {
            var doc = new XmlDocument();
            XmlElement root = XmlUtils.AppendElement(doc, "Order", "");
            doc.AppendChild(root);
            root.AppendChild(XmlUtils.AppendChildNode(doc, "No", "A&1"));
            // The ampersand comes out as &amp;, so the value is stored as text, not parsed as
            // markup.
            Assert.Equal("<Order><No>A&amp;1</No></Order>", doc.OuterXml);
        }

        [Fact]
        public void ReadsChildValuesByTheirRules()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<r><Name>x</Name><Name>y</Name><Flag>y</Flag><On>Y</On><Qty>abc</Qty><Num>7</Num><Amt>3.00</Amt><Half>3.50</Half></r>");
            XmlNode r = doc.DocumentElement;
            // With two Name children the first one's text wins. Lookup is case-sensitive, so
            // "name" finds nothing.
            Assert.Equal("x", XmlUtils.GetChildNodeValue(r, "Name"));
            Assert.Equal("", XmlUtils.GetChildNodeValue(r, "name"));
            // The third argument true turns a missing child's "" into "0".
            Assert.Equal("0", XmlUtils.GetChildNodeValue(r, "Missing", true));
            Assert.True(XmlUtils.GetChildNodeValueBool(r, "On"));
            // Only an upper-case "Y" reads as true; "y" and a missing child are false.
            Assert.False(XmlUtils.GetChildNodeValueBool(r, "Flag"));
            Assert.False(XmlUtils.GetChildNodeValueBool(r, "Missing"));
            Assert.Equal(7, XmlUtils.GetChildNodeValueInt(r, "Num"));
            // Text that is not a number gives 0 instead of an exception.
            Assert.Equal(0, XmlUtils.GetChildNodeValueInt(r, "Qty"));
            Assert.Equal(3d, XmlUtils.GetChildNodeValueDouble(r, "Amt"));
            Assert.Equal(3.5d, XmlUtils.GetChildNodeValueDouble(r, "Half"));
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma for decimals, so reading "3.50" by the current culture
            // would give 350. Expecting 3.5 shows the reading does not follow the thread's
            // culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(3.5d, XmlUtils.GetChildNodeValueDouble(r, "Half"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal(0d, XmlUtils.GetChildNodeValueDouble(r, "Missing"));
        }
    }
}
