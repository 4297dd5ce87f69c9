/*
 * Displays a ChannelInterpreterVM supplied by the caller, which becomes the data context for the
 * XAML bindings.
 */
using System.Windows.Controls;
using OneWireTool.ViewModels;

namespace OneWireTool.Views
{
    /// <summary>The selected channel's five values.</summary>
    public partial class ChannelInterpreter : UserControl
    {
        public ChannelInterpreter(ChannelInterpreterVM channelInterpreterVM)
        {
            InitializeComponent();
            DataContext = channelInterpreterVM;
        }
    }
}
