// Stand-in for the MahApps.Metro library, which NuGet does not serve on this machine.
// It holds only what the HMMM IDE uses: a plain window and a message dialog.
// On Windows the IDE builds against the real MahApps.Metro package instead.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    using MahApps.Metro.Controls;

    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }

    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message)
        {
            MessageBox.Show(window, message, title);
            return Task.FromResult(MessageDialogResult.Affirmative);
        }
    }
}
