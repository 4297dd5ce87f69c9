/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace OneWireTool.Views
{
    public partial class ChannelsOverview : UserControl
    {
        public ChannelsOverview()
        {
            InitializeComponent();
        }
    }
}
