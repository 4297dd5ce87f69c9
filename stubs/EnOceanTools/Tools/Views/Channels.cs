// Replacement of the maker's tools library (EnOceanTools.Views), written from the calls of OneWire Tool.
using System;
using System.Collections.Generic;
using System.Linq;

namespace EnOceanTools.Views
{
    public interface IChannelEditor
    {
        event EventHandler ChannelEditing;
        event EventHandler ChannelEditingDone;
        bool IsEditing { get; }
    }

    /// <summary>The channels selected in one of the views, shared by all of them.</summary>
    public interface ISelectedChannelListener
    {
        /// <summary>Raised with the sender given to ChangeSelection.</summary>
        event EventHandler SelectionChanged;
        int FirstSelectedChannel { get; }
        IReadOnlyList<int> SelectedChannels { get; }
        int Count { get; }
        void ChangeSelection(object sender, IEnumerable<int> channels);
    }

    public class SelectedChannelListener : ISelectedChannelListener
    {
        private List<int> selected = new List<int>();
        private bool notifying;

        public event EventHandler SelectionChanged;

        /// <summary>-1 when no channel is selected.</summary>
        public int FirstSelectedChannel => selected.Count > 0 ? selected[0] : -1;
        public IReadOnlyList<int> SelectedChannels => selected;
        public int Count => selected.Count;

        /// <summary>A view that follows the selection while it is being announced does not announce it again.</summary>
        public void ChangeSelection(object sender, IEnumerable<int> channels)
        {
            if (notifying)
                return;
            selected = channels.ToList();
            notifying = true;
            try
            {
                SelectionChanged?.Invoke(sender, EventArgs.Empty);
            }
            finally
            {
                notifying = false;
            }
        }
    }
}
