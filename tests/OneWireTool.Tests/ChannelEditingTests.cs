/*
 * Drives channel view models over GatewayDocuments built without a gateway. Edits made through a
 * channel's Label and RomCode setters are checked against the document's Channels and its undo
 * history, including that refused text records no step. The other tests cover how line view models
 * map channel numbers, when deletion is allowed and how the interpreter follows a shared
 * selection.
 */
using System;
using EnOceanTools.Views;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using OneWireTool.Data;
using OneWireTool.ViewModels;
using Xunit;

namespace OneWireTool.Tests
{
    public class ChannelEditingTests
    {
        /// <summary>
        /// Valid ROM code text of 16 hex digits, written by the edit tests.
        /// </summary>
        private const string Ds18b20 = "286B1F44070000A2";

        [Fact]
        public void EditingLabelAndRomCodeCanBeUndoneAndRedone()
        {
            var document = new GatewayDocument();
            var channel = new LineVM(document, Line.Both).GetChannelVM(5);

            // Two separate edits make two undo steps, so two Undo calls empty the history.
            channel.Label = "Boiler";
            channel.RomCode = Ds18b20;

            Assert.Equal("Boiler", document.Content.Channels[5].Label);
            Assert.Equal(Ds18b20, document.Content.Channels[5].RomCode.ToString());
            Assert.False(channel.IsEmpty);
            Assert.Equal("DS18B20", channel.Name);
            Assert.Equal("Temperature", channel.V1.Name);

            // Undo is last in, first out: it reverts the ROM code first, to sixteen zeros, which
            // the view model shows as an empty channel, and it leaves the label.
            document.UndoRedoHistory.Undo();
            Assert.True(channel.IsEmpty);
            Assert.Equal("0000000000000000", channel.RomCode);
            Assert.Equal("Boiler", channel.Label);

            document.UndoRedoHistory.Undo();
            Assert.Equal("", channel.Label);
            Assert.False(document.UndoRedoHistory.CanUndo);

            document.UndoRedoHistory.Redo();
            document.UndoRedoHistory.Redo();
            Assert.Equal("Boiler", channel.Label);
            Assert.Equal(Ds18b20, channel.RomCode);
            Assert.False(document.UndoRedoHistory.CanRedo);
        }

        /// <summary>
        /// Every row is refused: the first has a dash in place of a digit, the second is 15 hex
        /// digits (one short), and the third is null.
        /// </summary>
        [Theory]
        [InlineData("28-6B1F44070000A")]
        [InlineData("286B1F44070000A")]
        [InlineData(null)]
        public void TextThatIsNoRomCodeIsRefused(string text)
        {
            var document = new GatewayDocument();
            var channel = new LineVM(document, Line.Line1).GetChannelVM(3);
            channel.RomCode = Ds18b20;

            channel.RomCode = text;

            Assert.Equal(Ds18b20, channel.RomCode);
            // This single Undo reverts the valid code and empties the history, so the refused set
            // recorded no step of its own.
            document.UndoRedoHistory.Undo();
            Assert.False(document.UndoRedoHistory.CanUndo);
        }

        [Fact]
        public void EachLineHoldsItsChannelsOnly()
        {
            var document = new GatewayDocument();
            var line1 = new LineVM(document, Line.Line1);
            var line2 = new LineVM(document, Line.Line2);

            Assert.Equal(40, new LineVM(document, Line.Both).ChannelVMs.Count);
            Assert.Equal(new[] { 0, 19 }, new[] { line1.ChannelVMs[0].Channel, line1.ChannelVMs[19].Channel });
            Assert.Equal(new[] { 20, 39 }, new[] { line2.ChannelVMs[0].Channel, line2.ChannelVMs[19].Channel });
            Assert.Equal(25, line2.GetChannelVM(25).Channel);
            Assert.False(line1.IsChannelWithinBounds(20));
            Assert.False(line2.IsChannelWithinBounds(19));
            Assert.Throws<ArgumentException>(() => line1.GetChannelVM(20));
        }

        [Fact]
        public void OnlyASelectionWithAConfiguredChannelCanBeDeleted()
        {
            var document = new GatewayDocument();
            var line = new LineVM(document, Line.Line1);
            var listener = new SelectedChannelListener();
            listener.ChangeSelection(null, new[] { 1, 2 });
            line.SelectedChannelListener = listener;

            Assert.False(line.CanDelete);

            line.GetChannelVM(2).RomCode = Ds18b20;
            Assert.True(line.CanDelete);

            // Clearing channel 2 in the content directly, not through the view model, also turns
            // CanDelete false, so CanDelete is read from the current content.
            document.Content.ClearChannel(2);
            Assert.False(line.CanDelete);
        }

        [Fact]
        public void InterpreterFollowsTheSelectedChannel()
        {
            var document = new GatewayDocument();
            var overview = new LineVM(document, Line.Both);
            var interpreter = new ChannelInterpreterVM(document, overview);
            var listener = new SelectedChannelListener();
            listener.ChangeSelection(null, new[] { 7 });
            interpreter.SelectedChannelListener = listener;
            // The interpreter is expected to show the overview's own channel view model instance,
            // not a copy.
            Assert.Same(overview.GetChannelVM(7), interpreter.ChannelVM);

            listener.ChangeSelection(null, new[] { 25, 26 });
            Assert.Same(overview.GetChannelVM(25), interpreter.ChannelVM);

            // An empty selection keeps the last channel shown; with several channels selected, the
            // first one counts.
            listener.ChangeSelection(null, new int[0]);
            Assert.Same(overview.GetChannelVM(25), interpreter.ChannelVM);

            // A selection announced with the interpreter itself as sender is expected to leave it
            // unchanged.
            listener.ChangeSelection(interpreter, new[] { 30 });
            Assert.Same(overview.GetChannelVM(25), interpreter.ChannelVM);
        }
    }
}
