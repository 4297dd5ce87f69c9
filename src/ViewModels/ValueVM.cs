/*
 * View model for one interpreted value on a gateway channel. It exposes the value's name,
 * description, raw number and interpreted text for binding. Change notifications are split into a
 * configuration refresh (name, description) and a volatile refresh (raw, interpreted).
 */
using Firvena.Gateway;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using System;
using System.ComponentModel;

namespace OneWireTool.ViewModels
{
    public class ValueVM : GatewayDataVM<IInterpretedOneWireModbusGateway>, INotifyPropertyChanged
    {

        /// <summary>
        /// The wrapped value. Every property reads from it live, so the display refreshes only have
        /// to raise change notifications.
        /// </summary>
        public IValue data;

        public ValueVM(EnOceanTools.Data.IDocument<IInterpretedOneWireModbusGateway> document, IValue value)
            : base (document)
        {
            data = value;

            // Raises all notifications once, so bindings read the initial values.
            DisplayBoth();
        }

        public String Name
        {
            get { return data.Name; }
        }
        public String Description
        {
            get { return data.ValueInstructions.Description; }
        }
        public int Raw
        {
            // The raw value is converted to int for display.
            get { return Convert.ToInt32(data.Raw); }
        }
        public String Interpreted
        {
            // When there is no interpreted value, the text is null instead of an empty string.
            get { return data.Interpreted?.ToString(); }
        }

        protected override void DisplayConfig()
        {
            GenerateEvent("Name");
            GenerateEvent("Description");
        }
        protected override void DisplayVolatile()
        {
            GenerateEvent("Raw");
            GenerateEvent("Interpreted");
        }
    }
}
