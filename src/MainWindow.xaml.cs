/*
 * Discovers devices on the local network by UDP broadcast, then reads and writes their network,
 * serial-port, MQTT and LoRa/485 settings as hex-encoded frames. A background thread receives
 * every datagram on local port 60001. It hex-encodes each one, tags it with the sender IP and
 * hands it to UDPAll on the UI thread. UDPAll records scan replies, sets acknowledgement flags, or
 * fills the form from parameter, MQTT or LoRa replies. For writes, GetUdpDevValue validates the
 * form into an array of command frames, and SetDevParam sends them one at a time on a pool thread,
 * waiting for each acknowledgement flag. The same frame arrays are stored as named presets, which
 * reData decodes back into the form.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Net.Sockets;
using System.Net;
using System.Text.RegularExpressions;
using System.Diagnostics;
using 网络参数配置MQTT对接.Utils;

namespace 网络参数配置MQTT对接
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        //UDP网络变量
        public delegate void RefreshUI(object data);
        /// <summary>
        /// Socket bound to the chosen local IPv4 address on port 60001, shared by UdpSend and
        /// UdpRecvThread. It is replaced on every address change. While it is still null, sends
        /// fail silently inside UdpSend's catch.
        /// </summary>
        private UdpClient UdpClient;
        /// <summary>
        /// Receive loop for the current UdpClient; it is aborted before a new socket is bound, so
        /// only one loop reads at a time.
        /// </summary>
        private Thread UdpreadThread;
        private bool SendCharFlag = false;
        /// <summary>
        /// True only during a scan window; UDPAll adds "0001" replies to DevList only while it is
        /// set, so replies arriving after scanDev clears it are not listed.
        /// </summary>
        private bool ScanFlag = false;
        private bool sendflag = false;
        /// <summary>
        /// Acknowledgement latches, one per settable parameter. SendParam clears the flag passed to
        /// it by ref and polls it, while UDPAll sets the same field when the matching four-byte
        /// reply arrives; for example "01010D0A" sets DevIpFlag. Because the ref refers to the
        /// field itself, the polling loop sees the write made on the UI thread.
        /// </summary>
        private bool DevIpFlag = false;
        private bool DevMaskFlag = false;
        private bool DevGatewayFlag = false;
        private bool DevTargetIpFlag = false;
        private bool DevPortFlag = false;
        private bool DevComFlag = false;
        private bool DevWorkTypeFlag = false;
        private bool DevGetIpTypeFlag = false;
        private bool DevMacFlag = false;
        private bool DevDataTimeFlag = false;
        private bool DevTestTimeFlag = false;
        private bool DevVersionFlag = false;
        private bool DevHeartbeatFlag = false;
        private bool DevIDFlag = false;
        private bool DevSetEndFlag = false;
        private bool DevMqttDataFlag = false;
        private bool DevDnsIpFlag = false;
        private bool DevDnsFlag = false;
        private bool DevDebugFlag = false;
        private bool DevNetNameFlag = false;
        private bool DevNetPassFlag = false;
        private bool DevUpIdFlag = false;
        /// <summary>
        /// Gate for parameter and MQTT reads: the two read buttons set it and ReadDelay clears it
        /// 2000 ms later, so 512- and 1246-digit replies are decoded only inside that window.
        /// </summary>
        private bool ReadParmFlag = false;
        private bool DevUpDataTime = false;
        private bool DevReFlag = false;
        private bool DevQosFlag = false;
        private bool DevDevDataType = false;

        /// <summary>
        /// Saved presets, each a name plus a frame array from GetUdpDevValue. The list is kept
        /// index-aligned with the CmbDevDataName items, because the combo index is used directly to
        /// index this list. Every add, delete or overwrite assigns the whole list back to
        /// Utils.Utils.Devices.
        /// </summary>
        private List<DevData> devDatas = new List<DevData>();
        /// <summary>
        /// Scan results keyed by the formatted device ID string, with the sender IP as value.
        /// scanDev turns each pair into a list entry made of the IP, six spaces and the key.
        /// </summary>
        private Dictionary<string, string> DevList = new Dictionary<string, string>();
        /// <summary>
        /// Raised when a LoRa or 485 frame is sent and lowered by ReadFalse after 5000 ms.
        /// </summary>
        private bool ReadFlag = false;
        /// <summary>
        /// Builds the UI, then lists the local IPv4 addresses; selecting the first one binds the
        /// UDP socket through Cmb_UdpNetIp_SelectionChanged. It then loads presets, replacing a
        /// null list with an empty one so later Add and RemoveAt calls work. Combo items are added
        /// in list order to keep indexes aligned.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Get_PcIp();
            devDatas = Utils.Utils.Devices;
            if (devDatas == null) devDatas = new List<DevData>();
            foreach (DevData dev in devDatas)
            {
                CmbDevDataName.Items.Add(dev.Name);
            }
        }


        private void Btn_GetPCIP_Click(object sender, RoutedEventArgs e)
        {
            Get_PcIp();
        }
        /// <summary>
        /// Refills the address combo with every IPv4 address of the host (AddressFamily
        /// InterNetwork) and lists them in Tb_PcIpTip. Clearing the items can leave SelectedIndex
        /// at -1, which the selection handler returns on. Setting index 0 afterwards rebinds the
        /// socket to the first address. With no IPv4 address, nothing is selected and no socket is
        /// opened.
        /// </summary>
        private void Get_PcIp()
        {
            Cmb_UdpNetIp.Items.Clear();
            Tb_PcIpTip.Text = "";
            foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    Tb_PcIpTip.Text += "   " + ip.ToString();
                    Cmb_UdpNetIp.Items.Add(ip.ToString());
                }
            }
            if (Cmb_UdpNetIp.Items.Count > 0) Cmb_UdpNetIp.SelectedIndex = 0;
        }

        /// <summary>
        /// Starts a scan. ScanFlag is raised before the work item runs, so replies to the first
        /// broadcast are accepted. The device list is emptied, which drops the selection, so the
        /// set and read buttons stay disabled until a device is picked from the new list.
        /// </summary>
        private void Btn_ScanDev_Click(object sender, RoutedEventArgs e)
        {
            Tb_UdpTip.Text = "开始扫描";
            Lb_DevList.Items.Clear();
            ScanFlag = true;
            Btn_SetDevParam.IsEnabled = false;
            Btn_ReadDevParam.IsEnabled = false;
            //广播扫描                   
            ThreadPool.QueueUserWorkItem(new WaitCallback(scanDev), 2000);
        }

        /// <summary>
        /// Runs on a pool thread. It shows the GdWrite overlay, then broadcasts the discovery frame
        /// twice, 500 ms apart, and waits another 500 ms, giving replies about 1.5 s to arrive.
        /// Only then are the collected entries copied into Lb_DevList on the UI thread and the
        /// completion message shown.
        /// </summary>
        private void scanDev(object e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                GdWrite.Visibility = Visibility.Visible;
            }));
            // Emptied before the first broadcast so the list holds only replies to this scan.
            DevList.Clear();
            for (int i = 0; i < 2; i++)
            {
                UdpSend("00 00 00 00 00");
                Thread.Sleep(500);
            }
            Thread.Sleep(500);
            // Stops accepting scan replies; devices answering after this point are not listed.
            ScanFlag = false;
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (DevList.Count > 0)
                {
                    foreach (KeyValuePair<string, string> d in DevList)
                    {
                        // Entry format is IP, six spaces, key. Other handlers rely on the last 17
                        // characters being the full key and on the last 14 being the key without
                        // its first three characters.
                        Lb_DevList.Items.Add(d.Value + "      " + d.Key);
                    }
                }
                GdWrite.Visibility = Visibility.Hidden;
                ZdfFlatUI.ZMessageBox.Show("扫描完成！！", "提示", ZdfFlatUI.EnumPromptType.Info);
            }));         
        }
        //UDP发送数据
        private void UdpSend(object value)
        {
            // Converts the hex text to bytes with Utils.Utils.strToHexByte and broadcasts it to
            // port 60000. Every exception is swallowed, so a send with no bound socket or with
            // unparsable text does nothing. Callers learn of a failure only through a missing
            // reply.
            try
            {
                IPEndPoint iep = new IPEndPoint(IPAddress.Broadcast, 60000);
                Debug.WriteLine(value);
                byte[] data = Utils.Utils.strToHexByte((string)value);
                UdpClient.Send(data, data.Length, iep);
            }
            catch (Exception)
            {
            }
        }
        //Tip
        private void delegateUIUdpTip(object s)
        {
            // Used from pool threads; Invoke marshals the text to the UI thread and blocks until
            // the tip is updated.
            Tb_UdpTip.Dispatcher.Invoke(new RefreshUI(RefreshUdpTip), s);
        }
        private void RefreshUdpTip(object s)
        {
            Tb_UdpTip.Text = (string)s;
        }

        /// <summary>
        /// Sleeps the given number of milliseconds, then closes the scan window.
        /// </summary>
        private void Delay(object time)
        {
            Thread.Sleep((int)time);
            ScanFlag = false;
        }
        /// <summary>
        /// Run on a pool thread after a read request. After the given milliseconds (2000 from both
        /// read buttons), it closes the window in which UDPAll accepts parameter replies.
        /// </summary>
        private void ReadDelay(object time)
        {
            Thread.Sleep((int)time);
            ReadParmFlag = false;
        }

        /// <summary>
        /// Rebinds UDP to the newly selected local address. The old receive thread is aborted and
        /// the old socket closed first, so port 60001 is free for the new bind; a new receive
        /// thread then starts for the new socket. If the port is held elsewhere, the user is told.
        /// Any other failure leaves the socket unbound without a message.
        /// </summary>
        private void Cmb_UdpNetIp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Cmb_UdpNetIp.SelectedIndex < 0) return;
            try
            {
                if (UdpreadThread != null) UdpreadThread.Abort();
                if (UdpClient != null) UdpClient.Close();
                Debug.WriteLine(Cmb_UdpNetIp.SelectedItem.ToString());
                UdpClient = new UdpClient(new IPEndPoint(IPAddress.Parse(Cmb_UdpNetIp.SelectedItem.ToString()), 60001));
                UdpreadThread = new Thread(new ThreadStart(UdpRecvThread));
                UdpreadThread.Start();
            }
            catch (Exception ex)
            {
                if ((ex as SocketException)?.SocketErrorCode == SocketError.AddressAlreadyInUse) ZdfFlatUI.ZMessageBox.Show("广播60001端口已被占用，如要正常使用配网功能，需解除占用，重新打开此软件。", "错误提示", ZdfFlatUI.EnumPromptType.Error);
            }

        }
        /// <summary>
        /// Called on the receive thread with "ip$hex". Invoke blocks the receive loop until UDPAll
        /// finishes on the UI thread, so datagrams are handled one at a time in arrival order.
        /// </summary>
        private void UDPUpdateUI(object s)
        {
            this.Dispatcher.Invoke(new RefreshUI(UDPAll), s);
        }
        /// <summary>
        /// Routes one datagram by the length of its hex payload: 74 digits is a LoRa/485 reply, 4
        /// to 99 digits covers scan replies and acknowledgements, 512 digits is the parameter block
        /// and 1246 digits the MQTT block. The last two are decoded only while ReadParmFlag is set.
        /// All offsets below count hex digits, two per byte.
        /// </summary>
        private void UDPAll(object s)
        {
            // The part after '$' is the payload; the part before it is the sender IP, which is
            // stored for scan entries.
            string Da = ((string)s).Split('$')[1];
            Debug.WriteLine("长度：" + Da.Length + "  内容：" + Da);
            // This already runs on the UI thread, so this Invoke executes the block immediately.
            this.Dispatcher.Invoke(new Action(() =>
            {
                //lora 2.0版本
                if (Da.Length == 74)
                {
                    // A 74-digit reply is a 16-digit header plus 58 data digits. The header ending
                    // in 02 answers a read and fills the LoRa and 485 controls; the one ending in
                    // 01 only acknowledges a write.
                    if (Da.Substring(0, 16) == "FEFEFEFEFE001E02")
                    {
                        string reData = Da.Substring(16, 58);
                        // Each of the first three bytes holds either a LoRa selection (values 0 to
                        // 7, used directly as the combo index) or a 485 setting. For the 485
                        // setting, "20" means index 0, and "A" followed by a digit takes the index
                        // from that digit.
                        if (Convert.ToInt32(reData.Substring(0, 2), 16) <= 7) Cmb_LoraA1B1.SelectedIndex = Convert.ToInt32(reData.Substring(0, 2), 16);
                        else
                        {
                            if (reData.Substring(0, 2) == "20") Cmb485A1B1.SelectedIndex = 0;
                            else if (reData.Substring(0, 1) == "A") if (Convert.ToInt32(reData.Substring(1, 1), 16) < 5) Cmb485A1B1.SelectedIndex = Convert.ToInt32(reData.Substring(1, 1));
                        }
                        if (Convert.ToInt32(reData.Substring(2, 2), 16) <= 7) Cmb_LoraA2B2.SelectedIndex = Convert.ToInt32(reData.Substring(2, 2), 16);
                        else
                        {
                            // For the second channel the digit is one more than the index,
                            // matching BtnSetOtherPar, which sends index + 1. Index 2 is sent as
                            // "A3" and read back as 3 - 1 = 2.
                            if (reData.Substring(2, 1) == "A") if (Convert.ToInt32(reData.Substring(3, 1), 16) < 7) Cmb485A2B2.SelectedIndex = Convert.ToInt32(reData.Substring(3, 1), 16) - 1;
                            Debug.WriteLine("reData==>" + reData.Substring(2, 1) + (Convert.ToInt32(reData.Substring(3, 1), 16) - 1).ToString());
                        }
                        if (Convert.ToInt32(reData.Substring(4, 2), 16) <= 7) Cmb_LoraA3B3.SelectedIndex = Convert.ToInt32(reData.Substring(4, 2), 16);
                        else
                        {
                            if (reData.Substring(4, 2) == "20") Cmb485A3B3.SelectedIndex = 0;
                            else if (reData.Substring(4, 1) == "A") if (Convert.ToInt32(reData.Substring(5, 1), 16) < 7) Cmb485A3B3.SelectedIndex = Convert.ToInt32(reData.Substring(5, 1));
                        }
                        // The remaining bytes fill the controls in the order BtnSetLoraPar writes
                        // them: LoRa combo, channel, switch count, type code, sync flag and sync
                        // count.
                        Cmb_Lora.SelectedIndex = Convert.ToInt32(reData.Substring(6, 2), 16);
                        Tb_LoraXindao.Text = Convert.ToInt32(reData.Substring(8, 2), 16).ToString();
                        Tb_LoraMunber.Text = Convert.ToInt32(reData.Substring(10, 2), 16).ToString();
                        // Type codes 01, 02, 04 and 08 map to indexes 0 to 3; any other code
                        // leaves the selection as it was.
                        if (reData.Substring(12, 2) == "01") Cmb_LoraType.SelectedIndex = 0;
                        else if (reData.Substring(12, 2) == "02") Cmb_LoraType.SelectedIndex = 1;
                        else if (reData.Substring(12, 2) == "04") Cmb_LoraType.SelectedIndex = 2;
                        else if (reData.Substring(12, 2) == "08") Cmb_LoraType.SelectedIndex = 3;
                        // Only a value of exactly 1 selects index 1; anything else selects 0.
                        if (Convert.ToInt32(reData.Substring(14, 2), 16) == 1) Cmb_LoraTobu.SelectedIndex = 1;
                        else Cmb_LoraTobu.SelectedIndex = 0;
                        Cmb_LoraTbMunber.Text = Convert.ToInt32(reData.Substring(16, 2), 16).ToString();
                        ZdfFlatUI.ZMessageBox.Show("读取成功！！", "提示", ZdfFlatUI.EnumPromptType.Info);
                    }
                    if (Da.Substring(0, 16) == "FEFEFEFEFE001E01")
                    {
                        ZdfFlatUI.ZMessageBox.Show("设置成功！！", "提示", ZdfFlatUI.EnumPromptType.Info);
                    }
                }
            }));
            //扫描设备
            if (Da.Length >= 4 && Da.Length < 100)
            {
                // A scan reply starts with "0001" and is at least 16 digits. The key is the byte
                // at digits 14-15, a dash, then digits 4-13 passed through
                // Utils.Utils.InsertFormat with step 2 and "-". For example, payload
                // 0001AABBCCDDEE07… gives "07-" followed by InsertFormat of "AABBCCDDEE".
                if(Da.Length >= 16 && Da.Substring(0, 4) == "0001" && ScanFlag)
                {
                    string key = Da.Substring(14, 2) + "-" + Utils.Utils.InsertFormat(Da.Substring(4, 10), 2, "-");
                    // A repeated key keeps its first sender IP, so the double broadcast does not
                    // produce duplicate entries.
                    if(!DevList.ContainsKey(key)) DevList[key] = ((string)s).Split('$')[0];
                    delegateUIUdpTip(Da.Substring(14, 2) + Da.Substring(4, 10));
                }
                // Acknowledgement codes: each exact four-byte reply sets the flag that SendParam
                // polls for that command, and unknown codes have no effect. The MQTT block is
                // acknowledged with "44AAAA44" instead of the xx010D0A pattern.
                switch (Da)
                {
                    case "01010D0A": DevIpFlag = true; break;
                    case "02010D0A": DevTargetIpFlag = true; break;
                    case "03010D0A": DevGatewayFlag = true; break;
                    case "04010D0A": DevWorkTypeFlag = true; break;
                    case "05010D0A": DevPortFlag = true; break;
                    case "06010D0A": DevComFlag = true; break;
                    case "07010D0A": DevMaskFlag = true; break;
                    case "09010D0A": DevGetIpTypeFlag = true; break;
                    case "F8010D0A": DevMacFlag = true; break;
                    case "0C010D0A": DevHeartbeatFlag = true; break;
                    case "F1010D0A": DevDataTimeFlag = true; break;
                    case "F3010D0A": DevTestTimeFlag = true; break;
                    case "12010D0A": DevIDFlag = true; break;
                    case "21010D0A": DevVersionFlag = true; break;
                    case "FF010D0A": DevSetEndFlag = true; break;
                    case "44AAAA44": DevMqttDataFlag = true; break;
                    case "19010D0A": DevDnsIpFlag = true; break;
                    case "20010D0A": DevDnsFlag = true; break;
                    case "0D010D0A": DevNetPassFlag = true; break;
                    case "0E010D0A": DevNetNameFlag = true; break;
                    case "F5010D0A": DevUpIdFlag = true; break;
                    case "F6010D0A": DevReFlag = true; break;
                    case "F9010D0A": DevQosFlag = true; break;
                    case "14010D0A": DevDebugFlag = true; break;
                        
                }
            }
            //读取参数               
            if (Da.Length == 512 && ReadParmFlag)
            {   
                // The full parameter block (256 bytes as 512 digits) clears the detail pane, then
                // copies each field into its control and echoes it as a line in Rt_DevTip. Any
                // parse error not caught by an inner handler shows the exception text and stops
                // the rest of the block.
                Rt_DevTip.Document.Blocks.Clear();
                delegateUIUdpTip("读取成功！！！");
                try
                {                    
                    // Maps the work-mode byte at offset 0 to a combo index. The same table is
                    // inverted in GetUdpDevValue and repeated in reData, so all three must change
                    // together. Codes not listed leave the combo unchanged.
                    switch (Da.Substring(0, 2))
                    {
                        case "00": Cmb_UdpWorkType.SelectedIndex = 0; break;
                        case "01": Cmb_UdpWorkType.SelectedIndex = 2; break;
                        case "02": Cmb_UdpWorkType.SelectedIndex = 3; break;
                        case "03": Cmb_UdpWorkType.SelectedIndex = 5; break;
                        case "04": Cmb_UdpWorkType.SelectedIndex = 4; break;
                        case "05": Cmb_UdpWorkType.SelectedIndex = 6; break;
                        case "06": Cmb_UdpWorkType.SelectedIndex = 1; break;
                        case "07": Cmb_UdpWorkType.SelectedIndex = 7; break;
                        case "09": Cmb_UdpWorkType.SelectedIndex = 8; break;
                        case "0A": Cmb_UdpWorkType.SelectedIndex = 9; break;
                        case "0B": Cmb_UdpWorkType.SelectedIndex = 10; break;
                        
                    }

                    //IP地址
                    string data = Convert.ToInt64(Da.Substring(80, 2), 16).ToString() + "." + Convert.ToInt64(Da.Substring(82, 2), 16).ToString() + "." + Convert.ToInt64(Da.Substring(84, 2), 16).ToString() + "." + Convert.ToInt64(Da.Substring(86, 2), 16).ToString();
                    // The device IP is the four bytes at digits 80-87, one decimal octet per byte;
                    // C0A80064 becomes 192.168.0.100.
                    Tb_UdpDevIp.Text = data;
                    Utils.Utils.AddText(Rt_DevTip, "设备IP：" + Tb_UdpDevIp.Text);
                    //端口号
                    data = Convert.ToInt64(Da.Substring(18, 2) + Da.Substring(16, 2), 16).ToString();
                    // The port is stored low byte first at digits 16-19, so the two bytes are
                    // swapped before parsing: 5B07 is read as 075B, which is 1883.
                    Tb_UdpDevProt.Text = data;
                    Utils.Utils.AddText(Rt_DevTip, "设备端口号：" + Tb_UdpDevProt.Text);
                    //远程IP
                    data = Convert.ToInt64(Da.Substring(88, 2), 16).ToString() + "." + Convert.ToInt64(Da.Substring(90, 2), 16).ToString() + "." + Convert.ToInt64(Da.Substring(92, 2), 16).ToString() + "." + Convert.ToInt64(Da.Substring(94, 2), 16).ToString();
                    // Remote IP at 88-95, gateway at 96-103 and mask at 104-111 use the same
                    // one-byte-per-octet layout.
                    Tb_UdpDevTargetIp.Text = data;
                    Utils.Utils.AddText(Rt_DevTip, "远程IP：" + Tb_UdpDevTargetIp.Text);
                    //网关
                    data = Convert.ToInt64(Da.Substring(96, 2), 16).ToString() + "." + Convert.ToInt64(Da.Substring(98, 2), 16).ToString() + "." + Convert.ToInt64(Da.Substring(100, 2), 16).ToString() + "." + Convert.ToInt64(Da.Substring(102, 2), 16).ToString();
                    Tb_UdpDevGateway.Text = data;
                    Utils.Utils.AddText(Rt_DevTip, "网关地址：" + Tb_UdpDevGateway.Text);

                    //子网掩码
                    data = Convert.ToInt64(Da.Substring(104, 2), 16).ToString() + "." + Convert.ToInt64(Da.Substring(106, 2), 16).ToString() + "." + Convert.ToInt64(Da.Substring(108, 2), 16).ToString() + "." + Convert.ToInt64(Da.Substring(110, 2), 16).ToString();
                    Tb_UdpDevMask.Text = data;
                    Utils.Utils.AddText(Rt_DevTip, "子网掩码：" + Tb_UdpDevMask.Text);

                    //工作模式
                    Utils.Utils.AddText(Rt_DevTip, "工作模式：" + Cmb_UdpWorkType.Text);

                    //MAC
                    data = Da.Substring(120, 2) + "-" + Da.Substring(122, 2) + "-" + Da.Substring(112, 2) + "-" + Da.Substring(114, 2) + "-" + Da.Substring(116, 2) + "-" + Da.Substring(118, 2);
                    // Only the four bytes at 112-119 go into the MAC field. This matches the
                    // eight-digit value GetUdpDevValue sends after its fixed 0090 prefix.
                    Cmb_UdpDevMac.Text = Da.Substring(112, 2) + Da.Substring(114, 2) + Da.Substring(116, 2) + Da.Substring(118, 2);
                    Utils.Utils.AddText(Rt_DevTip, "MAC地址：" + Cmb_UdpDevMac.Text);

                    //是否打开心跳包
                    if (Da.Substring(504, 2) == "00")
                    {
                        // Heartbeat on/off is the byte at 504, and its interval in seconds is the
                        // byte at 502.
                        Cb_UdpDevHeartbeat.IsChecked = false;
                        Utils.Utils.AddText(Rt_DevTip, "心跳信号已关闭");
                    }
                    else
                    {
                        Cb_UdpDevHeartbeat.IsChecked = true;
                        Utils.Utils.AddText(Rt_DevTip, "心跳信号已打开");
                    }

                    //心跳包间隔时间
                    Cb_UdpDevHeartTime.Text = Convert.ToInt32(Da.Substring(502, 2), 16).ToString();
                    Utils.Utils.AddText(Rt_DevTip, "心跳间隔时间：" + Cb_UdpDevHeartTime.Text + " S");

                    //IP获取方式
                    if (Da.Substring(508, 2) == "00") { Rb_UdpStatic.IsChecked = true; Utils.Utils.AddText(Rt_DevTip, "IP获取方式：静态IP"); }
                    else { Rb_UdpDHCP.IsChecked = true; Utils.Utils.AddText(Rt_DevTip, "IP获取方式：DHCP"); }

                    //串口波特率
                    switch (Da.Substring(510, 2))
                    {
                        // The baud byte at 510 maps to indexes 0-9 with the same table that
                        // GetUdpDevValue and reData use; an unknown value keeps the previous
                        // selection.
                        case "40": Cmb_UdpDevBtl.SelectedIndex = 0; break;
                        case "A0": Cmb_UdpDevBtl.SelectedIndex = 1; break;
                        case "D0": Cmb_UdpDevBtl.SelectedIndex = 2; break;
                        case "E0": Cmb_UdpDevBtl.SelectedIndex = 3; break;
                        case "E8": Cmb_UdpDevBtl.SelectedIndex = 4; break;
                        case "F0": Cmb_UdpDevBtl.SelectedIndex = 5; break;
                        case "F4": Cmb_UdpDevBtl.SelectedIndex = 6; break;
                        case "F8": Cmb_UdpDevBtl.SelectedIndex = 7; break;
                        case "FC": Cmb_UdpDevBtl.SelectedIndex = 8; break;
                        case "FE": Cmb_UdpDevBtl.SelectedIndex = 9; break;
                    }
                    Utils.Utils.AddText(Rt_DevTip, "波特率：" + Cmb_UdpDevBtl.Text);

                    //串口数据位
                    switch (Convert.ToInt32(Da.Substring(494, 2), 16))
                    {
                        // Data bits (byte 494), parity (496) and stop bits (498) map onto fixed
                        // positions. Data bits 7/8/9, parity 0/1/2 and stop bits 1/2/3 each become
                        // indexes 0/1/2.
                        case 7: Cmb_UdpDevDataBit.SelectedIndex = 0; break;
                        case 8: Cmb_UdpDevDataBit.SelectedIndex = 1; break;
                        case 9: Cmb_UdpDevDataBit.SelectedIndex = 2; break;

                    }
                    //串口校验位
                    switch (Convert.ToInt32(Da.Substring(496, 2), 16))
                    {
                        case 0: Cmb_UdpDevEvenBit.SelectedIndex = 0; break;
                        case 1: Cmb_UdpDevEvenBit.SelectedIndex = 1; break;
                        case 2: Cmb_UdpDevEvenBit.SelectedIndex = 2; break;
                    }
                    //串口停止位
                    switch (Convert.ToInt32(Da.Substring(498, 2), 16))
                    {                      
                        case 1: Cmb_UdpDevSotpBit.SelectedIndex = 0; break;
                        case 2: Cmb_UdpDevSotpBit.SelectedIndex = 1; break;
                        case 3: Cmb_UdpDevSotpBit.SelectedIndex = 2; break;

                    }
                    Utils.Utils.AddText(Rt_DevTip, "数据位：" + Cmb_UdpDevDataBit.Text);
                    Utils.Utils.AddText(Rt_DevTip, "停止位：" + Cmb_UdpDevSotpBit.Text);
                    Utils.Utils.AddText(Rt_DevTip, "奇偶位：" + Cmb_UdpDevEvenBit.Text);
                    //数据包间隔时间
                    Cb_UdpDataTime.Text = Convert.ToInt32(Da.Substring(2, 2), 16).ToString();
                    Utils.Utils.AddText(Rt_DevTip, "数据包间隔时间：" + Cb_UdpDataTime.Text);
                    // The packet interval comes from byte 2 and the detection time from byte 24,
                    // both shown in decimal.
                    Cb_UdpTestTime.Text = Convert.ToInt32(Da.Substring(24, 2), 16).ToString();
                    Utils.Utils.AddText(Rt_DevTip, "数据检测时间：" + Cb_UdpTestTime.Text);
                    //自动检测重启方式
                    if (Da.Substring(26, 2) == "01" || Da.Substring(26, 2) == "00")
                    {
                        // Restart-type byte at 26: 01 selects index 1 and 00 selects index 0; any
                        // other value is reported as unset together with its raw digits.
                        CmbResetType.SelectedIndex = Da.Substring(26, 2) == "01" ? 1 : 0;
                        Utils.Utils.AddText(Rt_DevTip, CmbResetType.Text);
                    }
                    else
                    {
                        Utils.Utils.AddText(Rt_DevTip, "数据监测重启方式未设置" + Da.Substring(26, 2));
                    }
                    // Restart time is the byte at 28, shown in decimal.
                    TbReTime.Text= Convert.ToInt32(Da.Substring(28, 2), 16).ToString();
                    Utils.Utils.AddText(Rt_DevTip, "设备重启时间：" + TbReTime.Text);

                    //设备ID                
                    try
                    {
                        // The ID length byte at 360 must be 1 to 24, and the ID follows at 362 for
                        // length × 2 digits. The current Cmb_UdpDevIDChar choice decides how it is
                        // shown: index 0 keeps the raw hex, otherwise the bytes are decoded as
                        // GB2312. Errors here are swallowed so the rest of the block is still
                        // read.
                        if (Convert.ToInt32(Da.Substring(360, 2), 16) == 0 || Convert.ToInt32(Da.Substring(360, 2), 16) > 24)
                        {
                            Utils.Utils.AddText(Rt_DevTip, "设备ID未设置");
                        }
                        else
                        {
                            if (Cmb_UdpDevIDChar.SelectedIndex == 0)
                            {
                                Cmb_UdpDevID.Text = Da.Substring(362, Convert.ToInt32(Da.Substring(360, 2), 16) * 2);
                            }
                            else
                            {
                                Cmb_UdpDevID.Text = System.Text.Encoding.GetEncoding("GB2312").GetString(Utils.Utils.strToHexByte(Da.Substring(362, Convert.ToInt32(Da.Substring(360, 2), 16) * 2)));
                            }

                            Utils.Utils.AddText(Rt_DevTip, "设备ID：" + Cmb_UdpDevID.Text) ;
                        }
                    }
                    catch (Exception) { }
                    // QoS (byte 12) and Retain (byte 14) are applied only within 0-2 and 0-1;
                    // out-of-range values keep the previous selection, which is still echoed.
                    if (Convert.ToInt32(Da.Substring(12, 2), 16) < 3) Cmb_UdpDevQos.SelectedIndex = Convert.ToInt32(Da.Substring(12, 2), 16);
                    if (Convert.ToInt32(Da.Substring(14, 2), 16) < 2) Cmb_UdpDevRetain.SelectedIndex = Convert.ToInt32(Da.Substring(14, 2), 16);
                    Utils.Utils.AddText(Rt_DevTip, "Qos:" + Cmb_UdpDevQos.Text);
                    Utils.Utils.AddText(Rt_DevTip, "Retain:" + Cmb_UdpDevRetain.Text);

                    // Byte 492 is echoed as upload or no upload of the version; it changes no
                    // control.
                    if (Da.Substring(492, 2) == "00") { Utils.Utils.AddText(Rt_DevTip, "不上传版本号"); }
                    else { Utils.Utils.AddText(Rt_DevTip, "上传版本号"); }

                    // Debug is the byte at 6; any value other than 00 checks the box.
                    if (Da.Substring(6, 2) == "00") { Utils.Utils.AddText(Rt_DevTip, "调试设置：不带Debug"); Cb_UdpDevDebugIsEnable.IsChecked = false; }
                    else { Utils.Utils.AddText(Rt_DevTip, "调试设置：带Debug"); Cb_UdpDevDebugIsEnable.IsChecked = true; }

                    // Byte 8 selects ID upload only when it is exactly 01; any other value selects
                    // index 0.
                    if (Da.Substring(8, 2) == "01") { Cmb_UdpUpIdType.SelectedIndex = 1; Utils.Utils.AddText(Rt_DevTip, "内容带ID上传"); }
                    else { Cmb_UdpUpIdType.SelectedIndex = 0; Utils.Utils.AddText(Rt_DevTip, "内容不带ID上传"); }


                    //DNS服务器IP
                    Tb_DnsServiceIp.Text = Convert.ToInt32(Da.Substring(56, 2), 16).ToString() + "." + Convert.ToInt32(Da.Substring(58, 2), 16).ToString() + "." + Convert.ToInt32(Da.Substring(60, 2), 16).ToString() + "." + Convert.ToInt32(Da.Substring(62, 2), 16).ToString();
                    // The DNS server IP occupies digits 56-63.
                    Utils.Utils.AddText(Rt_DevTip, "DNS服务器IP：" + Tb_DnsServiceIp.Text);
                    // The domain length byte is at 260, and 0 means no domain. Up to 48 bytes, the
                    // text follows at 262. A longer name is split: 96 digits come from 262 and the
                    // rest from 424, so a 60-byte name takes 96 + 24 digits.
                    if (Convert.ToInt32(Da.Substring(260, 2), 16) == 0 || Convert.ToInt32(Da.Substring(260, 2), 16) > 255)
                    {
                        Cb_DNSIsEnable.IsChecked = false;
                        Utils.Utils.AddText(Rt_DevTip, "域名未设置");
                    }else
                    {
                        Cb_DNSIsEnable.IsChecked = true;
                        int Dnslen = Convert.ToInt32(Da.Substring(260, 2), 16);
                        if(Dnslen <= 48)
                            Tb_DnsService.Text = Utils.Utils.HexToAscii(Da.Substring(262, Dnslen*2));
                        else
                            Tb_DnsService.Text = Utils.Utils.HexToAscii(Da.Substring(262, 96) + Da.Substring(424, (Dnslen-48) * 2));
                        Utils.Utils.AddText(Rt_DevTip, "域名：" + Tb_DnsService.Text);
                    }

                    //网络名称与密码
                    try
                    {
                        // Network name and password are read only for devices whose key, with
                        // dashes removed, does not start with 0090; the same test enables
                        // Cb_UdpNetIsSet. The name length is byte 200, with UTF-8 text from 202.
                        // The password length is byte 120, with text from 122, and it shows "解析错误"
                        // when not ASCII. A missing selection or bad length throws here and is
                        // ignored.
                        if (Lb_DevList.SelectedItem.ToString().Substring(Lb_DevList.SelectedItem.ToString().Length - 17, 17).Replace("-", "").Substring(0, 4) != "0090")
                        {
                            int Netlen = int.Parse(Da.Substring(200, 2), System.Globalization.NumberStyles.HexNumber);
                            string NetName = System.Text.Encoding.GetEncoding("UTF-8").GetString(Utils.Utils.strToHexByte(Da.Substring(202, Netlen * 2)));
                            Utils.Utils.AddText(Rt_DevTip, "网络名称：" + NetName);
                            Tb_UdpNetName.Text = NetName;
                            int Passlen = int.Parse(Da.Substring(120, 2), System.Globalization.NumberStyles.HexNumber);
                            string NetPass = Utils.Utils.IsAscii(Da.Substring(122, Passlen * 2)) ? Utils.Utils.HexToAscii(Da.Substring(122, Passlen * 2)) : "解析错误";
                            Utils.Utils.AddText(Rt_DevTip, "网络密码：" + NetPass);
                            Tb_UdpNetPass.Text = NetPass;
                        }
                    }
                    catch (Exception) { }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
            // The MQTT block uses the layout GetUdpDevValue builds: length bytes at 28, 230, 432,
            // 634 and 836, each followed by up to 200 digits of ASCII hex. Subscribe sits at 432
            // and publish at 634, matching the write order. A length of 0 is reported as unset,
            // and over 200 as corrupt.
            if (Da.Length == 1246 && ReadParmFlag)
            {
                Rt_DevMqttTip.Document.Blocks.Clear();
                // Example: a length byte of 0B means 11 characters, read from the 22 digits at
                // 30-51.
                int mqttlen = Convert.ToInt32(Da.Substring(28, 2), 16);
                if (mqttlen == 0) Utils.Utils.AddText(Rt_DevMqttTip, "用户名未设置");
                else
                    if (mqttlen <= 200)
                {
                    Tb_UdpMqttUserName.Text = Utils.Utils.HexToAscii(Da.Substring(30, mqttlen * 2));
                    Utils.Utils.AddText(Rt_DevMqttTip, "用户名：" + Utils.Utils.HexToAscii(Da.Substring(30, mqttlen * 2)));
                }
                else Utils.Utils.AddText(Rt_DevMqttTip, "用户名数据出错");

                mqttlen = Convert.ToInt32(Da.Substring(230, 2), 16);
                if (mqttlen == 0) Utils.Utils.AddText(Rt_DevMqttTip, "密码未设置");
                else
                    if (mqttlen <= 200)
                {
                    Tb_UdpMqttUserPass.Text = Utils.Utils.HexToAscii(Da.Substring(232, mqttlen * 2));
                    Utils.Utils.AddText(Rt_DevMqttTip, "密码：" + Utils.Utils.HexToAscii(Da.Substring(232, mqttlen * 2)));
                }
                else Utils.Utils.AddText(Rt_DevMqttTip, "密码数据出错");

                mqttlen = Convert.ToInt32(Da.Substring(634, 2), 16);
                if (mqttlen == 0) Utils.Utils.AddText(Rt_DevMqttTip, "发布主题未设置");
                else
                    if (mqttlen <= 200)
                {
                    Tb_UdpMqttRelease.Text = Utils.Utils.HexToAscii(Da.Substring(636, mqttlen * 2));
                    Utils.Utils.AddText(Rt_DevMqttTip, "发布主题：" + Utils.Utils.HexToAscii(Da.Substring(636, mqttlen * 2)));
                }
                else Utils.Utils.AddText(Rt_DevMqttTip, "发布主题数据出错");

                mqttlen = Convert.ToInt32(Da.Substring(432, 2), 16);
                if (mqttlen == 0) Utils.Utils.AddText(Rt_DevMqttTip, "订阅主题未设置");
                else
                    if (mqttlen <= 200)
                {
                    Tb_UdpMqttSubscribe.Text = Utils.Utils.HexToAscii(Da.Substring(434, mqttlen * 2));
                    Utils.Utils.AddText(Rt_DevMqttTip, "订阅主题：" + Utils.Utils.HexToAscii(Da.Substring(434, mqttlen * 2)));
                }
                else Utils.Utils.AddText(Rt_DevMqttTip, "订阅主题数据出错");

                mqttlen = Convert.ToInt32(Da.Substring(836, 2), 16);
                if (mqttlen == 0) Utils.Utils.AddText(Rt_DevMqttTip, "设备ID未设置");
                else
                    if (mqttlen <= 200)
                {
                    Tb_UdpMqttDevID.Text = Utils.Utils.HexToAscii(Da.Substring(838, mqttlen * 2));
                    Utils.Utils.AddText(Rt_DevMqttTip, "设备ID：" + Utils.Utils.HexToAscii(Da.Substring(838, mqttlen * 2)));
                }
                else Utils.Utils.AddText(Rt_DevMqttTip, "设备ID数据出错");
            }
        }
        /// <summary>
        /// Blocking receive loop for the current UdpClient. Each datagram is hex-encoded and passed
        /// on with its sender address as "ip$hex". The loop has no exit condition; it runs until
        /// the thread is aborted on rebind or the process ends.
        /// </summary>
        private void UdpRecvThread()
        {

            // Receive overwrites this with the address of each datagram's sender.
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] buffer = UdpClient.Receive(ref endPoint);
                string message = Utils.Utils.bytesToHex(buffer);
                UDPUpdateUI(endPoint.Address.ToString() + "$" + message);
            }
        }
         /// <summary>
         /// Enables the set and read buttons once a device is chosen. The last 17 characters of the
         /// entry are its DevList key; with dashes removed, a leading 0090 disables the network
         /// name/password option and any other prefix enables it.
         /// </summary>
         private void Lb_DevList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Lb_DevList.SelectedIndex > -1)
            {
                Btn_SetDevParam.IsEnabled = true;
                Btn_ReadDevParam.IsEnabled = true;
                Debug.WriteLine(Lb_DevList.SelectedItem.ToString().Substring(Lb_DevList.SelectedItem.ToString().Length - 17, 17).Replace("-", "").Substring(0, 4));
                if (Lb_DevList.SelectedItem.ToString().Substring(Lb_DevList.SelectedItem.ToString().Length - 17, 17).Replace("-", "").Substring(0, 4) != "0090")
                {
                    Cb_UdpNetIsSet.IsEnabled = true;
                }
                else
                {
                    Cb_UdpNetIsSet.IsEnabled = false;
                }
            }

        }

        /// <summary>
        /// Takes the last 14 characters of the selected entry, dashes removed, as the ID embedded
        /// in every frame. GetUdpDevValue leaves data[0] null when validation fails, and then
        /// nothing is sent. Otherwise the frames go out on a pool thread, keeping the UI responsive
        /// while SendParam waits.
        /// </summary>
        private void Btn_SetDevParam_Click(object sender, RoutedEventArgs e)
        {
            if (Lb_DevList.SelectedItem == null) return;
            string[] devdata = GetUdpDevValue(Lb_DevList.SelectedItem.ToString().Substring(Lb_DevList.SelectedItem.ToString().Length - 14, 14).Replace("-", ""));
            foreach (string len in devdata) {
                Debug.WriteLine(len);
            }
            if(!string.IsNullOrEmpty(devdata[0])) ThreadPool.QueueUserWorkItem(new WaitCallback(SetDevParam), devdata);//设置参数
        }
        #region 设置设备参数
        /// <summary>
        /// Sends one frame and waits for its acknowledgement. The flag is cleared, the frame
        /// queued, then the flag checked every 10 ms for up to 200 checks (about 2 s; 100 checks
        /// for the version step). Without an acknowledgement the frame is re-sent, three attempts
        /// in all, so a silent device costs about 6 s per step. Progress goes to Tb_UdpTip; it
        /// returns true when acknowledged and false after the third timeout.
        /// </summary>
        private bool SendParam(ref bool flag, string Tip, string data)
        {
            // Cleared before sending, so an acknowledgement left from an earlier exchange cannot
            // count for this one.
            flag = false;
            int SetTime = 200;//设置参数超时时间，2s
            if (Tip== "版本号") SetTime = 100;
            delegateUIUdpTip(Tip + "配置中........");
            ThreadPool.QueueUserWorkItem(new WaitCallback(UdpSend), data);
            for (int i = 0; i < SetTime; i++)
            {
                Thread.Sleep(10);
                if (flag)
                {
                    delegateUIUdpTip(Tip + "配置成功！！！");
                    return true;
                }
            }
            if (!flag)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(UdpSend), data);
                for (int i = 0; i < SetTime; i++)
                {
                    Thread.Sleep(10);
                    if (flag)
                    {
                        delegateUIUdpTip(Tip + "配置成功！！！");
                        return true;
                    }
                }
                if (!flag)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(UdpSend), data);
                    for (int i = 0; i < SetTime; i++)
                    {
                        Thread.Sleep(10);
                        if (flag)
                        {
                            delegateUIUdpTip(Tip + "配置成功！！！");
                            return true;
                        }
                    }
                    if (!flag)
                    {
                        delegateUIUdpTip(Tip + "配置失败，请重新配置！！！");
                        return false;
                    }
                    else
                    {
                        delegateUIUdpTip( Tip + "配置成功！！！");
                        return true;
                    }
                }
                else
                {
                    delegateUIUdpTip(Tip + "配置成功！！！");
                    return true;
                }
            }
            else
            {
                delegateUIUdpTip(Tip + "配置成功！！！");
                return true;
            }
        }
        /// <summary>
        /// Runs on a pool thread and sends frames in a fixed order: IP method, IP, mask, gateway,
        /// remote IP, port, serial settings, work mode, the optional items, and finally the save
        /// frame in data[20]. A failed core step returns before the save is sent. Steps whose
        /// result is not checked (version, heartbeat, debug, upload ID, DNS, QoS, restart time)
        /// continue after a timeout. Optional steps run only when GetUdpDevValue filled their slot.
        /// </summary>
        private void SetDevParam(object value)
        {
            string[] data = (string[])value;
            if (!SendParam(ref DevGetIpTypeFlag, "设备IP获取方式", data[1])) return;
            if (!SendParam(ref DevIpFlag, "设备IP地址", data[2])) return;
            if (!SendParam(ref DevMaskFlag, "设备子网掩码", data[3])) return;
            if (!SendParam(ref DevGatewayFlag, "设备网关地址", data[4])) return;
            if (!SendParam(ref DevTargetIpFlag, "设备远程IP", data[5])) return;
            if (!SendParam(ref DevPortFlag, "设备端口号", data[6])) return;
            if (!string.IsNullOrEmpty(data[7])) if (!SendParam(ref DevComFlag, "设备串口参数", data[7])) return;
            if (!SendParam(ref DevWorkTypeFlag, "设备工作模式", data[0])) return;
            if (!string.IsNullOrEmpty(data[8])) if (!SendParam(ref DevMacFlag, "设备MAC", data[8])) return;
            if (!string.IsNullOrEmpty(data[9])) if (!SendParam(ref DevDataTimeFlag, "串口数据包间隔时间", data[9])) return;
            if (!string.IsNullOrEmpty(data[10])) if (!SendParam(ref DevTestTimeFlag, "数据检测时间", data[10])) return;
            if (!string.IsNullOrEmpty(data[11])) SendParam(ref DevVersionFlag, "版本号", data[11]);
            if (!string.IsNullOrEmpty(data[12])) SendParam(ref DevHeartbeatFlag, "心跳信号", data[12]);
            if (!string.IsNullOrEmpty(data[13])) if (!SendParam(ref DevIDFlag, "设备ID", data[13])) return;
            if (!string.IsNullOrEmpty(data[14])) if (!SendParam(ref DevMqttDataFlag, "MQTT参数", data[14])) return;
            // GetUdpDevValue always fills the debug, DNS IP and domain slots, so these three are
            // sent every time.
            SendParam(ref DevDebugFlag, "调试设置", data[15]);
            if (!string.IsNullOrEmpty(data[21])) SendParam(ref DevUpIdFlag, "上传ID", data[21]);
            SendParam(ref DevDnsIpFlag, "Dns服务IP", data[16]);
            SendParam(ref DevDnsFlag, "域名", data[17]);
            if (!string.IsNullOrEmpty(data[18])) if (!SendParam(ref DevNetNameFlag, "网络名称", data[18])) return;
            if (!string.IsNullOrEmpty(data[19])) if (!SendParam(ref DevNetPassFlag, "网络密码", data[19])) return;
            if (!string.IsNullOrEmpty(data[25])) SendParam(ref DevQosFlag, "Qos+Retain配置", data[25]);
            if (!string.IsNullOrEmpty(data[24])) SendParam(ref DevReFlag, "开机定时重启时间", data[24]);
            // The save frame is sent even if some unchecked steps timed out, and its result is not
            // used.
            SendParam(ref DevSetEndFlag, "保存", data[20]);
        }
        #endregion
        /// <summary>
        /// Validates the form and encodes it as a 26-slot array of hex command frames. Most frames
        /// are 01, the given ID, a one-byte command and its value. On any validation error it shows
        /// a message and returns with data[0] still null, which every caller checks. Presets call
        /// it with an empty ID, so their stored frames have the value right after the command byte,
        /// which reData relies on.
        /// </summary>
        private string[] GetUdpDevValue(string mac)
        {
            string[] data = new string[26];
            if (!(Cmb_UdpWorkType.SelectedIndex != 0 && Cmb_UdpWorkType.SelectedIndex != 1 && Cmb_UdpWorkType.SelectedIndex != 3) || Cmb_UdpWorkType.SelectedIndex == 5)
            {
                // The pattern accepts four dot-separated numbers from 0 to 255, with leading zeros
                // allowed, such as 010. The octet encoding further down can therefore use
                // int.Parse without more checks.
                if (!Regex.IsMatch(Tb_UdpDevTargetIp.Text, @"^((2(5[0-5]|[0-4]\d))|[0-1]?\d{1,2})(\.((2(5[0-5]|[0-4]\d))|[0-1]?\d{1,2})){3}$"))
                {
                    Tb_UdpDevTargetIp.Text = "192.168.0.18";
                }
            }
            if (Tb_UdpDevIp.Text == "0.0.0.0" || Tb_UdpDevIp.Text == "127.0.0.1")
            {
                ZdfFlatUI.ZMessageBox.Show("设备IP无效，请修改后重试", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                return data;
            }           
            //判断数据是否合法
            if (!Regex.IsMatch(Tb_UdpDevIp.Text, @"^((2(5[0-5]|[0-4]\d))|[0-1]?\d{1,2})(\.((2(5[0-5]|[0-4]\d))|[0-1]?\d{1,2})){3}$"))
            {
                ZdfFlatUI.ZMessageBox.Show("设备IP格式不正确，请修改后重试", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                return data;
            }
            if (Cb_DNSIsEnable.IsChecked == true)
            {
                if (!Regex.IsMatch(Tb_DnsServiceIp.Text, @"^((2(5[0-5]|[0-4]\d))|[0-1]?\d{1,2})(\.((2(5[0-5]|[0-4]\d))|[0-1]?\d{1,2})){3}$"))
                {
                    ZdfFlatUI.ZMessageBox.Show("DNS服务IP格式不正确，请修改后重试", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
            }
            if (!Regex.IsMatch(Tb_UdpDevMask.Text, @"^((2(5[0-5]|[0-4]\d))|[0-1]?\d{1,2})(\.((2(5[0-5]|[0-4]\d))|[0-1]?\d{1,2})){3}$"))
            {
                ZdfFlatUI.ZMessageBox.Show("设备子网掩码格式不正确，请修改后重试", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                return data;
            }
            if (!Regex.IsMatch(Tb_UdpDevGateway.Text, @"^((2(5[0-5]|[0-4]\d))|[0-1]?\d{1,2})(\.((2(5[0-5]|[0-4]\d))|[0-1]?\d{1,2})){3}$"))
            {
                ZdfFlatUI.ZMessageBox.Show("设备网关格式不正确，请修改后重试", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                return data;
            }
            if (!Regex.IsMatch(Tb_UdpDevTargetIp.Text, @"^((2(5[0-5]|[0-4]\d))|[0-1]?\d{1,2})(\.((2(5[0-5]|[0-4]\d))|[0-1]?\d{1,2})){3}$"))
            {
                ZdfFlatUI.ZMessageBox.Show("设备远程格式不正确，请修改后重试", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                return data;
            }
            // The port must be a positive integer without a leading zero, between 1 and 65535.
            if (!Regex.IsMatch(Tb_UdpDevProt.Text, "^[1-9]\\d*$") || !Utils.Utils.IsNumber(Tb_UdpDevProt.Text, 1, 65535))
            {
                ZdfFlatUI.ZMessageBox.Show("设备端口号格式不对，请修改后重试", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                return data;
            }
            // With MQTT enabled, the publish and subscribe topics must differ and a device ID is
            // required.
            if (Cb_UdpMqttIsEnable.IsChecked == true) {
                if (Tb_UdpMqttRelease.Text == Tb_UdpMqttSubscribe.Text)
                {
                    ZdfFlatUI.ZMessageBox.Show("设备订阅主题和发布主题不允许相同，请修改后重试", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
                if (string.IsNullOrEmpty(Tb_UdpMqttDevID.Text))
                {
                    ZdfFlatUI.ZMessageBox.Show("设备ID不能为空，请修改后重试", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
            }
            if (Cb_UdpDataIsEnable.IsChecked == true)
            {
                // The packet interval must be a positive integer up to 255, so 0 fails the
                // pattern; the detection time below also accepts 0.
                if (!Regex.IsMatch(Cb_UdpDataTime.Text, "^[1-9]\\d*$"))
                {
                    ZdfFlatUI.ZMessageBox.Show("数据包间隔时间格式不对，请修改后重试", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
                if (int.Parse(Cb_UdpDataTime.Text) > 255)
                {
                    ZdfFlatUI.ZMessageBox.Show("数据包间隔时间过大，时间范围0~255", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
            }
            if (!Regex.IsMatch(Cb_UdpTestTime.Text, @"^([1-9]\d*|0)$"))
            {
                ZdfFlatUI.ZMessageBox.Show("数据检测时间格式不对，请修改后重试", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                return data;
            }
            else
                if (int.Parse(Cb_UdpTestTime.Text) > 255)
            {
                ZdfFlatUI.ZMessageBox.Show("数据检测时间时间过大，时间范围0~255", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                return data;
            }
            // Heartbeat interval is always checked for 0-255; the restart time is checked only
            // when its option is on.
            if (!Utils.Utils.IsNumber(Cb_UdpDevHeartTime.Text, 0, 255))
            {
                ZdfFlatUI.ZMessageBox.Show("心跳间隔时间格式不对，时间范围0~255", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                return data;
            }
            if (CbIsReEnable.IsChecked == true && !Utils.Utils.IsNumber(TbReTime.Text, 0, 255))
            {
                ZdfFlatUI.ZMessageBox.Show("定时重启时间格式不对，时间范围0~255", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                return data;
            }
            if (Cb_UdpDevMacIsEnable.IsChecked == true)
            {
                // MAC digits must be hex and exactly 8 long. The hex pattern already rules out
                // spaces, so the Replace leaves the length unchanged.
                if (!Regex.IsMatch(Cmb_UdpDevMac.Text, @"^[0-9A-Fa-f]+$"))
                {
                    ZdfFlatUI.ZMessageBox.Show("MAC格式不对，请修改后重试", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
                if (Cmb_UdpDevMac.Text.Replace(" ", "").Length != 8)
                {
                    ZdfFlatUI.ZMessageBox.Show("设备MAC长度不对，固定4位十六进制数", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
            }
            if (Cb_UdpDevIDIsEnable.IsChecked == true)
            {
                // Hex mode accepts only hex digits, with the byte count taken as length / 2 and
                // limited to 16. Text mode limits the character count to 16.
                if (Cmb_UdpDevIDChar.SelectedIndex == 0)
                {
                    if (!Regex.IsMatch(Cmb_UdpDevID.Text, @"^[0-9A-Fa-f]+$"))
                    {
                        ZdfFlatUI.ZMessageBox.Show("设备ID格式错误，请填写十六进制数！！", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                        return data;
                    }
                    if (Cmb_UdpDevID.Text.Length / 2 > 16)
                    {
                        ZdfFlatUI.ZMessageBox.Show("设备ID超长，最长16位！！", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                        return data;
                    }
                }
                else {
                    if(Cmb_UdpDevID.Text.Length > 16)
                    {
                        ZdfFlatUI.ZMessageBox.Show("设备ID超长，最长16位！！", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                        return data;
                    }
                }
            }

            // MQTT fields are limited to 100 ASCII characters. Each one is written as ASCII hex
            // into a fixed 200-digit slot, and every later offset in the MQTT frame depends on
            // that width.
            if (Cb_UdpMqttIsEnable.IsChecked == true)
            {
                if (Tb_UdpMqttUserName.Text.Length > 100)
                {
                    ZdfFlatUI.ZMessageBox.Show("用户名超长，最长100！！", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
                if (Tb_UdpMqttUserPass.Text.Length > 100)
                {
                    ZdfFlatUI.ZMessageBox.Show("密码超长，最长100！！", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
                if (Tb_UdpMqttRelease.Text.Length > 100)
                {
                    ZdfFlatUI.ZMessageBox.Show("发布主题超长，最长100！！", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
                if (Tb_UdpMqttSubscribe.Text.Length > 100)
                {
                    ZdfFlatUI.ZMessageBox.Show("订阅主题超长，最长100！！", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
                if (Tb_UdpMqttDevID.Text.Length > 100)
                {
                    ZdfFlatUI.ZMessageBox.Show("设备ID超长，最长100！！", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
                if (!Utils.Utils.IsAscii(Tb_UdpMqttUserName.Text))
                {
                    ZdfFlatUI.ZMessageBox.Show("用户名格式错误，只能填写ASCII码", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
                if (!Utils.Utils.IsAscii(Tb_UdpMqttUserPass.Text))
                {
                    ZdfFlatUI.ZMessageBox.Show("用户名格式错误，只能填写ASCII码", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
                if (!Utils.Utils.IsAscii(Tb_UdpMqttRelease.Text))
                {
                    ZdfFlatUI.ZMessageBox.Show("用户名格式错误，只能填写ASCII码", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
                if (!Utils.Utils.IsAscii(Tb_UdpMqttSubscribe.Text))
                {
                    ZdfFlatUI.ZMessageBox.Show("用户名格式错误，只能填写ASCII码", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
                if (!Utils.Utils.IsAscii(Tb_UdpMqttDevID.Text))
                {
                    ZdfFlatUI.ZMessageBox.Show("用户名格式错误，只能填写ASCII码", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return data;
                }
            }

            // By now the IP has matched the pattern, so it has at least seven characters and
            // Substring(0, 3) is in range.
            if (Tb_UdpDevIp.Text.Substring(0, 3) == "127")
            {
                ZdfFlatUI.ZMessageBox.Show("此设备IP格式不允许", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                return data;
            }
            string sendata = "";
            // Inverse of the work-mode table in UDPAll; for example, index 1 sends 06 and index 8
            // sends 09.
            switch (Cmb_UdpWorkType.SelectedIndex)
            {
                case 0: sendata = "00"; break;
                case 2: sendata = "01"; break;
                case 3: sendata = "02"; break;
                case 5: sendata = "03"; break;
                case 4: sendata = "04"; break;
                case 6: sendata = "05"; break;
                case 1: sendata = "06"; break;
                case 7: sendata = "07"; break;
                case 8: sendata = "09"; break;
                case 9: sendata = "0A"; break;
                case 10: sendata = "0B"; break;
            }
            // data[0] is the work-mode frame: 01, ID, command 04, the mode byte and FFFFFF filler.
            // SetDevParam sends it after the network settings.
            data[0] = "01" + mac + "04" + sendata + "FFFFFF";
            //设备ip获取方式
            if (Rb_UdpStatic.IsChecked == true) sendata = "00"; else sendata = "01";
            // data[1] holds the IP method: 00 for static and 01 for DHCP.
            data[1] = "01" + mac + "09" + sendata + "FFFFFF";
            //设备IP
            string[] ip = Tb_UdpDevIp.Text.Split('.');
            if (Convert.ToString(int.Parse(ip[0]), 16).Length == 1) sendata = "0" + Convert.ToString(int.Parse(ip[0]), 16); else sendata = Convert.ToString(int.Parse(ip[0]), 16);
            if (Convert.ToString(int.Parse(ip[1]), 16).Length == 1) sendata = sendata + "0" + Convert.ToString(int.Parse(ip[1]), 16); else sendata += Convert.ToString(int.Parse(ip[1]), 16);
            if (Convert.ToString(int.Parse(ip[2]), 16).Length == 1) sendata = sendata + "0" + Convert.ToString(int.Parse(ip[2]), 16); else sendata += Convert.ToString(int.Parse(ip[2]), 16);
            if (Convert.ToString(int.Parse(ip[3]), 16).Length == 1) sendata = sendata + "0" + Convert.ToString(int.Parse(ip[3]), 16); else sendata += Convert.ToString(int.Parse(ip[3]), 16);
            // data[2] is the IP (command 01), data[3] the mask (07), data[4] the gateway (03) and
            // data[5] the remote IP (02). Each carries four bytes with no trailing filler.
            data[2] = "01" + mac + "01" + sendata;
            //设备子网掩码
            ip = Tb_UdpDevMask.Text.Split('.');
            if (Convert.ToString(int.Parse(ip[0]), 16).Length == 1) sendata = "0" + Convert.ToString(int.Parse(ip[0]), 16); else sendata = Convert.ToString(int.Parse(ip[0]), 16);
            if (Convert.ToString(int.Parse(ip[1]), 16).Length == 1) sendata = sendata + "0" + Convert.ToString(int.Parse(ip[1]), 16); else sendata += Convert.ToString(int.Parse(ip[1]), 16);
            if (Convert.ToString(int.Parse(ip[2]), 16).Length == 1) sendata = sendata + "0" + Convert.ToString(int.Parse(ip[2]), 16); else sendata += Convert.ToString(int.Parse(ip[2]), 16);
            if (Convert.ToString(int.Parse(ip[3]), 16).Length == 1) sendata = sendata + "0" + Convert.ToString(int.Parse(ip[3]), 16); else sendata += Convert.ToString(int.Parse(ip[3]), 16);
            data[3] = "01" + mac + "07" + sendata;
            //设备网关
            ip = Tb_UdpDevGateway.Text.Split('.');
            if (Convert.ToString(int.Parse(ip[0]), 16).Length == 1) sendata = "0" + Convert.ToString(int.Parse(ip[0]), 16); else sendata = Convert.ToString(int.Parse(ip[0]), 16);
            if (Convert.ToString(int.Parse(ip[1]), 16).Length == 1) sendata = sendata + "0" + Convert.ToString(int.Parse(ip[1]), 16); else sendata += Convert.ToString(int.Parse(ip[1]), 16);
            if (Convert.ToString(int.Parse(ip[2]), 16).Length == 1) sendata = sendata + "0" + Convert.ToString(int.Parse(ip[2]), 16); else sendata += Convert.ToString(int.Parse(ip[2]), 16);
            if (Convert.ToString(int.Parse(ip[3]), 16).Length == 1) sendata = sendata + "0" + Convert.ToString(int.Parse(ip[3]), 16); else sendata += Convert.ToString(int.Parse(ip[3]), 16);
            data[4] = "01" + mac + "03" + sendata;
            //远程IP
            ip = Tb_UdpDevTargetIp.Text.Split('.');
            if (Convert.ToString(int.Parse(ip[0]), 16).Length == 1) sendata = "0" + Convert.ToString(int.Parse(ip[0]), 16); else sendata = Convert.ToString(int.Parse(ip[0]), 16);
            if (Convert.ToString(int.Parse(ip[1]), 16).Length == 1) sendata = sendata + "0" + Convert.ToString(int.Parse(ip[1]), 16); else sendata += Convert.ToString(int.Parse(ip[1]), 16);
            if (Convert.ToString(int.Parse(ip[2]), 16).Length == 1) sendata = sendata + "0" + Convert.ToString(int.Parse(ip[2]), 16); else sendata += Convert.ToString(int.Parse(ip[2]), 16);
            if (Convert.ToString(int.Parse(ip[3]), 16).Length == 1) sendata = sendata + "0" + Convert.ToString(int.Parse(ip[3]), 16); else sendata += Convert.ToString(int.Parse(ip[3]), 16);
            data[5] = "01" + mac + "02" + sendata;
            //端口
            sendata = Convert.ToString(int.Parse(Tb_UdpDevProt.Text), 16);
            // The port is written low byte first. 1883 is 75b, padded to 075b and swapped to 5b07;
            // a port below 256, such as 80, gives 50 and then 5000.
            if (sendata.Length % 2 != 0)
            {
                sendata = "0" + sendata;
            }
            if (sendata.Length == 2) sendata = sendata + "00"; else sendata = sendata.Substring(2, 2) + sendata.Substring(0, 2);
            // The port frame is command 05, the two port bytes and FFFF filler. reData strips the
            // embedded spaces before reading its fixed offsets.
            data[6] = "01 " + mac + " 05" + sendata + "FFFF";
            //串口参数
            switch (Cmb_UdpDevBtl.SelectedIndex)
            {
                // Serial frame data[7] is the baud code, stop bits, parity and data bits, in that
                // order, which is how reData reads them back at offsets 4, 6, 8 and 10.
                case 0: sendata = "40"; break;
                case 1: sendata = "A0"; break;
                case 2: sendata = "D0"; break;
                case 3: sendata = "E0"; break;
                case 4: sendata = "E8"; break;
                case 5: sendata = "F0"; break;
                case 6: sendata = "F4"; break;
                case 7: sendata = "F8"; break;
                case 8: sendata = "FC"; break;
                case 9: sendata = "FE"; break;
                default: break;
            }
            switch (Cmb_UdpDevSotpBit.SelectedIndex)
            {
                case 0: sendata = sendata + "01"; break;
                case 1: sendata = sendata + "02"; break;
                case 2: sendata = sendata + "03"; break;

            }
            switch (Cmb_UdpDevEvenBit.SelectedIndex)
            {
                case 0: sendata = sendata + "00"; break;
                case 1: sendata = sendata + "01"; break;
                case 2: sendata = sendata + "02"; break;

            }
            switch (Cmb_UdpDevDataBit.SelectedIndex)
            {
                case 0: sendata = sendata + "07"; break;
                case 1: sendata = sendata + "08"; break;
                case 2: sendata = sendata + "09"; break;

            }

            data[7] = "01" + mac + "06" + sendata;
            if (Cb_UdpDevMacIsEnable.IsChecked == true)
            {
                // Only four MAC bytes come from the form; 0090 is always sent in front of them.
                data[8] = "01 " + mac + " F8 0090" + Cmb_UdpDevMac.Text;
            }
            //数据包间隔时间
            if (Cb_UdpDataIsEnable.IsChecked == true)
            {
                // Values above 15 already give two hex digits, and 0 to 15 get a leading 0. So 10
                // becomes 0a and 200 becomes c8.
                if (int.Parse(Cb_UdpDataTime.Text) > 15)
                {
                    sendata = Convert.ToString(int.Parse(Cb_UdpDataTime.Text), 16);
                }
                else
                {
                    sendata = "0" + Convert.ToString(int.Parse(Cb_UdpDataTime.Text), 16);
                }
                data[9] = "01" + mac + "F1 " + sendata + "FFFFFF";
            }
            //测试数据超时时间
            if (int.Parse(Cb_UdpTestTime.Text) > 15)
            {
                sendata = Convert.ToString(int.Parse(Cb_UdpTestTime.Text), 16);
            }
            else
            {
                sendata = "0" + Convert.ToString(int.Parse(Cb_UdpTestTime.Text), 16);
            }
            // data[10] carries the detection-time byte, then the restart-type index as a byte,
            // then FFFF. reData reads them at offsets 4 and 6.
            data[10] = "01" + mac + "F3 " + sendata + Convert.ToString(CmbResetType.SelectedIndex, 16).PadLeft(2,'0') + "FFFF";

            //设备ID
            if (Cb_UdpDevIDIsEnable.IsChecked == true)
            {
                // In hex mode an odd-length ID gets a leading 0, written back to the box: ABC
                // becomes 0ABC with length 2, giving 12 02 0ABC after the ID. In text mode the
                // GB2312 bytes are hex-encoded and counted. Lengths up to 15 get a leading 0 so
                // the length is always two digits.
                int idl = 0;
                if (Cmb_UdpDevIDChar.SelectedIndex == 0)
                {
                    if (Cmb_UdpDevID.Text.Length % 2 != 0) Cmb_UdpDevID.Text = "0" + Cmb_UdpDevID.Text;
                    idl = Cmb_UdpDevID.Text.Length / 2;
                    sendata = Cmb_UdpDevID.Text;
                }
                else
                {
                    idl = System.Text.Encoding.GetEncoding("GB2312").GetByteCount(Cmb_UdpDevID.Text);
                    sendata = Utils.Utils.bytesToHex(System.Text.Encoding.GetEncoding("GB2312").GetBytes(Cmb_UdpDevID.Text));
                }
                if (idl > 15)
                    data[13] = "01 " + mac + " 12" + Convert.ToString(idl, 16) + sendata;
                else
                    data[13] = "01 " + mac + " 120" + Convert.ToString(idl, 16) + sendata;
            }

            if (Cb_UdpMqttIsEnable.IsChecked == true)//mqtt参数
            {
                // The MQTT frame is 44AA, then the selected key without dashes as ASCII hex (or
                // twelve zeros with no selection). Five fields follow, each a two-digit length
                // plus ASCII hex right-padded to 200 digits: user, password, subscribe, publish,
                // device ID. It ends with 00FF, 200 zeros and AA44. With a 12-character key, this
                // puts the length bytes at 28, 230, 432, 634 and 836 and totals 1246 digits.
                string stdata = "44AA" + Utils.Utils.AsciiToHex(Lb_DevList.SelectedItem == null ? "000000000000" : Lb_DevList.SelectedItem.ToString().Substring(Lb_DevList.SelectedItem.ToString().Length - 17, 17).Replace("-", ""));
                // The length is a character count, which equals the byte count because the fields
                // were checked to be ASCII.
                string Len = Convert.ToString(Tb_UdpMqttUserName.Text.Length, 16).PadLeft(2, '0');
                string Hex = Utils.Utils.AsciiToHex(Tb_UdpMqttUserName.Text).PadRight(200, '0');//mqtt 服务器用户名
                stdata = stdata + Len + Hex;
                Len = Convert.ToString(Tb_UdpMqttUserPass.Text.Length, 16).PadLeft(2, '0');
                Hex = Utils.Utils.AsciiToHex(Tb_UdpMqttUserPass.Text).PadRight(200, '0');//mqtt 服务器用户密码
                stdata = stdata + Len + Hex;
                Len = Convert.ToString(Tb_UdpMqttSubscribe.Text.Length, 16).PadLeft(2, '0');
                Hex = Utils.Utils.AsciiToHex(Tb_UdpMqttSubscribe.Text).PadRight(200, '0');//mqtt 服务器订阅主题
                stdata = stdata + Len + Hex;
                Len = Convert.ToString(Tb_UdpMqttRelease.Text.Length, 16).PadLeft(2, '0');
                Hex = Utils.Utils.AsciiToHex(Tb_UdpMqttRelease.Text).PadRight(200, '0');//mqtt 服务器发布主题
                stdata = stdata + Len + Hex;
                Len = Convert.ToString(Tb_UdpMqttDevID.Text.Length, 16).PadLeft(2, '0');
                Hex = Utils.Utils.AsciiToHex(Tb_UdpMqttDevID.Text).PadRight(200, '0');//mqtt 服务器设备ID
                stdata = stdata + Len + Hex;
                stdata = stdata + "00FF" + "0".PadLeft(200, '0') + "AA44";
                data[14] = stdata;
                Debug.WriteLine("长度：" + stdata.Length + "  "+ stdata);
            }

            // The upload-ID frame is F5 followed by 0 and the combo index as a single digit.
            if (Cb_UdpMqttIsIdUp.IsChecked == true)
                data[21] = "01 " + mac + "F50" + Cmb_UdpUpIdType.SelectedIndex;

            //Debug
            if (Cb_UdpDevDebugIsEnable.IsChecked == true) data[15] = "01 " + mac + "1401"; else data[15] = "01 " + mac + "1400";

            //域名开关和域名  16  17
            if (Cb_DNSIsEnable.IsChecked == true)
            {
                // With DNS on, data[16] carries the server IP, each octet padded to two hex
                // digits, and data[17] the domain length byte plus its ASCII hex. A domain over 68
                // characters returns a fresh 10-slot array whose data[0] is null, so callers stop
                // as with any other validation error.
                string Str = Tb_DnsServiceIp.Text;
                sendata = "";
                sendata += Convert.ToString(int.Parse(Str.Split('.')[0]), 16).PadLeft(2, '0');
                sendata += Convert.ToString(int.Parse(Str.Split('.')[1]), 16).PadLeft(2, '0');
                sendata += Convert.ToString(int.Parse(Str.Split('.')[2]), 16).PadLeft(2, '0');
                sendata += Convert.ToString(int.Parse(Str.Split('.')[3]), 16).PadLeft(2, '0');
                data[16] = "01 " + mac + "19" + sendata;
                if (Tb_DnsService.Text.Length > 68)
                {
                    ZdfFlatUI.ZMessageBox.Show("域名超长！！最长68个字符", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                    return new string[10];
                }
                data[17] = "01 " + mac + "20" + Convert.ToString(Tb_DnsService.Text.Length, 16).PadLeft(2, '0') + Utils.Utils.AsciiToHex(Tb_DnsService.Text);
            }
            else
            {
                data[16] = "01 " + mac + "19" + Convert.ToString(114, 16).PadLeft(2, '0') + Convert.ToString(114, 16).PadLeft(2, '0') + Convert.ToString(114, 16).PadLeft(2, '0') + Convert.ToString(114, 16).PadLeft(2, '0');
                data[17] = "01 " + mac + "2000" + Utils.Utils.AsciiToHex(Tb_DnsService.Text);
            }

            //网络名称与密码
            if (Cb_UdpNetIsSet.IsChecked == true)
            {
                // The name is UTF-8 and the password ASCII; each length byte is the encoded hex
                // length / 2, padded to two digits.
                string StrUTF8 = Utils.Utils.UTF8ToHex(Tb_UdpNetName.Text);
                data[18] = "01 " + mac + "0E" + Convert.ToString(StrUTF8.Length / 2, 16).PadLeft(2, '0') + StrUTF8;
                string StrHex = Utils.Utils.AsciiToHex(Tb_UdpNetPass.Text);
                data[19] = "01 " + mac + "0D" + Convert.ToString(StrHex.Length / 2, 16).PadLeft(2, '0') + StrHex;
            }

            //心跳时间间隔
            if (Cb_UdpDevHeartbeat.IsChecked == true) data[12] = "01 " + mac + "0C01" + Convert.ToString(int.Parse(Cb_UdpDevHeartTime.Text), 16).PadLeft(2, '0');
            else data[12] = "01 " + mac + "0C00" + Convert.ToString(int.Parse(Cb_UdpDevHeartTime.Text), 16).PadLeft(2, '0');

            // The heartbeat frame above is always filled (0C, on/off byte, interval byte). Restart
            // time (F6) and QoS plus Retain (F9) are filled only when their options are on, so
            // SetDevParam skips them otherwise.
            if (CbIsReEnable.IsChecked == true) data[24] = "01 " + mac + "F6"+ Convert.ToString(int.Parse(TbReTime.Text), 16).PadLeft(2, '0');
            if (Cb_IsQos.IsChecked == true) data[25] = "01 " + mac + "F9" + Convert.ToString(Cmb_UdpDevQos.SelectedIndex, 16).PadLeft(2, '0') + Convert.ToString(Cmb_UdpDevRetain.SelectedIndex, 16).PadLeft(2, '0');

            // data[20] is the save frame sent last by SetDevParam; its acknowledgement is
            // FF010D0A.
            data[20] = "01 " + mac + " FFFFFFFFFF";
            return data;
        }
        /// <summary>
        /// Requests the full parameter block. It opens the 2 s reply window by setting ReadParmFlag
        /// and scheduling ReadDelay, then sends 01, the ID with dashes turned into spaces, command
        /// 0A and FF filler. UDPAll decodes the 512-digit reply.
        /// </summary>
        private void Btn_ReadDevParam_Click(object sender, RoutedEventArgs e)
        {
            if (Lb_DevList.SelectedIndex > -1)
            {
                ReadParmFlag = true;
                string data = "01 " + Lb_DevList.SelectedItem.ToString().Substring(Lb_DevList.SelectedItem.ToString().Length - 14, 14).Replace("-", " ") + "0A FF FF FF FF";
                ThreadPool.QueueUserWorkItem(new WaitCallback(UdpSend), data);
                ThreadPool.QueueUserWorkItem(new WaitCallback(ReadDelay), 2000);
            }
            else
            {
                ZdfFlatUI.ZMessageBox.Show("请先选择一个设备", "错误提示", ZdfFlatUI.EnumPromptType.Error);
            }
        }

        private void Cmb_UdpWorkType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Environment.Exit ends the whole process, including the foreground receive thread, whose
        /// endless loop would otherwise keep running after the window closes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Keeps the MQTT panel enabled state equal to the checkbox; the Unchecked handler has the
        /// same body.
        /// </summary>
        private void Cb_UdpMqttIsEnable_Checked(object sender, RoutedEventArgs e)
        {
            Sp_IsVis.IsEnabled = (bool)Cb_UdpMqttIsEnable.IsChecked;
        }

        private void Cb_UdpMqttIsEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            Sp_IsVis.IsEnabled = (bool)Cb_UdpMqttIsEnable.IsChecked;
        }

        /// <summary>
        /// Requests the MQTT block with 33 BB, the dash-free key as ASCII hex, and BB 33. The
        /// 1246-digit reply is accepted only within the 2 s ReadParmFlag window.
        /// </summary>
        private void Btn_ReadDevMqttParam_Click(object sender, RoutedEventArgs e)
        {
            if (Lb_DevList.SelectedIndex > -1)
            {
                ReadParmFlag = true;
                string Maccod= Utils.Utils.AsciiToHex(Lb_DevList.SelectedItem.ToString().Substring(Lb_DevList.SelectedItem.ToString().Length - 17, 17).Replace("-", ""));
                string data = "33 BB" + Maccod + "BB 33";//获取参数

                ThreadPool.QueueUserWorkItem(new WaitCallback(UdpSend), data);
                ThreadPool.QueueUserWorkItem(new WaitCallback(ReadDelay), 2000);
            }
            else
            {
                ZdfFlatUI.ZMessageBox.Show("请先选择一个设备", "错误提示", ZdfFlatUI.EnumPromptType.Error);
            }
        }

        /// <summary>
        /// Enables the DNS panel only while DNS is checked; the Unchecked handler mirrors it.
        /// </summary>
        private void Cb_DNSIsEnable_Checked(object sender, RoutedEventArgs e)
        {
            Wp_Dns.IsEnabled = (bool)Cb_DNSIsEnable.IsChecked;
        }

        private void Cb_DNSIsEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            Wp_Dns.IsEnabled = (bool)Cb_DNSIsEnable.IsChecked;
        }

        private void Cb_UdpNetIsSet_Checked(object sender, RoutedEventArgs e)
        {
            Sp_NetSet.IsEnabled = (bool)Cb_UdpNetIsSet.IsChecked;
        }

        private void Cb_UdpNetIsSet_Unchecked(object sender, RoutedEventArgs e)
        {
            Sp_NetSet.IsEnabled = (bool)Cb_UdpNetIsSet.IsChecked;
        }

        /// <summary>
        /// Fills the form with a fixed DHCP, DNS and MQTT profile for the selected device. Topics
        /// and client ID are built from 00 plus the last 14 characters of the entry with dashes
        /// removed. It only fills fields: Cb_UdpMqttIsEnable is left as it is, and nothing is sent
        /// until Set is pressed.
        /// </summary>
        private void BtnSetparam_Click(object sender, RoutedEventArgs e)
        {
            if (Lb_DevList.SelectedIndex > -1)
            {
                string mac = "00" + Lb_DevList.SelectedItem.ToString().Substring(Lb_DevList.SelectedItem.ToString().Length - 14, 14).Replace("-", "");
                Rb_UdpDHCP.IsChecked = true;
                Cb_DNSIsEnable.IsChecked = true;
                Tb_DnsService.Text = "www.mqtt-server-a.example";
                Tb_UdpDevProt.Text = "1883";
                Tb_UdpMqttUserName.Text = "mqtt_user_a";
                Tb_UdpMqttUserPass.Text = "<MQTT_PASSWORD_A>";
                Tb_UdpMqttRelease.Text = "/v1/corx/cmd/" + mac + "pub";
                Tb_UdpMqttSubscribe.Text = "/v1/corx/cmd/" + mac;
                Tb_UdpMqttDevID.Text = mac;
            }
        }

        /// <summary>
        /// The null check covers the event firing before the combo box field has been assigned
        /// during window construction.
        /// </summary>
        private void Cb_UdpMqttIsIdUp_Checked(object sender, RoutedEventArgs e)
        {
            if(Cmb_UdpUpIdType!=null)Cmb_UdpUpIdType.IsEnabled = (bool)Cb_UdpMqttIsIdUp.IsChecked;
        }

        private void Cb_UdpMqttIsIdUp_Unchecked(object sender, RoutedEventArgs e)
        {
            if(Cmb_UdpUpIdType != null) Cmb_UdpUpIdType.IsEnabled = (bool)Cb_UdpMqttIsIdUp.IsChecked;
        }

        /// <summary>
        /// Derives MQTT credentials from the device ID and secret boxes. The user name is the ID
        /// plus a fixed signing suffix. The password is the HMAC-SHA256 of
        /// "deviceId=&lt;id&gt;,secureMode=1,accessType=1", keyed with the secret, in lowercase
        /// hex.
        /// </summary>
        private void GetTuyapass()
        {
            Tb_UdpMqttUserName.Text = Tb_TuyaDeviceID.Text + "|signMethod=hmacSha256,secureMode=1,accessType=1";
            Tb_UdpMqttUserPass.Text = GenerateHmacSha256("deviceId=" + Tb_TuyaDeviceID.Text + ",secureMode=1,accessType=1", Tb_TuyaDeviceSecret.Text);
        }

        /// <summary>
        /// Like BtnSetparam_Click, but it also selects work mode 8, enables MQTT and sets a remote
        /// IP. With no device selected, SelectedItem is null, so the first line throws and the
        /// catch leaves the form unchanged.
        /// </summary>
        private void BtnSetparam1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string mac = "00" + Lb_DevList.SelectedItem.ToString().Substring(Lb_DevList.SelectedItem.ToString().Length - 14, 14).Replace("-", "");
                Rb_UdpDHCP.IsChecked = true;
                Cmb_UdpWorkType.SelectedIndex = 8;
                Cb_DNSIsEnable.IsChecked = true;
                Cb_UdpMqttIsEnable.IsChecked = true;
                Tb_UdpDevTargetIp.Text = "203.0.113.12";
                Tb_DnsService.Text = "mqtt-cluster.server-b.example";
                Tb_UdpDevProt.Text = "1883";
                Tb_UdpMqttUserName.Text = "mqtt_user_b";
                Tb_UdpMqttUserPass.Text = "<MQTT_PASSWORD_B>";
                Tb_UdpMqttRelease.Text = "/device/push/result/" + mac;
                Tb_UdpMqttSubscribe.Text = "/device/push/" + mac;
                Tb_UdpMqttDevID.Text = mac;
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Hides the credential panel and writes the derived user name and password into the MQTT
        /// boxes; nothing is sent.
        /// </summary>
        private void BtnSetTuya(object sender, RoutedEventArgs e)
        {
            GdTuYa.Visibility = Visibility.Hidden;
            GetTuyapass();//通过涂鸦id和秘钥计算出参数
        }
        /// <summary>
        /// Key and message are both UTF-8 encoded. The 32-byte digest becomes 64 lowercase hex
        /// characters, two per byte through the x2 format.
        /// </summary>
        public static string GenerateHmacSha256(string message, string key)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA256(System.Text.Encoding.UTF8.GetBytes(key)))
            {
                var messageBytes = System.Text.Encoding.UTF8.GetBytes(message);
                var hashBytes = hmac.ComputeHash(messageBytes);

                // 将字节数组转换为十六进制字符串
                var stringBuilder = new System.Text.StringBuilder(hashBytes.Length * 2);
                foreach (var b in hashBytes)
                    stringBuilder.AppendFormat("{0:x2}", b);

                return stringBuilder.ToString();
            }
        }
        //获取时间
        private static string getTime()
        {
            // 获取当前UTC时间   
            Int64 timestamp = (Int64)(System.DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // The value is whole seconds since the Unix epoch. Taking ten characters returns the
            // full number while it has ten digits, and throws if it had fewer.
            System.Console.WriteLine(timestamp.ToString().Substring(0, 10));
            return timestamp.ToString().Substring(0, 10);
        }

        private void BtnGetTuya(object sender, RoutedEventArgs e)
        {
            GdTuYa.Visibility = Visibility.Visible;
        }

        private void BtnAddData(object sender, RoutedEventArgs e)
        {
            GdAddData.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Removes the preset at the same index from both the combo and the list, keeping them
        /// aligned, then writes the list back. The index is read first because removing the item
        /// changes SelectedIndex.
        /// </summary>
        private void BtnDeleteData(object sender, RoutedEventArgs e)
        {
            if (CmbDevDataName.SelectedIndex > -1)
            {
                int index = CmbDevDataName.SelectedIndex;
                CmbDevDataName.Items.RemoveAt(CmbDevDataName.SelectedIndex);
                CmbDevDataName.SelectedIndex = -1;
                devDatas.RemoveAt(index);
                Utils.Utils.Devices = devDatas;//保存
                MessageBox.Show("删除方案成功");
            }
        }

        /// <summary>
        /// Overwrites the selected preset with freshly encoded form values. GetUdpDevValue gets an
        /// empty ID, so stored frames do not depend on any device. A validation failure leaves the
        /// preset untouched.
        /// </summary>
        private void BtnReSaveData(object sender, RoutedEventArgs e)
        {
            if(CmbDevDataName.SelectedIndex > -1)
            {
                string[] data = GetUdpDevValue("");
                if (string.IsNullOrEmpty(data[0])) return;
                devDatas[CmbDevDataName.SelectedIndex].Data = data;
                Utils.Utils.Devices = devDatas;//保存
                MessageBox.Show("保存方案成功");
            }
        }

        /// <summary>
        /// Adds a preset from the form under the typed name; the name may be empty or repeat an
        /// existing one. The combo item is appended right after the list entry, so indexes stay
        /// aligned.
        /// </summary>
        private void BtnAddDevData(object sender, RoutedEventArgs e)
        {
            DevData devData = new DevData();
            devData.Name = Tb_DevDataName.Text;
            devData.Data = GetUdpDevValue("");
            if (string.IsNullOrEmpty(devData.Data[0])) return;
            devDatas.Add(devData);
            Utils.Utils.Devices = devDatas;//保存
            CmbDevDataName.Items.Add(devData.Name);
            GdAddData.Visibility = Visibility.Hidden;
            MessageBox.Show("新增方案成功");
        }

        /// <summary>
        /// Selecting a preset refills the form from its stored frames.
        /// </summary>
        private void CmbDevDataName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(CmbDevDataName.SelectedIndex > -1)
            {
                reData(devDatas[CmbDevDataName.SelectedIndex].Data);
            }
             
        }

        /// <summary>
        /// Decodes a preset's frames into the form, the reverse of GetUdpDevValue called with an
        /// empty ID. Spaces are stripped first, replacing the strings in the array itself, so each
        /// frame reads as 01, command byte, value, with the value from offset 4. Slots 0 to 7, 10,
        /// 12, 16 and 17 are read without null checks.
        /// </summary>
        public void reData(string[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if(!string.IsNullOrEmpty(data[i]))data[i] = data[i].Replace(" ", "");
            }
            Debug.WriteLine(data[2]);
            Tb_UdpDevIp.Text = Convert.ToInt32(data[2].Substring(4, 2), 16).ToString() + "." + Convert.ToInt32(data[2].Substring(6, 2), 16).ToString() + "." + Convert.ToInt32(data[2].Substring(8, 2), 16).ToString() + "." + Convert.ToInt32(data[2].Substring(10, 2), 16).ToString();

            // Same work-mode table as UDPAll. Code 08 is resolved by the device IP just decoded:
            // one address selects 7, another selects 8, and any other selects 9.
            switch (data[0].Substring(4, 2))
            {
                case "00": Cmb_UdpWorkType.SelectedIndex = 0; break;
                case "01": Cmb_UdpWorkType.SelectedIndex = 2; break;
                case "02": Cmb_UdpWorkType.SelectedIndex = 3; break;
                case "03": Cmb_UdpWorkType.SelectedIndex = 5; break;
                case "04": Cmb_UdpWorkType.SelectedIndex = 4; break;
                case "05": Cmb_UdpWorkType.SelectedIndex = 6; break;
                case "06": Cmb_UdpWorkType.SelectedIndex = 1; break;
                case "07": Cmb_UdpWorkType.SelectedIndex = 7; break;
                case "09": Cmb_UdpWorkType.SelectedIndex = 8; break;
                case "0A": Cmb_UdpWorkType.SelectedIndex = 9; break;
                case "0B": Cmb_UdpWorkType.SelectedIndex = 10; break;
            }
            if (data[0].Substring(4, 2) == "08")
            {
                if (Tb_UdpDevIp.Text == "203.0.113.10")
                {
                    Cmb_UdpWorkType.SelectedIndex = 7;
                }
                else if (Tb_UdpDevIp.Text == "203.0.113.11")
                {
                    Cmb_UdpWorkType.SelectedIndex = 8;
                }
                else
                {
                    Cmb_UdpWorkType.SelectedIndex = 9;
                }
            }
           

            //动态静态
            if (data[1].Substring(4, 2) == "00") Rb_UdpStatic.IsChecked = true; else Rb_UdpDHCP.IsChecked = true;

            Tb_UdpDevMask.Text = Convert.ToInt32(data[3].Substring(4, 2), 16).ToString() + "." + Convert.ToInt32(data[3].Substring(6, 2), 16).ToString() + "." + Convert.ToInt32(data[3].Substring(8, 2), 16).ToString() + "." + Convert.ToInt32(data[3].Substring(10, 2), 16).ToString();
            Tb_UdpDevGateway.Text = Convert.ToInt32(data[4].Substring(4, 2), 16).ToString() + "." + Convert.ToInt32(data[4].Substring(6, 2), 16).ToString() + "." + Convert.ToInt32(data[4].Substring(8, 2), 16).ToString() + "." + Convert.ToInt32(data[4].Substring(10, 2), 16).ToString();
            Tb_UdpDevTargetIp.Text = Convert.ToInt32(data[5].Substring(4, 2), 16).ToString() + "." + Convert.ToInt32(data[5].Substring(6, 2), 16).ToString() + "." + Convert.ToInt32(data[5].Substring(8, 2), 16).ToString() + "." + Convert.ToInt32(data[5].Substring(10, 2), 16).ToString();
            // Port bytes are stored low byte first, so 01055b07FFFF gives 07 then 5b, and 075b is
            // 1883.
            Tb_UdpDevProt.Text = Convert.ToInt32(data[6].Substring(6, 2) + data[6].Substring(4, 2), 16).ToString();

            // Serial settings are read from offsets 4 (baud), 6 (stop bits), 8 (parity) and 10
            // (data bits) using the write tables reversed; unknown codes keep the current
            // selection.
            switch (data[7].Substring(4, 2))
            {
                case "40": Cmb_UdpDevBtl.SelectedIndex = 0; break;
                case "A0": Cmb_UdpDevBtl.SelectedIndex = 1; break;
                case "D0": Cmb_UdpDevBtl.SelectedIndex = 2; break;
                case "E0": Cmb_UdpDevBtl.SelectedIndex = 3; break;
                case "E8": Cmb_UdpDevBtl.SelectedIndex = 4; break;
                case "F0": Cmb_UdpDevBtl.SelectedIndex = 5; break;
                case "F4": Cmb_UdpDevBtl.SelectedIndex = 6; break;
                case "F8": Cmb_UdpDevBtl.SelectedIndex = 7; break;
                case "FC": Cmb_UdpDevBtl.SelectedIndex = 8; break;
                case "FE": Cmb_UdpDevBtl.SelectedIndex = 9; break;
            }
            switch (data[7].Substring(6, 2))
            {
                case "01": Cmb_UdpDevSotpBit.SelectedIndex = 0; break;
                case "02": Cmb_UdpDevSotpBit.SelectedIndex = 1; break;
                case "03": Cmb_UdpDevSotpBit.SelectedIndex = 2; break;
            }
            switch (data[7].Substring(8, 2))
            {
                case "00": Cmb_UdpDevEvenBit.SelectedIndex = 0; break;
                case "01": Cmb_UdpDevEvenBit.SelectedIndex = 1; break;
                case "02": Cmb_UdpDevEvenBit.SelectedIndex = 2; break;
            }
            switch (data[7].Substring(10, 2))
            {
                case "07": Cmb_UdpDevDataBit.SelectedIndex = 0; break;
                case "08": Cmb_UdpDevDataBit.SelectedIndex = 1; break;
                case "09": Cmb_UdpDevDataBit.SelectedIndex = 2; break;
            }

            if (!string.IsNullOrEmpty(data[8]))
            {
                // The frame is stored as 01 F8 0090 plus eight MAC digits; after stripping spaces,
                // the digits start at offset 8.
                Cmb_UdpDevMac.Text = data[8].Substring(8, 8);
                Cb_UdpDevMacIsEnable.IsChecked = true;
            }
            if (!string.IsNullOrEmpty(data[9]))
            {
                Cb_UdpDataTime.Text = Convert.ToInt32(data[9].Substring(4, 2), 16).ToString();
                Cb_UdpDataIsEnable.IsChecked = true;
            }
            if (!string.IsNullOrEmpty(data[10])) Cb_UdpTestTime.Text = Convert.ToInt32(data[10].Substring(4, 2), 16).ToString();
            // The restart-type index is the byte at offset 6 of the detection-time frame.
            CmbResetType.SelectedIndex= Convert.ToInt32(data[10].Substring(6, 2), 16);

            //设备ID
            if (!string.IsNullOrEmpty(data[13]))
            {
                // The ID length byte is at offset 4 and must be 1 to 24, or nothing is shown. The
                // ID is decoded according to the ID mode currently selected, not the mode used
                // when saving.
                if (Convert.ToInt32(data[13].Substring(4, 2), 16) == 0 || Convert.ToInt32(data[13].Substring(4, 2), 16) > 24)
                {
                }
                else
                {
                    if (Cmb_UdpDevIDChar.SelectedIndex == 0)
                    {
                        Cmb_UdpDevID.Text = data[13].Substring(6, Convert.ToInt32(data[13].Substring(4, 2), 16) * 2);
                    }
                    else
                    {
                        Cmb_UdpDevID.Text = System.Text.Encoding.GetEncoding("GB2312").GetString(Utils.Utils.strToHexByte(data[13].Substring(6, Convert.ToInt32(data[13].Substring(4, 2), 16) * 2)));
                    }
                }
            }
            if (!string.IsNullOrEmpty(data[14]))//mqtt参数
            {
                string ndata = data[14];
                Debug.WriteLine(ndata);
                // The stored MQTT frame uses the same fixed offsets as the 1246-digit reply.
                // Lengths over 200 are skipped, and a length of 0 clears the field.
                int mqttlen = Convert.ToInt32(ndata.Substring(28, 2), 16);
                if (mqttlen <= 200)
                {
                    Tb_UdpMqttUserName.Text = Utils.Utils.HexToAscii(ndata.Substring(30, mqttlen * 2));
                }
                mqttlen = Convert.ToInt32(ndata.Substring(230, 2), 16);
                if (mqttlen <= 200)
                {
                    Tb_UdpMqttUserPass.Text = Utils.Utils.HexToAscii(ndata.Substring(232, mqttlen * 2));
                }
                mqttlen = Convert.ToInt32(ndata.Substring(634, 2), 16);
                if (mqttlen <= 200)
                {
                    Tb_UdpMqttRelease.Text = Utils.Utils.HexToAscii(ndata.Substring(636, mqttlen * 2));
                }
                mqttlen = Convert.ToInt32(ndata.Substring(432, 2), 16);
                if (mqttlen <= 200)
                {
                    Tb_UdpMqttSubscribe.Text = Utils.Utils.HexToAscii(ndata.Substring(434, mqttlen * 2));
                }
                mqttlen = Convert.ToInt32(ndata.Substring(836, 2), 16);
                if (mqttlen <= 200)
                {
                    Tb_UdpMqttDevID.Text = Utils.Utils.HexToAscii(ndata.Substring(838, mqttlen * 2));
                }
            }
            if (!string.IsNullOrEmpty(data[21]))//上传ID类型配置
            {
                // The frame ends F5 0 i, so the two digits at offset 4 are 0 and the index, read
                // as one hex byte.
                Cmb_UdpUpIdType.SelectedIndex = Convert.ToInt32(data[21].Substring(4, 2), 16);
            }
            if (!string.IsNullOrEmpty(data[15]))
            {
                Cb_UdpDevDebugIsEnable.IsChecked = Convert.ToInt32(data[15].Substring(4, 2), 16) == 0 ? false : true;
            }

            // A domain length of 00 means DNS was off when the preset was saved, and then the DNS
            // boxes keep their current values.
            if (data[17].Substring(4, 2) != "00")
            {
                Tb_DnsServiceIp.Text = Convert.ToInt32(data[16].Substring(4, 2), 16).ToString() + "." + Convert.ToInt32(data[16].Substring(6, 2), 16).ToString() + "." + Convert.ToInt32(data[16].Substring(8, 2), 16).ToString() + "." + Convert.ToInt32(data[16].Substring(10, 2), 16).ToString();
                Cb_DNSIsEnable.IsChecked = true;
                Tb_DnsService.Text = Utils.Utils.HexToAscii(data[17].Substring(6, Convert.ToInt32(data[17].Substring(4, 2), 16) * 2));
            }
            if (!string.IsNullOrEmpty(data[18]))
            {
                // The name length is at offset 4, with UTF-8 bytes from 6. The password in
                // data[19] is read the same way and shows "解析错误" when not ASCII. data[19] is used
                // unchecked whenever data[18] is present; GetUdpDevValue fills both together.
                string NetName = System.Text.Encoding.GetEncoding("UTF-8").GetString(Utils.Utils.strToHexByte((data[18].Substring(6, int.Parse(data[18].Substring(4, 2),
                          System.Globalization.NumberStyles.HexNumber) * 2))));
                Tb_UdpNetName.Text = NetName;
                string NetPass = Utils.Utils.IsAscii(data[19].Substring(6, int.Parse(data[19].Substring(4, 2),
                         System.Globalization.NumberStyles.HexNumber) * 2)) ? Utils.Utils.HexToAscii(data[19].Substring(6, int.Parse(data[19].Substring(4, 2),
                         System.Globalization.NumberStyles.HexNumber) * 2)) : "解析错误";
                Tb_UdpNetPass.Text = NetPass;
            }
 
            // Heartbeat is on only when the byte at 4 is 01; the interval is the byte at 6.
            Cb_UdpDevHeartbeat.IsChecked = data[12].Substring(4, 2) == "01" ? true : false;
            Cb_UdpDevHeartTime.Text = Convert.ToInt32(data[12].Substring(6, 2), 16).ToString();

            if (!string.IsNullOrEmpty(data[22])) Cb_UdpUpDataTime.Text = Convert.ToInt32(data[22].Substring(4, 2), 16).ToString();//上传功能时间间隔

        }

        private void Btnre(object sender, RoutedEventArgs e)
        {
            GdAddData.Visibility = Visibility.Hidden;
        }
        //lora参数设置
        private void BtnSetLoraPar(object sender, RoutedEventArgs e)
        {
            // Checks channel 0-25 and switch and sync counts 0-255, then sends a write frame. It
            // holds 01, the ID with spaces, the write header, nine value bytes in the order UDPAll
            // reads them back, and 40 zero digits: 18 + 40 = 58 data digits after the header. The
            // device's reply with the write header brings up the success message in UDPAll.
            if (Lb_DevList.SelectedIndex > -1)
            {
                if(!Utils.Utils.IsNumber(Tb_LoraXindao.Text, 0, 25))
                {
                    ZdfFlatUI.ZMessageBox.Show("信道范围填写错误！（0-25）", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                }
                else if (!Utils.Utils.IsNumber(Tb_LoraMunber.Text, 0, 255))
                {
                    ZdfFlatUI.ZMessageBox.Show("开关路数填写错误！（0-255）", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                }
                else if (!Utils.Utils.IsNumber(Cmb_LoraTbMunber.Text, 0, 255))
                {
                    ZdfFlatUI.ZMessageBox.Show("同步次数填写错误！（0-255）", "错误提示", ZdfFlatUI.EnumPromptType.Error);
                }
                else
                {
                    string data = "01 " + Lb_DevList.SelectedItem.ToString().Substring(Lb_DevList.SelectedItem.ToString().Length - 14, 14).Replace("-", " ") + "FEFEFEFEFE001E01";
                    data += Convert.ToString(Cmb_LoraA1B1.SelectedIndex, 16).PadLeft(2, '0');
                    data += Convert.ToString(Cmb_LoraA2B2.SelectedIndex, 16).PadLeft(2, '0');
                    data += Convert.ToString(Cmb_LoraA3B3.SelectedIndex, 16).PadLeft(2, '0');
                    data += Convert.ToString(Cmb_Lora.SelectedIndex, 16).PadLeft(2, '0');
                    data += Convert.ToString(int.Parse(Tb_LoraXindao.Text), 16).PadLeft(2, '0');
                    data += Convert.ToString(int.Parse(Tb_LoraMunber.Text), 16).PadLeft(2, '0');
                    // Type indexes 0 to 3 become codes 01, 02, 04 and 08; with no selection, no
                    // type byte is appended.
                    if (Cmb_LoraType.SelectedIndex == 0) data += "01"; else if (Cmb_LoraType.SelectedIndex == 1) data += "02"; else if (Cmb_LoraType.SelectedIndex == 2) data += "04"; else if (Cmb_LoraType.SelectedIndex == 3) data += "08";
                    data += Convert.ToString(Cmb_LoraTobu.SelectedIndex, 16).PadLeft(2, '0');
                    data += Convert.ToString(int.Parse(Cmb_LoraTbMunber.Text), 16).PadLeft(2, '0');
                    data += "0".PadRight(40, '0');
                    // ReadFlag is raised around each LoRa/485 request, and ReadFalse lowers it 5 s
                    // later.
                    ReadFlag = true;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ReadFalse), "");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(UdpSend), data);
                }
            }
            else
            {
                ZdfFlatUI.ZMessageBox.Show("请先选择一个设备", "错误提示", ZdfFlatUI.EnumPromptType.Error);
            }
        }
        /// <summary>
        /// Writes the three 485 settings with the same write header. For the first and third, index
        /// 0 becomes 20 and any other index n becomes A followed by n, since PadLeft fills with 'A'
        /// (3 gives A3). The second always sends index + 1, so its index 0 gives A1. 74 zero digits
        /// follow.
        /// </summary>
        private void BtnSetOtherPar(object sender, RoutedEventArgs e)
        {
            if (Lb_DevList.SelectedIndex > -1)
            {
                string data = "01 " + Lb_DevList.SelectedItem.ToString().Substring(Lb_DevList.SelectedItem.ToString().Length - 14, 14).Replace("-", " ") + "FEFEFEFEFE001E01";
                data += Cmb485A1B1.SelectedIndex == 0 ? "20" : Convert.ToString(Cmb485A1B1.SelectedIndex, 16).PadLeft(2, 'A');
                data += Convert.ToString(Cmb485A2B2.SelectedIndex + 1, 16).PadLeft(2, 'A'); 
                data += Cmb485A3B3.SelectedIndex == 0 ? "20" : Convert.ToString(Cmb485A3B3.SelectedIndex, 16).PadLeft(2, 'A');
                data += "0".PadRight(74, '0');

                ReadFlag = true;
                ThreadPool.QueueUserWorkItem(new WaitCallback(ReadFalse), "");
                ThreadPool.QueueUserWorkItem(new WaitCallback(UdpSend), data);
            }
            else
            {
                ZdfFlatUI.ZMessageBox.Show("请先选择一个设备", "错误提示", ZdfFlatUI.EnumPromptType.Error);
            }
        }

        /// <summary>
        /// Sends a read request with the read header and 58 zero digits; the 74-digit reply fills
        /// the LoRa and 485 controls in UDPAll.
        /// </summary>
        private void BtnReadLoraPar(object sender, RoutedEventArgs e)
        {
            if (Lb_DevList.SelectedIndex > -1)
            {
                string data = "01 " + Lb_DevList.SelectedItem.ToString().Substring(Lb_DevList.SelectedItem.ToString().Length - 14, 14).Replace("-", " ") +
                    "FE FE FE FE FE 00 1E 02"+ "00".PadLeft(58, '0');
                ReadFlag = true;
                ThreadPool.QueueUserWorkItem(new WaitCallback(ReadFalse), "");
                ThreadPool.QueueUserWorkItem(new WaitCallback(UdpSend), data);
            }
            else
            {
                ZdfFlatUI.ZMessageBox.Show("请先选择一个设备", "错误提示", ZdfFlatUI.EnumPromptType.Error);
            }
        }
        /// <summary>
        /// Sleeps 5000 ms on a pool thread, then lowers ReadFlag.
        /// </summary>
        private void ReadFalse(object time)
        {
            Thread.Sleep(5000);
            ReadFlag = false;
        }
    }
}
