/*
 * View model for one gateway line, acting as the editing target for clipboard and delete commands
 * over a DataGrid of ChannelVM rows. Selection is kept in sync both ways through the shared
 * selection listener: grid changes are pushed with this object as sender, and incoming changes
 * from other senders are applied to the grid. Paste and delete run on a BackgroundWorker. Each
 * batch is wrapped in BeginUpdate/EndUpdate and recorded as one undo step of channel mementos, and
 * the isBusy flag blocks further edits until the worker completes. DataGrid, Dispatcher and
 * SelectedChannelListener must be set before commands or selection events are used.
 */
using Firvena.Gateway;
using EnOceanTools.Data;
using EnOceanTools.IO;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using OneWireTool.Properties;
using UndoRedo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace OneWireTool.ViewModels
{
    public class LineVM : AbstractLineVM<ChannelVM>, EnOceanTools.IEditingTarget
    {
        public LineVM(EnOceanTools.Data.IDocument<IInterpretedOneWireModbusGateway> document, Line line)
            : base(document, line)
        {  }

        #region IEditingTarget
        private EnOceanTools.Views.ISelectedChannelListener _selectedChannelListener;
        private EnOceanTools.Views.IChannelEditor _channelEditor;
        private bool _emptyVisible = false;
        /// <summary>
        /// Set just before a worker starts and cleared in its completion handler; it disables
        /// paste, cut and delete while a batch is running.
        /// </summary>
        private bool isBusy = false;



        public EnOceanTools.Views.IChannelEditor ChannelEditor
        {
            get { return _channelEditor; }
            set
            {
                _channelEditor = value;

                // A handler is attached on each assignment. After editing, it moves keyboard focus
                // from the first selected channel's row to the next element. The row index is the
                // channel number minus ChannelOffset; for example, with an offset of 16, channel
                // 18 is row 2.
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
                    // Events raised by this object are ignored, so a selection pushed from the
                    // grid is not applied back to it.
                    if (s != this)
                    {
                        IReadOnlyList<int> channels = _selectedChannelListener.SelectedChannels;
                        var dataGrid = DataGrid;

                        // The grid has no rows bound yet, so there is nothing to select.
                        if (dataGrid.ItemsSource == null) return;

                        dataGrid.SelectedItems.Clear();

                        // Channels outside this line are skipped; a selection spanning lines only
                        // highlights this line's part.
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
                // -1 means nothing is selected. Copy itself later drops channels that are outside
                // this line.
                return (SelectedChannelListener.FirstSelectedChannel > -1);
            }
        }
        public bool CanPaste
        {
            get
            {
                int chNum = SelectedChannelListener.FirstSelectedChannel;

                // The paste start must be a channel of this line, no batch may be running, and the
                // clipboard must hold pastable content.
                return (!isBusy && IsChannelWithinBounds(chNum) && EnOceanTools.IO.ClipboardXml.CanPaste());
            }
        }
        public bool CanCut
        {
            get
            {
                return (!isBusy && SelectedChannelListener.FirstSelectedChannel > -1);
            }
        }
        public bool CanDelete
        {
            get
            {
                bool result = false;

                foreach (int chNum in SelectedChannelListener.SelectedChannels)
                {
                    // Channels are indexed by their absolute number in the gateway. Deleting is
                    // offered only when at least one selected channel is not empty.
                    if (chNum > -1 && !document.Content.Channels[chNum].IsEmpty)
                    {
                        result = true;
                        break;
                    }
                }

                return (!isBusy && result);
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

            // Channels are copied in on-screen row order, so a later paste writes them in the same
            // order the user saw.
            foreach (var chNum in OrderByDisplayIndex(SelectedChannelListener.SelectedChannels))
            {
                channels.Add(document.Content.Channels[chNum]);
            }

            EnOceanTools.IO.ClipboardXml.TrySave(channels);
        }
        /// <summary>
        /// Writes the clipboard channels one after another, starting at the first selected channel
        /// and moving down the grid's current row order. Pasting stops at the last row, and
        /// leftover clipboard channels are dropped. For example, 3 copied channels pasted on the
        /// second-to-last row write only 2 channels.
        /// </summary>
        public void Paste()
        {
            List<Channel> channels;

            // The row order is captured on the UI thread before the worker starts, so the worker
            // can step through rows without touching the grid.
            List<object> displayItems = DataGrid.Items.Cast<object>().ToList();
            int chNum = SelectedChannelListener.FirstSelectedChannel;
            int displayIndex = displayItems.IndexOf(GetChannelVM(chNum));

            if (ClipboardXml.TryLoad(out channels))
            {
                List<int> newSelection = new List<int>();

                BackgroundWorker bw = BackgroundWorkerBuilder.CreateWorkerGui(true, true);

                bw.DoWork += (s, e) =>
                {
                    var recorder = new TimeConsumingMemento<IInterpretedOneWireModbusGateway>();

                    document.Content.BeginUpdate();
                    try
                    {
                        int progress = 0;
                        int total = channels.Count;

                        foreach (var ch in channels)
                        {
                            // A channel whose configuration already matches is not rewritten and
                            // gets no memento, but it still ends up selected.
                            if (!document.Content.Channels[chNum].ConfigEquals(ch))
                            {
                                // The memento captures the channel before SaveChannel overwrites
                                // it, so undo can restore the old configuration.
                                recorder.Add(GetChannelMemento(chNum), String.Format("Channel {0} restored.", chNum));

                                document.Content.SaveChannel(ch, chNum);
                            }

                            newSelection.Add(chNum);

                            // update status
                            progress++;
                            // For example, after the 2nd of 3 channels this is 200 / 3 = 66
                            // percent; total is at least 1 whenever the loop runs.
                            int percProgress = progress * 100 / total;
                            bw.ReportProgress(
                                percProgress,
                                new ProgressInfo("Writing channels...", string.Format("Channel {0} written.", chNum), percProgress)
                                );

                            // Cancellation is checked only after a channel is written, so the
                            // channel in progress is always finished and recorded.
                            if (bw.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }

                            // get next channel
                            if (++displayIndex >= displayItems.Count) return;
                            chNum = (displayItems[displayIndex] as ChannelVM).Channel;
                        }
                    }
                    finally
                    {
                        // The undo step is recorded even when the batch is cancelled or throws,
                        // but only if at least one channel changed. EndUpdate always pairs with
                        // the BeginUpdate above.
                        if (recorder.Size > 0)
                        {
                            // After an undo or redo of this step, the pasted channels are selected
                            // again.
                            recorder.RestoreCompleted += recorder_Completed;

                            document.UndoRedoHistory.Do(recorder);
                        }

                        document.Content.EndUpdate();
                    }


                    return;

                    // Restores may run off the UI thread, so the selection change is sent to the
                    // dispatcher synchronously when needed.
                    void recorder_Completed()
                    {
                        Action selectChannelsNow = () =>
                        {
                            SelectedChannelListener.ChangeSelection(null, newSelection);
                        };


                        if (!Dispatcher.CheckAccess())
                        {
                            Dispatcher.Invoke(selectChannelsNow);
                        }
                        else
                        {
                            selectChannelsNow();
                        }
                    }
                };

                // Clears the busy flag, selects the written channels, makes commands re-check
                // whether they can run, and rethrows any exception from the worker.
                bw.RunWorkerCompleted += (s, e) =>
                {
                    isBusy = false;
                    SelectedChannelListener.ChangeSelection(null, newSelection);
                    CommandManager.InvalidateRequerySuggested();
                    e.RaiseExceptionIfNecessary();
                };

                isBusy = true;
                bw.RunWorkerAsync();

            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, "There are not any Channels in the clipboard.", "Paste", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        public void Cut()
        {
            List<int> channels = OrderByDisplayIndex(SelectedChannelListener.SelectedChannels);

            List<Channel> chLoaded = new List<Channel>();
            foreach (var chNum in channels)
            {
                chLoaded.Add(document.Content.Channels[chNum]);
            }

            // The channels are deleted only after the clipboard save succeeds, so a failed copy
            // does not lose them.
            if (ClipboardXml.TrySave(chLoaded))
            {
                DeleteChannels(channels);
            }
        }
        public void Delete()
        {
            DeleteChannels(OrderByDisplayIndex(SelectedChannelListener.SelectedChannels));
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Passes this object as the sender so its own SelectionChanged handler skips the echo. An
        /// empty grid selection is not pushed to the listener.
        /// </summary>
        internal void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataGrid.SelectedItem != null)
            {
                SelectedChannelListener.ChangeSelection(this, DataGrid.SelectedItems.Cast<ChannelVM>().Select(ch => ch.Channel).ToList());
            }
        }
        #endregion

        /// <summary>
        /// Both display hooks are empty; the line has no properties of its own to refresh, only its
        /// channel rows.
        /// </summary>
        protected override void DisplayConfig()
        {
        }
        protected override void DisplayVolatile()
        {
        }

        protected override ChannelVM CreateChannelVM(EnOceanTools.Data.IDocument<IInterpretedOneWireModbusGateway> document, int chNumber)
        {
            return new ChannelVM(document, chNumber);
        }

        /// <summary>
        /// Clears channels in the given order with the same worker, undo and busy pattern as Paste.
        /// Unlike Paste, completion does not reselect the channels; selection is restored only
        /// after an undo or redo.
        /// </summary>
        private void DeleteChannels(List<int> channels)
        {
            List<int> newSelection = new List<int>();

            BackgroundWorker bw = BackgroundWorkerBuilder.CreateWorkerGui(true, true);

            bw.DoWork += (s, e) =>
            {
                var recorder = new TimeConsumingMemento<IInterpretedOneWireModbusGateway>();

                document.Content.BeginUpdate();
                try
                {
                    int progress = 0;
                    int total = channels.Count;

                    foreach (var ch in channels)
                    {
                        // Empty channels are left alone and get no memento, so undo only restores
                        // channels that held data.
                        if (!GetChannelVM(ch).IsEmpty)
                        {
                            recorder.Add(GetChannelMemento(ch), String.Format("Channel {0} restored.", ch));

                            document.Content.ClearChannel((byte)ch);
                        }

                        newSelection.Add(ch);

                        // update status
                        progress++;
                        // total is at least 1 whenever the loop runs, so this division cannot
                        // divide by zero.
                        int percProgress = progress * 100 / total;
                        bw.ReportProgress(
                            percProgress,
                            new ProgressInfo("Deleting channels...", String.Format("Channel {0} deleted.", ch), percProgress)
                            );

                        if (bw.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }

                }
                finally
                {
                    if (recorder.Size > 0)
                    {
                        recorder.RestoreCompleted += recorder_Completed;

                        document.UndoRedoHistory.Do(recorder);
                    }

                    document.Content.EndUpdate();
                }


                return;

                void recorder_Completed()
                {
                    Action selectChannelsNow = () =>
                    {
                        SelectedChannelListener.ChangeSelection(null, newSelection);
                    };


                    if (!Dispatcher.CheckAccess())
                    {
                        Dispatcher.Invoke(selectChannelsNow);
                    }
                    else
                    {
                        selectChannelsNow();
                    }
                }
            };

            bw.RunWorkerCompleted += (s, e) =>
            {
                isBusy = false;
                CommandManager.InvalidateRequerySuggested();
                e.RaiseExceptionIfNecessary();
            };

            isBusy = true;
            bw.RunWorkerAsync();
        }
        /// <summary>
        /// Drops channels outside this line, then sorts the rest by their row position in the grid
        /// as currently sorted. For example, with the grid sorted in descending order, the
        /// selection {3, 5} becomes [5, 3].
        /// </summary>
        private List<int> OrderByDisplayIndex(IEnumerable<int> channels)
        {
            return channels.Where(IsChannelWithinBounds).OrderBy(chNum => DataGrid.Items.IndexOf(GetChannelVM(chNum))).ToList();
        }

        private IMemento<IInterpretedOneWireModbusGateway> GetChannelMemento(int chNum)
        {
            // The snapshot is a clone taken now, so later edits to the live channel do not change
            // it; restoring writes the clone back with SaveChannel.
            return MementoHelpers.ValueMemento(
                document.Content,
                d => d.Channels[chNum].Clone(),
                (d, ch) => { d.SaveChannel(ch, chNum); }
                );
        }
    }
}
