/*
 * View model for finding new devices on Line1 or Line2. It sends commands to that line's NewDevice
 * record and shows the command result and the ROM code found. It also shows the device type name
 * and description, taken from the interpreter database by the code's family. After a find-new
 * command it raises NewDeviceFound once a ROM code other than RomCode.Min is refreshed. It is also
 * an editing target over a grid of FoundRomCodeVM rows, where copy is the only clipboard action
 * enabled. Grid selection syncs with the shared selection listener in the same way as on the line
 * view.
 */
using Firvena.Gateway;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using OneWireTool.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace OneWireTool.ViewModels
{
    public class NewDeviceVM : AbstractLineVM<FoundRomCodeVM>, EnOceanTools.IEditingTarget
    {
        /// <summary>
        /// Set once in the constructor to the NewDevice record of the chosen line.
        /// </summary>
        readonly NewDevice data;

        public NewDeviceVM(EnOceanTools.Data.IDocument<IInterpretedOneWireModbusGateway> document, Line line)
            :base (document, line)
        {
            switch (line)
            {
                case Line.Line1:
                    data = gateway.NewDeviceLine1;
                    break;
                case Line.Line2:
                    data = gateway.NewDeviceLine2;
                    break;
                default:
                    // Any other line value is rejected, so data is never null after construction.
                    throw new ArgumentException("Only Line1 and Line2 value is supported.", nameof(line));
            }

            DisplayBoth();
        }

        #region IEditingTarget
        private EnOceanTools.Views.ISelectedChannelListener _selectedChannelListener;
        private EnOceanTools.Views.IChannelEditor _channelEditor;
        private Command _command;
        private bool _emptyVisible = false;
        private bool isBusy = false;

        public EnOceanTools.Views.IChannelEditor ChannelEditor
        {
            get { return _channelEditor; }
            set
            {
                _channelEditor = value;

                // A handler is attached on each assignment. After editing, it moves keyboard focus
                // from the first selected row to the next element, with the row index equal to the
                // channel number minus ChannelOffset.
                _channelEditor.ChannelEditingDone += (s, e) =>
                {
                    int chNum = _selectedChannelListener.FirstSelectedChannel;
                    ItemsControl dataGrid = DataGrid;

                    if (IsChannelWithinBounds(chNum))
                    {
                        int rowNum = chNum - ChannelOffset;
                        (dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.Items[rowNum]) as DataGridRow)?
                            .MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                };
            }
        }
        public DataGrid DataGrid { get; set; }
        public Dispatcher Dispatcher { get; set; }

        public Command Command
        {
            get { return _command; }
            set
            {
                // The command is written to the device record first. If that throws, _command
                // keeps its old value, and the finally block still raises the change so the
                // binding reloads the old command.
                try
                {
                    data.Command = value;
                    _command = value;
                    CommandResult = "";
                    GenerateEvent("CommandResult");

                    // Sending the find-new command arms NewDeviceFound and clears the shown ROM
                    // code, so a later refresh can detect a newly found device.
                    if (value == Command.GetFindNewCommand())
                    {
                        findNewCommandSent = true;
                        NewRomCode = null;
                        GenerateEvent("NewRomCode");
                    }
                }
                finally
                {
                    GenerateEvent("Command");
                }
            }
        }
        public string CommandResult { get; private set; }
        public RomCode NewRomCode
        {
            get { return data.RomCode; }
            private set
            {
                data.RomCode = value;

                // Clearing the ROM code resets the name and description to the entry for family 0.
                if (value == null)
                    GetDeviceTypeDescription(0);
            }
        }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public bool EmptyVisible
        {
            get { return _emptyVisible; }
            set
            {
                _emptyVisible = value;
                GenerateEvent("EmptyVisible");
            }
        }
        public EnOceanTools.Views.ISelectedChannelListener SelectedChannelListener
        {
            get { return _selectedChannelListener; }
            set
            {
                _selectedChannelListener = value;

                _selectedChannelListener.SelectionChanged += (s, e) =>
                {
                    // Events this object raised itself are ignored, so the grid selection is not
                    // applied back to itself.
                    if (s != this)
                    {
                        IReadOnlyList<int> channels = _selectedChannelListener.SelectedChannels;
                        var dataGrid = DataGrid;

                        if (dataGrid.ItemsSource == null) return;

                        dataGrid.SelectedItems.Clear();

                        foreach (var ch in channels)
                        {
                            if (IsChannelWithinBounds(ch))
                                dataGrid.SelectedItems.Add(GetChannelVM(ch));
                        }

                        if (dataGrid.SelectedItem != null)
                            dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                    }
                };
            }
        }

        public bool CanUndo
        {
            get { return false; }
        }
        public bool CanRedo
        {
            get { return false; }
        }
        public bool CanCopy
        {
            get
            {
                // Copy is the only clipboard action enabled; paste, cut and delete report false
                // and their methods throw.
                return (SelectedChannelListener.FirstSelectedChannel > -1);
            }
        }
        public bool CanPaste
        {
            get
            {
                return false;
            }
        }
        public bool CanCut
        {
            get
            {
                return false;
            }
        }
        public bool CanDelete
        {
            get
            {
                return false;
            }
        }

        public void Undo()
        {
            throw new NotImplementedException();
        }
        public void Redo()
        {
            throw new NotImplementedException();
        }
        public void Copy()
        {
            List<Channel> channels = new List<Channel>();

            foreach (var chNum in OrderByDisplayIndex(SelectedChannelListener.SelectedChannels))
            {
                // Found ROM codes are converted to channels, so the clipboard holds the same
                // content type as a line copy.
                channels.Add(document.Content.FoundRomCodes[chNum].ToChannel());
            }

            EnOceanTools.IO.ClipboardXml.TrySave(channels);
        }
        public void Paste()
        {
            throw new NotImplementedException();
        }
        public void Cut()
        {
            throw new NotImplementedException();
        }
        public void Delete()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Event Handlers
        internal void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataGrid.SelectedItem != null)
            {
                // Rows are reported by row number, which is used as the channel number for
                // selection.
                SelectedChannelListener.ChangeSelection(this, DataGrid.SelectedItems.Cast<FoundRomCodeVM>().Select(ch => ch.Row).ToList());
            }
        }
        #endregion

        /// <summary>
        /// Looks up the device type by its family byte and raises change notifications for both
        /// shown texts.
        /// </summary>
        private void GetDeviceTypeDescription(byte family)
        {
            IInterpreterInstructions instructions = InterpreterInstructionsDatabase.GetInstructions(family);
            Name = instructions.Name;
            Description = instructions.Description;
            GenerateEvent("Name");
            GenerateEvent("Description");
        }
        protected override void DisplayConfig()
        {
        }
        protected override void DisplayVolatile()
        {
            // The backing field is set directly instead of through the property, so a refresh does
            // not write the command back to the device.
            _command = data.Command;
            GenerateEvent("Command");
            // Shows the numeric result as four hex digits followed by its enum name; for example,
            // a value of 258 prints "0x0102" and then the name in parentheses.
            CommandResult = string.Format("0x{0,0:X4} ({1})", (int)data.CommandResult, data.CommandResult);
            GenerateEvent("CommandResult");

            RomCode romCode = data.RomCode;
            // The found check runs before listeners hear about the new ROM code.
            EvalNewDeviceFound(romCode);
            GenerateEvent("NewRomCode");

            GetDeviceTypeDescription(romCode.Family);
        }

        protected override FoundRomCodeVM CreateChannelVM(EnOceanTools.Data.IDocument<IInterpretedOneWireModbusGateway> document, int chNumber)
        {
            return new FoundRomCodeVM(document, chNumber);
        }

        /// <summary>
        /// Armed by the Command setter when the find-new command is sent, and disarmed by the first
        /// refresh that shows a device.
        /// </summary>
        bool findNewCommandSent = false;

        public event EventHandler NewDeviceFound;
        private void EvalNewDeviceFound(RomCode actualRomCode)
        {
            // RomCode.Min counts as nothing found, so the event fires once per find command, on
            // the first refresh with a real code.
            if (findNewCommandSent && actualRomCode != RomCode.Min)
            {
                findNewCommandSent = false;
                NewDeviceFound?.Invoke(this, EventArgs.Empty);
            }
        }

        private IEnumerable<int> OrderByDisplayIndex(IEnumerable<int> channels)
        {
            // Sorts by row position in the grid. The query is evaluated lazily, so the order is
            // read when Copy enumerates it.
            return channels.OrderBy(chNum => DataGrid.Items.IndexOf(GetChannelVM(chNum)));
        }
    }
}
