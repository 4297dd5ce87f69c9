// Stand-in for the 1-Wire Modbus gateway device (the hardware behind the serial link), not a model of
// the real one: it keeps a configuration of its own and has three DS18B20 sensors, two on Line 1 and
// one on Line 2, each with a fixed raw reading.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Firvena.Gateway.OneWire.Modbus.Interpreted;

namespace Firvena.Gateway.OneWire.Modbus
{
    internal class GatewayDevice
    {
        private static readonly (Line Line, RomCode RomCode, ushort Raw)[] sensors =
        {
            (Line.Line1, new RomCode(0x286B1F44070000A2), 0x0191),
            (Line.Line1, new RomCode(0x28A23C440700001D), 0x0158),
            (Line.Line2, new RomCode(0x280E91450700006C), 0xFF5E),
        };

        private readonly int[] errorCounters = new int[40];

        /// <summary>The device's own configuration, kept across connections.</summary>
        internal InterpretedOneWireModbusGateway Config { get; } = new InterpretedOneWireModbusGateway { SWVersion = 0x0103, HWVersion = 0x0200 };

        /// <summary>Reads the sensor that the device's configuration puts on the channel into the model's channel.</summary>
        internal void Read(Channel channel)
        {
            int chNum = channel.ChannelNumber;
            var sensor = sensors.FirstOrDefault(s => s.Line == LineOf(chNum) && s.RomCode == Config.Channels[chNum].RomCode);
            if (sensor.RomCode == null)
            {
                channel.Status = ErrorCode.noDeviceFound;
                Trace.WriteLine(string.Format("Channel {0}: no device found with ROM code {1}", chNum, channel.RomCode));
                errorCounters[chNum]++;
            }
            else
            {
                channel.Status = ErrorCode.noError;
                ((Value)channel.ValuesI[0]).Raw = sensor.Raw;
            }
            channel.ErrorCounter = errorCounters[chNum];
        }

        /// <summary>Carries out the line's pending new-device command.</summary>
        internal void Execute(Line line, NewDevice newDevice, List<FoundRomCode> found)
        {
            var command = newDevice.Command;
            if (command == Command.None)
                return;

            var onLine = sensors.Where(s => s.Line == line).Select(s => s.RomCode).ToList();
            var notHeld = onLine.Where(r => !Config.Channels.Any(ch => ch.RomCode == r)).ToList();
            List<RomCode> result;
            if (command == Command.GetFindNewCommand())
            {
                result = notHeld.Take(1).ToList();
                newDevice.RomCode = result.FirstOrDefault();
            }
            else
            {
                result = command == Command.GetFindAllCommand() ? onLine : notHeld;
                int firstRow = line == Line.Line1 ? 0 : 20;
                for (int i = 0; i < 20; i++)
                    found[firstRow + i].RomCode = i < result.Count ? result[i] : RomCode.Min;
            }
            newDevice.CommandResult = result.Count > 0 ? ErrorCode.noError : ErrorCode.noDeviceFound;
            Trace.WriteLine(string.Format("{0} new device: {1}", line, newDevice));
            newDevice.Command = Command.None;
        }

        private static Line LineOf(int chNum) => chNum < 20 ? Line.Line1 : Line.Line2;
    }
}
