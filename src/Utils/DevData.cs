/*
 * Plain data object pairing a scheme name with its frame strings.
 */
namespace 网络参数配置MQTT对接.Utils
{
    /// <summary>
    /// 参数方案：名称与GetUdpDevValue生成的各条配置数据
    /// </summary>
    public class DevData
    {
        public string Name { get; set; }
        public string[] Data { get; set; }
    }
}
