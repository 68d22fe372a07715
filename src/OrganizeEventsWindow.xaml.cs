/*
 * Runs a window that copies or moves the files referenced by the event tree rooted at
 * Organize.rootEvent into a matching folder tree. The Organize button reads the target folder and
 * options from the controls, adding an OrganizedPictures subfolder when needed, and passes them to
 * a BackgroundWorker. On the worker thread, RecurseAndOrganize makes one folder for each event
 * that has children and places each leaf event's file in its parent's folder. Progress and status
 * go back to the UI thread through ReportProgress, and the completion handler restores the
 * controls. A checksum dictionary, shared across one run, lets duplicate files be skipped, and the
 * options last read from the UI are kept for getWorkerData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;

using WpfMediaEventOrganizer.Organizer;

namespace WpfMediaEventOrganizer
{
    /// <summary>
    /// Interaction logic for OrganizeEventsWindow.xaml
    /// </summary>
    public partial class OrganizeEventsWindow : Window
    {
        /// <summary>
        /// Caption the Organize button returns to after a run ends or fails to start; during a run
        /// it reads "Cancel..." and a second click cancels.
        /// </summary>
        const string OrganizeText = "ORGANIZE";

        /// <summary>
        /// Returns the options last stored by copyWorkerDataFromUI, which runs when a job starts
        /// and when the window closes; before either, every field has its default value.
        /// </summary>
        public WorkerData getWorkerData() { return m_workerData; }

        /// <summary>
        /// Options passed to the worker as its argument; the struct is copied, so changes to the
        /// controls during a run don't reach the worker.
        /// </summary>
        public struct WorkerData
        {
            public bool moveFiles;
            public bool useDateTakenAsTimestamp;
            public bool ignoreDuplicates;
            public string path;
        }

        /// <summary>
        /// Status line and running percentage; it is boxed as the user state of ReportProgress, so
        /// each report carries its own copy.
        /// </summary>
        private struct WorkerProgress
        {
            public string status;
            public double percentProgress;
        }

        private WorkerData m_workerData;

        private BackgroundWorker m_backgroundWorker = new BackgroundWorker();

        /// <summary>
        /// Maps a checksum string to the path of the first file seen with it during the current
        /// run; cleared at each start and consulted only when duplicates are ignored.
        /// </summary>
        private Dictionary<string, string> m_fileChecksums = new Dictionary<string, string>(); 

        public OrganizeEventsWindow(WorkerData workerData)
        {
            InitializeComponent();
            InitializeBackgroundWorker();
            InitializeFromWorkerData(workerData);
        }

        /// <summary>
        /// Sets controls only for true flags and a non-null path; false values leave the controls
        /// as the XAML sets them.
        /// </summary>
        private void InitializeFromWorkerData(WorkerData workerData)
        {
            if (workerData.moveFiles)
            {
                this.MoveFilesRadioButton.IsChecked = true;
            }

            if (workerData.useDateTakenAsTimestamp)
            {
                this.UseDateTakenCheckBox.IsChecked = true;
            }

            if (workerData.ignoreDuplicates)
            {
                this.IgnoreDuplicatesCheckBox.IsChecked = true;
            }

            if (workerData.path != null)
            {
                this.DirectoryPathTextBox.Text = workerData.path;
            }
        }

        /// <summary>
        /// Lets the user pick the target folder, opening the dialog at the path currently typed; if
        /// the dialog is cancelled, the text box keeps its value.
        /// </summary>
        private void button6_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog browser = new FolderBrowserDialog();
            browser.SelectedPath = this.DirectoryPathTextBox.Text;

            // Display the folder browser dialog box.
            DialogResult result = browser.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.DirectoryPathTextBox.Text = browser.SelectedPath;
            }
        }

        /// <summary>
        /// Opens Windows Explorer on the path in the text box.
        /// </summary>
        private void button5_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("explorer.exe", DirectoryPathTextBox.Text);
        }

        #region Organize Threads and Callbacks
        /// <summary>
        /// Wires the three worker events; progress reporting and cancellation must be enabled, or
        /// ReportProgress and CancelAsync throw.
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            m_backgroundWorker.DoWork +=
                   new DoWorkEventHandler(BackgroundWorker_DoWork);
            m_backgroundWorker.ProgressChanged +=
                    new ProgressChangedEventHandler(BackgroundWorker_ProgressChanged);
            m_backgroundWorker.RunWorkerCompleted +=
                    new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
            m_backgroundWorker.WorkerReportsProgress = true;
            m_backgroundWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Hashes the whole file with MD5 and turns the 16 hash bytes into a string with ASCII
        /// decoding; the string is used only as a dictionary key, and RecurseAndOrganize confirms
        /// any match byte by byte before it skips a file.
        /// </summary>
        protected string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            return enc.GetString(retVal);
        }

        /// <summary>
        /// Returns true when both path strings are equal, or when both files have the same length
        /// and identical bytes; errors from opening either file reach the caller after any opened
        /// stream is closed.
        /// </summary>
        private bool FileCompare(string file1, string file2)
        {
            // Determine if the same file was referenced two times.
            if (file1 == file2)
            {
                // Return true to indicate that the files are the same.
                return true;
            }

            int file1byte;
            int file2byte;
            FileStream fs1;
            FileStream fs2;

            // Open the two files.
            fs1 = new FileStream(file1, FileMode.Open);
            // If the second open fails, the first stream is closed before the exception is
            // rethrown, so no handle stays open.
            try
            {
                fs2 = new FileStream(file2, FileMode.Open);
            }
            catch (Exception)
            {
                fs1.Close();
                throw;
            }

            // Check the file sizes. If they are not the same, the files
            // are not the same.
            if (fs1.Length != fs2.Length)
            {
                // Close the file
                fs1.Close();
                fs2.Close();

                // Return false to indicate files are different
                return false;
            }

            // Read and compare a byte from each file until either a
            // non-matching set of bytes is found or until the end of
            // file1 is reached.
            do
            {
                // Read one byte from each file.
                file1byte = fs1.ReadByte();
                file2byte = fs2.ReadByte();
            }
            while ((file1byte == file2byte) && (file1byte != -1));

            // Close the files.
            fs1.Close();
            fs2.Close();

            // Return the success of the comparison. "file1byte" is 
            // equal to "file2byte" at this point only if the files are 
            // the same.
            return ((file1byte - file2byte) == 0);
        }

        // On a separate thread, recursively copy files over
        private void BackgroundWorker_DoWork(object sender,
            DoWorkEventArgs e)
        {
            // The argument is the WorkerData copy passed to RunWorkerAsync.
            WorkerData data = (WorkerData)e.Argument;

            WorkerProgress progress;
            progress.status = "...";
            progress.percentProgress = 0;

            // The root gets a share of 100 percent, which is divided down the tree, so the shares
            // of all leaves add up to at most 100.
            RecurseAndOrganize(Organize.rootEvent, data, data.path, ref progress, 100);

            // RecurseAndOrganize returns early on cancellation; setting e.Cancel makes the
            // completion handler see Cancelled.
            if (m_backgroundWorker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Walks one event level. The share is split evenly among the children. An event with
        /// children becomes a subfolder of path and is recursed into with its slice; a leaf adds
        /// its slice to the progress and has its file placed in path. For example, 100 over 4
        /// children gives 25 each, and a child with 5 leaves gives each leaf 5.
        /// </summary>
        private void RecurseAndOrganize(
            Event eventData, 
            WorkerData data, 
            string path, 
            ref WorkerProgress progress, 
            double workershare)
        {
            // When Count is zero, the floating-point division yields infinity without throwing,
            // and the loop below has no children to apply it to.
            workershare /= eventData.Count;

            // Empty events report nothing, so the status changes only for levels that hold work.
            if (eventData.Count != 0)
            {
                progress.status = "Processing " + eventData.Name;
                m_backgroundWorker.ReportProgress((int)progress.percentProgress, progress);
            }

            foreach (Event e in eventData)
            {
                string fileName = e.getFilePath();
                // The slice is added before the file is handled, so a skipped, missing or failing
                // file still advances the bar.
                if (e.Count == 0)
                {
                    // Event with no children, which means it contains no sub-date folders. Use this to
                    //      give "task progress" updates to the user.
                    progress.percentProgress += workershare;
                }

                // Checked once per child; returning here unwinds one level, and each parent loop
                // sees the same pending flag at its next child and returns too.
                if (m_backgroundWorker.CancellationPending)
                {
                    return;
                }

                if (e.Count != 0)
                {
                    // This event has children, i.e sub-date folders
                    string eventSubPath = path + Path.DirectorySeparatorChar + e.Name;
                    // Each event with children gets a folder under path named after the event,
                    // created if absent; the recursion places its descendants there.
                    if (!Directory.Exists(eventSubPath))
                    {
                        Directory.CreateDirectory(eventSubPath);
                    }
                    RecurseAndOrganize(e, data, eventSubPath, ref progress, workershare);
                }
                else if (fileName != null)
                {
                    // Check if the file exists
                    if (File.Exists(fileName))
                    {
                        // Do Work
                        string fileNameShort = null;
                        // If GetFileName fails, fileNameShort stays null and the file is skipped.
                        try
                        {
                            fileNameShort = Path.GetFileName(fileName);
                        }
                        catch (Exception ex)
                        {
                        }

                        if (fileNameShort != null)
                        {
                            string checksum = null;
                            if (data.ignoreDuplicates)
                            {
                                // Any failure while hashing or comparing is swallowed, and the
                                // file is then placed as if it were not a duplicate.
                                try
                                {
                                    progress.status = "Computing checksum for " + fileNameShort;
                                    m_backgroundWorker.ReportProgress((int)progress.percentProgress, progress);

                                    checksum = GetMD5HashFromFile(fileName);
                                    if (checksum != null)
                                    {
                                        // A known checksum only marks a candidate: the bytes are
                                        // compared with the recorded file, and if they differ,
                                        // this file is placed but not recorded, so the first file
                                        // keeps the key.
                                        if (m_fileChecksums.ContainsKey(checksum))
                                        {
                                            string origFileName = m_fileChecksums[checksum];
                                            if (FileCompare(fileName, origFileName))
                                            {
                                                // duplicate! skip
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            m_fileChecksums.Add(checksum, fileName);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            }

                            progress.status = "Working on " + fileNameShort;
                            m_backgroundWorker.ReportProgress((int)progress.percentProgress, progress);

                            try
                            {
                                // Name collisions in the target folder are resolved by adding _1,
                                // _2 and so on before the extension: photo.jpg becomes
                                // photo_1.jpg, then photo_2.jpg, until a free name is found.
                                string newFileName = path + Path.DirectorySeparatorChar + fileNameShort;
                                int i = 0;
                                string modName = newFileName;
                                while (File.Exists(modName))
                                {
                                    modName = Path.GetFileNameWithoutExtension(newFileName);
                                    modName = Path.GetDirectoryName(newFileName) + Path.DirectorySeparatorChar +
                                              modName + "_" + ++i + Path.GetExtension(newFileName);
                                    // After 2000 tries the last candidate is used as it is; if
                                    // that name exists, the copy or move throws and the outer
                                    // catch logs it.
                                    if (i > 2000)
                                    {
                                        // safety check
                                        break;
                                    }
                                }
                                newFileName = modName;

                                // Moving removes the source, while copying leaves it in place;
                                // neither overwrites an existing target.
                                if (data.moveFiles)
                                {
                                    File.Move(fileName, newFileName);
                                    // A moved reference file is compared at its new place.
                                    if (checksum != null && m_fileChecksums[checksum] == fileName)
                                    {
                                        m_fileChecksums[checksum] = newFileName;
                                    }
                                }
                                else
                                {
                                    File.Copy(fileName, newFileName);
                                }

                                // Stamps the placed file with the date e.getDate() returns; if
                                // this fails, the file stays placed with its original times.
                                if (data.useDateTakenAsTimestamp)
                                {
                                    try
                                    {
                                        File.SetCreationTime(newFileName, e.getDate());
                                        File.SetLastWriteTime(newFileName, e.getDate());
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure placing this file is written to the console, and the
                                // loop goes on to the next event.
                                System.Console.WriteLine("Err: " + ex.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ignores null. A status longer than 80 characters keeps its first and last 40 characters
        /// around "...", so a 100-character path shows characters 0-39 and 60-99.
        /// </summary>
        private void UpdateState(string state)
        {
            if (state == null)
            {
                return;
            }

            if (state.Length > 80)
            {
                state = state.Substring(0, 40) +  "..." + state.Substring(state.Length-40);
            }

            StatusLabel.Content = state;
        }
        
        // On the UI thread, update the UI indicating what has been done so far
        private void BackgroundWorker_ProgressChanged(object sender,
            ProgressChangedEventArgs e)
        {
            // ProgressPercentage is the running total truncated to an int, so 37.5 shows as 37.
            progressBar1.Value = e.ProgressPercentage;
            if (e.UserState != null)
            {
                // Unboxes the WorkerProgress copy sent with that report.
                WorkerProgress p = (WorkerProgress)e.UserState;
                UpdateState(p.status);
            }
        }

        // On the UI thread, reset the UI since processing is complete
        private void BackgroundWorker_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread once the worker stops: it clears the bar, reports cancellation
            // or completion, and restores the button caption.
            progressBar1.Value = 0;
            if (e.Cancelled)
            {
                UpdateState("Operation cancelled!");
            }
            else
            {
                UpdateState("Operation complete!");
            }
            this.OrganizeButton.Content = OrganizeText;
        }

        /// <summary>
        /// Acts as a toggle: when idle it starts a run, and when busy it requests cancellation,
        /// which takes effect at the worker's next check between children.
        /// </summary>
        private void OrganizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (!m_backgroundWorker.IsBusy)
            {
                // Start work!
                WorkerData data;
                // Only path is set here; the whole struct is replaced by copyWorkerDataFromUI
                // below.
                data.path = DirectoryPathTextBox.Text;
                if (System.IO.Directory.Exists(data.path))
                {
                    try
                    {
                        this.OrganizeButton.Content = "Cancel...";
                        // Checksums from an earlier run are dropped, so duplicates are judged
                        // within this run only.
                        m_fileChecksums.Clear();

                        // Output goes into an OrganizedPictures folder under the chosen one unless
                        // the chosen path already ends with that name; the text box is updated, so
                        // the next click reuses this folder instead of nesting another level.
                        if (!data.path.EndsWith("OrganizedPictures"))
                        {
                            data.path += Path.DirectorySeparatorChar + "OrganizedPictures";
                            if (!System.IO.Directory.Exists(data.path))
                            {
                                System.IO.Directory.CreateDirectory(data.path);
                            }
                            this.DirectoryPathTextBox.Text = data.path;
                        }
                        else
                        {
                            UpdateState("--");
                        }

                        // Must come after the text box update, because the path is read back from
                        // it; this call also stores the options in m_workerData.
                        data = copyWorkerDataFromUI();
                        m_backgroundWorker.RunWorkerAsync(data);
                    }
                    catch (Exception ex)
                    {
                        // A failure here, such as being unable to create the folder, leaves the
                        // worker idle, so the caption is put back.
                        UpdateState("Error: " + ex.Message);
                        this.OrganizeButton.Content = OrganizeText;
                    }
                }
                else
                {
                    UpdateState("Directory doesn't exist '" + data.path);
                    return;
                }
            }
            else
            {
                m_backgroundWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Builds WorkerData from the controls, where a null IsChecked leaves the flag false, and
        /// stores the result for getWorkerData.
        /// </summary>
        private WorkerData copyWorkerDataFromUI()
        {
            WorkerData workerData = new WorkerData();
            workerData.path = DirectoryPathTextBox.Text;
            if (MoveFilesRadioButton.IsChecked != null)
            {
                workerData.moveFiles = (bool)MoveFilesRadioButton.IsChecked;
            }
            if (UseDateTakenCheckBox.IsChecked != null)
            {
                workerData.useDateTakenAsTimestamp = (bool)UseDateTakenCheckBox.IsChecked;
            }
            if (IgnoreDuplicatesCheckBox.IsChecked != null)
            {
                workerData.ignoreDuplicates = (bool)IgnoreDuplicatesCheckBox.IsChecked;
            }

            m_workerData = workerData;
            return workerData;
        }

        #endregion Organize Threads and Callbacks

        /// <summary>
        /// During a run the user must confirm. Yes only requests cancellation and lets the window
        /// close while the worker winds down; No keeps the window open. The current options are
        /// stored in either case.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (m_backgroundWorker.IsBusy)
            {
                MessageBoxResult r = System.Windows.MessageBox.Show(this, 
                                                     "This will cancel the ongoing operation.\r\n" + "Continue?",
                                                     "Cancel operation", MessageBoxButton.YesNo);

                if (r == MessageBoxResult.Yes)
                {
                    m_backgroundWorker.CancelAsync();
                }
                else
                {
                    e.Cancel = true;
                }
            }

            this.copyWorkerDataFromUI();
        }

        private void BuyNowButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID");
        }

        private bool LicenseCheck()
        {
            return true;
        }

        private void ValidateLicense_Click(object sender, RoutedEventArgs e)
        {
            if (!LicenseCheck())
            {
                System.Windows.MessageBox.Show(this, "License information invalid.", "Invalid License", MessageBoxButton.OK);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.LicenseCheck();
        }

        private void richTextBox1_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
