/*
 * Declares the WPF application class, whose constructor adds nothing to the base Application
 * setup.
 */
using System.Windows;

namespace 网络参数配置MQTT对接 {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {
        
        public App() {
        }
    }
}
