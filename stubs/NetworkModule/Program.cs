// Stand-in for the serial-to-network module (a device): listens on UDP port 60000, keeps in memory
// what the configuration program sends it and answers the program's scan, set and read frames.
// Start: NetworkModule.exe [type and MAC as 12 hex digits, default 01AABBCCDDEE]
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace NetworkModule
{
    class Program
    {
        private static byte[] typeMac = { 0x01, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE };//类型T与MAC M1~M5
        private static readonly byte[] block = new byte[256];//参数区
        private static readonly byte[] loraBlock = new byte[29];//Lora/485参数区
        private static byte[] mqttFrame;//最后一次设置的MQTT帧

        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                typeMac = Enumerable.Range(0, 6).Select(i => Convert.ToByte(args[0].Substring(i * 2, 2), 16)).ToArray();
            }
            byte[] typeMacText = Encoding.ASCII.GetBytes(BitConverter.ToString(typeMac).Replace("-", ""));
            mqttFrame = new byte[623];
            mqttFrame[0] = 0x44;
            mqttFrame[1] = 0xAA;
            Array.Copy(typeMacText, 0, mqttFrame, 2, 12);

            UdpClient udp = new UdpClient(60000);
            Console.WriteLine("模块 " + BitConverter.ToString(typeMac) + " 监听UDP 60000");
            while (true)
            {
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] frame = udp.Receive(ref remote);
                Console.WriteLine(remote + " -> " + BitConverter.ToString(frame));
                byte[] answer = Answer(frame, typeMacText);
                if (answer == null) continue;
                udp.Send(answer, answer.Length, remote);
                Console.WriteLine(remote + " <- " + BitConverter.ToString(answer));
            }
        }

        private static byte[] Answer(byte[] frame, byte[] typeMacText)
        {
            //扫描
            if (frame.Length == 5 && frame.All(b => b == 0))
            {
                return new byte[] { 0x00, 0x01 }.Concat(typeMac.Skip(1)).Concat(typeMac.Take(1)).ToArray();
            }
            //MQTT参数设置与读取
            if (frame.Length >= 16 && frame.Skip(2).Take(12).SequenceEqual(typeMacText))
            {
                if (frame[0] == 0x44 && frame[1] == 0xAA)
                {
                    mqttFrame = frame;
                    return new byte[] { 0x44, 0xAA, 0xAA, 0x44 };
                }
                if (frame[0] == 0x33 && frame[1] == 0xBB) return mqttFrame;
            }
            if (frame.Length < 8 || frame[0] != 0x01 || !frame.Skip(1).Take(5).SequenceEqual(typeMac.Skip(1))) return null;
            byte c = frame[6];
            byte[] p = frame.Skip(7).ToArray();
            switch (c)
            {
                case 0x0A: return block;//读取参数
                case 0xFE://Lora/485参数
                    if (p[6] == 0x01) Array.Copy(p, 7, loraBlock, 0, Math.Min(p.Length - 7, loraBlock.Length));
                    return new byte[] { 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0x00, 0x1E, p[6] }.Concat(loraBlock).ToArray();
                case 0x04: block[0] = p[0]; break;//工作模式
                case 0x09: block[254] = p[0]; break;//IP获取方式
                case 0x01: Array.Copy(p, 0, block, 40, 4); break;//设备IP
                case 0x02: Array.Copy(p, 0, block, 44, 4); break;//远程IP
                case 0x03: Array.Copy(p, 0, block, 48, 4); break;//网关
                case 0x07: Array.Copy(p, 0, block, 52, 4); break;//子网掩码
                case 0x05: Array.Copy(p, 0, block, 8, 2); break;//端口号
                case 0x06://串口：波特率、停止位、校验位、数据位
                    block[255] = p[0];
                    block[249] = p[1];
                    block[248] = p[2];
                    block[247] = p[3];
                    break;
                case 0xF8://MAC
                    Array.Copy(p, 2, block, 56, 4);
                    Array.Copy(p, 0, block, 60, 2);
                    break;
                case 0xF1: block[1] = p[0]; break;//数据包间隔时间
                case 0xF3://数据检测时间、重启方式
                    block[12] = p[0];
                    block[13] = p[1];
                    break;
                case 0x0C://心跳开关、间隔时间
                    block[252] = p[0];
                    block[251] = p[1];
                    break;
                case 0x12: Array.Copy(p, 0, block, 180, p[0] + 1); break;//设备ID
                case 0xF5: block[4] = p[0]; break;//上传ID方式
                case 0x14: block[3] = p[0]; break;//调试设置
                case 0x19: Array.Copy(p, 0, block, 28, 4); break;//DNS服务器IP
                case 0x20://域名：前48字节从131起，其余从212起
                    block[130] = p[0];
                    Array.Copy(p, 1, block, 131, Math.Min((int)p[0], 48));
                    if (p[0] > 48) Array.Copy(p, 49, block, 212, p[0] - 48);
                    break;
                case 0x0E: Array.Copy(p, 0, block, 100, p[0] + 1); break;//网络名称
                case 0x0D: Array.Copy(p, 0, block, 60, p[0] + 1); break;//网络密码
                case 0xF9://Qos、Retain
                    block[6] = p[0];
                    block[7] = p[1];
                    break;
                case 0xF6: block[14] = p[0]; break;//定时重启时间
                case 0xFF: break;//保存
                default: return null;
            }
            return new byte[] { c, 0x01, 0x0D, 0x0A };
        }
    }
}
