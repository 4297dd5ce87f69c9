// Replacement of the maker's tools library (EnOceanTools), written from the calls of OneWire Tool.
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using EnOceanTools.Communication;
using Firvena.Gateway;

namespace EnOceanTools
{
    /// <summary>What the Edit menu works on.</summary>
    public interface IEditingTarget
    {
        bool CanUndo { get; }
        bool CanRedo { get; }
        bool CanCopy { get; }
        bool CanPaste { get; }
        bool CanCut { get; }
        bool CanDelete { get; }
        void Undo();
        void Redo();
        void Copy();
        void Paste();
        void Cut();
        void Delete();
    }

    /// <summary>An editing target on which nothing can be done.</summary>
    public class NullEditingTarget : IEditingTarget
    {
        public static readonly NullEditingTarget Instance = new NullEditingTarget();

        private NullEditingTarget() { }

        public bool CanUndo => false;
        public bool CanRedo => false;
        public bool CanCopy => false;
        public bool CanPaste => false;
        public bool CanCut => false;
        public bool CanDelete => false;
        public void Undo() { }
        public void Redo() { }
        public void Copy() { }
        public void Paste() { }
        public void Cut() { }
        public void Delete() { }
    }

    public static class CustomCommands
    {
        public static readonly RoutedUICommand Connect = new RoutedUICommand("Connect", "Connect", typeof(CustomCommands));
        public static readonly RoutedUICommand Disconnect = new RoutedUICommand("Disconnect", "Disconnect", typeof(CustomCommands));
        public static readonly RoutedUICommand UpdatePorts = new RoutedUICommand("Update Ports", "UpdatePorts", typeof(CustomCommands));
        public static readonly RoutedUICommand OpenInEditor = new RoutedUICommand("Open in Editor", "OpenInEditor", typeof(CustomCommands));
        public static readonly RoutedUICommand CommSettings = new RoutedUICommand("Communication Settings", "CommSettings", typeof(CustomCommands));
        public static readonly RoutedUICommand TemplateEditor = new RoutedUICommand("Template Editor", "TemplateEditor", typeof(CustomCommands));
    }

    /// <summary>An opened configuration file.</summary>
    public class ConfigurationFile
    {
        public ConfigurationFile(object configurationData)
        {
            ConfigurationData = configurationData;
        }

        public object ConfigurationData { get; }
    }

    public static class GlobalCommandHandlers
    {
        /// <summary>Reads a configuration file (XML) as an object of the given type.</summary>
        public static ConfigurationFile OpenFile(string fileName, Type type) => Read(File.OpenRead(fileName), type);

        /// <summary>Reads a configuration file (XML) from a pack URI resource as an object of the given type.</summary>
        public static ConfigurationFile OpenFileResource(Uri uri, Type type) => Read(Application.GetResourceStream(uri).Stream, type);

        private static ConfigurationFile Read(Stream stream, Type type)
        {
            using (stream)
                return new ConfigurationFile(new XmlSerializer(type).Deserialize(stream));
        }

        public static void SaveFile(string fileName, IGateway gateway)
        {
            using (var stream = File.Create(fileName))
                new XmlSerializer(gateway.GetType()).Serialize(stream, gateway);
        }

        public static Task ConnectAsync(ICommunicator communicator) => Task.Run(() => communicator.Connect());
    }
}

namespace EnOceanTools.IO
{
    /// <summary>Objects on the clipboard as XML text.</summary>
    public static class ClipboardXml
    {
        public static bool CanPaste() => Clipboard.ContainsText();

        public static bool TrySave<T>(T data)
        {
            try
            {
                var text = new StringWriter();
                new XmlSerializer(typeof(T)).Serialize(text, data);
                Clipboard.SetText(text.ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>False when the clipboard holds no such data.</summary>
        public static bool TryLoad<T>(out T data)
        {
            data = default(T);
            try
            {
                data = (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(Clipboard.GetText()));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace EnOceanTools.Utils
{
    public static class MessageBoxExtensions
    {
        public static void ShowErrorBox(this Window owner, string message, string caption)
            => MessageBox.Show(owner, message, caption, MessageBoxButton.OK, MessageBoxImage.Error);

        public static void ShowInformationBox(this Window owner, string message, string caption)
            => MessageBox.Show(owner, message, caption, MessageBoxButton.OK, MessageBoxImage.Information);

        public static MessageBoxResult ShowQuestionBox(this Window owner, string message, string caption)
            => MessageBox.Show(owner, message, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
    }
}

namespace EnOceanTools.About
{
    public interface IAboutDataProvider
    {
        string ExeDirectory { get; }
        string ExePath { get; }
        string Title { get; }
        string Version { get; }
        string Description { get; }
        string ReleaseDate { get; }
        string Product { get; }
        string Copyright { get; }
        string Company { get; }
        Link CompanyLink { get; }
        Link CompanyMailLink { get; }
    }

    public class Link
    {
        public Link(string text, string uri)
        {
            Text = text;
            Uri = uri;
        }

        public string Text { get; }
        public string Uri { get; }
    }
}
