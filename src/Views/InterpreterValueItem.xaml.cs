using System.Windows.Controls;

namespace OneWireTool.Views
{
    /// <summary>
    /// Interaction logic for InterpreterValueItem.xaml
    /// </summary>
    public partial class InterpreterValueItem : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML and must run before named elements are used.
        /// </summary>
        public InterpreterValueItem()
        {
            this.InitializeComponent();
        }
    }
}
