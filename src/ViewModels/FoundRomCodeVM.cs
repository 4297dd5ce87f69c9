/*
 * Presents one found ROM code entry, located by row in the gateway's list at construction. Its
 * values are read live from that entry, so volatile refreshes only raise change events and copy
 * IsEmpty, while config refreshes do nothing.
 */
using System.ComponentModel;
using System;
using EnOceanTools.Data;
using Firvena.Gateway;
using Firvena.Gateway.OneWire.Modbus.Interpreted;

namespace OneWireTool.ViewModels
{
    public class FoundRomCodeVM : GatewayDataVM<IInterpretedOneWireModbusGateway>, INotifyPropertyChanged
    {
        public FoundRomCodeVM(IDocument<IInterpretedOneWireModbusGateway> document, int row) : base(document)
        {
            // Done once; later refreshes re-read this same object.
            data = gateway.FoundRomCodes.Find((ch) => ch.Row == row);

            this.DisplayBoth();
        }

        public int Row => data.Row;

        public int Index => data.Index;

        public string RomCode => data.RomCode.ToString();

        public bool IsEmpty { get; private set; }

        protected override void DisplayConfig()
        {
        }

        protected override void DisplayVolatile()
        {
            this.GenerateEvent("Index");
            this.GenerateEvent("RomCode");

            this.IsEmpty = data.IsEmpty;
            this.GenerateEvent("IsEmpty");
        }

        private readonly FoundRomCode data;
    }
}
