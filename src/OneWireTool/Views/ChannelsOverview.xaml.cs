using System.Windows;
using System.Windows.Controls;

// ReSharper disable once CheckNamespace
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
