// Replacement of the maker's tools library (EnOceanTools.Communication), written from the calls of OneWire Tool.
// ModbusRTUCommunicator is a stand-in for the serial Modbus RTU link: it opens no port, connecting attaches
// it to its own gateway device stand-in, whatever port the settings name.
using System;
using System.Configuration;
using System.Diagnostics;
using Firvena.Gateway.OneWire.Modbus;

namespace EnOceanTools.Communication
{
    public interface ICommunicator
    {
        bool IsConnected { get; }
        void Connect();
        void Disconnect();
    }

    public class ModbusRTUCommunicator : ICommunicator
    {
        private readonly GatewayDevice device = new GatewayDevice();

        /// <param name="settings">The communication settings: PortName, BaudRate, Parity, StopBits, SlaveAddress.</param>
        public ModbusRTUCommunicator(ApplicationSettingsBase settings)
        {
            Settings = settings;
        }

        public ApplicationSettingsBase Settings { get; }
        public bool IsConnected { get; private set; }

        internal GatewayDevice Device => IsConnected ? device : throw new InvalidOperationException("The gateway is not connected.");

        public void Connect()
        {
            Trace.WriteLine(string.Format("Connecting: port {0}, baud rate {1}, parity {2}, stop bits {3}, slave address {4}",
                Settings["PortName"], Settings["BaudRate"], Settings["Parity"], Settings["StopBits"], Settings["SlaveAddress"]));
            IsConnected = true;
        }

        public void Disconnect()
        {
            Trace.WriteLine("Disconnected");
            IsConnected = false;
        }
    }
}
