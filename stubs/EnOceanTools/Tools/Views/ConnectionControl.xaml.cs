// Replacement of the maker's tools library (EnOceanTools.Views), written from the calls of OneWire Tool.
using System.IO.Ports;
using System.Windows.Controls;
using System.Windows.Input;
using EnOceanTools.Communication;

namespace EnOceanTools.Views
{
    /// <summary>Chooses the serial port of the communicator's settings (PortName).</summary>
    public partial class ConnectionControl : UserControl
    {
        private ModbusRTUCommunicator communicator;

        public ConnectionControl()
        {
            InitializeComponent();
        }

        public ModbusRTUCommunicator Communicator
        {
            get => communicator;
            set
            {
                communicator = value;
                UpdatePorts();
            }
        }

        public bool CanUpdatePorts() => communicator?.IsConnected != true;

        private void UpdatePorts()
        {
            ComboBox_Ports.ItemsSource = SerialPort.GetPortNames();
            ComboBox_Ports.SelectedItem = communicator?.Settings["PortName"];
        }

        private void UpdatePorts_CanExecute(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = CanUpdatePorts();

        private void UpdatePorts_Executed(object sender, ExecutedRoutedEventArgs e) => UpdatePorts();

        private void ComboBox_Ports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (communicator != null && ComboBox_Ports.SelectedItem is string portName)
                communicator.Settings["PortName"] = portName;
        }
    }
}
