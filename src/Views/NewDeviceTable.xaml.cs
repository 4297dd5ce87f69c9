/*
 * Code-behind for a data-grid view of a NewDeviceVM. The VM constructor gives the VM the grid and
 * the control's Dispatcher and makes the VM the data context. The three find buttons set the VM's
 * Command, and grid selection and the Copy command are forwarded to the VM.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Firvena.Gateway.OneWire.Modbus;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using OneWireTool.ViewModels;

namespace OneWireTool.Views
{
    /// <summary>
    /// Interaction logic for NewDeviceTable.xaml
    /// </summary>
    public partial class NewDeviceTable : UserControl
    {
        private readonly NewDeviceVM lineVM;

        public NewDeviceTable()
        {
            // Only loads the XAML; lineVM stays null unless the other constructor runs.
            this.InitializeComponent();
        }

        public NewDeviceTable(NewDeviceVM lineVM) : this()
        {
            this.lineVM = lineVM;
            // Set before DataContext, so the VM already has the grid and dispatcher when bindings
            // attach.
            lineVM.DataGrid = DtGrd_Channels;
            lineVM.Dispatcher = Dispatcher;
            this.DataContext = lineVM;
        }

        private void DtGrd_Channels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lineVM.OnSelectionChanged(sender, e);
        }

        private void Btn_FindNew_Click(object sender, RoutedEventArgs e)
        {
            lineVM.Command = Command.GetFindNewCommand();
        }

        private void Btn_FindAllNew_Click(object sender, RoutedEventArgs e)
        {
            lineVM.Command = Command.GetFindAllNewCommand();
        }

        private void Btn_FindAll_Click(object sender, RoutedEventArgs e)
        {
            lineVM.Command = Command.GetFindAllCommand();
        }

        private void CommandBindingCopy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy is enabled exactly when the VM's CanCopy is true at query time.
            e.CanExecute = lineVM.CanCopy;
        }

        private void CommandBindingCopy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            lineVM.Copy();
        }
    }
}
