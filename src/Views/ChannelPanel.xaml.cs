/*
 * Hosts up to three swappable views (new device, channel configurer, interpreter) in expanders,
 * each shown only while its view is set. The panel follows a selection listener to keep Channel
 * current and raises PropertyChanged so its own bindings update. It shows the configurer's editing
 * state from the configurer's editing events. When a NewDeviceViewer's view model reports a found
 * device, or the use button is clicked, UseNew passes the gateway's new device for that view
 * model's line to the configurer, if the configurer is a ChannelEditor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.ComponentModel;

namespace OneWireTool.Views
{
    public partial class ChannelPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Pack URI prefix for images compiled into the OneWireTool assembly; SetNewDeviceHeader
        /// appends a file name to it.
        /// </summary>
        private const string imagePath = "pack://application:,,,/OneWireTool;component/Images/";

        private readonly BitmapImage imageLine1 = null;
        private readonly BitmapImage imageLine2 = null;
        /// <summary>
        /// Stored as the interpreted one-wire Modbus gateway so UseNew can read NewDeviceLine1 and
        /// NewDeviceLine2 from it.
        /// </summary>
        private Firvena.Gateway.IInterpretedOneWireModbusGateway _gateway = null;
        public Firvena.Gateway.IGateway Gateway
        {
            get => _gateway;
            // The explicit cast throws InvalidCastException for any non-null gateway that does not
            // implement IInterpretedOneWireModbusGateway; null passes through.
            set => _gateway = (Firvena.Gateway.IInterpretedOneWireModbusGateway)value;
        }

        private EnOceanTools.Views.IChannelEditor _configurer = null;
        public EnOceanTools.Views.IChannelEditor Configurer
        {
            get => _configurer;
            private set
            {
                // Unhooks the previous editor before storing the new one, so a replaced editor no
                // longer drives the mode label; a non-null editor's current IsEditing state is
                // shown at once, and null blanks the label.
                if (_configurer != null)
                {
                    _configurer.ChannelEditing -= ConfigurerChannelEditing;
                    _configurer.ChannelEditingDone -= ConfigurerChannelEditingDone;
                }
                _configurer = value;
                if (value != null)
                {
                    _configurer.ChannelEditing += ConfigurerChannelEditing;
                    _configurer.ChannelEditingDone += ConfigurerChannelEditingDone;
                    SetEditorModeIndication(value.IsEditing);
                }
                else
                    SetEditorModeIndication(null);
            }
        }

        private EnOceanTools.Views.ISelectedChannelListener _selectedChannelListener = null;
        public EnOceanTools.Views.ISelectedChannelListener SelectedChannelListener
        {
            get => _selectedChannelListener;
            set
            {
                // The old listener is unhooked first; setting null leaves Channel at its last
                // value.
                if (_selectedChannelListener != null)
                    _selectedChannelListener.SelectionChanged -= ChannelListener_SelectionChange;
                _selectedChannelListener = value;
                if (value != null)
                {
                    value.SelectionChanged += ChannelListener_SelectionChange;
                    // Takes the listener's current first selection immediately and notifies
                    // bindings, rather than waiting for the next SelectionChanged.
                    Channel = value.FirstSelectedChannel;
                    GenerateEvent("Channel");
                }
            }
        }
        private void ChannelListener_SelectionChange(object s, EventArgs e)
        {
            int selChannel = _selectedChannelListener.FirstSelectedChannel;
            // Ignores events raised by this panel itself, no selection (-1 or below) and a repeat
            // of the current channel, so 'Channel' is only raised on a real change: with Channel
            // 3, a selection of 3 returns, a selection of 5 sets Channel to 5 and notifies.
            if (s == this || selChannel <= -1 || selChannel == Channel)
                return;
            Channel = selChannel;
            GenerateEvent("Channel");
        }

        private System.Windows.Controls.ContentControl _newDeviceView = null;
        public System.Windows.Controls.ContentControl NewDeviceView
        {
            get => _newDeviceView;
            set
            {
                _newDeviceView = value;
                ContentControl_NewDevice.Content = value;
                // A NewDeviceViewer hands over its view model so that its NewDeviceFound event
                // triggers UseNew; any other view, or null, drops the subscription to the previous
                // view model.
                if (value is NewDeviceViewer newDevView)
                    SetNewDeviceVM(newDevView.NewDeviceVM);
                else if (newDeviceVM != null)
                {
                    newDeviceVM.NewDeviceFound -= NewDeviceFound;
                    newDeviceVM = null;
                }
                // The new-device expander and the use button follow whether a view is present.
                if (value != null)
                {
                    expand_NewDevice.Visibility = Visibility.Visible;
                    Btn_UseNewDevice.Visibility = Visibility.Visible;
                }
                else
                {
                    expand_NewDevice.Visibility = Visibility.Collapsed;
                    Btn_UseNewDevice.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Its Line selects which gateway device UseNew applies; while null, UseNew does nothing.
        /// </summary>
        private OneWireTool.ViewModels.NewDeviceVM newDeviceVM = null;

        private void NewDeviceFound(object sender, EventArgs e) => UseNew();

        private void SetNewDeviceVM(OneWireTool.ViewModels.NewDeviceVM newDeviceVM)
        {
            newDeviceVM.NewDeviceFound += NewDeviceFound;
            if (this.newDeviceVM != null)
                this.newDeviceVM.NewDeviceFound -= NewDeviceFound;
            this.newDeviceVM = newDeviceVM;
            SetNewDeviceHeader(newDeviceVM);
        }

        private void SetNewDeviceHeader(OneWireTool.ViewModels.NewDeviceVM newDeviceVM)
        {
            string uri = null;
            string str = "";
            // Line1 and Line2 get their icon and label; any other value leaves no image and an
            // empty label.
            switch (newDeviceVM.Line)
            {
                case Firvena.Gateway.OneWire.Modbus.Interpreted.Line.Line1:
                    uri = imagePath + "line1.png";
                    str = "Line 1";
                    break;
                case Firvena.Gateway.OneWire.Modbus.Interpreted.Line.Line2:
                    uri = imagePath + "line2.png";
                    str = "Line 2";
                    break;
            }
            var img = uri == null ? null : new BitmapImage(new Uri(uri));
            // Freezing makes the bitmap unmodifiable, which also lets it be shared across threads.
            img?.Freeze();
            img_NewDeviceHeader.Source = img;
            txtBl_NewDeviceHeader2.Text = str;
        }

        private System.Windows.Controls.ContentControl _configurerView = null;
        public System.Windows.Controls.ContentControl ConfigurerView
        {
            get => _configurerView;
            set
            {
                _configurerView = value;
                ContentControl_Configurer.Content = value;
                if (value != null)
                {
                    // A view that does not implement IChannelEditor makes Configurer null, which
                    // blanks the mode label.
                    Configurer = value as EnOceanTools.Views.IChannelEditor;
                    expand_Configurer.Visibility = Visibility.Visible;
                    // The use button appears only when a new-device view is also present.
                    Btn_UseNewDevice.Visibility = NewDeviceView != null ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    Configurer = null;
                    expand_Configurer.Visibility = Visibility.Collapsed;
                    Btn_UseNewDevice.Visibility = Visibility.Collapsed;
                }
            }
        }

        private System.Windows.Controls.ContentControl _interpreterView = null;
        public System.Windows.Controls.ContentControl InterpreterView
        {
            get => _interpreterView;
            set
            {
                ContentControl_Interpreter.Content = value;
                _interpreterView = value;
                if (value != null)
                    expand_Interpreter.Visibility = Visibility.Visible;
                else
                    expand_Interpreter.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Null until a listener supplies a selection; it changes only through the listener paths
        /// above, each followed by a 'Channel' notification.
        /// </summary>
        public int? Channel { get; private set; } = null;

        public event PropertyChangedEventHandler PropertyChanged;
        private void GenerateEvent(string propName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        
        
        public ChannelPanel()
        {
            InitializeComponent();
            // The panel binds to its own properties, such as Channel.
            DataContext = this;
        }

        private void ConfigurerChannelEditing(object sender, EventArgs e) => SetEditorModeIndication(true);
        private void ConfigurerChannelEditingDone(object sender, EventArgs e) => SetEditorModeIndication(false);

        private void SetEditorModeIndication(bool? isEditing)
        {
            // true shows red '(Editor mode)', false shows gray '(Display mode)', and null shows no
            // text.
            txtBl_ConfiguratorModeInfo.Text = isEditing == true ? "(Editor mode)" : (isEditing == false ? "(Display mode)" : "");
            txtBl_ConfiguratorModeInfo.Foreground = isEditing == true ? Brushes.Red : Brushes.Gray;
        }

        private void UseNew()
        {
            if (newDeviceVM == null)
                return;
            // The device for the view model's line goes to the configurer only when ConfigurerView
            // is a ChannelEditor; any other configurer view leaves it unused.
            switch (newDeviceVM.Line)
            {
                case Firvena.Gateway.OneWire.Modbus.Interpreted.Line.Line1:
                    (ConfigurerView as OneWireTool.Views.ChannelEditor)?.UseNewDev(_gateway.NewDeviceLine1);
                    break;
                case Firvena.Gateway.OneWire.Modbus.Interpreted.Line.Line2:
                    (ConfigurerView as OneWireTool.Views.ChannelEditor)?.UseNewDev(_gateway.NewDeviceLine2);
                    break;
            }
        }
        /// <summary>
        /// Manual counterpart to the automatic NewDeviceFound path; both end in UseNew.
        /// </summary>
        private void Btn_UseNewDevice_Click(object sender, System.Windows.RoutedEventArgs e) => UseNew();
    }
}
