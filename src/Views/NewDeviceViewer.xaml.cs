/*
 * Smaller view of a NewDeviceVM that uses it as data context, exposes it read-only as NewDeviceVM,
 * and offers one button that sets the find-new command.
 */
using System.Windows;
using System.Windows.Controls;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using OneWireTool.ViewModels;

namespace OneWireTool.Views
{
    /// <summary>
    /// Interaction logic for NewDeviceViewer.xaml
    /// </summary>
    public partial class NewDeviceViewer : UserControl
    {
        private readonly NewDeviceVM lineVM;

        public NewDeviceViewer()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML loads before the data context is
        /// set.
        /// </summary>
        public NewDeviceViewer(NewDeviceVM newDeviceVM) : this()
        {
            this.lineVM = newDeviceVM;
            this.DataContext = newDeviceVM;
        }

        public NewDeviceVM NewDeviceVM => this.lineVM;

        private void Btn_FindNew_Click(object sender, RoutedEventArgs e)
        {
            lineVM.Command = Command.GetFindNewCommand();
        }
    }
}
