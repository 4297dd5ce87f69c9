/*
 * WPF control that lists a gateway's settings as text lines and binds to itself. Setting Document
 * hooks the gateway's DataRefreshed event, passes the document to the editor control, and builds a
 * GatewaySettingsView. That view's RefreshValues reads version, port, line power and new-device
 * settings into string properties and returns them as a sectioned list. Every later refresh, which
 * may arrive on another thread, rebuilds SettingsStrings on the UI thread and raises its change
 * event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using EnOceanTools.Data;
using Firvena.Gateway;
using Firvena.Gateway.EnOcean.Modbus.DataInterpretation;

namespace OneWireTool.Views
{
    /// <summary>
    /// Interaction logic for GatewaySettingsOverview.xaml
    /// </summary>
    public partial class GatewaySettingsOverview : UserControl, INotifyPropertyChanged
    {
        private IDocument<IInterpretedOneWireModbusGateway> _document;

        public GatewaySettingsOverview()
        {
            this.InitializeComponent();
            // Bindings resolve against this control itself, so PropertyChanged raised here reaches
            // them.
            this.DataContext = this;
        }

        #region properties
        public GatewaySettingsView GatewaySettings { get; set; }
        /// <summary>
        /// Replaced with a new collection on each refresh rather than edited in place, so only the
        /// PropertyChanged event tells bindings of the new content.
        /// </summary>
        public ObservableCollection<string> SettingsStrings { get; set; }


        public IDocument<IInterpretedOneWireModbusGateway> Document
        {
            get => _document;
            set
            {
                _document = value;
                // value must not be null, since its Content is read straight away.
                IInterpretedOneWireModbusGateway gateway = value.Content;

                // Subscribed before the settings are first read, so every later refresh of this
                // gateway reaches ValuesRefreshed.
                gateway.DataRefreshed += ValuesRefreshed;
                UserControl_GatewaySettingsEditor.Document = value;

                // The constructor already fills the properties; the RefreshValues call below reads
                // the gateway again to get the list.
                GatewaySettings = new GatewaySettingsView(gateway);
                SettingsStrings = new ObservableCollection<string>(GatewaySettings.RefreshValues());
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SettingsStrings"));
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Raised only for SettingsStrings; changes to GatewaySettings and Document send no
        /// notification.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// May be called from another thread. If there is something that changes the GUI in events,
        /// the GUI should be changed with Dispatcher.
        /// </summary>
        private void ValuesRefreshed(object sender, EventArgs e)
        {
            // GUI change with Dispatcher
            Action freshValues = new Action(() =>
            {
                // Reacts to every refresh type, config or volatile alike, since the handler
                // ignores the event arguments.
                SettingsStrings = new ObservableCollection<string>(GatewaySettings.RefreshValues());
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SettingsStrings"));
            });
            // Dispatcher.Invoke is synchronous, so the thread that raised the refresh waits until
            // the UI thread has rebuilt the list.
            if (!Dispatcher.CheckAccess()) Dispatcher.Invoke(freshValues);
            else freshValues();
        }

        /// <summary>
        /// Snapshot of gateway settings as text; each property holds the value last read by
        /// RefreshValues.
        /// </summary>
        public class GatewaySettingsView
        {
            public string SWVersion { get; private set; }
            public string HWVersion { get; private set; }
            public string RS485 { get; private set; }
            public string RS232 { get; private set; }
            public string USB { get; private set; }
            public string LinesPower { get; private set; }
            public string NewDeviceLine1 { get; private set; }
            public string NewDeviceLine2 { get; private set; }


            private readonly IInterpretedOneWireModbusGateway _gateway;


            public GatewaySettingsView(IInterpretedOneWireModbusGateway gateway)
            {
                _gateway = gateway;
                // Fills the properties at once; the returned list is discarded here.
                RefreshValues();

            }

            /// <summary>
            /// Reads all settings first and then builds the list from the fresh properties, so the
            /// properties and the returned lines always match.
            /// </summary>
            public IEnumerable<string> RefreshValues()
            {
                // Versions go through ConvUtils.VersionToStr; all other settings use their own
                // ToString.
                this.SWVersion = ConvUtils.VersionToStr(_gateway.SWVersion);
                this.HWVersion = ConvUtils.VersionToStr(_gateway.HWVersion);

                this.RS485 = _gateway.RS485.ToString();
                this.RS232 = _gateway.RS232.ToString();
                this.USB = _gateway.USB.ToString();

                this.LinesPower = _gateway.LinesPower.ToString();

                this.NewDeviceLine1 = _gateway.NewDeviceLine1.ToString();
                this.NewDeviceLine2 = _gateway.NewDeviceLine2.ToString();

                // Seven sections, each a header between two separator lines followed by its
                // values: versions, the three ports, new-device settings for each line, and
                // LinesPower last under SINGLE SETTINGS even though it is read earlier.
                return new List<string>
                {
                    "-----------------------------------------------------------------------------------------------------------------------------------------------",
                    "VERSION INFO",
                    "-----------------------------------------------------------------------------------------------------------------------------------------------",
                    "SW version: " + SWVersion,
                    "HW version: " + HWVersion,

                    "-----------------------------------------------------------------------------------------------------------------------------------------------",
                    "PORT RS485",
                    "-----------------------------------------------------------------------------------------------------------------------------------------------",
                    RS485,

                    "-----------------------------------------------------------------------------------------------------------------------------------------------",
                    "PORT RS232",
                    "-----------------------------------------------------------------------------------------------------------------------------------------------",
                    RS232,

                    "-----------------------------------------------------------------------------------------------------------------------------------------------",
                    "PORT USB",
                    "-----------------------------------------------------------------------------------------------------------------------------------------------",
                    USB,

                    "-----------------------------------------------------------------------------------------------------------------------------------------------",
                    "NEW DEVICE - LINE1",
                    "-----------------------------------------------------------------------------------------------------------------------------------------------",
                    NewDeviceLine1,


                    "-----------------------------------------------------------------------------------------------------------------------------------------------",
                    "NEW DEVICE - LINE2",
                    "-----------------------------------------------------------------------------------------------------------------------------------------------",
                    NewDeviceLine2,

                    "-----------------------------------------------------------------------------------------------------------------------------------------------",
                    "SINGLE SETTINGS",
                    "-----------------------------------------------------------------------------------------------------------------------------------------------",

                    "LinesPower = " + LinesPower,
                };
            }
        }

    }
}
