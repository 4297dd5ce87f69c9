// Replacement of the maker's tools library (EnOceanTools.Views), written from the calls of OneWire Tool.
using System.Threading;
using System.Windows;

namespace EnOceanTools.Views
{
    /// <summary>Shows what a long operation is doing; Cancel cancels its CancellationTokenSource.</summary>
    public partial class ProgressInfoView : Window
    {
        public ProgressInfoView()
        {
            InitializeComponent();
        }

        public CancellationTokenSource CancellationTokenSource { get; set; }

        public string OperationText
        {
            get => TextBlock_Operation.Text;
            set => TextBlock_Operation.Text = value;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e) => CancellationTokenSource?.Cancel();
    }
}
