/*
 * Presents one gateway channel, found by channel number in the gateway's channel list, for
 * binding. Label and ROM code edits first save a memento through the document, then change the
 * channel data. Five value view models wrap the channel's value set and are rebuilt only when that
 * set is replaced; the rebuild also refreshes the device family, name and description looked up
 * from the ROM code's family byte. Config refreshes update label, ROM code, values and IsEmpty;
 * volatile refreshes update status and error counter.
 */
using System.ComponentModel;
using EnOceanTools.Data;
using Firvena.Gateway;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using System.Linq.Expressions;

namespace OneWireTool.ViewModels
{
    public class ChannelVM : GatewayDataVM<IInterpretedOneWireModbusGateway>, INotifyPropertyChanged
    {
        public ChannelVM(IDocument<IInterpretedOneWireModbusGateway> document, int channelNumber) : base(document)
        {
            this.Channel = channelNumber;

            // The match is taken once; the view model keeps this Channel object for its lifetime.
            this.data = gateway.Channels.Find((ch) => ch.ChannelNumber == channelNumber);

            this.CreateValueVMs();

            this.DisplayBoth();
        }

        public int Channel { get; }

        public string Label
        {
            get => data.Label;
            set
            {
                try
                {
                    // Saved before the assignment, while the property still holds the previous
                    // label; the path indexes Channels by this channel number.
                    this.document.SavePropertyMemento(d => d.Channels[this.Channel].Label);
                    data.Label = value;
                }
                finally
                {
                    // Raised in finally so bindings are notified even when saving the memento or
                    // setting the label throws.
                    this.GenerateEvent("Label");
                }
            }
        }

        public string RomCode
        {
            get => data.RomCode.ToString();
            set
            {
                // Text that doesn't parse is ignored: no memento is saved, nothing changes and no
                // event is raised.
                if (Firvena.Gateway.OneWire.Modbus.Interpreted.RomCode.TryParse(value, out RomCode romCode))
                {
                    this.document.SavePropertyMemento(d => d.Channels[this.Channel].RomCode);
                    this.data.RomCode = romCode;

                    GenerateEvent("RomCode");
                }
            }
        }

        public ValueVM V1 { get; private set; }

        public ValueVM V2 { get; private set; }

        public ValueVM V3 { get; private set; }

        public ValueVM V4 { get; private set; }

        public ValueVM V5 { get; private set; }

        public ErrorCode Status => this.data.Status;

        public string StatusString { get; private set; }

        public int ErrorCounter { get; private set; }

        public bool IsEmpty { get; private set; }

        public byte Family { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }

        private void CreateValueVMs()
        {
            // if they already exist, values must not be changed!! the memento stores the reference
            // and the memento will not work properly.
            if (values == data.ValuesI)
            {
                return;
            }

            // Takes the first five entries in order, index 0 into V1 through index 4 into V5.
            values = data.ValuesI;

            int i = 0;

            this.V1 = new ValueVM(this.document, values[i++]);
            this.V2 = new ValueVM(this.document, values[i++]);
            this.V3 = new ValueVM(this.document, values[i++]);
            this.V4 = new ValueVM(this.document, values[i++]);
            this.V5 = new ValueVM(this.document, values[i++]);

            this.GenerateEvent("V1");
            this.GenerateEvent("V2");
            this.GenerateEvent("V3");
            this.GenerateEvent("V4");
            this.GenerateEvent("V5");

            // Family, Name and Description are refreshed only here. A ROM code change through the
            // setter therefore doesn't update them until the value set itself is replaced.
            this.GetDeviceTypeDescription();
        }

        private void GetDeviceTypeDescription()
        {
            byte family = this.data.RomCode.Family;
            IInterpreterInstructions instr = InterpreterInstructionsDatabase.GetInstructions(family);
            this.Family = family;
            this.Name = instr.Name;
            this.Description = instr.Description;
            this.GenerateEvent("Family");
            this.GenerateEvent("Name");
            this.GenerateEvent("Description");
        }

        protected override void DisplayConfig()
        {
            this.GenerateEvent("Label");
            this.GenerateEvent("RomCode");

            this.CreateValueVMs();

            this.IsEmpty = data.IsEmpty;
            this.GenerateEvent("IsEmpty");
        }

        protected override void DisplayVolatile()
        {
            this.GenerateEvent("Status");
            // Example: a status whose numeric value is 3 gives "3 (" followed by the enum's name
            // and ")".
            StatusString = string.Format("{0} ({1})", (int)data.Status, data.Status);
            this.GenerateEvent("StatusString");

            this.ErrorCounter = data.ErrorCounter;
            this.GenerateEvent("ErrorCounter");
        }

        private IValues values;
        private readonly Channel data;


    }

}
