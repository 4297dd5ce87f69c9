/*
 * Runs gateway documents and view models against a ModbusRTUCommunicator, whose gateway device the
 * tests expect to keep a written configuration and to hold three sensors. The Connect helper
 * follows the main window's order: build a GatewayDocument over the communicator, connect, then
 * load the configuration. Poll starts the gateway's poller, waits for one VolatileRefreshed round
 * and stops it again. The tests cover a configuration written and read back through the gateway,
 * values and error counts from polling, each line's find commands, saving and reopening a
 * configuration file, and the About release date.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using EnOceanTools;
using EnOceanTools.Communication;
using Firvena.Gateway;
using Firvena.Gateway.EnOcean.Modbus.DataInterpretation;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using OneWireTool.About;
using OneWireTool.Data;
using OneWireTool.ViewModels;
using Xunit;

namespace OneWireTool.Tests
{
    public class GatewayTests
    {
        // the device stand-in's sensors: two on Line 1, one on Line 2
        private const string SensorA = "286B1F44070000A2";
        private const string SensorB = "28A23C440700001D";
        private const string SensorC = "280E91450700006C";

        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so each test connects
        /// through its own communicator and settings object.
        /// </summary>
        private readonly ModbusRTUCommunicator communicator = new ModbusRTUCommunicator(new CommunicationSettings());

        // the communication settings of the program's Settings, without its window layouts, whose WPF types net10.0 cannot load
        private sealed class CommunicationSettings : ApplicationSettingsBase
        {
            /// <summary>
            /// Default values are strings that the settings infrastructure converts to the
            /// property's type on first read; for example, "19200" becomes the int 19200 and "Even"
            /// becomes Parity.Even.
            /// </summary>
            [UserScopedSetting, DefaultSettingValue("COM1")]
            public string PortName => (string)this[nameof(PortName)];
            [UserScopedSetting, DefaultSettingValue("19200")]
            public int BaudRate => (int)this[nameof(BaudRate)];
            [UserScopedSetting, DefaultSettingValue("Even")]
            public Parity Parity => (Parity)this[nameof(Parity)];
            [UserScopedSetting, DefaultSettingValue("One")]
            public StopBits StopBits => (StopBits)this[nameof(StopBits)];
            [UserScopedSetting, DefaultSettingValue("1")]
            public byte SlaveAddress => (byte)this[nameof(SlaveAddress)];
        }

        // as MainWindow's Connect: connect, then read the gateway's configuration
        private GatewayDocument Connect()
        {
            // Loading must come after connecting: the first test shows that LoadConfig throws
            // InvalidOperationException on a gateway whose communicator is not connected.
            var document = new GatewayDocument(new GatewayFactory().CreateInterpretedOneWireModbus(communicator));
            GlobalCommandHandlers.ConnectAsync(communicator).Wait();
            document.Content.LoadConfig(CancellationToken.None);
            return document;
        }

        // lets the poller run one round
        private static void Poll(IGateway gateway)
        {
            using (var refreshed = new ManualResetEventSlim())
            {
                EventHandler<DataRefreshedEventArgs> handler = (s, e) =>
                {
                    if (e.EventType == DataRefreshedType.VolatileRefreshed)
                        refreshed.Set();
                };
                // The handler is subscribed before StartPolling, so a round that ends right after
                // polling starts cannot be missed.
                gateway.DataRefreshed += handler;
                gateway.GetPoller().StartPolling();
                try
                {
                    Assert.True(refreshed.Wait(TimeSpan.FromSeconds(10)), "no poll round");
                }
                finally
                {
                    // Polling is stopped and the handler removed even when the wait times out. A
                    // later Poll on the same gateway then starts from a stopped poller, and the
                    // disposed event is no longer reachable from the handler list.
                    gateway.GetPoller().StopPolling();
                    gateway.DataRefreshed -= handler;
                }
            }
        }

        [Fact]
        public async Task ConnectingLoadsTheConfigurationThatWasWrittenToTheGateway()
        {
            var unconnected = new GatewayDocument(new GatewayFactory().CreateInterpretedOneWireModbus(communicator));
            Assert.Throws<InvalidOperationException>(() => unconnected.Content.LoadConfig(CancellationToken.None));

            var file = new GatewayDocument();
            new LineVM(file, Line.Both).GetChannelVM(3).Label = "Attic";
            file.Content.LinesPower = LinesPower.Power_5V;
            var writer = Connect();
            // Writes the offline document's configuration (channel 3 labelled "Attic", 5 V line
            // power) through the connected gateway. The same communicator object is then reused
            // after Disconnect.
            writer.Content.SaveConfigFrom(file.Content, CancellationToken.None);
            communicator.Disconnect();

            // The channel view model is taken before loading, so the asserts below show that it
            // reads the loaded content rather than a copy made when it was created.
            var document = new GatewayDocument(new GatewayFactory().CreateInterpretedOneWireModbus(communicator));
            var channel = new LineVM(document, Line.Line1).GetChannelVM(3);
            Assert.False(document.HasChanges);
            await GlobalCommandHandlers.ConnectAsync(communicator);
            document.Content.LoadConfig(CancellationToken.None);

            Assert.True(document.HasChanges);
            Assert.Equal("Attic", channel.Label);
            Assert.Equal("1.3", ConvUtils.VersionToStr(document.Content.SWVersion));
        }

        [Fact]
        public void PollingReadsConfiguredSensorsAndCountsMissingOnes()
        {
            var document = Connect();
            var overview = new LineVM(document, Line.Both);
            var sensor = overview.GetChannelVM(0);
            var frost = overview.GetChannelVM(20);
            var missing = overview.GetChannelVM(21);
            sensor.RomCode = SensorA;
            frost.RomCode = SensorC;
            missing.RomCode = SensorA;

            Poll(document.Content);

            Assert.Equal(ErrorCode.noError, sensor.Status);
            Assert.Equal("0 (noError)", sensor.StatusString);
            // The two expected values agree with steps of 1/16: 0x0191 is 401, and 401/16 is
            // 25.0625. ToString keeps the comparison in the current culture's number format.
            Assert.Equal(25.0625.ToString(), sensor.V1.Interpreted);
            Assert.Equal(0x0191, sensor.V1.Raw);
            Assert.Null(sensor.V2.Interpreted);
            Assert.Equal((-10.125).ToString(), frost.V1.Interpreted);
            // After one round, the missing sensor gives noDeviceFound and exactly one counted
            // error.
            Assert.Equal(ErrorCode.noDeviceFound, missing.Status);
            Assert.Equal(1, missing.ErrorCounter);
            Assert.Equal(0, sensor.ErrorCounter);
        }

        [Fact]
        public void FindNewFindsASensorThatNoChannelHolds()
        {
            var document = Connect();
            new LineVM(document, Line.Both).GetChannelVM(0).RomCode = SensorA;
            new LineVM(document, Line.Both).GetChannelVM(22).RomCode = SensorC;
            var line1 = new NewDeviceVM(document, Line.Line1);
            var line2 = new NewDeviceVM(document, Line.Line2);
            int found = 0;
            line1.NewDeviceFound += (s, e) => found++;
            line2.NewDeviceFound += (s, e) => found += 10;

            line1.Command = Command.GetFindNewCommand();
            line2.Command = Command.GetFindNewCommand();
            Poll(document.Content);

            Assert.Equal(1, found);
            Assert.Equal(SensorB, line1.NewRomCode.ToString());
            Assert.Equal("DS18B20", line1.Name);
            Assert.Equal(RomCode.Min, line2.NewRomCode);
            Assert.Contains("noDeviceFound", line2.CommandResult);
            Assert.Throws<ArgumentException>(() => new NewDeviceVM(document, Line.Both));
        }

        [Fact]
        public void FindAllListsTheLinesSensorsAndFindAllNewTheUnheldOnes()
        {
            var document = Connect();
            new LineVM(document, Line.Line1).GetChannelVM(4).RomCode = SensorB;
            var line1 = new NewDeviceVM(document, Line.Line1);
            var line2 = new NewDeviceVM(document, Line.Line2);

            line1.Command = Command.GetFindAllNewCommand();
            line2.Command = Command.GetFindAllCommand();
            Poll(document.Content);

            Assert.Equal(SensorA, line1.GetChannelVM(0).RomCode);
            Assert.True(line1.GetChannelVM(1).IsEmpty);
            Assert.Equal(SensorC, line2.GetChannelVM(20).RomCode);
            Assert.True(line2.GetChannelVM(21).IsEmpty);

            line1.Command = Command.GetFindAllCommand();
            Poll(document.Content);
            Assert.Equal(new[] { SensorA, SensorB }, new[] { line1.GetChannelVM(0).RomCode, line1.GetChannelVM(1).RomCode });
        }

        [Fact]
        public void ASavedConfigurationOpensUnchanged()
        {
            var document = Connect();
            var channel = new LineVM(document, Line.Both).GetChannelVM(30);
            // The angle brackets check that the label survives XML escaping when saved and opened.
            channel.Label = "Cellar <north>";
            channel.RomCode = SensorC;
            document.Content.RS485 = new Port { BaudRate = 38400, Parity = System.IO.Ports.Parity.Odd, StopBits = System.IO.Ports.StopBits.Two };
            Poll(document.Content);
            var path = Path.GetTempFileName();
            try
            {
                GlobalCommandHandlers.SaveFile(path, document.Content);
                var opened = (IInterpretedOneWireModbusGateway)GlobalCommandHandlers.OpenFile(path, document.Content.GetType()).ConfigurationData;

                for (int i = 0; i < 40; i++)
                    Assert.True(opened.Channels[i].ConfigEquals(document.Content.Channels[i]));
                Assert.Equal(document.Content.RS485.ToString(), opened.RS485.ToString());
                Assert.Equal(document.Content.RS232.ToString(), opened.RS232.ToString());
                // The status read by the poll is expected to come back from the file, but the raw
                // value is expected as 0 rather than as the polled reading.
                Assert.Equal(ErrorCode.noError, opened.Channels[30].Status);
                Assert.Equal(0, opened.Channels[30].ValuesI[0].Raw);

                // Replacing the ROM code text makes the file unreadable. XmlSerializer reports
                // such failures as InvalidOperationException, and ThrowsAny also accepts derived
                // exception types.
                File.WriteAllText(path, File.ReadAllText(path).Replace(SensorC, "not a ROM code"));
                Assert.ThrowsAny<InvalidOperationException>(() => GlobalCommandHandlers.OpenFile(path, document.Content.GetType()));
            }
            finally
            {
                File.Delete(path);
            }

            // A relative path, so defaultConfig.xml is read from the current directory; every
            // channel in it is expected to be empty.
            var cleared = (IInterpretedOneWireModbusGateway)GlobalCommandHandlers.OpenFile("defaultConfig.xml", document.Content.GetType()).ConfigurationData;
            Assert.All(cleared.Channels, ch => Assert.True(ch.IsEmpty));
        }

        [Fact]
        public void AboutShowsTheBuildsDateAsReleaseDate()
        {
            var released = DateTime.ParseExact(new AboutAssemblyDataProvider().ReleaseDate, "yyyy-MM-dd HH:mm:ss", null);

            // The release date must lie between one day before now and one minute after it. For
            // example, a build from earlier today passes, but one from two days ago fails.
            Assert.InRange(DateTime.Now - released, TimeSpan.FromMinutes(-1), TimeSpan.FromDays(1));
        }
    }
}
