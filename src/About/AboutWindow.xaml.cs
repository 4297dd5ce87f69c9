/*
 * Dialog that binds its content to a new AboutAssemblyDataProvider and opens clicked hyperlinks
 * through Process.Start.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace OneWireTool.About
{
    /// <summary>Shows the program's data from AboutAssemblyDataProvider.</summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            DataContext = new AboutAssemblyDataProvider();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            // Marking the event handled stops the window from also following the link itself.
            e.Handled = true;
        }
    }
}
