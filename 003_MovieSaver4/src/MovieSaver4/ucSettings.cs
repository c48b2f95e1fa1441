/*
 * Loads stored settings from the registry into the panel's controls and writes changes back:
 * checkboxes save as they are clicked, the FFmpeg path saves when picked in the file dialog, and
 * the desired quality saves when the panel is closed. The parallel-downloads combo box shows a
 * mixed list of localized header strings and numbers; selecting a number saves it. While
 * _isInitialized is false, the constructor and the relabel step can change the selection without
 * saving it. The first saved number selection starts a background worker that opens the flyout by
 * growing its height in steps.
 */
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace MovieSaver4
{
    public partial class ucSettings : UserControl
    {
        // Fields
        private MainWindow _mainWindow;
        /// <summary>
        /// Holds 13 slots: strings at indexes 0, 3 and 7 and the integers 1 to 10 at the rest.
        /// Numbers are stored as boxed ints so the handlers can tell them apart from headers with
        /// an "is int" test.
        /// </summary>
        private ObservableCollection<object> MaxParallelDownloadsItemsSource;
        private BackgroundWorker worker;
        /// <summary>
        /// False during construction and during the relabel in comboLanguage_SelectionChanged. Both
        /// selection handlers return at once while it is false.
        /// </summary>
        private bool _isInitialized;

        // Methods
        public ucSettings()
        {
            int autoMaximize, autoUpdate, autoDownload, autoRemove, max;
            string ffmpegPath;

            InitializeComponent();

            _mainWindow = Application.Current.MainWindow as MainWindow;

            DataContext = new LanguageViewModel();

            // A stored value of 1 means checked and any other value means unchecked. Every flag
            // defaults to off except AutoUpdate, which defaults to 1.
            autoMaximize = AppHelper.Instance.GetRegistryInt("Settings", "OpenMaximized", 0, null);
            checkAutoMaximize.IsChecked = (autoMaximize == 1);

            autoUpdate = AppHelper.Instance.GetRegistryInt("Settings", "AutoUpdate", 1, null);
            checkAutoUpdate.IsChecked = (autoUpdate == 1);

            autoDownload = AppHelper.Instance.GetRegistryInt("Settings", "AutoDownload", 0, null);
            checkAutoDownload.IsChecked = (autoDownload == 1);

            autoRemove = AppHelper.Instance.GetRegistryInt("Settings", "RemoveFromListAfterDownload", 0, null);
            checkAutoRemoveFromList.IsChecked = (autoRemove == 1);

            ffmpegPath = AppHelper.Instance.GetRegistryString("Settings", "FFmpegPath", null, null);
            // A stored path is shown only if the file still exists. Otherwise the text box keeps
            // its initial content.
            if (ffmpegPath != null && File.Exists(ffmpegPath))
            {
                txtFFmpegPath.Text = ffmpegPath;
            }

            // The placeholders create the 13 slots that UpdateMaxParallelDownloadsEntries fills by
            // index, so this count must match the indexes used there.
            MaxParallelDownloadsItemsSource = new ObservableCollection<object>();
            for (int i = 0; i < 13; i++)
            {
                MaxParallelDownloadsItemsSource.Add(string.Empty);
            }
            UpdateMaxParallelDownloadsEntries();
            comboMaxParallelDownloads.ItemsSource = MaxParallelDownloadsItemsSource;

            // The stored number is matched against the int entries. The default 3 selects index 4,
            // and a stored 6 selects index 8. A value outside 1 to 10 leaves nothing selected.
            max = AppHelper.Instance.GetRegistryInt("Settings", "MaxParallelDownloads", 3, null);
            for (int i = 0; i < MaxParallelDownloadsItemsSource.Count; i++)
            {
                if (MaxParallelDownloadsItemsSource[i] is int && ((int)MaxParallelDownloadsItemsSource[i]) == max)
                {
                    comboMaxParallelDownloads.SelectedIndex = i;
                    break;
                }
            }

            // Set last, so the selection made above does not write the registry again or start the
            // flyout.
            _isInitialized = true;
        }

        private void checkAutoMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (checkAutoMaximize.IsChecked == true)
            {
                AppHelper.Instance.SetRegistryInt("Settings", "OpenMaximized", 1);
            }
            else
            {
                AppHelper.Instance.SetRegistryInt("Settings", "OpenMaximized", 0);
            }
        }

        private void checkAutoUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (checkAutoUpdate.IsChecked == true)
            {
                AppHelper.Instance.SetRegistryInt("Settings", "AutoUpdate", 1);
            }
            else
            {
                AppHelper.Instance.SetRegistryInt("Settings", "AutoUpdate", 0);
            }
        }

        private void checkAutoDownload_Click(object sender, RoutedEventArgs e)
        {
            if (checkAutoDownload.IsChecked == true)
            {
                AppHelper.Instance.SetRegistryInt("Settings", "AutoDownload", 1);
            }
            else
            {
                AppHelper.Instance.SetRegistryInt("Settings", "AutoDownload", 0);
            }
        }

        private void checkAutoRemoveFromList_Click(object sender, RoutedEventArgs e)
        {
            if (checkAutoRemoveFromList.IsChecked == true)
            {
                AppHelper.Instance.SetRegistryInt("Settings", "RemoveFromListAfterDownload", 1);
            }
            else
            {
                AppHelper.Instance.SetRegistryInt("Settings", "RemoveFromListAfterDownload", 0);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The quality is saved only here, when the panel is closed, and not when the combo box
            // changes.
            AppHelper.Instance.SetRegistryString("Settings", "DesiredQuality", comboBoxDesiredQuality.SelectedItem.ToString());
            _mainWindow.SlideTo(_mainWindow.ctrlVideoList);
        }

        private void txtFFmpegPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtFFmpegPath.Text != null && txtFFmpegPath.Text.Length > 0)
            {
                txtFFmpegHint.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtFFmpegHint.Visibility = Visibility.Visible;
            }
        }

        private void btnChangeFFmpegPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FileDialog fileDialog;

            fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.DefaultExt = ".exe";
            fileDialog.Filter = "Anwendung (*.exe)|*.exe|All Files (*.*)|*.*";
            fileDialog.FilterIndex = 0;
            fileDialog.Title = "Please select ffmpeg path";
            fileDialog.CheckFileExists = true;
            fileDialog.CheckPathExists = true;
            fileDialog.AddExtension = true;
            fileDialog.ValidateNames = true;
            fileDialog.DereferenceLinks = true;
            fileDialog.SupportMultiDottedExtensions = false;
            // When the current path points to an existing file, the dialog opens in that file's
            // folder.
            if (File.Exists(txtFFmpegPath.Text))
            {
                fileDialog.InitialDirectory = Path.GetDirectoryName(txtFFmpegPath.Text);
            }
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Setting the text raises txtFFmpegPath_TextChanged, which hides the hint.
                txtFFmpegPath.Text = fileDialog.FileName;
                AppHelper.Instance.SetRegistryString("Settings", "FFmpegPath", fileDialog.FileName);
            }
        }

        /// <summary>
        /// Overwrites the slots in place, so the combo box keeps the same items source. The header
        /// strings are fetched again from TranslationManager in the current language, and the
        /// numbers always stay at the same indexes.
        /// </summary>
        private void UpdateMaxParallelDownloadsEntries()
        {
            MaxParallelDownloadsItemsSource[0] = TranslationManager.Instance.GetString("PlsSel");
            MaxParallelDownloadsItemsSource[1] = 1;
            MaxParallelDownloadsItemsSource[2] = 2;
            MaxParallelDownloadsItemsSource[3] = TranslationManager.Instance.GetString("MaxParallelDownloadsHeader2");
            MaxParallelDownloadsItemsSource[4] = 3;
            MaxParallelDownloadsItemsSource[5] = 4;
            MaxParallelDownloadsItemsSource[6] = 5;
            MaxParallelDownloadsItemsSource[7] = TranslationManager.Instance.GetString("MaxParallelDownloadsHeader3");
            MaxParallelDownloadsItemsSource[8] = 6;
            MaxParallelDownloadsItemsSource[9] = 7;
            MaxParallelDownloadsItemsSource[10] = 8;
            MaxParallelDownloadsItemsSource[11] = 9;
            MaxParallelDownloadsItemsSource[12] = 10;
        }

        private void comboLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection comes with the language list, before the entries exist.
            if (!_isInitialized) return;

            // Replacing a slot can change the combo box's selection. The guard stops that change
            // from being saved or treated as a header pick.
            _isInitialized = false;
            UpdateMaxParallelDownloadsEntries();
            _isInitialized = true;
        }

        private void comboMaxParallelDownloads_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitialized) return;

            if (comboMaxParallelDownloads.SelectedItem is int)
            {
                AppHelper.Instance.SetRegistryInt("Settings", "MaxParallelDownloads", (int)comboMaxParallelDownloads.SelectedItem);
                // The flyout animation starts only while the flyout height is 0. After one run the
                // height is 21, so later number picks just save the value.
                if (flyout.Height != 0) return;
                worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerAsync();
            }
            else if (comboMaxParallelDownloads.SelectedItem is string)
            {
                // A header string cannot be a real choice, so the selection moves to the entry
                // after it: 0 to 1, 3 to 4 and 7 to 8. That entry is a number, so this handler
                // runs again and saves it.
                comboMaxParallelDownloads.SelectedIndex = comboMaxParallelDownloads.SelectedIndex + 1;
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The counter increments before each report, so the values 2 to 21 are reported. That
            // makes 20 steps with 25 ms pauses, about half a second in all, ending at a height of
            // 21.
            int i = 1;

            while (i <= 20)
            {
                i++;
                worker.ReportProgress(i);
                Thread.Sleep(25);
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressChanged is raised on the thread that started the worker, here the UI thread,
            // which lets the handler set the height. The progress value is used directly as a
            // pixel height, not as a percentage.
            flyout.Height = e.ProgressPercentage;
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Disposes the instance held in the worker field, which is the worker created by the
            // latest start.
            worker.Dispose();
        }
    }
}
