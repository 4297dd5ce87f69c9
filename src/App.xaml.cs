/*
 * Builds the app-wide settings, one gateway link made from them, and the main window's document.
 * Every document made through CreateDocument gets that same link before it is wrapped in a
 * container. The settings are saved when the app exits.
 */
using EnOceanTools.Communication;
using EnOceanTools.Data;
using Firvena.Gateway;
using OneWireTool.Data;
using OneWireTool.Properties;
using System.Windows;

namespace OneWireTool
{
    public partial class App : Application
    {
        public App()
        {
            Communicator = new ModbusRTUCommunicator(SettingsProvider);
            // CreateDocument reads the link through CurrentApp, so Communicator must be assigned
            // before the default document is built.
            DefaultDocument = CreateDocument(CreateData());
        }

        public static App CurrentApp => (App)Current;

        public Settings SettingsProvider { get; } = new Settings();

        /// <summary>The link to the gateway; every document's gateway gets it.</summary>
        public ModbusRTUCommunicator Communicator { get; }

        /// <summary>The main window's document.</summary>
        public IDocumentContainer DefaultDocument { get; }

        /// <summary>A new empty configuration.</summary>
        public static IGateway CreateData() => new GatewayFactory().CreateInterpretedOneWireModbus(null);

        public static IDocumentContainer CreateDocument(IGateway data) => CreateDocument(null, data);

        public static IDocumentContainer CreateDocument(string fileName, IGateway data)
        {
            data.Communicator = CurrentApp.Communicator;
            // The data must implement IInterpretedOneWireModbusGateway, or this cast throws; any
            // link the data had before is replaced by the shared one.
            return new GatewayDocumentContainer(new GatewayDocument(fileName, (IInterpretedOneWireModbusGateway)data));
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SettingsProvider.Save();
            base.OnExit(e);
        }
    }
}
