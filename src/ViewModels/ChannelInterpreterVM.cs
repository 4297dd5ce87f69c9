/*
 * Tracks which channel an interpreter view shows. When given a selection listener, it takes the
 * first selected channel at once and again on each later selection change. It exposes that
 * channel's view model as ChannelVM and raises a change event for it. Gateway refreshes are
 * ignored here.
 */
using System.ComponentModel;
using EnOceanTools.Data;
using EnOceanTools.Views;
using Firvena.Gateway;

namespace OneWireTool.ViewModels
{
    public class ChannelInterpreterVM : GatewayDataVM<IInterpretedOneWireModbusGateway>, INotifyPropertyChanged
    {
        public ChannelInterpreterVM(IDocument<IInterpretedOneWireModbusGateway> document, LineVM lineVM) : base(document)
        {
            this.lineVM = lineVM;
        }

        public ChannelVM ChannelVM { get; set; }

        public ISelectedChannelListener SelectedChannelListener
        {
            get => this._selectedChannelListener;
            set
            {
                _selectedChannelListener = value;

                int firstSelectedChannel = value.FirstSelectedChannel;
                // -1 means nothing is selected, so the current ChannelVM is kept.
                if (firstSelectedChannel > -1)
                {
                    SetSourceChannel(firstSelectedChannel);
                }

                _selectedChannelListener.SelectionChanged += (s, e) =>
                {
                    int firstSelected = _selectedChannelListener.FirstSelectedChannel;
                    int sourceChannel = (ChannelVM != null) ? ChannelVM.Channel : -1;

                    // Skips events raised by this object itself, empty selections, and selections
                    // of the channel already shown, so no redundant ChannelVM event fires.
                    if (s != this && (firstSelected > -1) && (firstSelected != sourceChannel))
                    {
                        SetSourceChannel(firstSelected);
                    }
                };
            }
        }

        private void SetSourceChannel(int chNum)
        {
            // The channel number is used directly as the list index, with no offset.
            ChannelVM = lineVM.ChannelVMs[chNum];

            this.GenerateEvent("ChannelVM");
        }

        protected override void DisplayConfig()
        {

        }

        protected override void DisplayVolatile()
        {
        }

        private readonly LineVM lineVM;
        private ISelectedChannelListener _selectedChannelListener;
    }
}
