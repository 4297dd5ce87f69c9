// Replacement of the maker's gateway library (Firvena.Gateway), written from the calls of OneWire Tool.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using EnOceanTools.Communication;
using Firvena.Gateway.OneWire.Modbus.Interpreted;

namespace Firvena.Gateway.OneWire.Modbus
{
    /// <summary>
    /// The model of a 1-Wire Modbus gateway: its configuration (40 channels, ports, lines power), what the
    /// gateway reads (channels' status, error counters and values, the new-device search) and the link to it.
    /// </summary>
    public class InterpretedOneWireModbusGateway : IInterpretedOneWireModbusGateway, IXmlSerializable
    {
        private readonly object deviceAccess = new object();
        private readonly Poller poller;
        private Port rs485 = Port.DefaultInstance(PortType.Rs485);
        private Port rs232 = Port.DefaultInstance(PortType.Rs232);
        private LinesPower linesPower = LinesPower.Power_5V;
        private int updateDepth;
        private bool configRefreshPending;
        private bool configToWrite;

        public InterpretedOneWireModbusGateway()
        {
            for (int i = 0; i < 40; i++)
            {
                Channels.Add(new Channel(i) { owner = this });
                FoundRomCodes.Add(new FoundRomCode(i));
            }
            poller = new Poller(PollRound);
        }

        public event EventHandler<DataRefreshedEventArgs> DataRefreshed;

        public ICommunicator Communicator { get; set; }
        public List<Channel> Channels { get; } = new List<Channel>();
        public List<FoundRomCode> FoundRomCodes { get; } = new List<FoundRomCode>();
        public NewDevice NewDeviceLine1 { get; } = new NewDevice();
        public NewDevice NewDeviceLine2 { get; } = new NewDevice();
        public Port USB { get; } = new Port { BaudRate = 115200, Parity = Parity.None, StopBits = StopBits.One };
        public int SWVersion { get; internal set; }
        public int HWVersion { get; internal set; }

        public Port RS485
        {
            get => rs485;
            set
            {
                rs485 = value.Clone();
                ConfigChanged();
            }
        }

        public Port RS232
        {
            get => rs232;
            set
            {
                rs232 = value.Clone();
                ConfigChanged();
            }
        }

        public LinesPower LinesPower
        {
            get => linesPower;
            set
            {
                linesPower = value;
                ConfigChanged();
            }
        }

        private GatewayDevice Device => ((ModbusRTUCommunicator)Communicator ?? throw new InvalidOperationException("The gateway has no link.")).Device;

        public void SaveChannel(Channel channel, int chNum)
        {
            BeginUpdate();
            Channels[chNum].CopyConfigFrom(channel);
            EndUpdate();
        }

        public void ClearChannel(byte chNum) => SaveChannel(new Channel(chNum), chNum);

        public void BeginUpdate() => updateDepth++;

        public void EndUpdate()
        {
            if (--updateDepth == 0 && configRefreshPending)
            {
                configRefreshPending = false;
                Raise(DataRefreshedType.ConfigRefreshed);
            }
        }

        public Poller GetPoller() => poller;

        /// <summary>Reads the device's configuration into this model.</summary>
        public void LoadConfig(CancellationToken cancellationToken)
        {
            lock (deviceAccess)
            {
                var device = Device;
                if (cancellationToken.IsCancellationRequested)
                    return;
                CopyConfigFrom(device.Config);
                SWVersion = device.Config.SWVersion;
                HWVersion = device.Config.HWVersion;
                configToWrite = false;
                Trace.WriteLine(string.Format("Configuration read from the device: SW version {0:X4}, HW version {1:X4}, channels set: {2}", SWVersion, HWVersion, Channels.Count(ch => !ch.IsEmpty)));
            }
            Raise(DataRefreshedType.AllConfiguration);
            Raise(DataRefreshedType.Incoming);
        }

        /// <summary>Copies the source's configuration into this model and, when connected, writes it to the device.</summary>
        public void SaveConfigFrom(IGateway source, CancellationToken cancellationToken)
        {
            lock (deviceAccess)
            {
                CopyConfigFrom((IInterpretedOneWireModbusGateway)source);
                if (Communicator?.IsConnected == true && !cancellationToken.IsCancellationRequested)
                    WriteConfig(Device);
            }
            Raise(DataRefreshedType.AllConfiguration);
        }

        internal void ConfigChanged()
        {
            configToWrite = true;
            if (updateDepth > 0)
                configRefreshPending = true;
            else
                Raise(DataRefreshedType.ConfigRefreshed);
        }

        private void CopyConfigFrom(IInterpretedOneWireModbusGateway source)
        {
            BeginUpdate();
            for (int i = 0; i < Channels.Count; i++)
                Channels[i].CopyConfigFrom(source.Channels[i]);
            RS485 = source.RS485;
            RS232 = source.RS232;
            LinesPower = source.LinesPower;
            EndUpdate();
        }

        private void WriteConfig(GatewayDevice device)
        {
            configToWrite = false;
            device.Config.CopyConfigFrom(this);
            Trace.WriteLine(string.Format("Configuration written to the device, channels set: {0}", Channels.Count(ch => !ch.IsEmpty)));
        }

        // One round: the configuration's changes go to the device, then the volatile data are read.
        private void PollRound()
        {
            lock (deviceAccess)
            {
                var device = Device;
                if (configToWrite)
                    WriteConfig(device);
                foreach (var channel in Channels.Where(ch => !ch.IsEmpty))
                    device.Read(channel);
                device.Execute(Line.Line1, NewDeviceLine1, FoundRomCodes);
                device.Execute(Line.Line2, NewDeviceLine2, FoundRomCodes);
            }
            Raise(DataRefreshedType.VolatileRefreshed);
        }

        private void Raise(DataRefreshedType type) => DataRefreshed?.Invoke(this, new DataRefreshedEventArgs(type));

        #region XML: the configuration only
        XmlSchema IXmlSerializable.GetSchema() => null;

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            var root = (XElement)XNode.ReadFrom(reader);
            BeginUpdate();
            foreach (var channel in root.Elements("Channel"))
                Channels[(int)channel.Attribute("Number")].LoadXml(channel);
            RS485 = ReadPort(root.Element("RS485")) ?? RS485;
            RS232 = ReadPort(root.Element("RS232")) ?? RS232;
            if (root.Element("LinesPower") != null)
                LinesPower = (LinesPower)Enum.Parse(typeof(LinesPower), root.Element("LinesPower").Value);
            EndUpdate();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            WritePort("RS485", RS485).WriteTo(writer);
            WritePort("RS232", RS232).WriteTo(writer);
            new XElement("LinesPower", LinesPower).WriteTo(writer);
            foreach (var channel in Channels)
                channel.ToXml().WriteTo(writer);
        }

        private static XElement WritePort(string name, Port port) => new XElement(name,
            new XAttribute("BaudRate", port.BaudRate), new XAttribute("Parity", port.Parity), new XAttribute("StopBits", port.StopBits));

        private static Port ReadPort(XElement element) => element == null ? null : new Port
        {
            BaudRate = (int)element.Attribute("BaudRate"),
            Parity = (Parity)Enum.Parse(typeof(Parity), (string)element.Attribute("Parity")),
            StopBits = (StopBits)Enum.Parse(typeof(StopBits), (string)element.Attribute("StopBits"))
        };
        #endregion
    }
}
