/*
 * Opens a gateway configuration file in a separate editor window: a new MainWindow with the
 * communication and firmware menus hidden, their command bindings removed, and the connection
 * controls hidden. The status bar shows the opened file name until the gateway data raises
 * DataRefreshed; from then on it shows a red 'Unsaved file.' note. When the window switches to
 * another document, that document's content is hooked the same way, so the note keeps following
 * edits.
 */
using EnOceanTools.Communication;
using Firvena.Gateway;
using OneWireTool.Data;

namespace OneWireTool.Views
{
    public class DocumentEditor
    {
        private readonly MainWindow main = null;
        private readonly MainWindow editor = null;
        private IGateway editorData = null;

        public DocumentEditor(string fileName, IGateway data)
        {
            main = System.Windows.Application.Current.MainWindow as MainWindow;
            editor = CreateEditor();
            SetStatusInfo(editor, "File opened: " + fileName);
            editorData = data;
            // Any refresh of the gateway data counts as an unsaved change.
            editorData.DataRefreshed += (s, e) => SetFileChanged(editor);
            editor.DocumentContainer = App.CreateDocument(fileName, data);
            // A document replaced in the window gets its content hooked too, so later edits still
            // mark the file as unsaved.
            editor.DocumentChanged += d =>
            {
                editorData = d.Content;
                editorData.DataRefreshed += (s, e) => SetFileChanged(editor);
            };
            editor.Show();
        }

        private static MainWindow CreateEditor()
        {
            MainWindow editor = MainWindow.CreateEditor();
            DisableCommand(editor.MI_Comunication, editor.CommandBindings);
            DisableCommand(editor.MI_FirmwareLoader, editor.CommandBindings);
            editor.Sep_FirmwareLoader.Visibility = System.Windows.Visibility.Collapsed;
            editor.ConnectionControl.Visibility = System.Windows.Visibility.Collapsed;
            editor.Communicator = new ModbusRTUCommunicator(App.CurrentApp.SettingsProvider);
            editor.Title += " - Config File Editor";
            return editor;
        }

        public void SetFileChanged(MainWindow main)
        {
            void act() => SetStatusInfo(main, "Unsaved file.", System.Windows.Media.Brushes.Red);
            // Callers may be on any thread: off the UI thread, Invoke runs the status update
            // synchronously on the window's dispatcher; on it, the update runs directly.
            if (!main.Dispatcher.CheckAccess())
                main.Dispatcher.Invoke(act);
            else
                act();
        }

        private static void SetStatusInfo(MainWindow main, string text, System.Windows.Media.Brush color = null)
        {
            main.TextBlock_StatusInfo.Text = text;
            // Without a brush the text goes back to black, so a later plain message clears the red
            // warning colour.
            if (color == null)
                main.TextBlock_StatusInfo.Foreground = System.Windows.Media.Brushes.Black;
            else
                main.TextBlock_StatusInfo.Foreground = color;
        }

        private static void SetGridRowZero(System.Windows.Controls.Grid grid, System.Windows.UIElement element)
        {
            int indx = System.Windows.Controls.Grid.GetRow(element);
            grid.RowDefinitions[indx].Height = new System.Windows.GridLength(0);
        }

        private static void DisableCommand(System.Windows.Controls.MenuItem mi, System.Windows.Input.CommandBindingCollection bindings)
        {
            mi.Visibility = System.Windows.Visibility.Collapsed;
            if (mi.Command != null)
            {
                // Bindings are copied to an array first because removing items from the collection
                // while enumerating it would break the enumeration.
                System.Windows.Input.CommandBinding[] tmp = new System.Windows.Input.CommandBinding[bindings.Count];
                bindings.CopyTo(tmp, 0);
                foreach (var item in tmp)
                    if (mi.Command == item.Command)
                        bindings.Remove(item);
            }

            // Submenus are handled recursively: separators are only hidden, other items are hidden
            // and their bindings removed.
            if (mi.Items.Count > 0)
                foreach (var item in mi.Items)
                {
                    if (item is System.Windows.Controls.Separator sep)
                        sep.Visibility = System.Windows.Visibility.Collapsed;
                    else
                        DisableCommand(item as System.Windows.Controls.MenuItem, bindings);
                }
        }
    }
}
