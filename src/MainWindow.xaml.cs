/*
 * Hosts one gateway configuration document and drives a connected device through the shared
 * communicator. Assigning a document builds view models for the overview, the two lines and their
 * new-device lists, places them in the tables and the side channel panel, and links them through
 * shared selection listeners. The selected tab or the focused table decides the editing target
 * that the clipboard and delete commands act on. Connect reads the device configuration and then
 * starts polling. Opening a file or clearing while connected writes to the device, reloads it and
 * restarts polling, using cancellation sources that are replaced between phases. Window layout is
 * restored from the settings provider at startup and saved on close, under separate viewer or
 * editor keys.
 */
using EnOceanTools;
using EnOceanTools.Communication;
using EnOceanTools.Data;
using EnOceanTools.Utils;
using EnOceanTools.Views;
using Firvena.Gateway;
using OneWireTool.Data;
using OneWireTool.ViewModels;
using OneWireTool.Views;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using AppResources = OneWireTool.Properties.Resources;

namespace OneWireTool
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Replacing this changes what the connect, disconnect and file commands talk to, but
		/// connectionControl keeps the communicator handed to it in the constructor.
		/// </summary>
		public ICommunicator Communicator { get { return _communicator; } set { _communicator = value; } }
		/// <summary>
		/// Rebuilds every view model and view for the new document, so the previous ones are simply
		/// dropped. A null value throws at value.Content. The order matters: channelEditor and the
		/// viewers must exist before AdjustChannelPanelAccordingSelectedTab hands them to the
		/// panel, and DocumentChanged fires last so subscribers see a fully wired window.
		/// </summary>
		public GatewayDocument Document {
			get{ return _document; }
			set {
				_document = value;
				Gateway = value.Content;

				// The overview view model covers both lines, and the interpreter view model is
				// built on top of it.
				overviewVM = new LineVM(value, Line.Both);
				line1VM = new LineVM(value, Line.Line1);
				line2VM = new LineVM(value, Line.Line2);
				newDeviceLine1VM = new NewDeviceVM (value, Line.Line1);
				newDeviceLine2VM = new NewDeviceVM (value, Line.Line2);
				gatewaySettingsOverview = new GatewaySettingsOverview ();
				gatewaySettingsOverview.Document = value;
				channelInterpreterVM = new ChannelInterpreterVM(value, overviewVM);

				channelPanel.Gateway = value.Content;
				channelEditor = new ChannelEditor ();
				channelEditor.Document = value;

				ChannelsOverview.Content = new ChannelsTable(overviewVM);
				ChannelsTable_Line1.Content = new ChannelsTable(line1VM);
				ChannelsTable_Line2.Content = new ChannelsTable(line2VM);
				ChannelsTable_NewDeviceLine1.Content = new NewDeviceTable (newDeviceLine1VM);
				ChannelsTable_NewDeviceLine2.Content = new NewDeviceTable (newDeviceLine2VM);
				GatewaySettings.Content = gatewaySettingsOverview;

				newDeviceLine1Viewer = new NewDeviceViewer (newDeviceLine1VM);
				newDeviceLine2Viewer = new NewDeviceViewer (newDeviceLine2VM);
				channelInterpreter = new ChannelInterpreter (channelInterpreterVM);

				// Hands the freshly built views to the panel for the tab that is currently
				// selected; for tab 0 the new-device view is whatever the selection handler last
				// chose, or null before any selection.
				AdjustChannelPanelAccordingSelectedTab(TabCtrl_Document);

				// All three line views share one editor instance, so editing from any table goes
				// through the same panel.
				overviewVM.ChannelEditor = channelEditor;
				line1VM.ChannelEditor = channelEditor;
				line2VM.ChannelEditor = channelEditor;

				// One listener is shared by the panel, editor, interpreter and line tables; any
				// selection made there reaches ChannelListener_SelectionChanged.
				channelListener = new SelectedChannelListener ();
				channelListener.SelectionChanged += ChannelListener_SelectionChanged;
				channelPanel.SelectedChannelListener = channelListener;
				channelEditor.SelectedChannelListener = channelListener;
				channelInterpreterVM.SelectedChannelListener = channelListener;
				overviewVM.SelectedChannelListener = channelListener;
				line1VM.SelectedChannelListener = channelListener;
				line2VM.SelectedChannelListener = channelListener;

				// The new-device tables get their own listener, so selecting in them neither moves
				// the channel selection nor triggers the overview viewer switch.
				newDeviceIndexListener = new SelectedChannelListener ();
				newDeviceLine1VM.SelectedChannelListener = newDeviceIndexListener;
				newDeviceLine2VM.SelectedChannelListener = newDeviceIndexListener;

				// Each view model is given this window's Dispatcher, which belongs to the UI
				// thread.
				overviewVM.Dispatcher = Dispatcher;
				line1VM.Dispatcher = Dispatcher;
				line2VM.Dispatcher = Dispatcher;
				newDeviceLine1VM.Dispatcher = Dispatcher;
				newDeviceLine2VM.Dispatcher = Dispatcher;

				DocumentChanged?.Invoke (value);
			}
		}

		IDocumentContainer _documentContainer;
		public IDocumentContainer DocumentContainer
		{
			get { return _documentContainer; }
			// The container is stored even when it does not hold a GatewayDocument; in that case
			// Document keeps its previous value. A null container throws.
			set {
				_documentContainer = value;
				if (value.Document is GatewayDocument doc)
					Document = doc;
			}
		}


		/// <summary>
		/// Set only through CreateEditor; Window_Closed uses it to choose which group of settings
		/// to save.
		/// </summary>
		public bool IsEditor { get; private set; }

		public event Action<GatewayDocument> DocumentChanged;
		IGateway Gateway { get; set; }
		SelectedChannelListener channelListener;
		SelectedChannelListener newDeviceIndexListener;
		LineVM overviewVM;
		LineVM line1VM;
		LineVM line2VM;
		NewDeviceVM newDeviceLine1VM;
		NewDeviceVM newDeviceLine2VM;
		GatewaySettingsOverview gatewaySettingsOverview;
		ChannelInterpreterVM channelInterpreterVM;
		ChannelEditor channelEditor;
		ChannelInterpreter channelInterpreter;
		NewDeviceViewer newDeviceViewerInOverview;
		NewDeviceViewer newDeviceLine1Viewer;
		NewDeviceViewer newDeviceLine2Viewer;
		/// <summary>
		/// Starts as the null-object target so the clipboard CanExecute handlers never dereference
		/// null before a tab is adjusted.
		/// </summary>
		IEditingTarget editingTarget = NullEditingTarget.Instance;
		/// <summary>
		/// The field initializer runs before the constructor body, so commands can use the
		/// communicator from the start.
		/// </summary>
		ICommunicator _communicator = App.CurrentApp.Communicator;
		/// <summary>
		/// Each source is non-null only while its operation runs; the connect, disconnect, open and
		/// clear handlers cancel cancelConnecting through null-conditional calls.
		/// </summary>
		CancellationTokenSource cancelConnecting = null;
		CancellationTokenSource cancelLoading = null;
		CancellationTokenSource cancelReading = null;
		GatewayDocument _document;
		/// <summary>
		/// True while an undo or redo worker is running; it disables both commands until the worker
		/// completes.
		/// </summary>
		bool isBusy;


		/// <summary>
		/// Main (viewer) constructor.
		/// </summary>
		public MainWindow()
		{
			// InitializeComponent must run first because the settings are written into named
			// elements. Restoring the tab index may raise SelectionChanged before any document
			// exists. Assigning DocumentContainer then builds the views and adjusts the panel for
			// the restored tab.
			InitializeComponent();
			connectionControl.Communicator = App.CurrentApp.Communicator;
			LoadUserSettings();
			DocumentContainer = App.CurrentApp.DefaultDocument;
		}

		/// <summary>
		/// Editor constructor.
		/// </summary>
		/// <returns>The editor.</returns>
		public static MainWindow CreateEditor()
		{
			// The object initializer runs after the constructor, so the viewer settings and the
			// default document are already applied; the editor settings then overwrite the layout.
			var mainWindow = new MainWindow { IsEditor = true };
			mainWindow.EditorLoadUserSettings(mainWindow);
			return mainWindow;
		}


		#region UserSettings

		/// <summary>
		/// These four helpers read the Grid row or column index attached to element and access that
		/// definition. The element must sit in grid, with an index inside its definitions, or the
		/// indexer throws.
		/// </summary>
		static void SetGridRowHeight(Grid grid, UIElement element, GridLength height)
		{
			var index = Grid.GetRow(element);
			grid.RowDefinitions[index].Height = height;
		}

		static void SetGridColWidth(Grid grid, UIElement element, GridLength width)
		{
			var index = Grid.GetColumn(element);
			grid.ColumnDefinitions[index].Width = width;
		}

		static GridLength GetGridRowHeight(Grid grid, UIElement element)
		{
			var index = Grid.GetRow(element);
			return grid.RowDefinitions[index].Height;
		}

		static GridLength GetGridColWidth(Grid grid, UIElement element)
		{
			var index = Grid.GetColumn(element);
			return grid.ColumnDefinitions[index].Width;
		}

		void AdjustChannelPanelAccordingSelectedTab(TabControl tabControl)
		{
			if (tabControl == null)
				return;

			switch (tabControl.SelectedIndex)
			{
				case 0:
					channelPanel.NewDeviceView = newDeviceViewerInOverview;
					channelPanel.ConfigurerView = channelEditor;
					channelPanel.InterpreterView = channelInterpreter;
					editingTarget = overviewVM;
					break;
				case 1:
					channelPanel.NewDeviceView = newDeviceLine1Viewer;
					channelPanel.ConfigurerView = channelEditor;
					channelPanel.InterpreterView = channelInterpreter;
					editingTarget = line1VM;
					break;
				case 2:
					channelPanel.NewDeviceView = newDeviceLine2Viewer;
					channelPanel.ConfigurerView = channelEditor;
					channelPanel.InterpreterView = channelInterpreter;
					editingTarget = line2VM;
					break;
				default:
					channelPanel.ConfigurerView = null;
					channelPanel.InterpreterView = null;
					editingTarget = NullEditingTarget.Instance;
					break;
			}

		}

		// Applies the current user settings to an editor.
		void EditorLoadUserSettings(MainWindow window)
		{
			var s = App.CurrentApp.SettingsProvider;
			window.Width = s.EditorWidth;
			window.Height = s.EditorHeight;

			// Top and Left both equal to -1 mean no saved position, so the window is centred. If
			// only one is -1, the values are used as given.
			if (s.EditorTop == -1 && s.EditorLeft == -1)
				window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			else
			{
				window.WindowStartupLocation = WindowStartupLocation.Manual;
				window.Top = s.EditorTop;
				window.Left = s.EditorLeft;
			}
			// A saved minimized state is restored as Normal, so the window never opens minimized.
			WindowState = s.EditorWindowState == WindowState.Minimized ? WindowState.Normal : s.EditorWindowState;

			// Setting the index raises the tab control's SelectionChanged, which adjusts the
			// channel panel.
			window.TabCtrl_Document.SelectedIndex = s.EditorTabIndex;

			// The first pair of splits are widths of grid_Main columns, found through the columns
			// of Grid_Left and ConfigurationArea. GridLength keeps its unit, so star and pixel
			// sizes round-trip unchanged.
			SetGridColWidth(window.grid_Main, window.Grid_Left, s.EditorSplit1_1);
			SetGridColWidth(window.grid_Main, window.ConfigurationArea, s.EditorSplit1_2);
			window.col0_NewDevice1.Width = s.EditorSplit2_1;
			window.col2_NewDevice1.Width = s.EditorSplit2_2;
			window.channelPanel.expand_NewDevice.IsExpanded = s.EditorExpander1;
			window.channelPanel.expand_Configurer.IsExpanded = s.EditorExpander2;
			window.channelPanel.expand_Interpreter.IsExpanded = s.EditorExpander3;
		}

		// Stores the relevant settings of this editor.
		void EditorSaveUserSettings(MainWindow window)
		{
			var s = App.CurrentApp.SettingsProvider;

			// Mirrors EditorLoadUserSettings field for field, so every value written here is read
			// back there on the next editor start.
			s.EditorWidth = window.Width;
			s.EditorHeight = window.Height;
			s.EditorTop = window.Top;
			s.EditorLeft = window.Left;
			s.EditorWindowState = window.WindowState;

			s.EditorTabIndex = window.TabCtrl_Document.SelectedIndex;

			s.EditorSplit1_1 = GetGridColWidth(window.grid_Main, window.Grid_Left);
			s.EditorSplit1_2 = GetGridColWidth(window.grid_Main, window.ConfigurationArea);
			s.EditorSplit2_1 = window.col0_NewDevice1.Width;
			s.EditorSplit2_2 = window.col2_NewDevice1.Width;

			s.EditorExpander1 = window.channelPanel.expand_NewDevice.IsExpanded;
			s.EditorExpander2 = window.channelPanel.expand_Configurer.IsExpanded;
			s.EditorExpander3 = window.channelPanel.expand_Interpreter.IsExpanded;
		}

		// Applies the current user settings to this viewer.
		void LoadUserSettings()
		{
			var s = App.CurrentApp.SettingsProvider;

			Width = s.MainWidth;
			Height = s.MainHeight;

			// Same -1 sentinel as the editor version; here the else branch only assigns Top and
			// Left.
			if (s.MainTop == -1 && s.MainLeft == -1)
				WindowStartupLocation = WindowStartupLocation.CenterScreen;
			else
			{
				Top = s.MainTop;
				Left = s.MainLeft;
			}
			WindowState = s.MainWindowState == WindowState.Minimized ? WindowState.Normal : s.MainWindowState;

			TabCtrl_Document.SelectedIndex = s.MainTabIndex;

			SetGridColWidth(grid_Main, Grid_Left, s.MainSplit1_1);
			SetGridColWidth(grid_Main, ConfigurationArea, s.MainSplit1_2);
			col0_NewDevice1.Width = s.MainSplit2_1;
			col2_NewDevice1.Width = s.MainSplit2_2;
			channelPanel.expand_NewDevice.IsExpanded = s.MainExpander1;
			channelPanel.expand_Configurer.IsExpanded = s.MainExpander2;
			channelPanel.expand_Interpreter.IsExpanded = s.MainExpander3;
		}

		// Saves the relevant settings of this viewer.
		void SaveUserSettings()
		{
			var s = App.CurrentApp.SettingsProvider;

			// Writes the Main* keys that LoadUserSettings reads back, so viewer and editor layouts
			// never overwrite each other.
			s.MainWidth = Width;
			s.MainHeight = Height;
			s.MainTop = Top;
			s.MainLeft = Left;
			s.MainWindowState = WindowState;

			s.MainTabIndex = TabCtrl_Document.SelectedIndex;

			s.MainSplit1_1 = GetGridColWidth(grid_Main, Grid_Left);
			s.MainSplit1_2 = GetGridColWidth(grid_Main, ConfigurationArea);
			s.MainSplit2_1 = col0_NewDevice1.Width;
			s.MainSplit2_2 = col2_NewDevice1.Width;

			s.MainExpander1 = channelPanel.expand_NewDevice.IsExpanded;
			s.MainExpander2 = channelPanel.expand_Configurer.IsExpanded;
			s.MainExpander3 = channelPanel.expand_Interpreter.IsExpanded;
		}
		#endregion UserSettings

		/// <summary>
		/// Any message without an explicit colour is shown in black, which resets an earlier red
		/// error colour.
		/// </summary>
		void SetStatusInfo(string text, Brush color = null)
		{
			TextBlock_StatusInfo.Text = text;
			if (color == null)
				TextBlock_StatusInfo.Foreground = Brushes.Black;
			else
				TextBlock_StatusInfo.Foreground = color;
		}

		private void ChannelListener_SelectionChanged(object sender, EventArgs e)
		{
			int index = channelListener.FirstSelectedChannel;
			if (line1VM.IsChannelWithinBounds(index))
				SetNewDeviceViewerInOverview(newDeviceLine1Viewer);
			else if (line2VM.IsChannelWithinBounds(index))
				SetNewDeviceViewerInOverview(newDeviceLine2Viewer);
			else
				SetNewDeviceViewerInOverview(null);

			// Keeps the field and the panel in step, so switching back to tab 0 hands the same
			// viewer to the panel again.
			void SetNewDeviceViewerInOverview(NewDeviceViewer viewer)
			{
				newDeviceViewerInOverview = viewer;
				channelPanel.NewDeviceView = viewer;
			}
		}

		#region Event Handlers

		/// <summary>
		/// Layout is saved to the editor keys or the viewer keys depending on how the window was
		/// created.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			if (IsEditor)
				EditorSaveUserSettings(this);
			else
				SaveUserSettings();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
		}

		#region Command Bindings

		private void CommandBindingAlways_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void CommandBindingUpdatePorts_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = connectionControl.CanUpdatePorts();
		}

		/// <summary>
		/// Forwards the command to connectionControl. When the forwarded execution bubbles back
		/// with connectionControl as its source, the check returns early instead of forwarding
		/// again.
		/// </summary>
		private void CommandBindingUpdatePorts_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.OriginalSource == connectionControl)
				return;
			CustomCommands.UpdatePorts.Execute(null, connectionControl);
		}

		private void CommandBindingNew_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// A new file opens in a separate DocumentEditor window and never replaces this window's
		/// document. Failures go to the status bar and an error box.
		/// </summary>
		private void CommandBindingNew_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// create default file
				var data = App.CreateData();
				new DocumentEditor("New file", data);
			}
			catch (Exception ex)
			{
				SetStatusInfo("Error: " + ex.Message, Brushes.Red);
				this.ShowErrorBox(ex.Message, "New File");
			}
		}

		private void CommandBindingOpenFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// The file is parsed as the current gateway's runtime type. When disconnected it replaces
		/// this window's document. When connected, Yes writes it to the device and No opens it in
		/// an editor. Closing the box matches no case and does nothing.
		/// </summary>
		private async void CommandBindingOpenFile_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var openFileDialog = new OpenFileDialog
			{
				Title = "Open Configuration File",
				Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*"
			};
			if (openFileDialog.ShowDialog() == true)
			{
				try
				{
					var data = (IGateway)GlobalCommandHandlers.OpenFile(openFileDialog.FileName, Gateway.GetType()).ConfigurationData;
					if (!_communicator.IsConnected)
					{
						DocumentContainer = App.CreateDocument(openFileDialog.FileName, data);
						SetStatusInfo("Disconnected - File opened: '" + openFileDialog.FileName + "'.");
						return;
					}

					switch (this.ShowQuestionBox("Overwrite gateway configuration now?\nSelect \"No\" to open the file without changes to the connected gateway.", "Open File"))
					{
						case MessageBoxResult.Yes:
							// Clears the undo/redo history before the device configuration is
							// replaced.
							EnOceanTools.Data.MementoHelpers.ResetHistory<IInterpretedOneWireModbusGateway>(Document);
							// Cancels a connect still in progress so its configuration read stops
							// before this write starts.
							cancelConnecting?.Cancel();
							cancelLoading = new CancellationTokenSource();
							var progressInfo = new ProgressInfoView() { Owner = this, CancellationTokenSource = cancelLoading };
							progressInfo.Show();
							try
							{
								var cToken = cancelLoading.Token;
								var canceledString = "File loading canceled.";
								// The callback reads canceledString at the moment cancellation
								// fires. After the reassignment further down, a cancel during
								// reloading shows "Reading canceled." instead of the file message.
								cToken.Register(() => { progressInfo.OperationText = canceledString; SetStatusInfo(canceledString); });

								progressInfo.OperationText = "Overwriting gateway configuration from file '" + openFileDialog.FileName + "'...";
								SetStatusInfo("Connected - Overwriting gateway configuration from file '" + openFileDialog.FileName + "'...");
								await Task.Run(() => Gateway.SaveConfigFrom(data, cToken));

								// A cancelled write leaves the token cancelled, so a fresh source
								// is created for the reload. The progress view is pointed at it,
								// and cancelling this second phase also disconnects.
								if (cToken.IsCancellationRequested)
								{
									// wait a bit because UART stream needs some time to restart
									await Task.Run(() => Thread.Sleep(500));
									cancelLoading = new CancellationTokenSource();
									progressInfo.CancellationTokenSource = cancelLoading;
									cToken = cancelLoading.Token;
									cToken.Register(() =>
									{
										progressInfo.OperationText = "Reading canceled.";
										SetStatusInfo("Reading canceled.", Brushes.Red);
										CustomCommands.Disconnect.Execute(null, this);
									});
								}

								progressInfo.OperationText = "Reloading gateway configuration...";
								SetStatusInfo("Connected - Reloading gateway configuration...");
								canceledString = "Reading canceled.";
								// The reload runs on a pool thread with whichever token is
								// current, and polling restarts afterwards.
								await Task.Run(() => Gateway.LoadConfig(cToken));
								Gateway.GetPoller().StartPolling();
								SetStatusInfo("Connected (polling) - Refreshing volatile data...");
							}
							finally
							{
								// Closes the progress view and disposes the current loading source
								// even when a step throws; the exception still reaches the outer
								// catch.
								progressInfo.Close();
								cancelLoading.Dispose();
								cancelLoading = null;
							}
							break;
						case MessageBoxResult.No:
							new DocumentEditor(openFileDialog.FileName, data);
							break;
					}
				}
				catch (Exception ex)
				{
					SetStatusInfo("Error: " + ex.Message, Brushes.Red);
					this.ShowErrorBox(ex.Message, "Open File");
				}
			}
		}

		private void CommandBindingOpenInEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void CommandBindingOpenInEditor_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var openFileDialog = new OpenFileDialog
			{
				Title = "Open Configuration File in Editor",
				Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*"
			};
			if (openFileDialog.ShowDialog() == true)
			{
				try
				{
					// A document whose content is not an IGateway fails the cast and lands in the
					// catch, like any read error.
					var data = (IGateway)GlobalCommandHandlers.OpenFile(openFileDialog.FileName, Gateway.GetType()).ConfigurationData;
					new DocumentEditor(openFileDialog.FileName, data); // open config in editor window
				}
				catch (Exception ex)
				{
					SetStatusInfo("Error: " + ex.Message, Brushes.Red);
					this.ShowErrorBox(ex.Message, "Open File in Editor");
				}
			}
		}

		private void CommandBindingSaveFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// If the document's FileName points to an existing file, it is overwritten without a
		/// dialog; otherwise the user picks a path. File.Exists returns false for a null name, so
		/// unsaved documents take the dialog path.
		/// </summary>
		private void CommandBindingSaveFile_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			string fileName = Document.FileName;
			try
			{
				if (File.Exists(fileName))
				{
					DoSave();
					return;
				}

				var saveFileDialog = new SaveFileDialog
				{
					Title = "Save Configuration File",
					Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*"
				};
				if (saveFileDialog.ShowDialog() == true)
				{
					fileName = saveFileDialog.FileName;
					DoSave();
				}
			}
			catch (Exception ex)
			{
				this.ShowErrorBox(ex.Message, "Save File");
			}

			// Captures the local fileName variable, so the path chosen in the dialog is the one
			// written.
			void DoSave()
			{
				GlobalCommandHandlers.SaveFile(fileName, Gateway);
			}
		}

		private void CommandBindingSaveAs_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void CommandBindingSaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var saveFileDialog = new SaveFileDialog
			{
				Title = "Save Configuration File As",
				Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*"
			};
			if (saveFileDialog.ShowDialog() == true)
			{
				try
				{
					// Writes the current gateway to the chosen path; Document.FileName is not
					// changed here.
					GlobalCommandHandlers.SaveFile(saveFileDialog.FileName, Gateway);
				}
				catch (Exception ex)
				{
					this.ShowErrorBox(ex.Message, "Save File As");
				}
			}
		}

		private void CommandBindingExit_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void CommandBindingExit_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		private void CommandBindingUndo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// With no document the handler returns early, and CanExecute keeps its default of
			// false.
			if (Document == null)
				return;
			// Undo is also disabled while a new-device list is the editing target.
			e.CanExecute = !isBusy && Document.UndoRedoHistory.CanUndo && !(editingTarget is NewDeviceVM);
		}

		private void CommandBindingUndo_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Undo runs on a background worker. If the next history entry reports progress, its
			// events are forwarded to the worker and its Cancel flag follows the worker's
			// CancellationPending. BeginUpdate and EndUpdate bracket the change even if Undo
			// throws. Setting isBusy before the start and clearing it on completion, followed by
			// InvalidateRequerySuggested, re-enables the commands.
			var bw = BackgroundWorkerBuilder.CreateWorkerGui(true, true);
			if (Document.UndoRedoHistory.PeekUndo() is IHaveProgressInfo progressSource)
				progressSource.ProgressChanged += (ss, ee) => { bw.ReportProgress(ee.ProgressInfo.Percentage, ee.ProgressInfo); ee.Cancel = bw.CancellationPending; };
			bw.DoWork += (ss, ee) => { try { Document.Content.BeginUpdate(); Document.UndoRedoHistory.Undo(); } finally { Document.Content.EndUpdate(); } };
			bw.RunWorkerCompleted += (ss, ee) => { isBusy = false; CommandManager.InvalidateRequerySuggested(); ee.RaiseExceptionIfNecessary(); };
			isBusy = true;
			bw.RunWorkerAsync();
		}

		private void CommandBindingRedo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (Document == null) return;
			e.CanExecute = !isBusy && Document.UndoRedoHistory.CanRedo;
		}

		private void CommandBindingRedo_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var bw = BackgroundWorkerBuilder.CreateWorkerGui(true, true);
			if (Document.UndoRedoHistory.PeekRedo() is IHaveProgressInfo progressSource)
				progressSource.ProgressChanged += (ss, ee) => { bw.ReportProgress(ee.ProgressInfo.Percentage, ee.ProgressInfo); ee.Cancel = bw.CancellationPending; };
			// Unlike undo, exceptions are caught inside DoWork and wrapped in a WorkerResult. The
			// completion handler then raises them from that result on the UI thread.
			bw.DoWork += (ss, ee) => { try { Document.Content.BeginUpdate(); Document.UndoRedoHistory.Redo(); } catch(Exception ex) {ee.Result = WorkerResult.CreateException(ex); return; } finally { Document.Content.EndUpdate(); } ee.Result = WorkerResult.Null; };
			bw.RunWorkerCompleted += (ss, ee) => { isBusy = false; CommandManager.InvalidateRequerySuggested(); (ee.Result as WorkerResult).RaiseExceptionIfNecessary(); };
			isBusy = true;
			bw.RunWorkerAsync();
		}

		private void CommandBindingCopy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The clipboard and delete commands below all go to editingTarget, which follows the
			// selected tab and the last focused table.
			e.CanExecute = editingTarget.CanCopy;
		}

		private void CommandBindingCopy_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			editingTarget.Copy();			
		}

		private void CommandBindingPaste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = editingTarget.CanPaste;
		}

		private void CommandBindingPaste_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			editingTarget.Paste();			
		}

		private void CommandBindingCut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = editingTarget.CanCut;
		}

		private void CommandBindingCut_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			editingTarget.Cut();			
		}

		private void CommandBindingDelete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = editingTarget.CanDelete;
		}

		private void CommandBindingDelete_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			editingTarget.Delete();
		}

		private void CommandBindingConnect_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !_communicator.IsConnected;
		}

		/// <summary>
		/// The cancel callback also disconnects. The token is not passed to ConnectAsync, so a
		/// cancel during that phase takes effect only through the callback and the configuration
		/// read.
		/// </summary>
		private async void CommandBindingConnect_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_communicator.IsConnected)
				return;

			try
			{
				cancelConnecting = new CancellationTokenSource();
				var progressInfo = new ProgressInfoView() { Owner = this, CancellationTokenSource = cancelConnecting };
				progressInfo.Show();
				try
				{
					var cToken = cancelConnecting.Token;
					cToken.Register(() => { progressInfo.OperationText = "Connecting canceled."; SetStatusInfo("Connecting canceled.", Brushes.Red); CustomCommands.Disconnect.Execute(null, this); });

					progressInfo.OperationText = "Connecting...";
					SetStatusInfo("Connecting...");
					await GlobalCommandHandlers.ConnectAsync(_communicator);

					progressInfo.OperationText = "Reading gateway configuration...";
					SetStatusInfo("Connected - Reading gateway configuration...");
					// After reading, a cancelled token returns before polling starts; the finally
					// block still disposes and clears cancelConnecting.
					await Task.Run(() => Gateway.LoadConfig(cToken));
					progressInfo.Close();
					if (cToken.IsCancellationRequested)
						return;

					progressInfo.OperationText = "Entering polling loop...";
					SetStatusInfo("Connected - Configuration reading done. Entering polling loop...");
					Gateway.GetPoller().StartPolling();

					// cancelConnecting stays set during this two-second pause, so a disconnect
					// issued now still cancels it.
					await Task.Delay(2000);
					SetStatusInfo("Connected (polling) - Refreshing volatile data...");
				}
				finally
				{
					progressInfo.Close();
					cancelConnecting.Dispose();
					cancelConnecting = null;
				}
			}
			catch (Exception ex)
			{
				SetStatusInfo("Error: " + ex.Message, Brushes.Red);
				this.ShowErrorBox(ex.Message, "Connect");
			}
		}

		private void CommandBindingDisconnect_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _communicator.IsConnected;
		}

		private async void CommandBindingDisconnect_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// Polling stops and any pending connect is cancelled first. The 500 ms wait runs
				// on a pool thread, keeping the UI responsive, before the communicator is closed.
				Gateway.GetPoller().StopPolling();
				cancelConnecting?.Cancel();

				await Task.Run(() => Thread.Sleep(500));
				_communicator.Disconnect();
				SetStatusInfo("Disconnected");
				CommandManager.InvalidateRequerySuggested();
			}
			catch (Exception ex)
			{
				SetStatusInfo("Error: " + ex.Message, Brushes.Red);
				this.ShowErrorBox(ex.Message, "Disconnect");
			}
		}

		private void CommandBindingCommSet_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Opens the settings window without blocking this one. The Closed handler attached
			// afterwards does nothing.
			Window window = new CommSettingWindow(App.CurrentApp.SettingsProvider);
			window.Owner = this;
			window.Show();
			window.Closed += (Object d, System.EventArgs s) =>
			{
			};
		}

		private void CommandBindingTemplateEditor_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// intentionally left blank
		}

		private async void FirmwareLoader_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// disconnect
				CustomCommands.Disconnect.Execute(null, this);
				await Task.Run(() => Thread.Sleep(2200));

				// hide all windows
				foreach (Window w in Application.Current.Windows)
				{
					// Each window's prior visibility is stored in its Tag, so the finally block
					// shows only the windows that were visible.
					w.Tag = w.Visibility == Visibility.Visible;
					w.Hide();
				}

				// call firmware loader application
				var sParam = App.CurrentApp.SettingsProvider;
				// The arguments are space-separated: port name, baud rate, parity and stop bits as
				// integer enum values, and slave address. For example, COM3, 9600, parity value 0,
				// stop-bits value 1 and address 5 give "COM3 9600 0 1 5".
				var strParam = sParam.PortName + " " + sParam.BaudRate + " " + (int)sParam.Parity + " " + (int)sParam.StopBits + " " + sParam.SlaveAddress;
				// WaitForExit blocks the UI thread until the loader exits; the windows are hidden
				// meanwhile.
				using (Process p = Process.Start(AppResources.FirmwareLoaderFilePath, strParam))
					p.WaitForExit();
			}
			catch (Exception ex)
			{
				SetStatusInfo("Error: " + ex.Message, Brushes.Red);
				this.ShowErrorBox(ex.Message, "Firmware Loader");
			}
			finally
			{
				// Runs even after an error, restoring the windows and issuing a reconnect.
				foreach (Window w in Application.Current.Windows)
				{
					if((bool)w.Tag)
						w.Show();
				}
				// reconnect
				CustomCommands.Connect.Execute(null, this);
			}
		}

		private async void ClearGateway_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The default configuration is loaded from the embedded resource before the
				// question is shown, so a load error is reported even if the user would cancel.
				var path = "pack://application:,,,/OneWireTool;component/Resources/defaultConfig.xml";
				var data = (IGateway)GlobalCommandHandlers.OpenFileResource(new Uri(path), Gateway.GetType()).ConfigurationData;
				// Cancel is the default button. When disconnected, the default configuration
				// simply replaces the document; when connected, it goes through the same write,
				// reload and poll sequence as opening a file.
				if (MessageBox.Show("All channels will be deleted.", "Clear Gateway", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel) == MessageBoxResult.OK)
				{
					if (!_communicator.IsConnected)
					{
						DocumentContainer = App.CreateDocument(data);
						return;
					}

					EnOceanTools.Data.MementoHelpers.ResetHistory<IInterpretedOneWireModbusGateway>(Document);
					cancelConnecting?.Cancel();
					cancelLoading = new CancellationTokenSource();
					var progressInfo = new ProgressInfoView() { Owner = this, CancellationTokenSource = cancelLoading };
					progressInfo.Show();
					try
					{
						var cToken = cancelLoading.Token;
						var canceledString = "File loading canceled.";
						cToken.Register(() => { progressInfo.OperationText = canceledString; SetStatusInfo(canceledString); });

						progressInfo.OperationText = "Overwriting gateway configuration from file '" + path + "'...";
						SetStatusInfo("Connected - Overwriting gateway configuration from file '" + path + "'...");
						await Task.Run(() => Gateway.SaveConfigFrom(data, cToken));

						if (cToken.IsCancellationRequested)
						{
							// wait a bit because UART stream needs some time to restart
							await Task.Run(() => Thread.Sleep(500));
							cancelLoading = new CancellationTokenSource();
							progressInfo.CancellationTokenSource = cancelLoading;
							cToken = cancelLoading.Token;
							cToken.Register(() =>
							{
								progressInfo.OperationText = "Reading canceled.";
								SetStatusInfo("Reading canceled.", Brushes.Red);
								CustomCommands.Disconnect.Execute(null, this);
							});
						}

						progressInfo.OperationText = "Reloading gateway configuration...";
						SetStatusInfo("Connected - Reloading gateway configuration...");
						canceledString = "Reading canceled.";
						await Task.Run(() => Gateway.LoadConfig(cToken));
						Gateway.GetPoller().StartPolling();
						SetStatusInfo("Connected (polling) - Refreshing volatile data...");
					}
					finally
					{
						progressInfo.Close();
						cancelLoading.Dispose();
						cancelLoading = null;
					}
				}
			}
			catch (Exception ex)
			{
				SetStatusInfo("Error: " + ex.Message, Brushes.Red);
				this.ShowErrorBox(ex.Message, "Clear Gateway");
			}
		}

		private void CommandBindingShowManual_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Opens the help file through the shell; opening the changelog below works the same
			// way.
			Process.Start(AppResources.HelpFilePath);
		}
		#endregion Command Bindings

		#region MenuItems
		private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
		{
			// The About window is modal and owned by this window.
			var aboutWindow = new OneWireTool.About.AboutWindow(this) { Owner = this };
			aboutWindow.ShowDialog();
		}

		private void MenuItemChangelog_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(AppResources.ChangelogFilePath);
		}

		private void MI_FlushDebugOutput_Click(object sender, RoutedEventArgs e)
		{
			// Only shows the confirmation text; this method itself writes no file.
			this.ShowInformationBox("The debug output has been flushed to the file 'debugLog.txt'.", "Save Debug Output");
		}
		#endregion

		#endregion Event Handlers

		private void TabCtrl_Document_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged bubbles up from selectors nested inside the tabs. Comparing sender
			// with OriginalSource limits the reaction to the tab control's own changes.
			if (sender != e.OriginalSource)
				return;

			AdjustChannelPanelAccordingSelectedTab(sender as TabControl);
		}

		private void ChannelsTable_Line1_GotFocus(object sender, RoutedEventArgs e)
		{
			// Focusing a table makes its view model the editing target, overriding the tab-based
			// choice until the tab changes again.
			editingTarget = line1VM;
		}

		private void ChannelsTable_Line2_GotFocus(object sender, RoutedEventArgs e)
		{
			editingTarget = line2VM;
		}

		private void ChannelsTable_NewDeviceLine1_GotFocus(object sender, RoutedEventArgs e)
		{
			// Focusing a new-device table makes its view model the target, which also disables
			// Undo through the NewDeviceVM check.
			editingTarget = newDeviceLine1VM;
		}

		private void ChannelsTable_NewDeviceLine2_GotFocus(object sender, RoutedEventArgs e)
		{
			editingTarget = newDeviceLine2VM;
		}
	}
}
