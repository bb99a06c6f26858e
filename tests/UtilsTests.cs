/*
 * xUnit tests that pin the Utils helpers: hex parsing and formatting, text-to-hex round trips, the
 * ASCII and integer-range checks, and saving and reloading parameter schemes through XML. The last
 * test writes Devices.xml in the application base directory, replacing any file already there.
 */
using System.Collections.Generic;
using System.Text;
using Xunit;
using 网络参数配置MQTT对接.Utils;

namespace 网络参数配置MQTT对接.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void FrameWithSpacesBecomesBytesAndUpperCaseHex()
        {
            //GetUdpDevValue拼出的帧带空格与小写十六进制
            byte[] bytes = Utils.Utils.strToHexByte("01 aabbccddee 05" + "bb01" + "FFFF");
            Assert.Equal(new byte[] { 0x01, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0x05, 0xBB, 0x01, 0xFF, 0xFF }, bytes);
            Assert.Equal("01AABBCCDDEE05BB01FFFF", Utils.Utils.bytesToHex(bytes));
        }

        [Fact]
        public void DeviceListItemIsCutBackToMacAndType()
        {
            // This builds "01-AA-BB-CC-DD-EE", which is 17 characters. Its last 14 characters drop
            // "01-", so removing the dashes leaves only the MAC, while the last 17 characters keep
            // the type plus the MAC.
            string key = "01" + "-" + Utils.Utils.InsertFormat("AABBCCDDEE", 2, "-");
            string item = "192.168.1.5" + "      " + key;
            Assert.Equal("01-AA-BB-CC-DD-EE", key);
            Assert.Equal("AABBCCDDEE", item.Substring(item.Length - 14, 14).Replace("-", ""));
            Assert.Equal("01AABBCCDDEE", item.Substring(item.Length - 17, 17).Replace("-", ""));
        }

        [Fact]
        public void TextGoesToHexAndBack()
        {
            Assert.Equal("7777772E612E636F6D", Utils.Utils.AsciiToHex("www.a.com"));
            Assert.Equal("www.a.com", Utils.Utils.HexToAscii("7777772E612E636F6D"));
            string hex = Utils.Utils.UTF8ToHex("无线网络1");
            // Each Chinese character takes three UTF-8 bytes, so four characters plus "1" give 13
            // bytes, which is 26 hex digits.
            Assert.Equal("E697A0E7BABFE7BD91E7BB9C31", hex);
            Assert.Equal("无线网络1", Encoding.UTF8.GetString(Utils.Utils.strToHexByte(hex)));
        }

        [Fact]
        public void IsAsciiRejectsChineseText()
        {
            Assert.True(Utils.Utils.IsAscii("mqtt_user-1|a=b"));
            Assert.False(Utils.Utils.IsAscii("用户abc"));
        }

        [Fact]
        public void IsNumberHoldsBothBoundsOnly()
        {
            Assert.True(Utils.Utils.IsNumber("0", 0, 25));
            Assert.True(Utils.Utils.IsNumber("25", 0, 25));
            Assert.False(Utils.Utils.IsNumber("26", 0, 25));
            Assert.False(Utils.Utils.IsNumber("-1", 0, 25));
            Assert.False(Utils.Utils.IsNumber("ab", 0, 25));
            Assert.False(Utils.Utils.IsNumber("", 0, 25));
        }

        [Fact]
        public void SchemesAreSavedAndLoadedBackWithNullFrames()
        {
            // The entries that are never set stay null, and the equality check expects them to
            // come back from XmlSerializer as null elements. It also expects the spaced frame text
            // to come back unchanged.
            string[] data = new string[26];
            data[0] = "01AABBCCDDEE0400FFFFFF";
            data[6] = "01 AABBCCDDEE 05bb01FFFF";
            Utils.Utils.Devices = new List<DevData> { new DevData { Name = "方案一", Data = data } };

            List<DevData> loaded = Utils.Utils.Devices;
            Assert.Single(loaded);
            Assert.Equal("方案一", loaded[0].Name);
            Assert.Equal(data, loaded[0].Data);
        }
    }
}
