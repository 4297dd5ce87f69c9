/*
 * Edits the gateway's RS485 and RS232 port settings and its line power as a working copy held in
 * the controls. Loading fills the controls with clones of the gateway's values and marks them
 * unchanged; user edits enable Save and Cancel. Save records undo mementos of the old values and
 * then writes the control values to the gateway, while Cancel reloads from the gateway. Incoming
 * data refreshes reload the controls only while no edit is pending. Document must be set before
 * any load or save, as both read its content.
 */
using System.Windows.Controls;
using System.Windows;
using Firvena.Gateway;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using Firvena.Gateway.EnOcean.Modbus.DataInterpretation;
using EnOceanTools.Data;
using OneWireTool.ViewModels;

namespace OneWireTool.Views
{
    /// <summary>
    /// Interaction logic for GatewaySettingsEditor.xaml
    /// </summary>
    public partial class GatewaySettingsEditor : UserControl 
    {
        public IDocument<IInterpretedOneWireModbusGateway> Document
        {
            get => _document;
            // Needs a non-null document, since value.Content is read at once; it then subscribes
            // to the gateway's refreshes and fills the controls.
            set
            {
                _document = value;
                _gateway = value.Content;
                _gateway.DataRefreshed += ValuesRefreshed;
                LoadSettings();
            }
        }
        private IDocument<IInterpretedOneWireModbusGateway> _document = null;
        private IInterpretedOneWireModbusGateway _gateway = null;

        public GatewaySettingsEditor()
        {
            InitializeComponent();

            PortSettings_Rs485.Changed += (s, e) => ChangedEvent(s, e);
            PortSettings_Rs232.Changed += (s, e) => ChangedEvent(s, e);

            ComboBox_LinesPower.ItemsSource = ConvUtils.GetEnumElementsFromZeroUp<LinesPower>();
            DataContext = this;
        }

        /// <summary>
        /// True while the controls hold unsaved edits; it blocks reloading on incoming data.
        /// </summary>
        private bool _changed = false;

        private void ValuesRefreshed(object sender, DataRefreshedEventArgs e)
        {
            void action()
            {
                // Only incoming data reloads, and only without pending edits, so a device read
                // never overwrites what the user typed.
                if (e.EventType == DataRefreshedType.Incoming && !_changed)
                    LoadSettings();
            }

            if (!this.Dispatcher.CheckAccess())
                this.Dispatcher.Invoke(action);
            else
                action();
        }

        private void LoadSettings()
        {
            InitDisplay();
            // Clones let the controls be edited without touching the gateway until SaveSettings.
            PortSettings_Rs485.PortData = _gateway.RS485.Clone();
            PortSettings_Rs232.PortData = _gateway.RS232.Clone();
            ComboBox_LinesPower.SelectedItem = _gateway.LinesPower;
            // A fresh load counts as unchanged, which disables Save and Cancel.
            SetChanged(false);
        }

        private void SaveSettings()
        {
            // Mementos are captured before the new values are assigned, so they hold the old ones;
            // the compound block makes one undo step restore all three settings.
            Document.UndoRedoHistory.BeginCompoundDo();
            MementoHelpers.SaveValueMemento<IInterpretedOneWireModbusGateway, Port>(Document, d => d.RS485.Clone(), (d, p) => d.RS485 = p);
            MementoHelpers.SaveValueMemento<IInterpretedOneWireModbusGateway, Port>(Document, d => d.RS232.Clone(), (d, p) => d.RS232 = p);
            MementoHelpers.SavePropertyMemento<IInterpretedOneWireModbusGateway, LinesPower>(Document, d => d.LinesPower);
            Document.UndoRedoHistory.EndCompoundDo();

            _gateway.RS485 = PortSettings_Rs485.PortData;
            _gateway.RS232 = PortSettings_Rs232.PortData;
            // The cast needs a selected item; unboxing a null selection throws.
            _gateway.LinesPower = (LinesPower)ComboBox_LinesPower.SelectedItem;
        }

        private void SetChanged(bool changed)
        {
            // A change reported before the control is loaded is ignored, so filling the controls
            // during setup does not enable Save and Cancel; clearing the flag always applies.
            if (changed && !this.IsLoaded)
                return;
            _changed = changed;
            Button_Save.IsEnabled = changed;
            Button_Cancel.IsEnabled = changed;
        }

        private void RestoreDefaultSettings()
        {
            PortSettings_Rs485.PortData = Port.DefaultInstance(PortType.Rs485);
            PortSettings_Rs232.PortData = Port.DefaultInstance(PortType.Rs232);
            // Defaults only reach the controls; the gateway keeps its values until Save.
            ComboBox_LinesPower.SelectedItem = LinesPower.Power_5V;
        }

        private void InitDisplay() => ComboBox_LinesPower.SelectedItem = null;

        private void ChangedEvent(object sender, System.EventArgs e) => SetChanged(true);


        private void Button_RestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            RestoreDefaultSettings();
            SetChanged(true);
        }

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            SaveSettings();
            SetChanged(false);
        }

        /// <summary>
        /// Discards edits by reloading from the gateway, which also clears the changed flag.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e) => LoadSettings();

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
