// Replacement of the maker's tools library (EnOceanTools.Views), written from the calls of OneWire Tool.
using System;
using System.IO.Ports;
using System.Windows.Controls;
using Firvena.Gateway;

namespace EnOceanTools.Views
{
    /// <summary>Edits a serial port's baud rate, parity and stop bits.</summary>
    public partial class PortSettings : UserControl
    {
        private Port port;
        private bool showing;

        public PortSettings()
        {
            InitializeComponent();
            ComboBox_BaudRate.ItemsSource = new[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
            ComboBox_Parity.ItemsSource = Enum.GetValues(typeof(Parity));
            ComboBox_StopBits.ItemsSource = Enum.GetValues(typeof(StopBits));
        }

        /// <summary>Raised when the user changed the port.</summary>
        public event EventHandler Changed;

        public Port PortData
        {
            get => port;
            set
            {
                port = value;
                showing = true;
                ComboBox_BaudRate.SelectedItem = value.BaudRate;
                ComboBox_Parity.SelectedItem = value.Parity;
                ComboBox_StopBits.SelectedItem = value.StopBits;
                showing = false;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (showing || port == null || !(sender is ComboBox box) || box.SelectedItem == null)
                return;
            if (box == ComboBox_BaudRate)
                port.BaudRate = (int)box.SelectedItem;
            else if (box == ComboBox_Parity)
                port.Parity = (Parity)box.SelectedItem;
            else
                port.StopBits = (StopBits)box.SelectedItem;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
