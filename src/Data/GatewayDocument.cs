/*
 * A document whose content is an interpreted 1-Wire Modbus gateway. It records unsaved changes
 * whenever the gateway reports a full configuration refresh, and it can carry the file name it was
 * opened from.
 */
using Firvena.Gateway;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using EnOceanTools.Data;

namespace OneWireTool.Data
{
    public class GatewayDocument : Document<IInterpretedOneWireModbusGateway>
    {
        /// <summary>
        /// Without content, a new gateway is created through the factory, passing null.
        /// </summary>
        public GatewayDocument()
            : base(new GatewayFactory().CreateInterpretedOneWireModbus(null))
        {
            Initialize();
        }

        public GatewayDocument(IInterpretedOneWireModbusGateway content)
            : base(content)
        {
            Initialize();
        }

        public GatewayDocument(string fileName, IInterpretedOneWireModbusGateway content)
            : base(content)
        {
            FileName = fileName;
            Initialize();
        }

        public string FileName { get; }

        public override bool HasChanges { get; protected set; }

        /// <summary>
        /// Every constructor calls this once. Only refreshes of type AllConfiguration mark the
        /// document as changed, and nothing in this class clears the flag again.
        /// </summary>
        protected void Initialize()
        {
            Content.DataRefreshed += (s, e) =>
            {
                if (e.EventType == DataRefreshedType.AllConfiguration)
                {
                    HasChanges = true;
                }
            };
        }
    }
}
