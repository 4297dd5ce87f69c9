/*
 * A document container specialised to the interpreted 1-Wire Modbus gateway; it only forwards the
 * document to its generic base.
 */
using Firvena.Gateway;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using EnOceanTools.Data;
using EnOceanTools.Data.Generic;

namespace OneWireTool.Data
{
    public class GatewayDocumentContainer : DocumentContainer<IInterpretedOneWireModbusGateway>
    {
        public GatewayDocumentContainer(IDocument<IInterpretedOneWireModbusGateway> document)
            : base(document) { }
    }
}
