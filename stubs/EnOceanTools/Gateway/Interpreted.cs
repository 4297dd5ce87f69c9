// Replacement of the maker's gateway library (Firvena.Gateway), written from the calls of OneWire Tool.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Firvena.Gateway.OneWire.Modbus;

namespace Firvena.Gateway.OneWire.Modbus.Interpreted
{
    public enum Line { Line1, Line2, Both }

    public enum ErrorCode { noError, timeout, invalidFamily, crcError, noDeviceFound, wrongCommand }

    public enum LinesPower { Power_5V }

    /// <summary>A sensor's 8-byte ROM code, family code first; Min (all zeros) means none.</summary>
    public class RomCode
    {
        public static readonly RomCode Min = new RomCode(0);

        private readonly ulong value;

        public RomCode(ulong value)
        {
            this.value = value;
        }

        public byte Family => (byte)(value >> 56);

        public static bool TryParse(string text, out RomCode romCode)
        {
            romCode = null;
            if (text == null || text.Length != 16 || !ulong.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ulong value))
                return false;
            romCode = new RomCode(value);
            return true;
        }

        public override string ToString() => value.ToString("X16");
        public override bool Equals(object obj) => obj is RomCode other && other.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(RomCode a, RomCode b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(RomCode a, RomCode b) => !(a == b);
    }

    /// <summary>One of the gateway's 40 channels: configuration (label, ROM code) and what the gateway read.</summary>
    public class Channel : IXmlSerializable
    {
        internal InterpretedOneWireModbusGateway owner;
        private string label = "";
        private RomCode romCode = RomCode.Min;

        public Channel() : this(0) { }

        internal Channel(int channelNumber)
        {
            ChannelNumber = channelNumber;
            ValuesI = new Values(0);
        }

        public int ChannelNumber { get; private set; }

        public string Label
        {
            get => label;
            set
            {
                label = value ?? "";
                owner?.ConfigChanged();
            }
        }

        public RomCode RomCode
        {
            get => romCode;
            set
            {
                value = value ?? RomCode.Min;
                if (value.Family != romCode.Family)
                    ValuesI = new Values(value.Family);
                romCode = value;
                owner?.ConfigChanged();
            }
        }

        public bool IsEmpty => romCode == RomCode.Min;
        public ErrorCode Status { get; internal set; }
        public int ErrorCounter { get; internal set; }

        /// <summary>V1-V5; the same object until the ROM code's family changes.</summary>
        public IValues ValuesI { get; private set; }

        public bool ConfigEquals(Channel other) => other.Label == Label && other.RomCode == RomCode;

        public Channel Clone()
        {
            var clone = new Channel(ChannelNumber);
            clone.CopyConfigFrom(this);
            return clone;
        }

        internal void CopyConfigFrom(Channel source)
        {
            Label = source.Label;
            RomCode = source.RomCode;
        }

        internal XElement ToXml() => new XElement("Channel",
            new XAttribute("Number", ChannelNumber), new XAttribute("Label", Label), new XAttribute("RomCode", RomCode));

        internal void LoadXml(XElement element)
        {
            ChannelNumber = (int)element.Attribute("Number");
            Label = (string)element.Attribute("Label");
            if (!RomCode.TryParse((string)element.Attribute("RomCode"), out RomCode read))
                throw new FormatException(string.Format("Channel {0} has no valid ROM code.", ChannelNumber));
            RomCode = read;
        }

        XmlSchema IXmlSerializable.GetSchema() => null;
        void IXmlSerializable.ReadXml(XmlReader reader) => LoadXml((XElement)XNode.ReadFrom(reader));
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            foreach (var attribute in ToXml().Attributes())
                writer.WriteAttributeString(attribute.Name.LocalName, attribute.Value);
        }
    }

    /// <summary>A row of the ROM codes that Find all / Find all new found; rows 0-19 are Line 1's, 20-39 Line 2's.</summary>
    public class FoundRomCode
    {
        internal FoundRomCode(int row)
        {
            Row = row;
            Index = row % 20;
        }

        public int Row { get; }
        public int Index { get; }
        public RomCode RomCode { get; internal set; } = RomCode.Min;
        public bool IsEmpty => RomCode == RomCode.Min;

        public Channel ToChannel() => new Channel(Row) { RomCode = RomCode };
    }

    /// <summary>A line's new-device search: the command to carry out, its result and the ROM code that Find new found.</summary>
    public class NewDevice
    {
        private RomCode romCode = RomCode.Min;

        public Command Command { get; set; } = Command.None;
        public ErrorCode CommandResult { get; internal set; }

        public RomCode RomCode
        {
            get => romCode;
            set => romCode = value ?? RomCode.Min;
        }

        public override string ToString() => string.Format("Command: {0}, result: {1}, ROM code: {2}", Command, CommandResult, RomCode);
    }

    public class Command
    {
        internal static readonly Command None = new Command("None");
        private static readonly Command findNew = new Command("Find new");
        private static readonly Command findAllNew = new Command("Find all new");
        private static readonly Command findAll = new Command("Find all");
        private readonly string name;

        private Command(string name)
        {
            this.name = name;
        }

        public static Command GetFindNewCommand() => findNew;
        public static Command GetFindAllNewCommand() => findAllNew;
        public static Command GetFindAllCommand() => findAll;

        public override string ToString() => name;
    }

    public interface IValue
    {
        string Name { get; }
        ValueInstructions ValueInstructions { get; }
        ushort Raw { get; }
        object Interpreted { get; }
    }

    public interface IValues : IReadOnlyList<IValue> { }

    internal class Value : IValue
    {
        internal Value(ValueInstructions instructions)
        {
            ValueInstructions = instructions;
        }

        public string Name => ValueInstructions.Name;
        public ValueInstructions ValueInstructions { get; }
        public ushort Raw { get; internal set; }
        public object Interpreted => ValueInstructions.Interpret(Raw);
    }

    internal class Values : List<IValue>, IValues
    {
        internal Values(byte family)
            : base(InterpreterInstructionsDatabase.GetInstructions(family).Values.Select(i => new Value(i))) { }
    }

    public class ValueInstructions
    {
        private readonly Func<ushort, object> interpret;

        public ValueInstructions(string name, string description, Func<ushort, object> interpret = null)
        {
            Name = name;
            Description = description;
            this.interpret = interpret;
        }

        public string Name { get; }
        public string Description { get; }

        /// <summary>The value that the raw reading stands for; null for a value that the device does not use.</summary>
        public object Interpret(ushort raw) => interpret?.Invoke(raw);
    }

    public interface IInterpreterInstructions
    {
        string Name { get; }
        string Description { get; }
        IReadOnlyList<ValueInstructions> Values { get; }
    }

    public static class InterpreterInstructionsDatabase
    {
        private class Instructions : IInterpreterInstructions
        {
            public Instructions(string name, string description, params ValueInstructions[] used)
            {
                Name = name;
                Description = description;
                Values = used.Concat(Enumerable.Range(used.Length + 1, 5 - used.Length)
                    .Select(i => new ValueInstructions("V" + i, "Not used."))).ToList();
            }

            public string Name { get; }
            public string Description { get; }
            public IReadOnlyList<ValueInstructions> Values { get; }
        }

        private static readonly IInterpreterInstructions empty = new Instructions("", "Empty channel.");
        private static readonly IInterpreterInstructions unknown = new Instructions("Unknown", "Unknown device.");
        private static readonly IInterpreterInstructions ds18b20 = new Instructions("DS18B20", "Temperature sensor DS18B20.",
            new ValueInstructions("Temperature", "Temperature in °C.", raw => (short)raw / 16.0));

        public static IInterpreterInstructions GetInstructions(byte family)
        {
            switch (family)
            {
                case 0x00: return empty;
                case 0x28: return ds18b20;
                default: return unknown;
            }
        }
    }
}
