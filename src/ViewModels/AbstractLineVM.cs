/*
 * Base view model for a gateway line that owns one channel view model per channel number in its
 * range. The constructor picks inclusive bounds from the Line value. It then fills ChannelVMs in
 * ascending channel order through the subclass's CreateChannelVM, so a channel's list position
 * equals its number minus Min. GetChannelVM and IsChannelWithinBounds use those same bounds to map
 * channel numbers to list entries.
 */
using System.Collections.ObjectModel;
using System;
using System.Linq;
using EnOceanTools.Data;
using OneWireTool.ViewModels;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using Firvena.Gateway;

namespace OneWireTool.ViewModels
{
    public abstract class AbstractLineVM<TChannel> : GatewayDataVM<IInterpretedOneWireModbusGateway>
    {
        public MinMax Bounds => this._bounds;

        public ObservableCollection<TChannel> ChannelVMs { get; }

        public Line Line { get; }

        public TChannel GetChannelVM(int chNum)
        {
            // Out-of-range numbers throw ArgumentException, with the valid range in the message.
            if (!this.IsChannelWithinBounds(chNum))
            {
                throw new ArgumentException(string.Format("The channel number {0} is out of range. It must be a number from {1} to {2}.", chNum, this._bounds.Min, this._bounds.Max), nameof(chNum));
            }

            // Example: for Line2 (bounds 20..39), channel 25 maps to index 25 - 20 = 5; for Both,
            // Min is 0, so the index equals the channel number.
            return this.ChannelVMs[chNum - this._bounds.Min];
        }

        public bool IsChannelWithinBounds(int chNum) => ((chNum >= _bounds.Min) && (chNum <= _bounds.Max));

        /// <summary>
        /// Called from the base constructor, before the derived constructor's body runs, so
        /// implementations must not rely on fields the subclass sets there.
        /// </summary>
        protected abstract TChannel CreateChannelVM(IDocument<IInterpretedOneWireModbusGateway> document, int chNumber);

        protected int ChannelOffset => this._bounds.Min;

        protected readonly MinMax _bounds;

        public AbstractLineVM(IDocument<IInterpretedOneWireModbusGateway> document, Line line) : base(document)
        {
            this.Line = line;

            switch (Line)
            {
                // create channels from 0 to 39
                case Line.Both: _bounds = new MinMax(0, 39); break;
                // create channels from 0 to 19
                case Line.Line1: _bounds = new MinMax(0, 19); break;
                // create channels from 20 to 39
                case Line.Line2: _bounds = new MinMax(20, 39); break;
                // Any other Line value gets an empty range at int.MaxValue, and AddChannels adds
                // no channels for it.
                default: _bounds = new MinMax(int.MaxValue, int.MaxValue); break;
            }

            this.ChannelVMs = new ObservableCollection<TChannel>();

            this.AddChannels(line);
        }


        private void AddChannels(Line line)
        {
            switch (line)
            {
                case Line.Both:
                    {
                        // Both is built as Line1 then Line2, which keeps the list in ascending
                        // order 0..39 with no gaps.
                        this.AddChannels(Line.Line1);
                        this.AddChannels(Line.Line2);
                        break;
                    }
                case Line.Line1:
                    {
                        for (int i = 0; i < 20; ++i)
                        {
                            this.ChannelVMs.Add(CreateChannelVM(this.document, i));
                        }
                        break;
                    }
                case Line.Line2:
                    {
                        for (int i = 20; i < 40; ++i)
                        {
                            this.ChannelVMs.Add(CreateChannelVM(this.document, i));
                        }
                        break;
                    }
                default: break;
            }
        }

    }
}
