/*
 * Shows a line's channels in a data grid backed by a LineVM, which receives the grid and this
 * control's dispatcher and handles the grid's selection changes.
 */
using System.Windows.Controls;

namespace OneWireTool.Views
{
    public partial class ChannelsTable : UserControl
    {
        private readonly OneWireTool.ViewModels.LineVM lineVM = null;


        public ChannelsTable()
        {
            InitializeComponent();
        }

        public ChannelsTable(OneWireTool.ViewModels.LineVM lineVM) : this()
        {
            this.lineVM = lineVM;
            // The view model gets direct access to the grid and the UI dispatcher before it
            // becomes the DataContext.
            lineVM.DataGrid = DtGrd_Channels;
            lineVM.Dispatcher = Dispatcher;
            DataContext = lineVM;
        }

        private void DtGrd_Channels_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
            => lineVM.OnSelectionChanged(sender, e);

    }
}
