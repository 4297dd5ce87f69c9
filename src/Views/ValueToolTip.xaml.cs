/*
 * Tooltip control with a plain DataContextMy slot for a ValueVM; it is separate from DataContext
 * and raises no change notification when set.
 */
using System.Windows.Controls;
using OneWireTool.ViewModels;

namespace OneWireTool.Views
{
    /// <summary>
    /// Interakční logika pro ValueToolTip.xaml
    /// </summary>
    public partial class ValueToolTip : UserControl
    {
        private ValueVM _dataContextMy = null;

        public ValueToolTip()
        {
            this.InitializeComponent();
        }

        public ValueVM DataContextMy
        {
            get => this._dataContextMy;
            set => this._dataContextMy = value;
        }
    }
}
