// Stand-in for the ZdfFlatUI library, which NuGet does not serve here:
// ZMessageBox shows a plain WPF MessageBox with an OK button.
using System.Windows;

namespace ZdfFlatUI
{
    public enum EnumPromptType
    {
        Info,
        Error
    }

    public static class ZMessageBox
    {
        public static void Show(string text, string caption, EnumPromptType type)
        {
            MessageBox.Show(text, caption, MessageBoxButton.OK, type == EnumPromptType.Error ? MessageBoxImage.Error : MessageBoxImage.Information);
        }
    }
}
