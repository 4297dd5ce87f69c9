/*
 * Shows, in two text boxes, the first channel that the selection listener reports, using a view
 * model from a LineVM built over the document for both lines. With no selection the control is
 * emptied and disabled. The first keystroke that dirties a binding raises ChannelEditing;
 * committing, Escape or a new selection raises ChannelEditingDone once. Document has to be set
 * before SelectedChannelListener, because setting the listener shows a channel at once, which
 * reads the LineVM.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EnOceanTools.Data;
using EnOceanTools.Views;
using Firvena.Gateway;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using OneWireTool.ViewModels;

namespace OneWireTool.Views
{
    /// <summary>
    /// Edits the selected channel's label and ROM code through its ChannelVM (undoable; a bad ROM code is refused there).
    /// Typing starts editing; Enter or Apply commits it, Escape or another selection drops it.
    /// </summary>
    public partial class ChannelEditor : UserControl, IChannelEditor
    {
        private LineVM channels;
        private ISelectedChannelListener selectedChannelListener;

        public ChannelEditor()
        {
            InitializeComponent();
        }

        public event EventHandler ChannelEditing;
        public event EventHandler ChannelEditingDone;

        public bool IsEditing { get; private set; }

        public IDocument<IInterpretedOneWireModbusGateway> Document
        {
            set => channels = new LineVM(value, Line.Both);
        }

        public ISelectedChannelListener SelectedChannelListener
        {
            get => selectedChannelListener;
            set
            {
                selectedChannelListener = value;
                value.SelectionChanged += (s, e) => ShowChannel();
                ShowChannel();
            }
        }

        /// <summary>Writes the new device's ROM code into the selected channel (called from the poller's thread too).</summary>
        public void UseNewDev(NewDevice newDevice)
        {
            // Invoke blocks the calling thread until the UI thread has written the ROM code.
            Dispatcher.Invoke(() =>
            {
                if (DataContext is ChannelVM channel)
                    channel.RomCode = newDevice.RomCode.ToString();
            });
        }

        private void ShowChannel()
        {
            int chNum = selectedChannelListener.FirstSelectedChannel;
            // A selected channel of -1 means nothing is selected, which leaves the editor empty
            // and disabled.
            DataContext = chNum > -1 ? channels.GetChannelVM(chNum) : null;
            IsEnabled = DataContext != null;
            // A new selection drops any uncommitted text, because EndEditing reloads both boxes
            // from the new view model.
            EndEditing();
        }

        private void Commit()
        {
            foreach (var textBox in new[] { TextBox_Label, TextBox_RomCode })
            {
                var binding = textBox.GetBindingExpression(TextBox.TextProperty);
                // Only boxes whose text differs from the view model are written back, so an
                // untouched box does not set its property again.
                if (binding.IsDirty)
                    binding.UpdateSource();
            }
            EndEditing();
        }

        private void EndEditing()
        {
            // Reloading from the source discards uncommitted text. After a commit it also shows
            // what the view model actually kept, so a refused ROM code reappears as the stored
            // one.
            TextBox_Label.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
            TextBox_RomCode.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
            if (!IsEditing)
                return;
            IsEditing = false;
            ChannelEditingDone?.Invoke(this, EventArgs.Empty);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged also fires when UpdateTarget or a new DataContext rewrites the text. The
            // binding is not dirty then, so editing does not start.
            if (IsEditing || ((TextBox)sender).GetBindingExpression(TextBox.TextProperty)?.IsDirty != true)
                return;
            IsEditing = true;
            ChannelEditing?.Invoke(this, EventArgs.Empty);
        }

        private void Button_Apply_Click(object sender, RoutedEventArgs e) => Commit();

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Commit();
            else if (e.Key == Key.Escape)
                EndEditing();
        }
    }
}
