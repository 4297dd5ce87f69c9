// Replacement of the maker's gateway library (Firvena.Gateway), written from the calls of OneWire Tool.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using EnOceanTools.Communication;
using Firvena.Gateway.OneWire.Modbus;
using Firvena.Gateway.OneWire.Modbus.Interpreted;

namespace Firvena.Gateway
{
    public interface IGateway
    {
        event EventHandler<DataRefreshedEventArgs> DataRefreshed;

        /// <summary>The link to the device; the data of an opened file has none until it is given one.</summary>
        ICommunicator Communicator { get; set; }

        void LoadConfig(CancellationToken cancellationToken);
        void SaveConfigFrom(IGateway source, CancellationToken cancellationToken);
        Poller GetPoller();

        /// <summary>Changes between BeginUpdate and EndUpdate raise one ConfigRefreshed.</summary>
        void BeginUpdate();
        void EndUpdate();
    }

    public interface IInterpretedOneWireModbusGateway : IGateway
    {
        List<Channel> Channels { get; }
        List<FoundRomCode> FoundRomCodes { get; }
        NewDevice NewDeviceLine1 { get; }
        NewDevice NewDeviceLine2 { get; }
        Port RS485 { get; set; }
        Port RS232 { get; set; }
        Port USB { get; }
        LinesPower LinesPower { get; set; }
        int SWVersion { get; }
        int HWVersion { get; }

        void SaveChannel(Channel channel, int chNum);
        void ClearChannel(byte chNum);
    }

    public class GatewayFactory
    {
        public IInterpretedOneWireModbusGateway CreateInterpretedOneWireModbus(ICommunicator communicator)
        {
            return new InterpretedOneWireModbusGateway { Communicator = communicator };
        }
    }

    public enum DataRefreshedType { AllConfiguration, Incoming, ConfigRefreshed, VolatileRefreshed }

    public class DataRefreshedEventArgs : EventArgs
    {
        public DataRefreshedEventArgs(DataRefreshedType eventType)
        {
            EventType = eventType;
        }

        public DataRefreshedType EventType { get; }
    }

    public enum PortType { Rs485, Rs232 }

    public class Port
    {
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }

        public Port Clone() => (Port)MemberwiseClone();

        public static Port DefaultInstance(PortType portType)
        {
            return portType == PortType.Rs485
                ? new Port { BaudRate = 19200, Parity = Parity.Even, StopBits = StopBits.One }
                : new Port { BaudRate = 9600, Parity = Parity.None, StopBits = StopBits.One };
        }

        public override string ToString() => string.Format("Baud rate: {0}, parity: {1}, stop bits: {2}", BaudRate, Parity, StopBits);
    }

    /// <summary>Runs the gateway's poll rounds on a thread of its own until it is stopped.</summary>
    public class Poller
    {
        private const int roundPause = 1000;
        private readonly Action round;
        private CancellationTokenSource running;

        internal Poller(Action round)
        {
            this.round = round;
        }

        public void StartPolling()
        {
            if (running != null)
                return;
            var stop = running = new CancellationTokenSource();
            new Thread(() =>
            {
                while (!stop.IsCancellationRequested)
                {
                    try
                    {
                        round();
                    }
                    catch (InvalidOperationException)
                    {
                        // the link is down for this round (e.g. while disconnecting): the next round tries again
                    }
                    stop.Token.WaitHandle.WaitOne(roundPause);
                }
            }) { IsBackground = true, Name = "Gateway poller" }.Start();
        }

        public void StopPolling()
        {
            running?.Cancel();
            running = null;
        }
    }
}
