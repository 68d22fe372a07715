/*
 * Drives the main window of a photo event organizer, which scans or loads a folder of pictures
 * into a tree of events, regroups them when the gap settings change, and pages through the photos
 * of the selected event. Three BackgroundWorkers do the slow parts: scanning or loading,
 * recomputing groups, and preparing a photo page. Shared state is the static Organize.rootEvent
 * tree and the Organize.DEFAULT_GAPS array, which setEventGaps fills before the recompute worker
 * starts. Flags such as m_rescan and m_cancelled carry intent from the UI thread to the scan
 * completion handler. The chosen directory is read from a settings file when the window loads and
 * written back after each scan or load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using System.ComponentModel;
using System.Drawing;
using System.Timers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using WpfMediaEventOrganizer.Media.Photo;
using WpfMediaEventOrganizer.Organizer;
using WpfMediaEventOrganizer.Folder;
using WpfMediaEventOrganizer.Utilities;
using System;
using System.IO;
using System.Windows.Media;

using Expander = System.Windows.Controls.Expander;

namespace WpfMediaEventOrganizer
{

    public sealed partial class Window1 : Window
    {
        /// <summary>
        /// Created lazily by StartTimerIfNotStarted, and only in async photo mode; it stays null in
        /// synchronous mode, so TimerCallback does not run then.
        /// </summary>
        private Timer TheTimer = null;
        /// <summary>
        /// The page buttons, the combo box handler, PrepPhotos and the photo worker handlers do
        /// nothing while this is null.
        /// </summary>
        public PhotoCollection Photos;

		// Identifies BackgroundWorker job
        private BackgroundWorker m_backgroundWorker = new BackgroundWorker();
		/// <summary>
		/// Recomputes event grouping after a gap change; it does not support cancellation, so
		/// reCompute drops new requests while it is busy.
		/// </summary>
		private BackgroundWorker m_sliderBackgroundWorker = new BackgroundWorker();
		/// <summary>
		/// Prepares the photos for the selected event off the UI thread when m_asyncPhotosLoad is
		/// true.
		/// </summary>
		private BackgroundWorker m_selectedItemChanged = new BackgroundWorker();
		/// <summary>
		/// Set by findEvents before the scan worker starts; DoWork passes it to loadFolders, and
		/// the completion handler uses it to choose between merging new events and finishing a copy
		/// to the new root.
		/// </summary>
		private bool m_rescan = false; // User wants to find folders
		/// <summary>
		/// Set when the Organize button is pressed during a scan; the completion handler reads it
		/// to restore the Find caption and then clears it.
		/// </summary>
		private bool m_cancelled = false;
        /// <summary>
        /// Raised by LoadIt while it writes saved values into the slider and checkboxes, so their
        /// change handlers reach reCompute and return without starting a recompute.
        /// </summary>
        private bool m_dontRecompute = false;
        /// <summary>
        /// Written on the UI thread by SetSyncPoints and read inside TimerCallback; volatile so
        /// each read sees the latest written value.
        /// </summary>
        private volatile int m_selectedItemHash = 0;
        private volatile Event m_selectedItem = null;
        private volatile int m_selectedPage = 0;
		/// <summary>
		/// The button captions double as state: OrganizeButton_Click compares
		/// OrganizeButton.Content with FIND_PICTURES and FIND_CANCEL to decide between scanning and
		/// opening the organize dialog.
		/// </summary>
		private static string FIND_PICTURES = "Find pictures";
		private static string FIND_CANCEL = "Cancel";
		private static string ORGANIZE_FOLDERS = "Organize folders";
		private static string COMPLETED_LOADING = "Loaded events and pictures.";
		/// <summary>
		/// Key under which the chosen directory is kept in the settings property bag.
		/// </summary>
		private static string DIRECTORY_PROPERTY = "DirectoryPathTextBox";
        /// <summary>
        /// When false, photos are prepared and applied directly on the UI thread and no timer is
        /// created.
        /// </summary>
        private bool m_asyncPhotosLoad = false; // true = async load, false = single-thread load
        private TreeViewItem m_oldSelectedTreeViewItem = null;
        /// <summary>
        /// Handed to OrganizeEventsWindow and replaced by what the dialog returns, so its settings
        /// carry from one dialog to the next.
        /// </summary>
        private OrganizeEventsWindow.WorkerData m_workerData;
        /// <summary>
        /// This holds user preferences
        /// </summary>
        private ProgramData m_programData;
	    /// <summary>
	    /// Per-user settings file under the local application data folder, in a MEO subfolder.
	    /// </summary>
	    private string m_programDataFilename = 
			   Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar +
							"MEO" + Path.DirectorySeparatorChar +
							"MEOProgramData.mad";

        /// <summary>
        /// Only the scan worker is set up to support cancellation; all three report progress to
        /// handlers that run on the UI thread.
        /// </summary>
        public Window1()
        {
            InitializeComponent();

            m_backgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
			m_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorker_ProgressChanged);
			m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
			m_backgroundWorker.WorkerReportsProgress = true;
			m_backgroundWorker.WorkerSupportsCancellation = true;

			m_sliderBackgroundWorker.DoWork += new DoWorkEventHandler(SliderBackgroundWorker_DoWork);
			m_sliderBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(SliderBackgroundWorker_ProgressChanged);
			m_sliderBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SliderBackgroundWorker_RunWorkerCompleted);
			m_sliderBackgroundWorker.WorkerReportsProgress = true;
			m_sliderBackgroundWorker.WorkerSupportsCancellation = false;

            m_selectedItemChanged.DoWork += new DoWorkEventHandler(SelectedItemChanged_DoWork);
            m_selectedItemChanged.ProgressChanged += new ProgressChangedEventHandler(SelectedItemChanged_ProgressChanged);
            m_selectedItemChanged.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SelectedItemChanged_RunWorkerCompleted);
            m_selectedItemChanged.WorkerReportsProgress = true;
            m_selectedItemChanged.WorkerSupportsCancellation = false;
        }


        /// <summary>
        /// LoadProgramData runs here so DirectoryPathTextBox holds the saved or default folder
        /// before the user can start a scan.
        /// </summary>
        public void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Do this here to fix a windows forms integration bug when you intributed a windows forms control.
            WindowsFormsHost host = new WindowsFormsHost(); 

            // Load UX to match user preference.
            LoadProgramData();

            // We're doing glass over the bar. Unfortunately the background is not black - so it doesn't look so gr8.
            ExtendGlass();
        }


        /// <summary>
        /// Extends the DWM frame into the client area; margins are given in device pixels, so each
        /// value in 96-DPI units is scaled by the DPI, e.g. at 144 DPI the side margin 5 * 1.5 =
        /// 7.5 rounds to 8. Called again on every size change because the top margin follows
        /// topBar.
        /// </summary>
        private void ExtendGlass()
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                HwndSource mainWindowSrc = HwndSource.FromHwnd(hwnd);
                // Alpha 144 of 255 leaves the composition background partly transparent so the
                // extended frame shows through.
                mainWindowSrc.CompositionTarget.BackgroundColor = System.Windows.Media.Color.FromArgb(144, 245, 245, 245);

                Graphics graph = Graphics.FromHwnd(hwnd);
                float dx = graph.DpiX;
                float dy = graph.DpiY;
                graph.Dispose();

                NonClientRegionAPI.MARGINS margins = new NonClientRegionAPI.MARGINS();
                margins.cxLeftWidth = Convert.ToInt32(5 * (dx / 96));
                margins.cxRightWidth = Convert.ToInt32(5 * (dx / 96));
                // we want to extend through the top bar.
                margins.cyTopHeight = Convert.ToInt32(((int)topBar.ActualHeight + 5) * (dy / 96));
                margins.cyBottomHeight = Convert.ToInt32(5 * (dy / 96));
                NonClientRegionAPI.DwmExtendFrameIntoClientArea(mainWindowSrc.Handle, ref margins);
            }
            catch (System.DllNotFoundException)
            {
                // Without the DWM library the glass cannot be drawn, so an opaque solid background
                // is used instead.
                Application.Current.MainWindow.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 240, 240, 240));
                return;
            }
        }


		// One-off Event handlers, do not leak
		private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
            // Runs on a pool thread; the path comes from the argument captured in findEvents, not
            // from the text box.
            String path = (String)e.Argument;
            // The worker itself is passed so loadFolders can report progress and see cancellation;
            // the event it returns becomes e.Result for the completion handler.
            e.Result = RecurseFolders.loadFolders(m_rescan, path, m_backgroundWorker, 100.0);
            // Progress 0 with no user state resets the bar; UpdateState ignores the null state, so
            // the status text is unchanged.
            m_backgroundWorker.ReportProgress(0);
        }


		/// <summary>
		/// Strings over 80 characters keep their first and last 40 around an ellipsis, e.g. a
		/// 100-character path becomes 40 + 3 + 40 = 83 characters; null leaves the status text
		/// alone.
		/// </summary>
		private void UpdateState(string state)
		{
            if (state == null)
                return;
            // Ellipsize
			if (state.Length > 80)
				state = state.Substring(0, 40) + "..." + state.Substring(state.Length-40);
			StatusBarText.Content = state;
		}


		private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// ProgressChanged runs on the UI thread, so controls can be set directly.
			progressBar1.Value = e.ProgressPercentage;
			UpdateState((string)e.UserState);
		}


        // This is called after the loadFolder task completes (UI continues to run)
		private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// A rescan merges the newly found events into the existing root; otherwise the worker
			// built a fresh tree that must be finished and then regrouped.
			if (m_rescan) {
				Event newEvents = (Event)e.Result;
                // A null result adds nothing but still runs the cleanup passes below.
                if (newEvents != null) {
                    UpdateState("Adding changes to tree...");

                    // Add these events/photos to the tree in the order found

                    // Works from root
                    foreach (Event newEvent in newEvents) 
                        Organize.rootEvent.placeSubEvent(newEvent);
                    // If we found >0 photos, let the user save these pictures.
                    if (newEvents.Count > 0)
                        RevertButton.IsEnabled = SaveEventsButton.IsEnabled = true;
                }
				
				// Cleanup; all these work from root recursively to prepare for tree view.
				Organize.rootEvent.rejiggleOrphanNodes();
				// Numbering and paths are recomputed over the whole tree after orphan nodes are
				// moved, so they reflect the final structure.
				Organize.rootEvent.addNumbers();
                Organize.rootEvent.addPaths();

				UpdateState("Done.");

                // The gap button is shown when the root reports a non-default title; the same
                // check follows each load, recompute and save.
                if (Organize.rootEvent.checkNonDefaultTitle())
                    ChangeEventGapButton.Visibility = Visibility.Visible;
                else
                    ChangeEventGapButton.Visibility = Visibility.Hidden;

                // Cleared so that a later completion without a new rescan request takes the copy
                // branch.
                m_rescan = false;
			} else { // Not rescanning (move phase)
				// Root updated outside this thread
				if (e.Result != null) {
				UpdateState("Copying to new root...");
				RecurseFolders.finishCopyToNewEventRoot((Event)e.Result);
				UpdateState("Done copying to new root...");
                // Regroups using the current slider value; reCompute returns early if a recompute
                // is already running or m_dontRecompute is set.
                reCompute((int)slider1.Value);
				}
			}

			// Restore the state of the UI
			if (m_cancelled) {
				// After a cancel the user must start a fresh find, so Refresh stays disabled.
				OrganizeButton.Content = FIND_PICTURES;
				m_cancelled = false;
				RefreshButton.IsEnabled = false;
			} else {
				OrganizeButton.Content = ORGANIZE_FOLDERS;
				RefreshButton.IsEnabled = true;
			}
			// Re-enables the panel that findEvents disabled when the scan started.
			SubGrid.IsEnabled = true;
			progressBar1.Visibility = Visibility.Hidden;

            // Persists the directory that was just scanned.
            SaveProgramData(); // Save updated program data to save path and changes.

            try
            {
                // Expands the first tree entry; any exception, such as an empty tree, is ignored
                // and the tree is left as it is.
                TreeViewItem selectedTVI = (TreeViewItem)treeView1.Items.GetItemAt(0);
                selectedTVI.IsExpanded = true;
            }
            catch (Exception) { }
        }



        /// <summary>
        /// Restores a saved event tree for the current directory. On success the slider and
        /// checkboxes get the saved gap settings under the m_dontRecompute guard, the tree is
        /// finished as the new root, and true is returned; with nothing saved it reports Done and
        /// returns false.
        /// </summary>
        private bool LoadIt()
        {
            UpdateState("Loading events from file...");
            double gap;
            bool? addYear;
            bool? addMonth;
            Event newEvents = Event.Load(DirectoryPathTextBox.Text, out gap, out addYear, out addMonth);
            if (newEvents != null)
            {
                // Setting the slider and checkboxes raises their change handlers, which call
                // reCompute; the guard stops them from starting a recompute over the tree being
                // restored.
                m_dontRecompute = true;
                slider1.Value = gap;
                AddYearCheckBox.IsChecked = addYear;
                AddMonthCheckBox.IsChecked = addMonth;
                m_dontRecompute = false;
                UpdateState("Done loading. Optimizing...");
                // The loaded tree is finished directly on the UI thread, with no worker involved.
                RecurseFolders.finishCopyToNewEventRoot(newEvents);
                UpdateState(COMPLETED_LOADING);
                return true;
            }
            else
            {
                StatusBarText.Content = "Done.";
                return false;
            }
        }

        /// <summary>
        /// Brings the UI to the same state as a successful scan completion, for use after LoadIt
        /// succeeds.
        /// </summary>
        private void LoadItFinish()
        {
            OrganizeButton.Content = ORGANIZE_FOLDERS;
            RefreshButton.IsEnabled = true;
            SubGrid.IsEnabled = true;

            if (Organize.rootEvent.checkNonDefaultTitle())
                ChangeEventGapButton.Visibility = Visibility.Visible;
            else
                ChangeEventGapButton.Visibility = Visibility.Hidden;
            try
            {
                TreeViewItem selectedTVI = (TreeViewItem)treeView1.Items.GetItemAt(0);
                selectedTVI.IsExpanded = true;
            }
            catch (Exception) { }
        }



        // Private flags, runs backgroundTask
        private void findEvents(bool rescan) 
        {
            // start async operation only if we're not working
            if (m_backgroundWorker.IsBusy != true)
            {
                // While the scan worker is busy, a second press goes to the else branch and
                // requests cancellation instead.
                if (rescan)
                {
                    m_rescan = true;
                }
                else
                {
                    // Load?
                    if (LoadIt())
                    {
                        // A saved tree was found, so no scan is needed and the worker is not
                        // started.
                        LoadItFinish();
                        SaveProgramData();
                        return;
                    }
                    // With nothing saved, the event state is reset and the root pointed at the
                    // chosen folder before a full scan.
                    Event.ResetInstance();
                    Organize.rootEvent.setRootPath(DirectoryPathTextBox.Text);
                    m_rescan = false;
                }
                // Runs for both rescans and fresh scans, before the worker starts.
                Organize.resetTitle();
                
                // Gears up the UI
				OrganizeButton.Content = FIND_CANCEL;
				// The panel stays disabled until the completion handler runs, which keeps the user
				// from starting conflicting work mid-scan.
				SubGrid.IsEnabled = false;
				progressBar1.Visibility = Visibility.Visible;
                
                // The directory text is passed as the argument so the worker thread does not read
                // a UI control.
                m_backgroundWorker.RunWorkerAsync(DirectoryPathTextBox.Text);
            }
            else
            {
				// Set before CancelAsync so the completion handler sees it when the worker stops.
				m_cancelled = true;
                m_backgroundWorker.CancelAsync();
            }
        }


		// This could be called from other thread.
		private void setEventGaps(int intValue) {
			// Fills DEFAULT_GAPS from index 0 with falling spans: 365 days if Year is checked, 30
			// if Month is checked, the slider's days, 1 day when the slider is above 1, then zero.
			// E.g. both checked with slider 7 gives 365, 30, 7, 1, 0; neither with slider 1 gives
			// 1, 0. Up to five entries are written, so the array must hold at least five.
			int i = 0;
			// The null checks let this run while the named checkboxes are still unassigned.
			if (AddYearCheckBox != null && AddYearCheckBox.IsChecked == true)
			{
				if (AddYearCheckBox.IsChecked == true)
					Organize.DEFAULT_GAPS[i++] = new TimeSpan(365, 0, 0, 0);
			}

			if (AddMonthCheckBox != null && AddMonthCheckBox.IsChecked == true) {
				if (AddMonthCheckBox.IsChecked == true)
					Organize.DEFAULT_GAPS[i++] = new TimeSpan(30, 0, 0, 0);
			}
			
			Organize.DEFAULT_GAPS[i++] = new TimeSpan(intValue, 0, 0, 0);

            // With a slider of 1 the day span already holds 1, so only the closing zero follows
            // it.
            if (intValue <= 1)
                Organize.DEFAULT_GAPS[i++] = TimeSpan.Zero; // This ensures default works
            else
            {
                Organize.DEFAULT_GAPS[i++] = new TimeSpan(1, 0, 0, 0);
                Organize.DEFAULT_GAPS[i++] = TimeSpan.Zero; // This ensures default works
            }
		    // The title is reset after the gaps change, matching the reset done before each scan
		    // in findEvents.
		    Organize.resetTitle();
		}



		// One-off Event Handlers, do not leak
		/// <summary>
        /// reCompute calls this asynchronously; the gaps are computed there.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void SliderBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Occurs outside of UI thread
            e.Result = RecurseFolders.copyToNewEventRoot(null, m_sliderBackgroundWorker);
			
			if (m_sliderBackgroundWorker.CancellationPending) {
				e.Cancel = true;
			}
		}


		private void SliderBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Uses its own progress bar, separate from the scan worker's.
			progressBar2.Value = e.ProgressPercentage;
		}


		// One-off Event Handlers, do not leak
		private void SliderBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Runs on the UI thread: the regrouped tree is finished as the new root, the controls
			// disabled by reCompute are turned back on, and Save and Revert are enabled because
			// the grouping changed.
			UpdateState("Done recomputing...");
			Event newRootEvent = (Event)e.Result;
			UpdateState("Optimizing...");
			RecurseFolders.finishCopyToNewEventRoot(newRootEvent);
			UpdateState(COMPLETED_LOADING);
			progressBar2.Visibility = Visibility.Hidden;
			OrganizeButton.IsEnabled = true;
			SubGrid.IsEnabled = true;

            RevertButton.IsEnabled = SaveEventsButton.IsEnabled = true;
            if (Organize.rootEvent.checkNonDefaultTitle())
                ChangeEventGapButton.Visibility = Visibility.Visible;
            else
                ChangeEventGapButton.Visibility = Visibility.Hidden;
        }



        /// <summary>
        /// Off the UI thread, PrepPhotos is run on the given file paths; when Photos is null no
        /// result is set, so the completion handler gets null and does nothing.
        /// </summary>
        private void SelectedItemChanged_DoWork(object sender, DoWorkEventArgs e)
        {
            // Spawn away from main thread to let the UI remain responsive
            SelectedItemArgs args = e.Argument as SelectedItemArgs;
            // For page navigation the list is null, and PrepPhotos then changes the page instead
            // of adding photos.
            List<string> filePaths = args.m_filePaths;
            if (Photos != null)
            {
                args.m_collectionPhoto = PrepPhotos(filePaths, args.m_page);
                e.Result = args;
            }

            if (m_selectedItemChanged.CancellationPending)
                e.Cancel = true;
        }


        /// <summary>
        /// Progress is not reported by this worker, so this handler has nothing to do.
        /// </summary>
        private void SelectedItemChanged_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            
        }


        /// <summary>
        /// Records which event and page are shown so TimerCallback can tell when the tree selection
        /// or page has moved on; a null event leaves the earlier hash and page in place.
        /// </summary>
        private void SetSyncPoints(SelectedItemArgs args)
        {
            m_selectedItem = args.m_event;
            if (m_selectedItem == null) { return; }
            m_selectedItemHash = args.m_event.GetHashCode();
            m_selectedPage = args.m_page;
        }


        // Called when the user selects a new item in the tree view
        private void LoadPhotos() 
        {
            // While a photo worker is busy the request is dropped; in async mode the timer will
            // retry, since the recorded hash still differs from the new selection.
            bool loadAsync = m_asyncPhotosLoad;
            if (loadAsync && m_selectedItemChanged.IsBusy)
            {
                return;
            }

            // Start our synchronization queue
            StartTimerIfNotStarted(loadAsync);

            // Copy these important values so we don't have to deal with that in the task.
            Event selectedEvent = treeView1.SelectedItem as Event;

            if (selectedEvent == null)
                return;

            if (loadAsync)
            {
                // Asynchronously load pictures
                SelectedItemArgs args = new SelectedItemArgs();
                // The event's file paths are gathered here on the UI thread and handed to the
                // worker; m_page keeps its default of 0.
                args.m_filePaths = selectedEvent.addFilePaths();
                args.m_event = selectedEvent;
                m_selectedItemChanged.RunWorkerAsync(args);
            }
            else
            {
                // Synchronous path: the photos are added and applied straight away on the UI
                // thread, starting at page 0.
                ApplyPhotos(selectedEvent, PrepPhotos(selectedEvent.addFilePaths(), 0));
            }
        }


        // Photo navigation through buttons
        private void LoadPhotos(int page) 
        {
			// Page variant of LoadPhotos: it sends no file paths, so PrepPhotos changes the page
			// and returns null, and ApplyPhotos then leaves the combo box alone.
			bool loadAsync = m_asyncPhotosLoad;
			if (loadAsync && m_selectedItemChanged.IsBusy) {
				return;
			}

            // Start our synchronization queue
            StartTimerIfNotStarted(loadAsync);

            // Copy these important values so we don't have to deal with that in the task.
            Event selectedEvent = treeView1.SelectedItem as Event;

            if (selectedEvent == null)
                return;

            if (loadAsync)
            {
                // Asynchronously load pictures
                SelectedItemArgs args = new SelectedItemArgs();
                args.m_page = page;
                args.m_event = selectedEvent;
                m_selectedItemChanged.RunWorkerAsync(args);
            }
			else {
				// The null collection keeps ApplyPhotos from rebuilding the page list.
				ApplyPhotos(selectedEvent, PrepPhotos(null, page));
			}
        }


        /// <summary>
        /// Runs on the UI thread with the prepared photos, applies them, and only then records the
        /// sync point, so the timer does not reload what is already shown.
        /// </summary>
        private void SelectedItemChanged_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (Photos == null)
                return;

            SelectedItemArgs args = e.Result as SelectedItemArgs;
            if (args == null) {
                return;
            }

            Event selectedEvent = args.m_event;
            ApplyPhotos(selectedEvent, args.m_collectionPhoto);

            // Synchronization event takes over from here
            SetSyncPoints(args);
        }


        /// <summary>
        /// With file paths it returns the collection from Photos.AddPhotos; without them it
        /// switches Photos to the given page and returns null; with Photos unset it returns null.
        /// </summary>
        private Collection<Photo> PrepPhotos(List<string> filePaths, int page)
        {
            if (Photos != null) {
                if (filePaths != null)
					return Photos.AddPhotos(filePaths);
				else {
					Photos.SetPage(page);
                }
			}
            return null;
        }

		
		/// <summary>
		/// Photos.ApplyPhotos runs first; when a new collection arrives, the event's first page is
		/// set from it and the page combo box is rebuilt, e.g. three pages give items 1, 2, 3,
		/// selection 0 and the label "of 3".
		/// </summary>
		private void ApplyPhotos(Event t, Collection<Photo> photo) {
			Photos.ApplyPhotos();
			if (photo != null) {
			    t.SetFirstPhotoPage(photo);

			    // This resets pages to 0 from any other offset
			    comboBox1.SelectedIndex = -1;
					
			    // Reset combo box to new number of pages
				if (comboBox1.HasItems && comboBox1.Items != null)
					comboBox1.Items.Clear();
				// One combo entry per page, numbered from 1 for display while SelectedIndex stays
				// 0-based.
				for (int i=0; i<Photos.MaxPages(); i++) {
					comboBox1.Items.Add(i+1);
				}
			    // Selecting index 0 raises comboBox1_SelectionChanged, which loads page 0 and sets
			    // the enabled state of the page buttons; the earlier -1 is ignored by that
			    // handler.
			    comboBox1.SelectedIndex = 0;
                    
			    // "of X Photos", update
			    PageOfText.Content = "of " + Photos.MaxPages();
			}
		}


        // Timer, used to control the sync queue. 
		private void StartTimerIfNotStarted(bool async)
		{
            // Created once and kept; in synchronous mode no timer is created.
            if (TheTimer == null)
            {
                    if (async) // speed hack. Only create this thread if we're doing async loading
                    {
                        TheTimer = new System.Timers.Timer();
                        TheTimer.Elapsed += new ElapsedEventHandler(TimerCallback);
                        TheTimer.Disposed += new EventHandler(TimerDisposed);
                        // Elapsed is raised on a pool thread about once a second for as long as
                        // the timer stays enabled.
                        TheTimer.Interval = 1000;
                        TheTimer.Enabled = true;
                    }
            }
        }


        // One-off timer handler, don't leak
        public void TimerCallback(System.Object source, ElapsedEventArgs e)
        {
            // Skips a tick while a photo worker is still running; the next tick checks again.
            if (m_selectedItemChanged.IsBusy)
                return;

            // Communicated with UI thread so that UI doesn't block
            Dispatcher.Invoke(
            new Action(() =>
            {
				// A changed selection reloads the whole event; otherwise a changed page loads that
				// page. E.g. if the user picked page 2 while the worker ran, LoadPhotos(int)
				// returned early, m_selectedPage is still 0 and the combo index is 1, so page 1 is
				// loaded.
				if (m_selectedItemHash != treeView1.SelectedItem.GetHashCode()) {
                    LoadPhotos();
				} else if (m_selectedPage != comboBox1.SelectedIndex) {
                    LoadPhotos(comboBox1.SelectedIndex);
				}
			}));
        }



        public void TimerDisposed(System.Object source, EventArgs e)
        {
            // Writes a line to the console when the timer is disposed.
            Console.WriteLine("Called when the timer is disposed off");
        }




        
        // If not for the async/sect design (callbacks), we could write sync recompute synchronously
        private void reCompute(int intValue)
        {
			// Set while LoadIt restores saved controls, so their change handlers start no
			// recompute.
			if (m_dontRecompute)
				return;

            // While a recompute runs, a further request is dropped rather than queued.
            if (m_sliderBackgroundWorker.IsBusy != true)
            {
                // Start the asynchronous operation.
				UpdateState("Recomputing roots...");
				
                SubGrid.IsEnabled = false;
                progressBar2.Visibility = Visibility.Visible;
				// The gaps are written on the UI thread before RunWorkerAsync, so they are in
				// place when the worker starts.
				setEventGaps(intValue);
				m_sliderBackgroundWorker.RunWorkerAsync(intValue);
                return;
            }
            Console.WriteLine();
        }


		/// <summary>
		/// Moves to the next page by changing the combo selection; comboBox1_SelectionChanged loads
		/// the page and disables this button on the last page.
		/// </summary>
		private void button2_Click(object sender, RoutedEventArgs e)
		{
            if (Photos != null)
            {
                if (comboBox1.SelectedIndex < comboBox1.Items.Count)
                    comboBox1.SelectedIndex = comboBox1.SelectedIndex + 1;
            }
		}


		/// <summary>
		/// Moves to the previous page; index 0 is the lower bound, and the selection handler then
		/// disables this button.
		/// </summary>
		private void button3_Click(object sender, RoutedEventArgs e)
		{
            if (Photos != null)
            {
                if (comboBox1.SelectedIndex > 0)
                    comboBox1.SelectedIndex = comboBox1.SelectedIndex - 1;
            }
        }


        /// <summary>
        /// A true or null flag collapses the item through the Expander in its template; false
        /// leaves it as it is.
        /// </summary>
        private void CollapseTreeViewItem(TreeViewItem tr, bool? isChecked)
        {
            if (tr == null) return;
            if (isChecked == true || isChecked == null)
            {
                var exp = TreeViewUtil.FindVisualChild<Expander>(tr);
                exp.IsExpanded = false;
            }
        }


        /// <summary>
        /// Keeps the container of the item that lost selection; exceptions from the cast are
        /// ignored.
        /// </summary>
        private void treeView1_UnselectedItem(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem selectedTVI = (TreeViewItem)e.OriginalSource;
                m_oldSelectedTreeViewItem = selectedTVI;
            }
            catch (Exception) { }
        }

        // When the user selects a new item in the tree view.
		private void treeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
            // Each selection change goes through LoadPhotos, which may drop the request while a
            // photo worker is busy.
            LoadPhotos();
		}



        // These workers are triggered by clicking the little triangle next to the tree item. Not when they are actually selected.
        private void Exp_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                Expander exp = e.Source as Expander;
                TreeViewItem tr = (TreeViewItem)exp.TemplatedParent;
                tr.IsExpanded = true;
                tr.Focus();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Collapse counterpart of Exp_Expanded, with the same handling of failures.
        /// </summary>
        private void Exp_Collapsed(object sender, RoutedEventArgs e)
        {
            try
            {
                Expander exp = e.Source as Expander;
                TreeViewItem tr = (TreeViewItem)exp.TemplatedParent;
                tr.IsExpanded = false;
                tr.Focus();
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Regrouping starts only when the slider releases the mouse, not on every value change
        /// during a drag.
        /// </summary>
        private void slider1_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            int intValue = (int)slider1.Value;
            reCompute(intValue);
        }


        private void slider1_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while the window is still being built, before EventDaysText is
            // assigned; the cast truncates, so 7.6 shows as "7 Days".
            if (EventDaysText != null)
                EventDaysText.Content = (int)slider1.Value + " Days";
        }

        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine();
        }

        private void TreeViewItem_Collapsed(object sender, RoutedEventArgs e)
        {
            Console.WriteLine();
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            CollapseAllButRoot(treeView1);
        }


        /// <summary>
        /// Roots are passed with hasParent false, so each root stays expanded while its expanded
        /// descendants collapse.
        /// </summary>
        private void CollapseAllButRoot(TreeView treeView)
        {
            foreach (TreeViewItem item in treeView.Items)
            {
                // Call the recursive (depth-first) collapse, don't worry about whether or not root item is expanded.
                recurseCollapse(item, null, false);
            }
        }


        /// <summary>
        /// Builds the exception list from the item and each ancestor container up to the root, so
        /// that path stays open while the rest collapses.
        /// </summary>
        private void CollapseAllButRootAndItem(TreeView treeView, TreeViewItem item)
        {
            List<TreeViewItem> exceptItems = new List<TreeViewItem>();
            if (item != null)
            {
                exceptItems.Add(item);
                while ((item = ItemsControl.ItemsControlFromItemContainer(item) as TreeViewItem) != null)
                {
                    exceptItems.Add(item);
                }
            }

            // Iterate Roots
            foreach (TreeViewItem titem in treeView.Items)
            {
                recurseCollapse(titem, exceptItems, false);
            }
        }

        /// <summary>
        /// Depth-first over realized containers: an item is collapsed unless it is a root or in the
        /// exception list, then its expanded children are visited. Children whose containers have
        /// not been generated are skipped, and each child item is cast to Event.
        /// </summary>
        private void recurseCollapse(TreeViewItem item, List<TreeViewItem> exceptItems, bool hasParent)
        {
            if (hasParent)
            {
                if (exceptItems == null || !exceptItems.Contains(item))
                    CollapseTreeViewItem(item, null);
            }

            if (item.HasItems)
            {
                foreach (Event rootChild in item.Items)
                {
                    TreeViewItem subItem = item.ItemContainerGenerator.ContainerFromItem(rootChild) as TreeViewItem;
                    if (subItem != null && subItem.IsExpanded)
                        recurseCollapse(subItem, exceptItems, true);
                }
            }
        }
        
        /// <summary>
        /// A newly chosen folder has not been scanned, so the Organize button goes back to Find and
        /// Refresh is disabled.
        /// </summary>
        private void button6_Click(object sender, RoutedEventArgs e)
        {
            // Invokes the folder browser dialog and sets the directory path with the result.
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog1.SelectedPath = DirectoryPathTextBox.Text;
            // Show the FolderBrowserDialog.
            System.Windows.Forms.DialogResult result = folderBrowserDialog1.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                OrganizeButton.Content = FIND_PICTURES;
                RefreshButton.IsEnabled = false;
                DirectoryPathTextBox.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        private void richTextBox1_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void expander1_Collapsed(object sender, RoutedEventArgs e)
        {

        }

        private void expander1_Expanded(object sender, RoutedEventArgs e)
        {

        }
		
		/// <summary>
		/// The year and month checkboxes regroup with the current slider value; under
		/// m_dontRecompute these calls return early.
		/// </summary>
		private void AddMonthCheckBox_Checked(object sender, RoutedEventArgs e)
		{
            int intValue = (int)slider1.Value;
            reCompute(intValue);
        }

        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            int intValue = (int)slider1.Value;
            reCompute(intValue);
        }

        private void AddYearCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            int intValue = (int)slider1.Value;
            reCompute(intValue);
        }

        private void AddMonthCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            int intValue = (int)slider1.Value;
            reCompute(intValue);
        }

        /// <summary>
        /// The path is quoted so folders with spaces open as one argument.
        /// </summary>
        private void button5_Click(object sender, RoutedEventArgs e)
        {
            // Opens the chosen folder in Explorer.
            Process.Start("explorer.exe", "\"" + DirectoryPathTextBox.Text + "\"");
        }

        /// <summary>
        /// Index -1 during the reset in ApplyPhotos is ignored. The previous button is disabled on
        /// page 0 and the next on the last page, so with a single page both are off.
        /// </summary>
        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Photos != null)
            {
				if (comboBox1.SelectedIndex >= 0) {
					int page = comboBox1.SelectedIndex;

					LoadPhotos(page);
					button2.IsEnabled = (page == Photos.MaxPages()-1) ? false : true;
					button3.IsEnabled = (page == 0) ? false : true;
				}
            }
        }


        /// <summary>
        /// Opens the double-clicked photo with the program the shell associates with its file type.
        /// </summary>
        private void PhotosListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBox lb = sender as ListBox;
            Photo photo = (Photo)lb.SelectedItem;
            if (photo == null)
                return;
            Process.Start(photo.Source);
        }

        private void SaveEventsButton_Click(object sender, RoutedEventArgs e)
        {
            SaveEvents();
        }



        /// <summary>
        /// Writes the tree with the slider value and checkbox states, which LoadIt restores later;
        /// disabling Save and Revert marks the tree as unchanged.
        /// </summary>
        private void SaveEvents()
        {
            Event.Save(Organize.rootEvent, slider1.Value, AddYearCheckBox.IsChecked, AddMonthCheckBox.IsChecked);
            RevertButton.IsEnabled = SaveEventsButton.IsEnabled = false;
            if (Organize.rootEvent.checkNonDefaultTitle())
                ChangeEventGapButton.Visibility = Visibility.Visible;
            else
                ChangeEventGapButton.Visibility = Visibility.Hidden;
            StatusBarText.Content = "Saved your event names. Next time you click FindEvents for this folder, we'll remember your event names.";
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox textbox = (TextBox)sender;
                // The binding uses UpdateSourceTrigger=Explicit, so each edit is pushed to the
                // event's Name by hand.
                textbox.GetBindingExpression(TextBox.TextProperty).UpdateSource();                
            }
            catch (Exception) { }
            // The first edit after a save enables Save and Revert and shows the shortcut hint.
            if (SaveEventsButton.IsEnabled == false)
            {
                RevertButton.IsEnabled = SaveEventsButton.IsEnabled = true;
                StatusBarText.Content = "Press Ctrl+S to save events";
            }
            if (ChangeEventGapButton.Visibility != System.Windows.Visibility.Visible)
                ChangeEventGapButton.Visibility = Visibility.Visible; 
        }



        /// <summary>
        /// Hides the gap button; the next load, recompute or save decides again whether to show it.
        /// </summary>
        private void ChangeEventGapButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeEventGapButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Reloads the saved tree; with no saved file nothing changes and the buttons stay enabled.
        /// </summary>
        private void RevertButton_Click(object sender, RoutedEventArgs e)
        {
            if (LoadIt())
            {
                LoadItFinish();
                RevertButton.IsEnabled = SaveEventsButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// The Find and Cancel captions both go to findEvents(false), which starts a scan or
        /// cancels the running one; any other caption opens the modal organize dialog.
        /// </summary>
        private void OrganizeButton_Click(object sender, RoutedEventArgs e)
        {
            if ((string)OrganizeButton.Content == FIND_PICTURES || (string)OrganizeButton.Content == FIND_CANCEL)
            {
                findEvents(false);
                return;
            }
            m_workerData.path = DirectoryPathTextBox.Text;
            
            OrganizeEventsWindow oewindow = new OrganizeEventsWindow(m_workerData);
            oewindow.Owner = this;
            oewindow.ShowDialog();
			// The dialog's updated worker data is kept for its next opening.
			m_workerData = oewindow.getWorkerData();
        }

        /// <summary>
        /// Failures to launch the browser are ignored.
        /// </summary>
        private void OpenWebsite()
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor-site.example");
            }
            catch (Exception) { }
        }

        private void frame2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenWebsite();
        }

        private void label3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenWebsite();
        }

        private void label4_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenWebsite();
        }


        // Loaded within WindowLoaded (m_programDataFilename)
        private ProgramData LoadProgramData()
        {

            // Load ProgramData
            m_programData = ProgramData.Load(m_programDataFilename);
            // A missing or unreadable settings file yields fresh defaults.
            if (m_programData == null)
                m_programData = new ProgramData();
            // else all variable are indexed by name in m_programData.m_propertyBag
            try
            {
                // A stored directory fills the text box; otherwise the user's Pictures folder goes
                // into both the text box and the property bag so the next save writes it out.
                // Exceptions are ignored and leave the text box as it was.
                if (m_programData.m_propertyBag.ContainsKey(DIRECTORY_PROPERTY) && m_programData.m_propertyBag[DIRECTORY_PROPERTY] != null)
                {
					DirectoryPathTextBox.Text = m_programData.m_propertyBag[DIRECTORY_PROPERTY];
				}
                else
                {
                    // set-up default values so they can be written out to a file right away.
                    m_programData.m_propertyBag[DIRECTORY_PROPERTY] = DirectoryPathTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                }
			}
			catch (Exception) { }

            return m_programData;
        }


        // Save state.
        private void SaveProgramData()
        {
            // Called after scans and loads; it creates settings if WindowLoaded has not yet done
            // so.
            if (m_programData == null)
                m_programData = new ProgramData();
            m_programData.m_propertyBag[DIRECTORY_PROPERTY] = DirectoryPathTextBox.Text;
            m_programData.Save(m_programDataFilename);
        }

        /// <summary>
        /// The top margin depends on topBar's current height, so the frame is extended again at
        /// each new size.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ExtendGlass();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+S with either Ctrl key saves and marks the key as handled.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.S)
                {
                    SaveEvents();
                    e.Handled = true;
                    return;
                }
            }
        }


        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            findEvents(true);
        }

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            return;
        }

        /// <summary>
        /// An enabled Save button serves as the unsaved-changes flag; answering No keeps the window
        /// open.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Just check save button enabled - they've made changes.
            if (SaveEventsButton.IsEnabled)
            {
                String messageBoxText = "You have not saved your changes. Close without saving?";
                MessageBoxResult result =
                  MessageBox.Show(
                    messageBoxText,
                    "Close without saving?",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);
                if (result == MessageBoxResult.No)
                    e.Cancel = true;
            }
        }

        private void label2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenWebsite();
        }


	    // Used to pass args and results through asynchronous tasks.
        private class SelectedItemArgs
        {
            /// <summary>
            /// Null for page navigation, where only m_page is used.
            /// </summary>
            public List<string> m_filePaths;
            public int m_page;
            /// <summary>
            /// Filled by the worker with the collection returned by PrepPhotos.
            /// </summary>
            public Collection<Photo> m_collectionPhoto;
            public Event m_event;
        }
    }


}
