/*
 * Stores per-user window layouts and serial port settings through ApplicationSettingsBase. Each
 * property reads and writes the base indexer under its own name, and nameof keeps that key in step
 * with the property when it is renamed. When no saved value exists, the settings system converts
 * the DefaultSettingValue string into the property's type. Values set here stay in memory until
 * the base class's Save writes them to the user's configuration.
 */
using System.Configuration;
using System.IO.Ports;
using System.Windows;

namespace OneWireTool.Properties
{
    /// <summary>The user's settings: the main and editor windows' layouts (Top and Left -1 centre the window) and the communication settings.</summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// The getter casts the boxed stored value, so a stored value of another type raises
        /// InvalidCastException rather than being converted.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1200")]
        public double MainWidth { get => (double)this[nameof(MainWidth)]; set => this[nameof(MainWidth)] = value; }
        [UserScopedSetting, DefaultSettingValue("800")]
        public double MainHeight { get => (double)this[nameof(MainHeight)]; set => this[nameof(MainHeight)] = value; }
        [UserScopedSetting, DefaultSettingValue("-1")]
        public double MainTop { get => (double)this[nameof(MainTop)]; set => this[nameof(MainTop)] = value; }
        [UserScopedSetting, DefaultSettingValue("-1")]
        public double MainLeft { get => (double)this[nameof(MainLeft)]; set => this[nameof(MainLeft)] = value; }
        /// <summary>
        /// The default string names a WindowState member and is parsed into it, so it must match a
        /// member name exactly.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Normal")]
        public WindowState MainWindowState { get => (WindowState)this[nameof(MainWindowState)]; set => this[nameof(MainWindowState)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")]
        public int MainTabIndex { get => (int)this[nameof(MainTabIndex)]; set => this[nameof(MainTabIndex)] = value; }
        /// <summary>
        /// Star lengths share space by weight. Against MainSplit1_2 at *, 3* gives the first part
        /// three quarters and the second one quarter, for example 300 and 100 of 400 pixels.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("3*")]
        public GridLength MainSplit1_1 { get => (GridLength)this[nameof(MainSplit1_1)]; set => this[nameof(MainSplit1_1)] = value; }
        [UserScopedSetting, DefaultSettingValue("*")]
        public GridLength MainSplit1_2 { get => (GridLength)this[nameof(MainSplit1_2)]; set => this[nameof(MainSplit1_2)] = value; }
        /// <summary>
        /// 2* against MainSplit2_2 at * gives two thirds and one third, for example 400 and 200 of
        /// 600 pixels.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("2*")]
        public GridLength MainSplit2_1 { get => (GridLength)this[nameof(MainSplit2_1)]; set => this[nameof(MainSplit2_1)] = value; }
        [UserScopedSetting, DefaultSettingValue("*")]
        public GridLength MainSplit2_2 { get => (GridLength)this[nameof(MainSplit2_2)]; set => this[nameof(MainSplit2_2)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool MainExpander1 { get => (bool)this[nameof(MainExpander1)]; set => this[nameof(MainExpander1)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool MainExpander2 { get => (bool)this[nameof(MainExpander2)]; set => this[nameof(MainExpander2)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool MainExpander3 { get => (bool)this[nameof(MainExpander3)]; set => this[nameof(MainExpander3)] = value; }
        /// <summary>
        /// The editor settings repeat the main window's set under an Editor prefix, with a smaller
        /// default size of 1000 by 700 rather than 1200 by 800.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1000")]
        public double EditorWidth { get => (double)this[nameof(EditorWidth)]; set => this[nameof(EditorWidth)] = value; }
        [UserScopedSetting, DefaultSettingValue("700")]
        public double EditorHeight { get => (double)this[nameof(EditorHeight)]; set => this[nameof(EditorHeight)] = value; }
        [UserScopedSetting, DefaultSettingValue("-1")]
        public double EditorTop { get => (double)this[nameof(EditorTop)]; set => this[nameof(EditorTop)] = value; }
        [UserScopedSetting, DefaultSettingValue("-1")]
        public double EditorLeft { get => (double)this[nameof(EditorLeft)]; set => this[nameof(EditorLeft)] = value; }
        [UserScopedSetting, DefaultSettingValue("Normal")]
        public WindowState EditorWindowState { get => (WindowState)this[nameof(EditorWindowState)]; set => this[nameof(EditorWindowState)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")]
        public int EditorTabIndex { get => (int)this[nameof(EditorTabIndex)]; set => this[nameof(EditorTabIndex)] = value; }
        /// <summary>
        /// Same star weights as the main window's splits, so both windows start with the same
        /// proportions.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("3*")]
        public GridLength EditorSplit1_1 { get => (GridLength)this[nameof(EditorSplit1_1)]; set => this[nameof(EditorSplit1_1)] = value; }
        [UserScopedSetting, DefaultSettingValue("*")]
        public GridLength EditorSplit1_2 { get => (GridLength)this[nameof(EditorSplit1_2)]; set => this[nameof(EditorSplit1_2)] = value; }
        [UserScopedSetting, DefaultSettingValue("2*")]
        public GridLength EditorSplit2_1 { get => (GridLength)this[nameof(EditorSplit2_1)]; set => this[nameof(EditorSplit2_1)] = value; }
        [UserScopedSetting, DefaultSettingValue("*")]
        public GridLength EditorSplit2_2 { get => (GridLength)this[nameof(EditorSplit2_2)]; set => this[nameof(EditorSplit2_2)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EditorExpander1 { get => (bool)this[nameof(EditorExpander1)]; set => this[nameof(EditorExpander1)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EditorExpander2 { get => (bool)this[nameof(EditorExpander2)]; set => this[nameof(EditorExpander2)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EditorExpander3 { get => (bool)this[nameof(EditorExpander3)]; set => this[nameof(EditorExpander3)] = value; }
        /// <summary>
        /// The port name is kept as free text, and nothing here checks that a port of that name
        /// exists.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("COM1")]
        public string PortName { get => (string)this[nameof(PortName)]; set => this[nameof(PortName)] = value; }
        /// <summary>
        /// Together with the next two settings, this defaults the line to 19200 baud, even parity
        /// and one stop bit.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("19200")]
        public int BaudRate { get => (int)this[nameof(BaudRate)]; set => this[nameof(BaudRate)] = value; }
        /// <summary>
        /// Parity and StopBits are System.IO.Ports enums, so their defaults are member names parsed
        /// into those types.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Even")]
        public Parity Parity { get => (Parity)this[nameof(Parity)]; set => this[nameof(Parity)] = value; }
        [UserScopedSetting, DefaultSettingValue("One")]
        public StopBits StopBits { get => (StopBits)this[nameof(StopBits)]; set => this[nameof(StopBits)] = value; }
        /// <summary>
        /// As a byte, the address can only hold 0 to 255, and the default is 1.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public byte SlaveAddress { get => (byte)this[nameof(SlaveAddress)]; set => this[nameof(SlaveAddress)] = value; }
    }
}
