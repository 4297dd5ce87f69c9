/*
 * Settings view model whose config refresh replaces SettingsStrings with a one-line list holding a
 * fixed greeting and raises its change event; volatile refreshes do nothing.
 */
using System.Collections.Generic;
using EnOceanTools.Data;
using Firvena.Gateway;

namespace OneWireTool.ViewModels
{
    public class GatewaySettingsVM : GatewayDataVM<IInterpretedOneWireModbusGateway>
    {
        public IEnumerable<string> SettingsStrings;

        public GatewaySettingsVM(IDocument<IInterpretedOneWireModbusGateway> document) : base(document)
        {
            this.DisplayBoth();
        }

        protected override void DisplayConfig() {
            

            List<string> ls = new List<string>();
            ls.Add("Hello world!");
            // A new list is assigned on each refresh rather than editing the old one.
            this.SettingsStrings = (ls);
            GenerateEvent(nameof(SettingsStrings));

        }

        protected override void DisplayVolatile() { }


    }
}
