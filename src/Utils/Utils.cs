/*
 * Static helpers that save named parameter schemes to an XML file in the application base
 * directory and load them back, convert between hex text, bytes and ASCII or UTF-8 strings, insert
 * separators into hex, check input, and append lines to a WPF RichTextBox. strToHexByte accepts
 * spaced or lowercase hex, and bytesToHex always returns uppercase hex with no separators, so the
 * two round-trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;

namespace 网络参数配置MQTT对接.Utils
{
    public static class Utils
    {
        //方案保存文件，在程序目录下
        private static readonly string DevicesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices.xml");

        //参数方案，读取时从文件加载，赋值时保存到文件
        public static List<DevData> Devices
        {
            // Every read reopens and deserializes the file, so each call returns a new list;
            // callers must check for null, because a missing file gives null, not an empty list.
            get
            {
                if (!File.Exists(DevicesPath)) return null;
                using (FileStream fs = File.OpenRead(DevicesPath))
                {
                    return (List<DevData>)new XmlSerializer(typeof(List<DevData>)).Deserialize(fs);
                }
            }
            set
            {
                // File.Create truncates the existing file, so assigning replaces every saved
                // scheme; editing a list taken from the getter saves nothing until the list is
                // assigned back.
                using (FileStream fs = File.Create(DevicesPath))
                {
                    new XmlSerializer(typeof(List<DevData>)).Serialize(fs, value);
                }
            }
        }

        //十六进制字符串转字节数组，忽略空格
        public static byte[] strToHexByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            // An odd digit count drops the last digit, so "ABC" yields the single byte 0xAB; any
            // non-hex character makes Convert.ToByte throw.
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return returnBytes;
        }

        //字节数组转大写十六进制字符串，不带空格
        public static string bytesToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        //每隔interval个字符插入value，末尾不插入
        public static string InsertFormat(string input, int interval, string value)
        {
            // The step adds value.Length because each insert shifts the rest of the string right.
            // For "AABBCC", 2, "-" the inserts land at 2, then 5, giving "AA-BB-CC". Nothing is
            // appended at the end because i must stay below the grown length.
            for (int i = interval; i < input.Length; i += interval + value.Length)
            {
                input = input.Insert(i, value);
            }
            return input;
        }

        public static string AsciiToHex(string str)
        {
            return bytesToHex(Encoding.ASCII.GetBytes(str));
        }

        public static string HexToAscii(string hex)
        {
            return Encoding.ASCII.GetString(strToHexByte(hex));
        }

        public static string UTF8ToHex(string str)
        {
            return bytesToHex(Encoding.UTF8.GetBytes(str));
        }

        public static bool IsAscii(string str)
        {
            foreach (char c in str)
            {
                if (c > 127) return false;
            }
            return true;
        }

        //是否为min~max之间的整数
        public static bool IsNumber(string str, int min, int max)
        {
            int value;
            return int.TryParse(str, out value) && value >= min && value <= max;
        }

        //在末尾新增一行文本
        public static void AddText(RichTextBox richTextBox, string text)
        {
            richTextBox.Document.Blocks.Add(new Paragraph(new Run(text)));
        }
    }
}
