// Stand-in for the HandyControl library, which NuGet does not serve here:
// hc:ComboBox is a plain WPF ComboBox under HandyControl's xmlns.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls
{
    public class ComboBox : System.Windows.Controls.ComboBox
    {
    }
}
