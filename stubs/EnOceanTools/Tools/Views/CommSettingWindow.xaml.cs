// Replacement of the maker's tools library (EnOceanTools.Views), written from the calls of OneWire Tool.
using System;
using System.Configuration;
using System.IO.Ports;
using System.Windows;
using EnOceanTools.Utils;
using Firvena.Gateway;

namespace EnOceanTools.Views
{
    /// <summary>Edits the communication settings (PortName, BaudRate, Parity, StopBits, SlaveAddress); Save stores them.</summary>
    public partial class CommSettingWindow : Window
    {
        private readonly ApplicationSettingsBase settings;

        public CommSettingWindow(ApplicationSettingsBase settings)
        {
            InitializeComponent();
            this.settings = settings;
            ComboBox_PortName.ItemsSource = SerialPort.GetPortNames();
            ComboBox_PortName.Text = (string)settings["PortName"];
            PortSettings_Link.PortData = new Port
            {
                BaudRate = (int)settings["BaudRate"],
                Parity = (Parity)settings["Parity"],
                StopBits = (StopBits)settings["StopBits"]
            };
            TextBox_SlaveAddress.Text = settings["SlaveAddress"].ToString();
        }

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                settings["SlaveAddress"] = byte.Parse(TextBox_SlaveAddress.Text);
                settings["PortName"] = ComboBox_PortName.Text;
                settings["BaudRate"] = PortSettings_Link.PortData.BaudRate;
                settings["Parity"] = PortSettings_Link.PortData.Parity;
                settings["StopBits"] = PortSettings_Link.PortData.StopBits;
                settings.Save();
                Close();
            }
            catch (Exception ex)
            {
                this.ShowErrorBox(ex.Message, Title);
            }
        }
    }
}
